using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SoloGFX;

/// <summary>The class that the loader creates: binds the config, patches the Video page and keeps the game in step.</summary>
[BepInPlugin(Guid, "SoloGFX", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    private const string Guid = "solo.sologfx";

    internal static ManualLogSource Log;
    internal static ConfigFile Cfg;
    internal static bool Ready;

    internal static ConfigEntry<bool> ShowInVideoMenu, RenderEnabled, RenderMatchScreen, AoEnabled, SsrEnabled, LightingEnabled, QualityEnabled;
    internal static ConfigEntry<float> Supersampling, RenderScale, AoIntensity, AoRadius, LightDistance, ShadowDistance, LodBias;
    internal static ConfigEntry<int> ShadowCascades, PixelLightCount, AntiAliasing, TextureMipLimit;
    internal static ConfigEntry<AmbientOcclusionQuality> AoQuality;
    internal static ConfigEntry<ScreenSpaceReflectionPreset> SsrPreset;
    internal static ConfigEntry<ShadowResolution> ShadowRes;
    internal static ConfigEntry<AnisotropicFiltering> Anisotropic;

    private void Awake()
    {
        Log = Logger;
        Cfg = Config;
        // SettingsRows saves after a short delay (MarkDirty, FlushIfDue), not on every step of a slider.
        Cfg.SaveOnConfigSet = false;

        // Sections and keys are the menu's headings and row titles; each default stands on a step of its slider.
        ShowInVideoMenu = Cfg.Bind("General", "Show In Video Menu", true);
        RenderEnabled = Cfg.Bind("Resolution", "Resolution Fix", true);
        RenderMatchScreen = Cfg.Bind("Resolution", "Native Resolution", true);
        Supersampling = Cfg.Bind("Resolution", "Supersampling", 1f);
        RenderScale = Cfg.Bind("Resolution", "Render Scale", 1.5f);
        AoEnabled = Cfg.Bind("Ambient Occlusion", "Ambient Occlusion", true);
        AoIntensity = Cfg.Bind("Ambient Occlusion", "AO Strength", 1f);
        AoRadius = Cfg.Bind("Ambient Occlusion", "AO Radius", 0.25f);
        AoQuality = Cfg.Bind("Ambient Occlusion", "AO Quality", AmbientOcclusionQuality.High);
        SsrEnabled = Cfg.Bind("Reflections", "Reflections", true);
        SsrPreset = Cfg.Bind("Reflections", "Reflection Quality", ScreenSpaceReflectionPreset.High);
        LightingEnabled = Cfg.Bind("Lighting", "Lighting Boost", true);
        LightDistance = Cfg.Bind("Lighting", "Light Distance", 100f);
        ShadowDistance = Cfg.Bind("Lighting", "Shadow Distance", 150f);
        ShadowRes = Cfg.Bind("Lighting", "Shadow Resolution", ShadowResolution.VeryHigh);
        ShadowCascades = Cfg.Bind("Lighting", "Shadow Cascades", 4);
        PixelLightCount = Cfg.Bind("Lighting", "Pixel Lights", 8);
        QualityEnabled = Cfg.Bind("Quality", "Quality Boost", true);
        AntiAliasing = Cfg.Bind("Quality", "Anti-Aliasing", 2);
        Anisotropic = Cfg.Bind("Quality", "Anisotropic Filter", AnisotropicFiltering.ForceEnable);
        TextureMipLimit = Cfg.Bind("Quality", "Texture Detail", 0);
        LodBias = Cfg.Bind("Quality", "Model Detail", 2f);

        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
        Ready = true;
        Log.LogInfo("[SoloGFX] Ready.");
    }

    /// <summary>
    /// Pushes the settings about once a second, so they reach the game at start, and what a newly loaded level brings,
    /// without the menu being opened.
    /// </summary>
    private void Update()
    {
        if (Time.unscaledTime < _nextPump) return;
        _nextPump = Time.unscaledTime + 1f;
        GfxApply.PumpNow();
        GfxApply.RefreshPostFx();
    }

    private float _nextPump;
}
