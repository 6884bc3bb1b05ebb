// Stand-in for the Unity engine core (UnityEngine.Component / Behaviour / MonoBehaviour): component access,
// enabled with OnEnable/OnDisable, coroutines, Invoke/InvokeRepeating. The frame loop lives in Engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectField;

        /// <summary>
        /// In this stub, a component that has been destroyed still returns its GameObject here, and
        /// its Transform through the property below, because destruction only removes the component
        /// from the object's list and leaves gameObjectField set. Unity instead throws
        /// MissingReferenceException when either is read after destruction.
        /// </summary>
        public GameObject gameObject { get { return gameObjectField; } }
        public Transform transform { get { return gameObjectField?.transform; } }
        public string tag { get { return gameObjectField.tag; } set { gameObjectField.tag = value; } }
        public bool CompareTag(string tag) { return gameObjectField.CompareTag(tag); }

        public T GetComponent<T>() { return gameObjectField.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObjectField.GetComponent(type); }
        public Component GetComponent(string type) { return gameObjectField.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return gameObjectField.TryGetComponent(out component); }
        public bool TryGetComponent(Type type, out Component component) { return gameObjectField.TryGetComponent(type, out component); }
        public T[] GetComponents<T>() { return gameObjectField.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { gameObjectField.GetComponents(results); }
        public Component[] GetComponents(Type type) { return gameObjectField.GetComponents(type); }
        public T GetComponentInChildren<T>() { return gameObjectField.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectField.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type t) { return gameObjectField.GetComponentInChildren(t); }
        public Component GetComponentInChildren(Type t, bool includeInactive) { return gameObjectField.GetComponentInChildren(t, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObjectField.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectField.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results) { gameObjectField.GetComponentsInChildren(results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { gameObjectField.GetComponentsInChildren(includeInactive, results); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) { return gameObjectField.GetComponentsInChildren(t, includeInactive); }
        public T GetComponentInParent<T>() { return gameObjectField.GetComponentInParent<T>(); }
        public T GetComponentInParent<T>(bool includeInactive) { return gameObjectField.GetComponentInParent<T>(includeInactive); }
        public Component GetComponentInParent(Type t) { return gameObjectField.GetComponentInParent(t); }
        public T[] GetComponentsInParent<T>() { return gameObjectField.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return gameObjectField.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName) { gameObjectField.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { gameObjectField.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { gameObjectField.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObjectField.SendMessage(methodName, value, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObjectField.SendMessageUpwards(methodName, value, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObjectField.BroadcastMessage(methodName, parameter, options); }

        // lifecycle state, kept by Engine
        internal bool awakeCalled, enableCalled, startCalled, registered;

        internal void DestroyComponent()
        {
            if (destroyed) return;
            SendDestroyMessages();
            MarkDestroyed();
        }
        // A destroyed tree sends the messages of all its components before marking any destroyed.
        internal void SendDestroyMessages()
        {
            if (enableCalled) Engine.Disable(this);
            if (awakeCalled) Engine.CallMessage(this, "OnDestroy");
            if (this is MonoBehaviour mb) Engine.StopAll(mb);
        }
        internal void MarkDestroyed()
        {
            destroyed = true;
            gameObjectField?.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool enabledField = true;
        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (destroyed || gameObjectField == null || !gameObjectField.activeInHierarchy) return;
                if (value) Engine.Activate(this); else if (enableCalled) Engine.Disable(this);
            }
        }
        public bool isActiveAndEnabled { get { return enabledField && !destroyed && gameObjectField != null && gameObjectField.activeInHierarchy && awakeCalled; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (destroyed) return null;
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine, null);
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMessage(GetType(), methodName, value);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            if (!gameObject.activeInHierarchy) return StartCoroutine(e);
            return Engine.StartCoroutine(this, e, methodName);
        }
        public void StopCoroutine(Coroutine routine) { Engine.StopCoroutine(this, routine, null, null); }
        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutine(this, null, routine, null); }
        public void StopCoroutine(string methodName) { Engine.StopCoroutine(this, null, null, methodName); }
        public void StopAllCoroutines() { Engine.StopAll(this); }

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Engine.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
        public bool IsInvoking() { return Engine.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }
    }
}
