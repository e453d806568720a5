// Stand-in for the Unity engine (UnityEngine.MonoBehaviour): script base class. The engine calls
// its message methods (Awake, OnEnable, Start, Update, ...) found by reflection, as Unity does.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // lifecycle state, driven by Engine
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_StartQueued;
        internal bool m_Live;          // OnEnable was called and OnDisable not yet
        internal bool m_Registered;
        internal MessageTable m_Messages;

        internal override void OnEnabledChanged()
        {
            Engine.OnBehaviourEnabledChanged(this);
        }

        // ---- coroutines ----------------------------------------------------------------------

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            if (string.IsNullOrEmpty(methodName)) throw new NullReferenceException("methodName is null or empty");
            IEnumerator routine = Messages.InvokeForEnumerator(this, methodName, value);
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) { if (routine != null) Coroutines.Stop(this, routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(this, routine); }
        public void StopCoroutine(string methodName) { if (methodName != null) Coroutines.Stop(this, methodName); }
        public void StopAllCoroutines() => Coroutines.StopAll(this);

        // ---- invoke --------------------------------------------------------------------------

        public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time);

        public void CancelInvoke() => Invokes.Cancel(this, null);
        public void CancelInvoke(string methodName) => Invokes.Cancel(this, methodName);
    }
}
