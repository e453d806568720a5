// Stands in for NGUI's EventDelegate: a handler held in a list (UIButton.onClick, UIInput.onChange,
// UITweener.onFinished ...), given either as a delegate or as a target script and method name
// with parameters. Two EventDelegates are equal when they call the same method on the same target.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback ();

	/// <summary>An argument for a method called by name.</summary>
	[System.Serializable]
	public class Parameter
	{
		public object value;
	}

	const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[SerializeField] Parameter[] mParameters;

	public bool oneShot = false;

	Callback mCachedCallback;
	MethodInfo mMethod;

	public EventDelegate () { }
	public EventDelegate (Callback call) { Set(call); }
	public EventDelegate (MonoBehaviour target, string methodName) { Set(target, methodName); }

	/// <summary>Arguments of a method called by name, one per parameter it declares.</summary>
	public Parameter[] parameters { get { return mParameters; } }

	public bool isValid
	{
		get { return mCachedCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); }
	}

	void Set (Callback call)
	{
		mCachedCallback = call;
		mTarget = (call != null) ? call.Target as MonoBehaviour : null;
		mMethodName = (call != null) ? call.Method.Name : null;
		mMethod = (call != null) ? call.Method : null;
		mParameters = new Parameter[0];
	}

	void Set (MonoBehaviour target, string methodName)
	{
		mCachedCallback = null;
		mTarget = target;
		mMethodName = methodName;
		mMethod = FindMethod(target, methodName);
		ParameterInfo[] info = (mMethod != null) ? mMethod.GetParameters() : new ParameterInfo[0];
		mParameters = new Parameter[info.Length];
		for (int i = 0; i < info.Length; ++i) mParameters[i] = new Parameter();
		if (mMethod == null && target != null)
			Debug.LogError("Could not find method '" + methodName + "' on " + target.GetType());
	}

	/// <summary>The void method of the name on target's class (or a base class), or null.</summary>
	static MethodInfo FindMethod (MonoBehaviour target, string methodName)
	{
		for (System.Type t = (target != null) ? target.GetType() : null; t != null; t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
				if (m.Name == methodName && m.ReturnType == typeof(void))
					return m;
		return null;
	}

	/// <summary>Calls the handler; false when there is nothing to call. A copy (an instantiated
	/// object's) finds its method again by name, as a deserialized one does.</summary>
	public bool Execute ()
	{
		if (mCachedCallback != null)
		{
			mCachedCallback();
			return true;
		}
		if (mMethod == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
		{
			// A serialized handler (a prefab's or scene's target and method name) finds its method on the first call.
			Parameter[] kept = mParameters;
			Set(mTarget, mMethodName);
			if (kept != null && kept.Length == mParameters.Length) mParameters = kept;
		}
		if (mMethod == null || mTarget == null) return false;
		object[] args = null;
		if (mParameters.Length > 0)
		{
			args = new object[mParameters.Length];
			for (int i = 0; i < mParameters.Length; ++i) args[i] = mParameters[i].value;
		}
		mMethod.Invoke(mMethod.IsStatic ? null : mTarget, BindingFlags.DoNotWrapExceptions, null, args, null);
		return true;
	}

	public override bool Equals (object obj)
	{
		if (obj == null) return !isValid;
		if (obj is Callback)
		{
			Callback callback = obj as Callback;
			if (callback.Equals(mCachedCallback)) return true;
			MonoBehaviour mb = callback.Target as MonoBehaviour;
			return (mTarget == mb && string.Equals(mMethodName, callback.Method.Name));
		}
		if (obj is EventDelegate)
		{
			EventDelegate del = obj as EventDelegate;
			if (mCachedCallback != null && del.mCachedCallback != null) return mCachedCallback.Equals(del.mCachedCallback);
			return (mTarget == del.mTarget && string.Equals(mMethodName, del.mMethodName));
		}
		return false;
	}

	public override int GetHashCode () { return (mMethodName != null) ? mMethodName.GetHashCode() : 0; }

	/// <summary>Calls every handler of the list; one-shot handlers are removed after their call.</summary>
	static public void Execute (List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Execute();
				if (i >= list.Count) break;
				if (list[i] != del) continue;
				if (del.oneShot)
				{
					list.RemoveAt(i);
					continue;
				}
			}
			++i;
		}
	}

	static public bool IsValid (List<EventDelegate> list)
	{
		if (list != null)
			for (int i = 0, imax = list.Count; i < imax; ++i)
				if (list[i] != null && list[i].isValid) return true;
		return false;
	}

	/// <summary>Replaces the list's handlers with this one.</summary>
	static public EventDelegate Set (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	static public EventDelegate Add (List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	/// <summary>Adds the handler unless the list holds it already; returns the list's entry.</summary>
	static public EventDelegate Add (List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.Equals(callback)) return del;
		}
		EventDelegate ed = new EventDelegate(callback);
		ed.oneShot = oneShot;
		list.Add(ed);
		return ed;
	}

	static public void Add (List<EventDelegate> list, EventDelegate ev) { Add(list, ev, ev.oneShot); }

	static public void Add (List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null) return;
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.Equals(ev)) return;
		}
		ev.oneShot = oneShot;
		list.Add(ev);
	}

	static public bool Remove (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
