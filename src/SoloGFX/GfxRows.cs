using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace SoloGFX;

/// A slider row: applies the chosen index and shows our own captions on the widget.
internal sealed class GfxSliderRow : MonoBehaviour
{
    public void Bind(MenuSlider slider, string name, string[] labels,
                     Func<int> read, Action<int> write)
    {
        _slider = slider; _name = name; _labels = labels; _read = read; _write = write;
    }

    void LateUpdate()
    {
        var slider = _slider;
        if (slider == null || _labels == null) return;

        // The element name column belongs to the row, not the slider widget.
        if (slider.elementNameText != null && slider.elementNameText.text != _name)
            slider.elementNameText.text = _name;

        // Clamping keeps the index inside the labels array even if the widget reports a value past
        // the end. With 4 labels, a value of 6 shows label 3.
        var i = Mathf.Clamp(slider.currentValue, 0, _labels.Length - 1);

        // On the first frame, only record where the slider already sits, so opening the menu never
        // re-applies the current setting.
        if (_shown < 0)
        {
            _shown = i;                                         // bootstrap: no write
            if (!_sized)
            {
                _sized = true;
                try { slider.SetBarScaleInstant(); } catch { }  // first real frame: size, not animate
            }
        }
        else if (i != _shown)
        {
            // Record the new index before writing so that a failing write is not retried every
            // frame.
            _shown = i;
            // A failed apply is logged and the label below still updates to the new position.
            try { _write(i); }
            catch (Exception e) { Plugin.Log.LogWarning($"[SoloGFX] '{_name}' failed to apply: {e.Message}"); }
        }

        // Our label, not the widget's: text and position must never disagree.
        var label = _labels[i];
        // Compare before assigning so an unchanged caption is not reset every frame.
        if (slider.segmentText     != null && slider.segmentText.text     != label) slider.segmentText.text     = label;
        if (slider.segmentMaskText != null && slider.segmentMaskText.text != label) slider.segmentMaskText.text = label;

        SettingsRows.FlushIfDue(false);                         // persist pending
    }

    private MenuSlider _slider;
    private string     _name;
    private string[]   _labels;
    private Func<int>  _read;
    private Action<int> _write;
    private int        _shown = -1;
    private bool       _sized;
}

/// A toggle row: keeps our title on the widget's captions.
internal sealed class GfxToggleRow : MonoBehaviour
{
    public void Bind(MenuTwoOptions two, string name)
    {
        _two = two; _name = name;
        // Every caption except the two option labels.
        _titles = two.GetComponentsInChildren<TextMeshProUGUI>(true)
            .Where(t => t != null && t != two.option1TextMesh && t != two.option2TextMesh).ToArray();
        // Apply at once so the title is right before the first LateUpdate runs.
        Apply();
    }

    void LateUpdate() => Apply();
    private void Apply()
    {
        foreach (var t in _titles)
            if (t != null && t.text != _name) t.text = _name;
    }

    private MenuTwoOptions _two;
    private string _name;
    private TextMeshProUGUI[] _titles = Array.Empty<TextMeshProUGUI>();
}
