using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

// The plug-in's statics and the engine's are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoloGFX.Tests;

/// <summary>Each test loads the plug-in as the loader does, into a fresh game with no config file.</summary>
public sealed class PluginTests
{
    public PluginTests()
    {
        // Clears every object and coroutine and restores the game's start values (shadow distance
        // 40, two cascades, two pixel lights); Time.unscaledTime is not reset and keeps growing
        // across tests.
        Engine.Reset();
        if (File.Exists(CfgPath)) File.Delete(CfgPath);
        // Console output, including the log source and exceptions caught by Engine.Call, lands in
        // _log, which the failing-write test searches.
        Console.SetOut(_log);
    }

    [Fact]
    public void LoadReadsTheConfigAndPushesItWithoutTheMenu()
    {
        // Must come before AddComponent, because the config is read when the plug-in is
        // constructed; section Lighting, key Shadow Distance, text 120 replaces the game's 40.
        WriteCfg("[Lighting]\nShadow Distance = 120\n");
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Engine.Step();
        Assert.Equal(120f, QualitySettings.shadowDistance);
    }

    [Fact]
    public void VideoPageGetsItsHeadingsAndRowsOnceAndGrows()
    {
        var page = VideoPage.Build();
        var box = page.GetComponentsInChildren<MenuScrollBox>(true)[0];
        box.RecalculateScrollHeight();
        float height = box.scrollHeight;
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Engine.Step(3);
        Assert.Equal((6, 6, 15), Counts(page));
        // 6 headings, 6 toggles and 15 sliders are 27 new rows; the box must grow by more than 26
        // × 34 = 884.
        Assert.True(box.scrollHeight > height + 26 * 34f);

        // Running the page's private Start again imitates the page reopening; the counts must not
        // double.
        typeof(MenuPageSettingsPage).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, null);
        Engine.Step(3);
        Assert.Equal((6, 6, 15), Counts(page));
    }

    [Fact]
    public void OtherPagesAndShowInVideoMenuOffGetNoRows()
    {
        Assert.Equal((0, 0, 0), Counts(Load(DataDirector.SettingType.Audio)));
        // The plug-in from the Audio load is still present and is the one that meets this new
        // page.
        Plugin.ShowInVideoMenu.Value = false;
        var page = VideoPage.Build();
        Engine.Step(3);
        Assert.Equal((0, 0, 0), Counts(page));
    }

    [Fact]
    public void SliderShowsItsStoredValueAndAClickWritesAndAppliesTheNext()
    {
        WriteCfg("[Lighting]\nShadow Distance = 123\n");
        int writes = DataDirector.settingWrites;
        var row = Slider(Load(), "Shadow Distance");
        // 123 lies between steps: the caption shows 120m, while the stored 123 stays until a click
        // moves it to the next step, 130.
        Assert.Equal("120m", row.segmentText.text);
        Assert.Equal(123f, Plugin.ShadowDistance.Value);       // opening the page wrote nothing

        Click(row, 1);
        Assert.Equal(130f, Plugin.ShadowDistance.Value);
        Assert.Equal(130f, QualitySettings.shadowDistance);
        Assert.Equal("130m", row.segmentText.text);
        Assert.Equal(writes, DataDirector.settingWrites);      // the template's setting is untouched
    }

    [Fact]
    public void AFailingWriteIsLoggedOnceAndTheCaptionStillFollows()
    {
        var row = Slider(Load(), "Pixel Lights");
        var labels = Enumerable.Range(1, 32).Select(n => "#" + n).ToArray();
        // A getter stuck at 7 and a setter that always throws, so only the row's own stepping can
        // move the caption.
        row.GetComponent<GfxSliderRow>().Bind(row, "GFX Pixel Lights", labels, () => 7, _ => throw new InvalidOperationException("refused"));
        Click(row, 1);
        Engine.Step(5);
        Assert.Single(_log.ToString().Split('\n'), l => l.Contains("'GFX Pixel Lights' failed to apply: refused"));
        // The caption follows the click to #9 although the getter still gives 7 and the write
        // failed.
        Assert.Equal("#9", row.segmentText.text);
    }

    [Fact]
    public void ToggleShowsItsStoredStateAndAnOptionWritesAndApplies()
    {
        var profile = Volume();
        var row = Toggle(Load(), "Reflections");
        Assert.True(row.startSettingFetch);
        Click(row, 1);
        Assert.False(Plugin.SsrEnabled.Value);
        Assert.False(profile.GetSetting<ScreenSpaceReflections>().enabled.value);
        // Fetching again must hand the row the stored off state.
        row.fetchSetting.Invoke();
        Assert.False(row.startSettingFetch);
    }

    [Fact]
    public void ChangesAreSavedAfterTheDelayOrOnSaveSettingsAndReadBack()
    {
        var page = Load();
        Click(Slider(page, "Pixel Lights"), 1);
        // Pixel Lights starts at 8, so one step up is 9; saving waits, so the file must not have
        // it yet.
        Assert.DoesNotContain("Pixel Lights = 9", ReadCfg());
        // 50 frames are 50/60 ≈ 0.83 s of unscaledTime, enough for the delayed save.
        Engine.Step(50);
        Assert.Contains("Pixel Lights = 9", ReadCfg());

        Click(Slider(page, "Pixel Lights"), 1);
        // Writes at once, with no frames stepped; the second click gave 10.
        page.SaveSettings();
        Assert.Contains("Pixel Lights = 10", ReadCfg());

        // Reset leaves the file in place, so the next load must read 10 back from it.
        Engine.Reset();
        Load();
        Assert.Equal(10, Plugin.PixelLightCount.Value);
    }

    [Fact]
    public void RenderTextureFollowsNativeResolutionScaleAndSupersampling()
    {
        var rt = new RenderTexture(640, 360, 24);
        rt.Create();
        new GameObject("Main Camera").AddComponent<Camera>().targetTexture = rt;
        var page = Load();
        // The screen's 1920 × 1080, not the texture's 640 × 360; the texture is created, so the
        // stub throws unless it is released before resizing.
        Assert.Equal((1920, 1080), (rt.width, rt.height));
        for (int i = 0; i < 2; i++) Click(Slider(page, "Supersampling"), 1);
        // Two steps up give 1.5 × 1920 = 2880 and 1.5 × 1080 = 1620.
        Assert.Equal((2880, 1620), (rt.width, rt.height));
        Click(Toggle(page, "Native Resolution"), 1);
        // Now from the texture's own size: 640 × 1.5 × 1.5 = 1440 and 360 × 2.25 = 810.
        Assert.Equal((1440, 810), (rt.width, rt.height));     // 1.5x render scale, 1.5x supersampling
        Click(Toggle(page, "Resolution Fix"), 1);
        Assert.Equal((640, 360), (rt.width, rt.height));
    }

    [Fact]
    public void LightingBoostTakesTheValuesCullsFarLightsAndGivesAllBack()
    {
        // The game's start values (40, Medium, 2, 2), kept to compare once the boost is off.
        var game = Lighting();
        new GameObject("Main Camera").AddComponent<Camera>();
        var lamp = new GameObject("Lamp").AddComponent<Light>();
        lamp.transform.localPosition = new Vector3(0f, 0f, 150f);
        var page = Load();
        Assert.Equal((150f, ShadowResolution.VeryHigh, 4, 8), Lighting());
        Assert.False(lamp.enabled);

        // The lamp is 150 units from the camera at the origin; five steps up must bring it into
        // range, five down must cull it again.
        for (int i = 0; i < 5; i++) Click(Slider(page, "Light Distance"), 1);
        Assert.True(lamp.enabled);
        for (int i = 0; i < 5; i++) Click(Slider(page, "Light Distance"), 0);
        Assert.False(lamp.enabled);

        Click(Toggle(page, "Lighting Boost"), 1);
        // The second option turns the boost off: the game's four values return and the culled lamp
        // is lit again.
        Assert.Equal(game, Lighting());
        Assert.True(lamp.enabled);
    }

    [Fact]
    public void QualityBoostTakesTheValuesAndGivesThemBack()
    {
        var game = Quality();
        var page = Load();
        Assert.Equal((2, AnisotropicFiltering.ForceEnable, 0, 2f), Quality());
        Click(Slider(page, "Anti-Aliasing"), 1);
        Assert.Equal(4, QualitySettings.antiAliasing);
        Click(Toggle(page, "Quality Boost"), 1);
        Assert.Equal(game, Quality());
    }

    [Fact]
    public void AmbientOcclusionAndReflectionsReachEveryProfile()
    {
        var bare = Volume();
        var withAo = Volume();
        // This profile already has ambient occlusion, so the plug-in must change that effect,
        // since GetSetting returns the first; the bare one must get both effects added.
        withAo.AddSettings<AmbientOcclusion>();
        var page = Load();
        foreach (var profile in new[] { bare, withAo })
        {
            var ao = profile.GetSetting<AmbientOcclusion>();
            var ssr = profile.GetSetting<ScreenSpaceReflections>();
            Assert.True(ao.enabled.overrideState && ao.enabled.value && ssr.enabled.value && ssr.preset.overrideState);
            Assert.Equal((1f, 0.25f, AmbientOcclusionQuality.High, ScreenSpaceReflectionPreset.High),
                (ao.intensity.value, ao.radius.value, ao.quality.value, ssr.preset.value));
        }
        Click(Slider(page, "AO Strength"), 1);
        // 1 plus one step of 0.25 gives 1.25.
        Assert.Equal(1.25f, bare.GetSetting<AmbientOcclusion>().intensity.value);
    }

    [Fact]
    public void CaptionsComeFromTheTableOfTheGamesLanguage()
    {
        var file = Path.Combine(AppContext.BaseDirectory, "lang", "German.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "Lighting = Beleuchtung\nShadow Distance = Schattendistanz\n");
        try
        {
            Application.systemLanguage = SystemLanguage.German;
            // 61 frames are just over a second at 1/60 s each, so at least one language check
            // falls between.
            Engine.Step(61);                                    // the language is looked at once a second
            var german = Titles(Load());
            Assert.Contains("— Beleuchtung —", german);
            Assert.Contains("GFX Schattendistanz", german);
            Assert.Contains("GFX Light Distance", german);      // not in the table
        }
        finally
        {
            // Runs even when an assertion fails, since the table file and the static language
            // outlive the test.
            File.Delete(file);
            Application.systemLanguage = SystemLanguage.English;
        }
        Engine.Reset();
        Engine.Step(61);
        var english = Titles(Load());
        Assert.Contains("— Lighting —", english);
    }

    /// <summary>
    /// Matches the stub's BepInEx/config/&lt;GUID&gt;.cfg, relative to the working directory.
    /// </summary>
    private static readonly string CfgPath = Path.Combine("BepInEx", "config", "solo.sologfx.cfg");
    private readonly StringWriter _log = new();

    /// <summary>The game's page, the plug-in loaded, frames until the rows have started.</summary>
    private static MenuPageSettingsPage Load(DataDirector.SettingType type = DataDirector.SettingType.Video)
    {
        var page = VideoPage.Build(type);
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Engine.Step(3);
        return page;
    }

    /// <summary>Clicks a row's button: slider 0 decrease, 1 increase; toggle 0 first option, 1 second.</summary>
    private static void Click(Component row, int button)
    {
        row.GetComponentsInChildren<MenuButton>(true)[button].button.onClick.Invoke();
        // One frame after the click, so Update, coroutines and LateUpdate run before the caller
        // asserts.
        Engine.Step();
    }

    /// <summary>
    /// Single fails when no row or more than one has the name, so doubled rows fail here too.
    /// </summary>
    private static MenuSlider Slider(MenuPageSettingsPage page, string title) =>
        page.GetComponentsInChildren<MenuSlider>(true).Single(s => s.elementName == "GFX " + title);

    private static MenuTwoOptions Toggle(MenuPageSettingsPage page, string title) =>
        page.GetComponentsInChildren<MenuTwoOptions>(true).Single(t => t.settingName == "GFX " + title);

    /// <summary>Headings, toggle rows and slider rows.</summary>
    private static (int, int, int) Counts(MenuPageSettingsPage page) =>
        (page.GetComponentsInChildren<TextMeshProUGUI>(true).Count(t => t.name == "SoloGFX Row"),
         page.GetComponentsInChildren<GfxToggleRow>(true).Length, page.GetComponentsInChildren<GfxSliderRow>(true).Length);

    private static string[] Titles(MenuPageSettingsPage page) =>
        page.GetComponentsInChildren<TextMeshProUGUI>(true).Select(t => t.text).ToArray();

    private static PostProcessProfile Volume()
    {
        var profile = new PostProcessProfile();
        new GameObject("Volume").AddComponent<PostProcessVolume>().profile = profile;
        return profile;
    }

    private static (float, ShadowResolution, int, int) Lighting() =>
        (QualitySettings.shadowDistance, QualitySettings.shadowResolution, QualitySettings.shadowCascades, QualitySettings.pixelLightCount);

    private static (int, AnisotropicFiltering, int, float) Quality() =>
        (QualitySettings.antiAliasing, QualitySettings.anisotropicFiltering, QualitySettings.globalTextureMipmapLimit, QualitySettings.lodBias);

    private static void WriteCfg(string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(CfgPath));
        File.WriteAllText(CfgPath, text);
    }

    /// <summary>
    /// Empty when nothing has been saved yet, so DoesNotContain holds before the first save.
    /// </summary>
    private static string ReadCfg() => File.Exists(CfgPath) ? File.ReadAllText(CfgPath) : "";
}
