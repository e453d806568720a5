// Stand-in for the Unity engine: Component, Behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        /// <summary>Engine hook: called after AddComponent attached this component.</summary>
        internal virtual void OnAddedToGameObject() { }

        /// <summary>Engine hook: the GameObject became active or inactive in the hierarchy.</summary>
        internal virtual void OnActivationChanged(bool active) { }

        /// <summary>Engine hook: this component was made by Instantiate from src (fields already copied).</summary>
        internal virtual void OnCloned(Component src) { }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject != null ? m_GameObject.m_Transform : null;

        public override string name
        {
            get => m_GameObject != null ? m_GameObject.name : base.name;
            set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; }
        }

        public string tag
        {
            get => m_GameObject != null ? m_GameObject.tag : "Untagged";
            set { if (m_GameObject != null) m_GameObject.tag = value; }
        }

        public bool CompareTag(string tag) => m_GameObject != null && m_GameObject.CompareTag(tag);

        public Component GetComponent(Type type) => m_GameObject?.GetComponent(type);
        public T GetComponent<T>() => m_GameObject != null ? m_GameObject.GetComponent<T>() : default(T);
        public Component GetComponent(string type) => m_GameObject?.GetComponent(type);
        public Component[] GetComponents(Type type) => m_GameObject != null ? m_GameObject.GetComponents(type) : new Component[0];
        public T[] GetComponents<T>() => m_GameObject != null ? m_GameObject.GetComponents<T>() : new T[0];
        public void GetComponents<T>(List<T> results) { if (m_GameObject != null) m_GameObject.GetComponents(results); else results.Clear(); }
        public void GetComponents(Type type, List<Component> results) { if (m_GameObject != null) m_GameObject.GetComponents(type, results); else results.Clear(); }
        public Component GetComponentInChildren(Type t) => m_GameObject?.GetComponentInChildren(t);
        public Component GetComponentInChildren(Type t, bool includeInactive) => m_GameObject?.GetComponentInChildren(t, includeInactive);
        public T GetComponentInChildren<T>() => m_GameObject != null ? m_GameObject.GetComponentInChildren<T>() : default(T);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject != null ? m_GameObject.GetComponentInChildren<T>(includeInactive) : default(T);
        public Component[] GetComponentsInChildren(Type t) => m_GameObject != null ? m_GameObject.GetComponentsInChildren(t) : new Component[0];
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) => m_GameObject != null ? m_GameObject.GetComponentsInChildren(t, includeInactive) : new Component[0];
        public T[] GetComponentsInChildren<T>() => m_GameObject != null ? m_GameObject.GetComponentsInChildren<T>() : new T[0];
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject != null ? m_GameObject.GetComponentsInChildren<T>(includeInactive) : new T[0];
        public void GetComponentsInChildren<T>(List<T> results) { if (m_GameObject != null) m_GameObject.GetComponentsInChildren(results); else results.Clear(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { if (m_GameObject != null) m_GameObject.GetComponentsInChildren(includeInactive, results); else results.Clear(); }
        public Component GetComponentInParent(Type t) => m_GameObject?.GetComponentInParent(t);
        public T GetComponentInParent<T>() => m_GameObject != null ? m_GameObject.GetComponentInParent<T>() : default(T);
        public Component[] GetComponentsInParent(Type t) => m_GameObject != null ? m_GameObject.GetComponentsInParent(t) : new Component[0];
        public Component[] GetComponentsInParent(Type t, bool includeInactive) => m_GameObject != null ? m_GameObject.GetComponentsInParent(t, includeInactive) : new Component[0];
        public T[] GetComponentsInParent<T>() => m_GameObject != null ? m_GameObject.GetComponentsInParent<T>() : new T[0];
        public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject != null ? m_GameObject.GetComponentsInParent<T>(includeInactive) : new T[0];

        public void SendMessage(string methodName) => m_GameObject?.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_GameObject?.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject?.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject?.SendMessage(methodName, options);
        public void BroadcastMessage(string methodName) => m_GameObject?.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => m_GameObject?.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => m_GameObject?.BroadcastMessage(methodName, parameter, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => m_GameObject?.BroadcastMessage(methodName, options);
        public void SendMessageUpwards(string methodName) => m_GameObject?.SendMessageUpwards(methodName);
        public void SendMessageUpwards(string methodName, object value) => m_GameObject?.SendMessageUpwards(methodName, value);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => m_GameObject?.SendMessageUpwards(methodName, value, options);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => m_GameObject?.SendMessageUpwards(methodName, options);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                OnEnabledChanged();
            }
        }

        internal virtual void OnEnabledChanged() { }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }
}
