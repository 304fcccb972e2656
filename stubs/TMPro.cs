// Stand-in for TextMesh Pro (TMPro): a text component with the members that the rows set.
using System;
using UnityEngine;

namespace TMPro;

public class TextMeshProUGUI : MonoBehaviour
{
    public string text;
    public float fontSize = 36f;
    public Color color = new(1f, 1f, 1f, 1f);
    public FontStyles fontStyle;
    public bool enableWordWrapping = true;
    public TextOverflowModes overflowMode;
}

[Flags]
public enum FontStyles { Normal = 0, Bold = 1 }

public enum TextOverflowModes { Overflow, Ellipsis }
