// Stand-in for Unity's post-processing stack (UnityEngine.Rendering.PostProcessing): volumes, their profiles, and the
// ambient-occlusion and screen-space-reflection effects with the parameters that SoloGFX sets.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing;

public sealed class PostProcessVolume : MonoBehaviour
{
    public PostProcessProfile profile;
}

public sealed class PostProcessProfile : Object
{
    public readonly List<PostProcessEffectSettings> settings = new();
    public T GetSetting<T>() where T : PostProcessEffectSettings => settings.OfType<T>().FirstOrDefault();

    public T AddSettings<T>() where T : PostProcessEffectSettings, new()
    {
        // A second effect of a type the profile already has is simply added here; the real
        // AddSettings throws InvalidOperationException.
        var effect = new T();
        settings.Add(effect);
        return effect;
    }
}

public abstract class PostProcessEffectSettings
{
    public readonly ParameterOverride<bool> enabled = new();
}

public sealed class AmbientOcclusion : PostProcessEffectSettings
{
    public readonly ParameterOverride<float> intensity = new(), radius = new();
    public readonly ParameterOverride<AmbientOcclusionQuality> quality = new();
}

public sealed class ScreenSpaceReflections : PostProcessEffectSettings
{
    public readonly ParameterOverride<ScreenSpaceReflectionPreset> preset = new();
}

public class ParameterOverride<T>
{
    public T value;
    public bool overrideState;

    public void Override(T x)
    {
        overrideState = true;
        value = x;
    }
}

public enum AmbientOcclusionQuality { Lowest, Low, Medium, High, Ultra }
public enum ScreenSpaceReflectionPreset { Lower, Low, Medium, High, Higher, Ultra, Overkill }
