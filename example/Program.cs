// The host's part: the game's Video page and camera, the plug-in loaded as BepInEx loads it, frames until the rows
// are in; then each row as the page shows it, and the game's graphics values.
using System;
using System.Linq;
using SoloGFX;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

// Sets up a camera that renders into a 960x540 texture, a post-process volume and the Video page,
// then adds the plug-in. After three engine steps it prints the plug-in's rows from top to bottom,
// then the texture size and graphics values that GfxApply may have changed.
var camera = new GameObject("Main Camera").AddComponent<Camera>();
// GfxApply.Resolution records this size as the game's own, and resizes this same texture object
// when the Resolution Fix is on.
camera.targetTexture = new RenderTexture(960, 540, 24);
camera.targetTexture.Create();
// The profile starts with no ambient occlusion or reflections; RefreshPostFx adds both.
var profile = new PostProcessProfile();
new GameObject("Post-process Volume").AddComponent<PostProcessVolume>().profile = profile;
var page = VideoPage.Build();

new GameObject("BepInEx_Manager").AddComponent<Plugin>();
Engine.Step(3);

// Only rows named "SoloGFX Row" are listed, so the stub's Brightness and V-Sync rows are skipped.
// A higher y comes first, matching top-to-bottom order.
foreach (var row in page.GetComponentsInChildren<Transform>(true).Where(t => t.name == "SoloGFX Row").OrderByDescending(t => t.localPosition.y))
{
    var title = row.GetComponentsInChildren<TextMeshProUGUI>(true)[0].text;
    var slider = row.GetComponent<MenuSlider>();
    var toggle = row.GetComponent<MenuTwoOptions>();
    // A row that is neither a slider nor a toggle, such as a heading, prints its title alone.
    Console.WriteLine(slider != null ? $"  {title,-26} < {slider.segmentText.text} >"
        : toggle != null ? $"  {title,-26} {(toggle.startSettingFetch ? "[ON] OFF" : "ON [OFF]")}"
        : title);
}

var ao = profile.GetSetting<AmbientOcclusion>();
Console.WriteLine($"render texture {camera.targetTexture.width}x{camera.targetTexture.height}");
Console.WriteLine($"shadows {QualitySettings.shadowDistance}m {QualitySettings.shadowResolution}, {QualitySettings.shadowCascades} cascades, {QualitySettings.pixelLightCount} pixel lights");
Console.WriteLine($"anti-aliasing {QualitySettings.antiAliasing}x, anisotropic {QualitySettings.anisotropicFiltering}, mip limit {QualitySettings.globalTextureMipmapLimit}, LOD bias {QualitySettings.lodBias}");
Console.WriteLine($"ambient occlusion {ao.enabled.value} {ao.intensity.value} {ao.radius.value}m {ao.quality.value}; reflections {profile.GetSetting<ScreenSpaceReflections>().preset.value}");
