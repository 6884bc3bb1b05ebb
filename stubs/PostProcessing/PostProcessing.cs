// Stand-in for Unity's Post Processing Stack v2 (UnityEngine.Rendering.PostProcessing): volumes, profiles and
// effect settings hold their values and can be read back; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent { BeforeTransparent = 0, BeforeStack = 1, AfterStack = 2 }

    public enum KernelSize { Small, Medium, Large, VeryLarge }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;
        public readonly PostProcessEvent eventType;
        public readonly string menuItem;
        public readonly bool allowInSceneView;

        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        {
            this.renderer = renderer;
            this.eventType = eventType;
            this.menuItem = menuItem;
            this.allowInSceneView = allowInSceneView;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class DisplayNameAttribute : Attribute
    {
        public readonly string displayName;

        public DisplayNameAttribute(string displayName)
        {
            this.displayName = displayName;
        }
    }

    public abstract class ParameterOverride
    {
        public bool overrideState;
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public static implicit operator T(ParameterOverride<T> prop)
        {
            return prop.value;
        }
    }

    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class ColorParameter : ParameterOverride<Color> { }
    [Serializable] public sealed class TextureParameter : ParameterOverride<Texture> { }
    [Serializable] public sealed class KernelSizeParameter : ParameterOverride<KernelSize> { }

    // Everything the renderer would get about the frame being drawn. Nothing is drawn here.
    public sealed class PostProcessRenderContext { }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { overrideState = true, value = false };

        // Sets overrideState on every parameter field of this effect.
        public void SetAllOverridesTo(bool state, bool excludeEnabled = true)
        {
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (!typeof(ParameterOverride).IsAssignableFrom(field.FieldType))
                    continue;
                var parameter = (ParameterOverride)field.GetValue(this);
                if (parameter == null || (excludeEnabled && parameter == enabled))
                    continue;
                parameter.overrideState = state;
            }
        }

        public virtual bool IsEnabledAndSupported(PostProcessRenderContext context)
        {
            return enabled.value;
        }
    }

    public abstract class PostProcessEffectRenderer<T> where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }

        public abstract void Render(PostProcessRenderContext context);
    }

    [Serializable]
    public sealed class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter { value = 10f };
        public FloatParameter aperture = new FloatParameter { value = 5.6f };
        public FloatParameter focalLength = new FloatParameter { value = 50f };
        public KernelSizeParameter kernelSize = new KernelSizeParameter { value = KernelSize.Medium };
    }

    /// <summary>
    /// These carry no parameters beyond enabled here; the package's effects have their own, such as
    /// Bloom's intensity and threshold.
    /// </summary>
    [Serializable] public sealed class AmbientOcclusion : PostProcessEffectSettings { }
    [Serializable] public sealed class Bloom : PostProcessEffectSettings { }
    [Serializable] public sealed class MotionBlur : PostProcessEffectSettings { }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            if (HasSettings(typeof(T)))
                throw new InvalidOperationException("Effect already exists in the stack");
            // The package also sets hide flags on the new effect so it stays out of the hierarchy
            // and inspector; none are set here.
            T effect = ScriptableObject.CreateInstance<T>();
            effect.name = typeof(T).Name;
            effect.enabled.value = true;
            settings.Add(effect);
            return effect;
        }

        public void RemoveSettings(Type type)
        {
            int index = settings.FindIndex(s => s != null && s.GetType() == type);
            if (index < 0)
                throw new InvalidOperationException("Effect doesn't exist in the profile");
            settings.RemoveAt(index);
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings setting in settings)
            {
                if (setting != null && setting.GetType() == typeof(T))
                {
                    outSetting = (T)setting;
                    return true;
                }
            }
            outSetting = null;
            return false;
        }

        private bool HasSettings(Type type)
        {
            return settings.Exists(s => s != null && s.GetType() == type);
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal;
        public float priority;
        public float weight = 1f;

        private PostProcessProfile ownProfile;

        // The volume's own copy of sharedProfile, made on first use (as in the real package).
        public PostProcessProfile profile
        {
            get
            {
                if (ownProfile == null)
                {
                    ownProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null)
                        foreach (PostProcessEffectSettings setting in sharedProfile.settings)
                            ownProfile.settings.Add(Object.Instantiate(setting));
                }
                return ownProfile;
            }
            set { ownProfile = value; }
        }

        internal bool HasInstantiatedProfile()
        {
            return ownProfile != null;
        }
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing
        {
            None,
            FastApproximateAntialiasing,
            SubpixelMorphologicalAntialiasing,
            TemporalAntialiasing
        }

        public Antialiasing antialiasingMode = Antialiasing.None;
    }

    public sealed class PostProcessManager
    {
        private static PostProcessManager s_Instance;

        public static PostProcessManager instance
        {
            get { return s_Instance ?? (s_Instance = new PostProcessManager()); }
        }

        // Makes a global volume on a new object in the given layer, holding the given effects.
        public PostProcessVolume QuickVolume(int layer, float priority, params PostProcessEffectSettings[] settings)
        {
            var gameObject = new GameObject("Quick Volume");
            gameObject.layer = layer;
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            PostProcessVolume volume = gameObject.AddComponent<PostProcessVolume>();
            volume.priority = priority;
            volume.isGlobal = true;
            PostProcessProfile profile = volume.profile;
            // Effects are added as given, so two of one type or a null entry are kept; the package
            // adds each through AddSettings, which throws on a second effect of one type.
            foreach (PostProcessEffectSettings setting in settings)
                profile.settings.Add(setting);
            return volume;
        }
    }

    public static class RuntimeUtilities
    {
        public static void DestroyVolume(PostProcessVolume volume, bool destroyProfile, bool destroyGameObject = false)
        {
            if (volume == null)
                return;
            if (destroyProfile)
                Object.Destroy(volume.HasInstantiatedProfile() ? volume.profile : volume.sharedProfile);
            GameObject gameObject = volume.gameObject;
            Object.Destroy(volume);
            if (destroyGameObject)
                Object.Destroy(gameObject);
        }
    }
}
