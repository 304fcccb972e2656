/*
 * Adds graphics rows to the game's Video settings page and keeps their values in the plugin's
 * config. A Harmony postfix on the page's Start runs a coroutine that clones an existing slider
 * row and two-option row as templates, strips their own setting wiring and stacks headings and
 * rows below the lowest existing row. Each row reads and writes a plugin config value through
 * delegates. Each write schedules a delayed save through MarkDirty and then asks GfxApply to
 * re-apply settings or refresh post-processing. FlushIfDue performs the pending save, and a second
 * postfix forces it when the page saves its own settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;

namespace SoloGFX;

/// <summary>Adds GFX Solo's own graphics controls to the game's Settings → Video menu.</summary>
internal static class SettingsRows
{
    /// <summary>
    /// Every cloned row and heading gets this name, and AddTo looks for it to avoid building the
    /// rows twice on one page.
    /// </summary>
    private const string Tag = "SoloGFX Row";
    /// <summary>
    /// Put in front of each row's localized name, on both the slider label and the toggle setting
    /// name.
    /// </summary>
    private const string Prefix = "GFX ";

    /// <summary>
    /// For these step tables the slider index is the array index, and the labels are built from the
    /// same arrays so both lengths match.
    /// </summary>
    private static readonly float[] SuperSteps = { 1f, 1.25f, 1.5f, 1.75f, 2f };
    private static readonly int[] MsaaSteps = { 0, 2, 4, 8 };
    private static readonly int[] CascadeSteps = { 0, 2, 4 };
    private static readonly ShadowResolution[] ShadowResSteps =
        { ShadowResolution.Low, ShadowResolution.Medium, ShadowResolution.High, ShadowResolution.VeryHigh };
    private static readonly AnisotropicFiltering[] AnisoSteps =
        { AnisotropicFiltering.Disable, AnisotropicFiltering.Enable, AnisotropicFiltering.ForceEnable };
    private static readonly AmbientOcclusionQuality[] AoQualitySteps =
        { AmbientOcclusionQuality.Lowest, AmbientOcclusionQuality.Low, AmbientOcclusionQuality.Medium, AmbientOcclusionQuality.High, AmbientOcclusionQuality.Ultra };
    private static readonly ScreenSpaceReflectionPreset[] SsrPresetSteps =
        { ScreenSpaceReflectionPreset.Lower, ScreenSpaceReflectionPreset.Low, ScreenSpaceReflectionPreset.Medium, ScreenSpaceReflectionPreset.High, ScreenSpaceReflectionPreset.Higher, ScreenSpaceReflectionPreset.Ultra, ScreenSpaceReflectionPreset.Overkill };

    /// <summary>
    /// Unscaled time after which a save is due; zero means no save is pending.
    /// </summary>
    private static float _saveAt;

    /// <summary>Schedules a config save. A key repeat would otherwise write the file many times a second.</summary>
    internal static void MarkDirty() => _saveAt = Time.unscaledTime + 0.75f;

    /// <summary>Saves once the schedule has passed. Pass <c>force</c> when the game is about to read the values.</summary>
    internal static void FlushIfDue(bool force = false)
    {
        // Nothing scheduled, so even a forced flush does nothing.
        if (_saveAt <= 0f) return;
        // With force the 0.75-second delay set by MarkDirty is skipped.
        if (!force && Time.unscaledTime < _saveAt) return;
        // Cleared before saving, so a save that throws is logged once and not retried on every
        // later call.
        _saveAt = 0f;
        try { Plugin.Cfg?.Save(); }
        catch (Exception e) { Plugin.Log.LogWarning("[SoloGFX] Couldn't save the config: " + e.Message); }
    }


    /// <summary>
    /// Builds every heading and row on one settings page, placing each one gap further down, then
    /// re-measures the page's scroll boxes.
    /// </summary>
    private static IEnumerator AddTo(MenuPageSettingsPage page)
    {
        // Yields once so the work runs on a later frame and not inside the Start postfix.
        yield return null;
        SoloShared.Loc.Tick(Time.unscaledTime);
        // The page may have been destroyed during that frame; Unity's overloaded null check also
        // catches destroyed objects.
        if (page == null) yield break;

        // A child already named Tag means this page already has the rows.
        if (page.GetComponentsInChildren<Transform>(true)
                .Any(t => t != null && t.name == Tag)) yield break;

        var sliders = page.GetComponentsInChildren<MenuSlider>(true);
        // Prefers a slider without custom options as the template and falls back to the first
        // slider found.
        var sliderTemplate = sliders.FirstOrDefault(s => s != null && !s.hasCustomOptions) ?? sliders.FirstOrDefault();
        var toggleTemplate = page.GetComponentsInChildren<MenuTwoOptions>(true).FirstOrDefault();
        // Both templates are required, because headings are also cloned from the toggle's title.
        if (sliderTemplate == null || toggleTemplate == null)
        {
            Plugin.Log.LogWarning($"[SoloGFX] Video page has no row to copy (slider={sliderTemplate != null}, " +
                                  $"toggle={toggleTemplate != null}) — leaving it alone.");
            yield break;
        }

        // Rows from top to bottom; we add below the last one.
        var rows = page.GetComponentsInChildren<Transform>(true)
            .Where(t => t != null && t.GetComponent<MenuSlider>() != null || t.GetComponent<MenuTwoOptions>() != null)
            .OrderByDescending(t => t.localPosition.y)
            .ToList();
        // Sorted highest first, so the last entry is the lowest row and new rows go below it.
        var last = rows[^1];
        var parent = last.parent;
        // Spacing is taken from the top two rows. For example, rows at y 0 and y -40 give a gap of
        // 40. With one row, or spacing under 1, it falls back to 34.
        float gap = rows.Count > 1 ? Mathf.Abs(rows[0].localPosition.y - rows[1].localPosition.y) : 34f;
        if (gap < 1f) gap = 34f;
        // Each helper lowers y before placing its element, so the first heading sits one and a
        // half gaps below the last row.
        float y = last.localPosition.y;
        int added = 0;

        // These local helpers share y and added. Only rows that were created count toward added;
        // headings never do.
        void Add(string name, Func<bool> read, Action<bool> write)
        { y -= gap; if (Toggle(toggleTemplate, parent, y, name, read, write)) added++; }
        void AddSlider(string name, string[] labels, Func<int> read, Action<int> write)
        { y -= gap; if (Slider(sliderTemplate, parent, y, name, labels, read, write)) added++; }
        void Head(string text, bool major)
        { y -= major ? gap * 1.5f : gap; Header(toggleTemplate, TitleOf(toggleTemplate), parent, y, text, major, Tag); }

        Head("SOLOGFX", true);

        Head("Resolution", false);
        Add("Resolution Fix", () => Plugin.RenderEnabled.Value, v => { Plugin.RenderEnabled.Value = v; Applied(); });
        Add("Native Resolution", () => Plugin.RenderMatchScreen.Value, v => { Plugin.RenderMatchScreen.Value = v; Applied(); });
        // Labels read OFF, 1.25x, 1.5x, 1.75x, 2x. NearestIndex snaps a stored value such as 1.3
        // to the 1.25 step.
        AddSlider("Supersampling", SuperSteps.Select(f => f <= 1f ? "OFF" : f.ToString("0.##") + "x").ToArray(),
            () => NearestIndex(SuperSteps, Plugin.Supersampling.Value), i => { Plugin.Supersampling.Value = SuperSteps[i]; Applied(); });
        // Eleven steps from 1x to 6x. Index = (value − 1) / 0.5, so 2.5 maps to index 3. An
        // out-of-range result is clamped inside Slider.
        AddSlider("Render Scale", Steps(1f, 0.5f, 11, "x"),
            () => Mathf.RoundToInt((Plugin.RenderScale.Value - 1f) / 0.5f), i => { Plugin.RenderScale.Value = 1f + i * 0.5f; Applied(); });

        Head("Ambient Occlusion", false);
        Add("Ambient Occlusion", () => Plugin.AoEnabled.Value, v => { Plugin.AoEnabled.Value = v; AppliedPostFx(); });
        // Seventeen steps from 0 to 4 in quarters. A strength of 1.0 maps to index 4.
        AddSlider("AO Strength", Steps(0f, 0.25f, 17, ""),
            () => Mathf.RoundToInt(Plugin.AoIntensity.Value / 0.25f), i => { Plugin.AoIntensity.Value = i * 0.25f; AppliedPostFx(); });
        // Forty steps from 0.05 m to 2 m. Index = value / 0.05 − 1, so 0.25 maps to index 4.
        AddSlider("AO Radius", Steps(0.05f, 0.05f, 40, "m"),
            () => Mathf.RoundToInt(Plugin.AoRadius.Value / 0.05f) - 1, i => { Plugin.AoRadius.Value = (i + 1) * 0.05f; AppliedPostFx(); });
        // A stored quality not in the table shows as index 3, High.
        AddSlider("AO Quality", AoQualitySteps.Select(q => Readable(q.ToString())).ToArray(),
            () => IndexOf(AoQualitySteps, Plugin.AoQuality.Value, 3), i => { Plugin.AoQuality.Value = AoQualitySteps[i]; AppliedPostFx(); });

        Head("Reflections", false);
        Add("Reflections", () => Plugin.SsrEnabled.Value, v => { Plugin.SsrEnabled.Value = v; AppliedPostFx(); });
        // A stored preset not in the table shows as index 3, High.
        AddSlider("Reflection Quality", SsrPresetSteps.Select(p => Readable(p.ToString())).ToArray(),
            () => IndexOf(SsrPresetSteps, Plugin.SsrPreset.Value, 3), i => { Plugin.SsrPreset.Value = SsrPresetSteps[i]; AppliedPostFx(); });

        Head("Lighting", false);
        Add("Lighting Boost", () => Plugin.LightingEnabled.Value, v => { Plugin.LightingEnabled.Value = v; Applied(); });
        // Twenty steps from 10 m to 200 m. A value of 50 maps to index 4.
        AddSlider("Light Distance", Steps(10f, 10f, 20, "m"),
            () => Mathf.RoundToInt(Plugin.LightDistance.Value / 10f) - 1, i => { Plugin.LightDistance.Value = (i + 1) * 10f; Applied(); });
        // Thirty steps from 10 m to 300 m, mapped the same way as Light Distance.
        AddSlider("Shadow Distance", Steps(10f, 10f, 30, "m"),
            () => Mathf.RoundToInt(Plugin.ShadowDistance.Value / 10f) - 1, i => { Plugin.ShadowDistance.Value = (i + 1) * 10f; Applied(); });
        // Falls back to index 3, VeryHigh, for an unlisted resolution.
        AddSlider("Shadow Resolution", ShadowResSteps.Select(r => Readable(r.ToString())).ToArray(),
            () => IndexOf(ShadowResSteps, Plugin.ShadowRes.Value, 3), i => { Plugin.ShadowRes.Value = ShadowResSteps[i]; Applied(); });
        // Values other than 0, 2 or 4 show as index 2, four cascades.
        AddSlider("Shadow Cascades", CascadeSteps.Select(c => c == 0 ? "OFF" : c.ToString()).ToArray(),
            () => IndexOf(CascadeSteps, Plugin.ShadowCascades.Value, 2), i => { Plugin.ShadowCascades.Value = CascadeSteps[i]; Applied(); });
        // Index is count − 1, covering 1 to 32 lights.
        AddSlider("Pixel Lights", Steps(1f, 1f, 32, ""),
            () => Plugin.PixelLightCount.Value - 1, i => { Plugin.PixelLightCount.Value = i + 1; Applied(); });

        Head("Quality", false);
        Add("Quality Boost", () => Plugin.QualityEnabled.Value, v => { Plugin.QualityEnabled.Value = v; Applied(); });
        // Sample counts other than 0, 2, 4 or 8 show as MSAA 2x.
        AddSlider("Anti-Aliasing", new[] { "OFF", "MSAA 2x", "MSAA 4x", "MSAA 8x" },
            () => IndexOf(MsaaSteps, Plugin.AntiAliasing.Value, 1), i => { Plugin.AntiAliasing.Value = MsaaSteps[i]; Applied(); });
        // Falls back to index 2, ForceEnable.
        AddSlider("Anisotropic Filter", new[] { "OFF", "ON", "FORCED" },
            () => IndexOf(AnisoSteps, Plugin.Anisotropic.Value, 2), i => { Plugin.Anisotropic.Value = AnisoSteps[i]; Applied(); });
        // The index is the mip limit itself, clamped to 0–3.
        AddSlider("Texture Detail", new[] { "FULL", "HIGH", "MEDIUM", "LOW" },
            () => Mathf.Clamp(Plugin.TextureMipLimit.Value, 0, 3), i => { Plugin.TextureMipLimit.Value = i; Applied(); });
        // Sixteen steps of LOD bias from 0.5x to 8x. Index = value / 0.5 − 1.
        AddSlider("Model Detail", Steps(0.5f, 0.5f, 16, "x"),
            () => Mathf.RoundToInt(Plugin.LodBias.Value / 0.5f) - 1, i => { Plugin.LodBias.Value = (i + 1) * 0.5f; Applied(); });

        // New rows grow the page; without re-measuring, the game clamps its own menu scrolling
        // short of them and the bottom of the list is unreachable.
        foreach (var box in page.GetComponentsInChildren<MenuScrollBox>(true))
        {
            // Each box is handled on its own, so a failing box doesn't stop the rest from being
            // re-measured.
            if (box == null) continue;
            try { box.RecalculateScrollHeight(); } catch { }
        }

        // The count covers rows only, not headings.
        Plugin.Log.LogInfo($"[SoloGFX] Added {added} row(s) to the game's Video settings.");
    }

    /// <summary>
    /// Schedules a save and has GfxApply apply the changed settings at once.
    /// </summary>
    private static void Applied() { MarkDirty(); GfxApply.PumpNow(); }

    /// <summary>Schedules a save and refreshes the post-processing effects right away.</summary>
    private static void AppliedPostFx() { MarkDirty(); GfxApply.RefreshPostFx(); }

    /// <summary>
    /// Deactivates the template before cloning, so the copy starts inactive and none of its scripts
    /// run before it is rewired. The finally block restores the template's active state even if
    /// Instantiate throws.
    /// </summary>
    private static GameObject CloneDormant(Component template, Transform parent, float y)
    {
        var src = template.gameObject;
        bool wasActive = src.activeSelf;
        src.SetActive(false);
        GameObject clone;
        try { clone = UnityEngine.Object.Instantiate(src, parent); }
        finally { src.SetActive(wasActive); }

        clone.name = Tag;
        // Only the height changes; x, z, scale and rotation match the template.
        clone.transform.localPosition = new Vector3(template.transform.localPosition.x, y, template.transform.localPosition.z);
        clone.transform.localScale = template.transform.localScale;
        clone.transform.localRotation = template.transform.localRotation;

        // Drop any localizer components the clone carried over from the template.
        foreach (var any in clone.GetComponentsInChildren<MonoBehaviour>(true))
            if (any != null && any.GetType().Name.IndexOf("Localize", StringComparison.OrdinalIgnoreCase) >= 0)
                UnityEngine.Object.DestroyImmediate(any);
        // Returned still inactive; the caller activates it after wiring.
        return clone;
    }

    private static bool Slider(MenuSlider template, Transform parent, float y, string name,
        string[] labels, Func<int> read, Action<int> write)
    {
        // At least two labels are needed, because the range end is Length − 1 and the value below
        // divides by it.
        if (labels == null || labels.Length < 2) return false;
        try
        {
            var go = CloneDormant(template, parent, y);
            var slider = go.GetComponent<MenuSlider>();
            // A clone without a MenuSlider is destroyed and not counted.
            if (slider == null) { UnityEngine.Object.DestroyImmediate(go); return false; }

            // Drop the template's setting components; this row reads and writes through the plugin.
            Strip<MenuSetting>(go);
            Strip<MenuInputPercentSetting>(go);
            Strip<MenuBigSettingText>(go);

            // New event and option objects, so nothing the template had wired carries over.
            slider.onChange = new UnityEvent();
            slider.customOptions = new List<MenuSlider.CustomOption>();
            slider.hasCustomOptions = false;
            slider.hasCustomValues = false;
            slider.hasBar = true;                         // labels are short; the bar reads cleaner
            slider.wrapAround = false;
            slider.buttonSegmentJump = 1;
            slider.pointerSegmentJump = 1;
            slider.startValue = 0;
            // The slider runs from 0 to the last label index, one step per press or pointer move.
            slider.endValue = labels.Length - 1;
            slider.stringAtStartOfValue = "";
            slider.stringAtEndOfValue = "";
            slider.elementName = Prefix + SoloShared.Loc.T(name);

            // The config index is clamped and then normalized. For example, index 3 of 5 labels
            // gives 3 / 4 = 0.75.
            int i0 = Mathf.Clamp(read(), 0, labels.Length - 1);
            slider.settingsValue = (float)i0 / (labels.Length - 1);

            // Only the slider's own OnIncrease and OnDecrease click listeners stay enabled on the
            // row's buttons.
            PruneClicks(go, slider, "OnIncrease", "OnDecrease");
            // GfxSliderRow receives the labels and the read and write delegates.
            go.AddComponent<GfxSliderRow>().Bind(slider, Prefix + SoloShared.Loc.T(name), labels, read, write);

            // Activated only after all wiring is done.
            go.SetActive(true);
            return true;
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"[SoloGFX] Couldn't add the '{name}' row: {e.Message}");
            return false;
        }
    }

    private static bool Toggle(MenuTwoOptions template, Transform parent, float y, string name,
        Func<bool> read, Action<bool> write)
    {
        try
        {
            var go = CloneDormant(template, parent, y);
            var two = go.GetComponent<MenuTwoOptions>();
            if (two == null) { UnityEngine.Object.DestroyImmediate(go); return false; }

            // New events replace the template's, and each listener wraps its delegate in try/catch
            // so a failing config access doesn't escape into the menu's event call.
            two.onOption1 = new UnityEvent();
            two.onOption2 = new UnityEvent();
            two.fetchSetting = new UnityEvent();
            two.customEvents = true;
            two.customFetch = true;
            two.settingSet = false;
            two.settingName = Prefix + SoloShared.Loc.T(name);
            // On fetch the row's start state is copied from the current config value.
            two.fetchSetting.AddListener(() => { try { two.startSettingFetch = read(); } catch { } });
            // Option one writes true and option two writes false.
            two.onOption1.AddListener(() => { try { write(true); } catch { } });
            two.onOption2.AddListener(() => { try { write(false); } catch { } });
            PruneClicks(go, two, "OnOption1", "OnOption2");

            go.AddComponent<GfxToggleRow>().Bind(two, Prefix + SoloShared.Loc.T(name));
            go.SetActive(true);
            return true;
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"[SoloGFX] Couldn't add the '{name}' row: {e.Message}");
            return false;
        }
    }

    /// <summary>Finds a row's title text, skipping its option and button labels.</summary>
    internal static TextMeshProUGUI TitleOf(Component row)
    {
        // Skip the option labels and the button text; the first text left is the row's title.
        var exclude = new HashSet<TextMeshProUGUI>();
        // Option labels exist only on two-option rows; a big button's text is excluded when
        // present.
        if (row is MenuTwoOptions two) { exclude.Add(two.option1TextMesh); exclude.Add(two.option2TextMesh); }
        var big = row.GetComponent<MenuBigButton>();
        if (big != null && big.menuButton != null) exclude.Add(big.menuButton.buttonText);
        // Returns null when every text is excluded or none exists.
        return row.GetComponentsInChildren<TextMeshProUGUI>(true)
                  .FirstOrDefault(t => t != null && !exclude.Contains(t));
    }

    /// <summary>
    /// Makes a heading by cloning only the title text of a template row and placing it at y in the
    /// parent's space.
    /// </summary>
    internal static void Header(Component row, TextMeshProUGUI title, Transform parent, float y,
        string text, bool major, string tag)
    {
        // Missing inputs skip the heading with no log.
        if (row == null || title == null || parent == null) return;
        try
        {
            // The title's offset from its row is kept, so the heading lines up the way the
            // template's title did.
            var o = parent.InverseTransformPoint(title.transform.position);
            float dy = o.y - row.transform.localPosition.y;   // keep the source's pivot offset

            var go = UnityEngine.Object.Instantiate(title.gameObject, parent);
            go.name = tag;

            // Keep only the text: drop the children and every component but transform, text and renderer.
            foreach (var ch in go.transform.Cast<Transform>().ToList()) UnityEngine.Object.DestroyImmediate(ch.gameObject);
            // Destroys every component except the transform, the text and its renderer, so the
            // heading has no behaviour of its own.
            foreach (var comp in go.GetComponents<Component>())
            {
                if (comp == null) continue;
                if (comp is Transform || comp is TextMeshProUGUI || comp is CanvasRenderer) continue;
                UnityEngine.Object.DestroyImmediate(comp);
            }

            go.transform.localPosition = new Vector3(o.x, y + dy, o.z);
            // Turns the title's world rotation into one local to the parent.
            go.transform.localRotation = title.transform.rotation == Quaternion.identity
                ? Quaternion.identity
                : Quaternion.Inverse(parent.rotation) * title.transform.rotation;
            // Local scale is world scale divided by the parent's world scale, so the heading shows
            // at the title's size. For example, a title at 2 under a parent at 1 gives 2. It falls
            // back to one when either x scale is not positive.
            go.transform.localScale = (title.transform.lossyScale.x > 0 && parent.lossyScale.x > 0)
                ? new Vector3(title.transform.lossyScale.x / parent.lossyScale.x,
                              title.transform.lossyScale.y / parent.lossyScale.y, 1f)
                : Vector3.one;

            var t = go.GetComponent<TextMeshProUGUI>();
            text = SoloShared.Loc.T(text);
            // Minor headings are framed with dashes; the major heading shows plain and 25% larger.
            t.text = major ? text : "— " + text + " —";
            t.fontStyle = FontStyles.Bold;
            t.enableWordWrapping = false;
            t.overflowMode = TextOverflowModes.Overflow;
            if (major)
            {
                t.fontSize = title.fontSize * 1.25f;          // the panel's own name
                t.color = new Color(0.67f, 0.55f, 1f, 1f);    // Solo violet
            }
            else
            {
                // Minor headings keep the title's colour at three quarters of its alpha.
                t.color = new Color(t.color.r, t.color.g, t.color.b, t.color.a * 0.75f);
            }
            go.SetActive(true);
        }
        catch (Exception e) { Plugin.Log.LogWarning($"[SoloGFX] Couldn't add the '{text}' heading: {e.Message}"); }
    }

    /// <summary>
    /// Turns off every persistent click listener on the clone's buttons, except those aimed at keep
    /// with a method named in keepMethods. Listeners stay in place with their call state set to
    /// Off, and listeners added at runtime are not touched.
    /// </summary>
    private static void PruneClicks(GameObject clone, Component keep, params string[] keepMethods)
    {
        foreach (var mb in clone.GetComponentsInChildren<MenuButton>(true))
        {
            var click = mb != null && mb.button != null ? mb.button.onClick : null;
            if (click == null) continue;
            for (int i = 0; i < click.GetPersistentEventCount(); i++)
            {
                var target = click.GetPersistentTarget(i);
                var method = click.GetPersistentMethodName(i);
                if (!(target == keep && Array.IndexOf(keepMethods, method) >= 0))
                    click.SetPersistentListenerState(i, UnityEventCallState.Off);
            }
        }
    }

    /// <summary>
    /// Removes every component of type T on the clone and its children, inactive ones included.
    /// </summary>
    private static void Strip<T>(GameObject go) where T : Component
    {
        foreach (var c in go.GetComponentsInChildren<T>(true))
            if (c != null) UnityEngine.Object.DestroyImmediate(c);
    }

    /// <summary>
    /// Steps of 1 or more are written as whole numbers, smaller steps with up to two decimals. For
    /// example, Steps(0.05f, 0.05f, 40, "m") gives "0.05m" up to "2m".
    /// </summary>
    private static string[] Steps(float first, float step, int count, string suffix)
    {
        var s = new string[count];
        for (int i = 0; i < count; i++)
        {
            float v = first + i * step;
            s[i] = step >= 1f ? v.ToString("0") + suffix : v.ToString("0.##") + suffix;
        }
        return s;
    }

    // Turns an enum name such as VeryHigh into VERY HIGH.
    private static string Readable(string enumName)
    {
        var sb = new System.Text.StringBuilder(enumName.Length + 4);
        for (int i = 0; i < enumName.Length; i++)
        {
            // A space goes before a capital only when the previous character isn't one, so runs of
            // capitals stay together.
            if (i > 0 && char.IsUpper(enumName[i]) && !char.IsUpper(enumName[i - 1])) sb.Append(' ');
            sb.Append(char.ToUpperInvariant(enumName[i]));
        }
        return sb.ToString();
    }

    /// <summary>
    /// The fallback is clamped, so it is always a valid index for a non-empty array.
    /// </summary>
    private static int IndexOf<T>(T[] steps, T value, int fallback)
    {
        int i = Array.IndexOf(steps, value);
        return i >= 0 ? i : Mathf.Clamp(fallback, 0, steps.Length - 1);
    }

    /// <summary>
    /// Returns the closest step; on a tie the earlier index wins, and an empty array returns 0.
    /// </summary>
    private static int NearestIndex(float[] steps, float value)
    {
        int best = 0; float bestD = float.MaxValue;
        for (int i = 0; i < steps.Length; i++)
        {
            float d = Mathf.Abs(steps[i] - value);
            if (d < bestD) { bestD = d; best = i; }
        }
        return best;
    }

    /// <summary>Adds the rows once the game's Video settings page has started.</summary>
    [HarmonyPatch(typeof(MenuPageSettingsPage), "Start")]
    internal static class GraphicsPagePatch
    {
        /// <summary>
        /// Starts AddTo as a coroutine on the page itself.
        /// </summary>
        private static void Postfix(MenuPageSettingsPage __instance)
        {
            if (!Plugin.Ready || __instance == null) return;
            // Only the game's own Video page; the other settings pages share this type.
            if (__instance.settingType != DataDirector.SettingType.Video) return;
            // The config switch lets the rows be turned off entirely.
            if (!Plugin.ShowInVideoMenu.Value) return;
            try { __instance.StartCoroutine(AddTo(__instance)); }
            catch (Exception e) { Plugin.Log.LogWarning($"[SoloGFX] Video page hook failed: {e.Message}"); }
        }
    }


    /// <summary>
    /// When the page saves its settings, any pending config save is written at once.
    /// </summary>
    [HarmonyPatch(typeof(MenuPageSettingsPage), "SaveSettings")]
    internal static class GraphicsPageSavePatch
    {
        private static void Postfix() => SettingsRows.FlushIfDue(force: true);
    }
}
