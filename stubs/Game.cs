// Stand-in for the game's menu classes, with the members that SoloGFX calls; VideoPage lays out the Video page as the
// game does, for the example and the tests.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DataDirector
{
    public enum SettingType { Video, Audio }

    /// <summary>How often a row wrote one of the game's settings.</summary>
    public static int settingWrites;
}

public class MenuPageSettingsPage : MonoBehaviour
{
    public DataDirector.SettingType settingType;

    private void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveSettings() { }
}

public class MenuSlider : MonoBehaviour
{
    public TextMeshProUGUI elementNameText, segmentText, segmentMaskText;
    public string elementName, stringAtStartOfValue = "", stringAtEndOfValue = "";
    public UnityEvent onChange = new();
    public List<CustomOption> customOptions = new();
    public bool hasCustomOptions, hasCustomValues, hasBar, wrapAround;
    public int buttonSegmentJump = 1, pointerSegmentJump = 1, startValue, endValue = 10, currentValue;
    public float settingsValue;

    public void OnIncrease() => Move(buttonSegmentJump);
    public void OnDecrease() => Move(-buttonSegmentJump);
    public void SetBarScaleInstant() { }

    /// <summary>The stored 0..1 position becomes a step when the row starts.</summary>
    private void Start()
    {
        currentValue = startValue + Mathf.RoundToInt(settingsValue * (endValue - startValue));
        Show();
    }

    private void Move(int by)
    {
        currentValue = Mathf.Clamp(currentValue + by, startValue, endValue);
        settingsValue = (float)(currentValue - startValue) / (endValue - startValue);
        Show();
        onChange.Invoke();
    }

    private void Show()
    {
        if (segmentText != null) segmentText.text = stringAtStartOfValue + currentValue + stringAtEndOfValue;
    }

    public class CustomOption { public string name; }
}

public class MenuTwoOptions : MonoBehaviour
{
    public TextMeshProUGUI option1TextMesh, option2TextMesh;
    public UnityEvent onOption1 = new(), onOption2 = new(), fetchSetting = new();
    public bool customEvents, customFetch, settingSet, startSettingFetch;
    public string settingName;

    public void OnOption1() { if (customEvents) onOption1.Invoke(); }
    public void OnOption2() { if (customEvents) onOption2.Invoke(); }

    /// <summary>With customFetch the row asks fetchSetting for its state rather than the game's setting.</summary>
    private void Start() { if (customFetch) fetchSetting.Invoke(); }
}

public class MenuScrollBox : MonoBehaviour
{
    public float scrollHeight;

    /// <summary>Measures the rows, highest to lowest.</summary>
    public void RecalculateScrollHeight()
    {
        var ys = GetComponentsInChildren<Transform>(true).Select(t => t.position.y).ToList();
        scrollHeight = ys.Max() - ys.Min();
    }
}

public class MenuButton : MonoBehaviour
{
    public Button button;
    public TextMeshProUGUI buttonText;
}

public class MenuBigButton : MonoBehaviour { public MenuButton menuButton; }
public class MenuInputPercentSetting : MonoBehaviour { }
public class MenuBigSettingText : MonoBehaviour { }

/// <summary>The game's setting behind a row, which a click on the row's buttons writes.</summary>
public class MenuSetting : MonoBehaviour
{
    public void Write() => DataDirector.settingWrites++;
}

/// <summary>Not game code: a settings page as the game lays it out, a scroll box holding a slider row and a toggle row.</summary>
public static class VideoPage
{
    public static MenuPageSettingsPage Build(DataDirector.SettingType type = DataDirector.SettingType.Video)
    {
        var page = new GameObject("Settings Page").AddComponent<MenuPageSettingsPage>();
        page.settingType = type;
        var box = Child(page.transform, "Scroll Box", 0f);
        box.gameObject.AddComponent<MenuScrollBox>();
        var content = Child(box, "Content", 0f);

        var slider = Child(content, "Brightness", 0f).gameObject.AddComponent<MenuSlider>();
        var setting = slider.gameObject.AddComponent<MenuSetting>();
        slider.elementName = "Brightness";
        slider.settingsValue = 0.5f;
        slider.elementNameText = Text(slider.transform, "Brightness");
        slider.segmentText = Text(slider.transform, "");
        slider.segmentMaskText = Text(slider.transform, "");
        Button(slider.transform, "<", slider, nameof(MenuSlider.OnDecrease), setting);
        Button(slider.transform, ">", slider, nameof(MenuSlider.OnIncrease), setting);

        var two = Child(content, "V-Sync", -34f).gameObject.AddComponent<MenuTwoOptions>();
        Text(two.transform, "V-Sync");
        two.option1TextMesh = Button(two.transform, "ON", two, nameof(MenuTwoOptions.OnOption1)).buttonText;
        two.option2TextMesh = Button(two.transform, "OFF", two, nameof(MenuTwoOptions.OnOption2)).buttonText;
        return page;
    }

    private static Transform Child(Transform parent, string name, float y)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent);
        t.localPosition = new Vector3(0f, y, 0f);
        return t;
    }

    private static TextMeshProUGUI Text(Transform row, string text)
    {
        var t = Child(row, text, 0f).gameObject.AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    // Clicks are persistent listeners: the row's method, then its setting.
    private static MenuButton Button(Transform row, string text, Object target, string method, MenuSetting setting = null)
    {
        var caption = Text(row, text);
        var b = caption.gameObject.AddComponent<MenuButton>();
        b.buttonText = caption;
        b.button = caption.gameObject.AddComponent<Button>();
        b.button.onClick.AddPersistentListener(target, method);
        if (setting != null) b.button.onClick.AddPersistentListener(setting, nameof(MenuSetting.Write));
        return b;
    }
}
