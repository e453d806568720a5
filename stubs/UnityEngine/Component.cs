// Stand-in for the Unity engine: Component, Behaviour.
using System;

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

        public Component GetComponent(Type type) => m_GameObject?.GetComponent(type);
        public T GetComponent<T>() => m_GameObject != null ? m_GameObject.GetComponent<T>() : default(T);
        public T[] GetComponents<T>() => m_GameObject != null ? m_GameObject.GetComponents<T>() : new T[0];
        public Component GetComponentInChildren(Type t) => m_GameObject?.GetComponentInChildren(t);
        public T GetComponentInChildren<T>() => m_GameObject != null ? m_GameObject.GetComponentInChildren<T>() : default(T);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject != null ? m_GameObject.GetComponentInChildren<T>(includeInactive) : default(T);
        public T[] GetComponentsInChildren<T>() => m_GameObject != null ? m_GameObject.GetComponentsInChildren<T>() : new T[0];
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject != null ? m_GameObject.GetComponentsInChildren<T>(includeInactive) : new T[0];
        public T GetComponentInParent<T>() => m_GameObject != null ? m_GameObject.GetComponentInParent<T>() : default(T);

        public void SendMessage(string methodName) => m_GameObject?.SendMessage(methodName);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject?.SendMessage(methodName, options);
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
