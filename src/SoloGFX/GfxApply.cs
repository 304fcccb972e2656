using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace SoloGFX;

/// <summary>Pushes the settings to the game; a boost that is off gives the game its own values back.</summary>
internal static class GfxApply
{
    /// <summary>Applies the Resolution Fix, the Lighting Boost and the Quality Boost.</summary>
    internal static void PumpNow()
    {
        Resolution();
        Lighting();
        Quality();
    }

    /// <summary>Sets ambient occlusion and reflections on every volume's profile, adding the effects it lacks.</summary>
    internal static void RefreshPostFx()
    {
        foreach (var volume in Object.FindObjectsOfType<PostProcessVolume>())
        {
            var profile = volume.profile;
            if (profile == null) continue;
            var ao = profile.GetSetting<AmbientOcclusion>() ?? profile.AddSettings<AmbientOcclusion>();
            ao.enabled.Override(Plugin.AoEnabled.Value);
            ao.intensity.Override(Plugin.AoIntensity.Value);
            ao.radius.Override(Plugin.AoRadius.Value);
            ao.quality.Override(Plugin.AoQuality.Value);
            var ssr = profile.GetSetting<ScreenSpaceReflections>() ?? profile.AddSettings<ScreenSpaceReflections>();
            ssr.enabled.Override(Plugin.SsrEnabled.Value);
            ssr.preset.Override(Plugin.SsrPreset.Value);
        }
    }

    private static void Resolution()
    {
        var cam = Camera.main;
        var rt = cam != null ? cam.targetTexture : null;
        if (rt == null) return;
        // A texture not seen before is the game's choice; its size is what comes back when the fix is off.
        if (rt != _texture) { _texture = rt; _gameWidth = rt.width; _gameHeight = rt.height; }

        int w = _gameWidth, h = _gameHeight;
        if (Plugin.RenderEnabled.Value)
        {
            float scale = Plugin.Supersampling.Value;
            if (Plugin.RenderMatchScreen.Value) { w = Screen.width; h = Screen.height; }
            else scale *= Plugin.RenderScale.Value;
            w = Mathf.RoundToInt(w * scale);
            h = Mathf.RoundToInt(h * scale);
        }
        if (rt.width == w && rt.height == h) return;
        // Resized in place, so whatever shows the texture keeps working.
        rt.Release();
        rt.width = w;
        rt.height = h;
        rt.Create();
    }

    private static void Lighting()
    {
        if (Plugin.LightingEnabled.Value)
        {
            _gameLighting ??= (QualitySettings.shadowDistance, QualitySettings.shadowResolution, QualitySettings.shadowCascades, QualitySettings.pixelLightCount);
            QualitySettings.shadowDistance = Plugin.ShadowDistance.Value;
            QualitySettings.shadowResolution = Plugin.ShadowRes.Value;
            QualitySettings.shadowCascades = Plugin.ShadowCascades.Value;
            QualitySettings.pixelLightCount = Plugin.PixelLightCount.Value;
            CullLights();
        }
        else if (_gameLighting is { } game)
        {
            (QualitySettings.shadowDistance, QualitySettings.shadowResolution, QualitySettings.shadowCascades, QualitySettings.pixelLightCount) = game;
            _gameLighting = null;
            foreach (var light in _culled) if (light != null) light.enabled = true;
            _culled.Clear();
        }
    }

    /// <summary>Switches off each light beyond Light Distance from the main camera, and on again those it switched off once within.</summary>
    private static void CullLights()
    {
        var cam = Camera.main;
        if (cam == null) return;
        foreach (var light in Object.FindObjectsOfType<Light>())
        {
            bool far = Vector3.Distance(light.transform.position, cam.transform.position) > Plugin.LightDistance.Value;
            if (far && light.enabled) { light.enabled = false; _culled.Add(light); }
            else if (!far && _culled.Remove(light)) light.enabled = true;
        }
    }

    private static void Quality()
    {
        if (Plugin.QualityEnabled.Value)
        {
            _gameQuality ??= (QualitySettings.antiAliasing, QualitySettings.anisotropicFiltering, QualitySettings.globalTextureMipmapLimit, QualitySettings.lodBias);
            QualitySettings.antiAliasing = Plugin.AntiAliasing.Value;
            QualitySettings.anisotropicFiltering = Plugin.Anisotropic.Value;
            QualitySettings.globalTextureMipmapLimit = Plugin.TextureMipLimit.Value;
            QualitySettings.lodBias = Plugin.LodBias.Value;
        }
        else if (_gameQuality is { } game)
        {
            (QualitySettings.antiAliasing, QualitySettings.anisotropicFiltering, QualitySettings.globalTextureMipmapLimit, QualitySettings.lodBias) = game;
            _gameQuality = null;
        }
    }

    private static RenderTexture _texture;
    private static int _gameWidth, _gameHeight;
    private static (float, ShadowResolution, int, int)? _gameLighting;
    private static (int, AnisotropicFiltering, int, float)? _gameQuality;
    private static readonly HashSet<Light> _culled = new();
}
