// Stand-in for UnityEngine.ScriptableObject: CreateInstance runs Awake then OnEnable; Destroy runs OnDisable/OnDestroy.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool soEnabled;

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type)) { Debug.LogError("Instance of " + type.Name + " couldn't be created."); return null; }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.AfterClone("");
            return so;
        }
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in SafeTypes(asm)) if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
            return null;
        }
        static Type[] SafeTypes(System.Reflection.Assembly a)
        {
            try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); }
        }

        internal void AfterClone(string newName)
        {
            name = newName;
            SerializedFields.InitFields(this);
            Engine.scriptableObjects.Add(this);
            Engine.CallMessage(this, "Awake", null);
            if (destroyed) return;
            soEnabled = true;
            Engine.CallMessage(this, "OnEnable", null);
        }

        internal void DestroySO()
        {
            if (soEnabled) { soEnabled = false; Engine.CallMessage(this, "OnDisable", null); }
            Engine.CallMessage(this, "OnDestroy", null);
            destroyed = true;
            Engine.scriptableObjects.Remove(this);
        }
    }
}
