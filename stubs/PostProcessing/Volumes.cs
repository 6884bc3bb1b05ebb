// Stand-in for the SRP Core volume framework (UnityEngine.Rendering: VolumeComponent, VolumeManager,
// VolumeParameter). There are no Volume objects in this build, so the manager's stack simply holds one
// instance of each component type, with its default values.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Parameters hold a value, clamped for ClampedFloatParameter; the one lazily made manager's
    /// stack hands out one default instance per component type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class VolumeComponentMenu : Attribute
    {
        public readonly string menu;

        public VolumeComponentMenu(string menu)
        {
            this.menu = menu;
        }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState;
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;

        public VolumeParameter(T value, bool overrideState = false)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

        public virtual T value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public static implicit operator T(VolumeParameter<T> prop)
        {
            return prop.m_Value;
        }
    }

    [Serializable]
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        private readonly float min;
        private readonly float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false)
            : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
            m_Value = Mathf.Clamp(value, min, max);
        }

        public override float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp(value, min, max); }
        }
    }

    [Serializable]
    public class Vector2Parameter : VolumeParameter<Vector2>
    {
        public Vector2Parameter(Vector2 value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class VolumeStack
    {
        private readonly Dictionary<Type, VolumeComponent> components = new Dictionary<Type, VolumeComponent>();

        public T GetComponent<T>() where T : VolumeComponent
        {
            // Creates the component on first request, unlike SRP Core, whose stack builds every
            // component type up front and only looks them up here.
            if (!components.TryGetValue(typeof(T), out VolumeComponent component) || component == null)
            {
                component = ScriptableObject.CreateInstance<T>();
                components[typeof(T)] = component;
            }
            return (T)component;
        }
    }

    public sealed class VolumeManager
    {
        private static VolumeManager s_Instance;

        public static VolumeManager instance
        {
            get { return s_Instance ?? (s_Instance = new VolumeManager()); }
        }

        public VolumeStack stack { get; } = new VolumeStack();

        // Blends the volumes that affect the trigger's position into the stack. No Volume objects exist here,
        // so the stack keeps its default values.
        public void Update(Transform trigger, LayerMask layerMask) { }
    }
}
