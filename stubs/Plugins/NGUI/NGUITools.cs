// Stands in for NGUI's NGUITools: helpers for activating, adding, finding and destroying objects of
// the UI hierarchy, and for playing interface sounds (the engine stand-in plays nothing).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class NGUITools
{
	/// <summary>Volume of the interface sounds.</summary>
	static public float soundVolume = 1f;

	/// <summary>
	/// Plays the clip once through the audio listener's audio source (added when missing) and
	/// returns that source; null when there is no clip, no listener, or the volume is too low.
	/// </summary>
	static public AudioSource PlaySound (AudioClip clip) { return PlaySound(clip, 1f, 1f); }

	static public AudioSource PlaySound (AudioClip clip, float volume, float pitch)
	{
		volume *= soundVolume;
		if (clip == null || volume <= 0.01f) return null;
		AudioListener listener = Object.FindObjectOfType<AudioListener>();
		if (listener == null || !listener.enabled || !listener.gameObject.activeInHierarchy) return null;
		AudioSource source = listener.GetComponent<AudioSource>();
		if (source == null) source = listener.gameObject.AddComponent<AudioSource>();
		source.pitch = pitch;
		source.PlayOneShot(clip, volume);
		return source;
	}

	/// <summary>A clone of prefab made a child of parent, with a reset local transform and the parent's layer.</summary>
	static public GameObject AddChild (GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		Attach(parent, go);
		return go;
	}

	static void Attach (GameObject parent, GameObject go)
	{
		if (go == null || parent == null) return;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	/// <summary>Destroys the object (a transform's whole object), taking it out of its parent first.</summary>
	static public void Destroy (Object obj)
	{
		if (!obj) return;
		if (obj is Transform) obj = (obj as Transform).gameObject;
		if (obj is GameObject) (obj as GameObject).transform.parent = null;
		Object.Destroy(obj);
	}

	/// <summary>The first T on go or one of its parents.</summary>
	static public T FindInParents<T> (GameObject go) where T : Component
	{
		if (go == null) return null;
		T comp = go.GetComponent<T>();
		for (Transform t = go.transform.parent; t != null && comp == null; t = t.parent)
			comp = t.gameObject.GetComponent<T>();
		return comp;
	}

	static public T FindInParents<T> (Transform trans) where T : Component
	{
		return (trans != null) ? FindInParents<T>(trans.gameObject) : null;
	}

	/// <summary>
	/// Activates or deactivates the object. Activating it also activates its children when all of
	/// them are inactive, and so on down (NGUI's compatibility mode, the default).
	/// </summary>
	static public void SetActive (GameObject go, bool state) { SetActive(go, state, true); }

	static public void SetActive (GameObject go, bool state, bool compatibilityMode)
	{
		if (!go) return;
		if (state) Activate(go.transform, compatibilityMode);
		else go.SetActive(false);
	}

	static void Activate (Transform t, bool compatibilityMode)
	{
		t.gameObject.SetActive(true);
		if (!compatibilityMode) return;
		for (int i = 0, imax = t.childCount; i < imax; ++i)
			if (t.GetChild(i).gameObject.activeSelf) return;
		for (int i = 0, imax = t.childCount; i < imax; ++i)
			Activate(t.GetChild(i), true);
	}

	/// <summary>Activates or deactivates every child of go.</summary>
	static public void SetActiveChildren (GameObject go, bool state)
	{
		Transform t = go.transform;
		for (int i = 0, imax = t.childCount; i < imax; ++i)
		{
			Transform child = t.GetChild(i);
			if (state) Activate(child, true);
			else child.gameObject.SetActive(false);
		}
	}

	static public void SetActiveSelf (GameObject go, bool state) { go.SetActive(state); }

	static public bool GetActive (GameObject go) { return go && go.activeInHierarchy; }

	/// <summary>True when the script is enabled and its object active.</summary>
	static public bool GetActive (this Behaviour mb) { return mb && mb.enabled && mb.gameObject.activeInHierarchy; }

	/// <summary>Widgets under an object that moved to another parent take their anchors again.</summary>
	static public void MarkParentAsChanged (GameObject go)
	{
		UIRect[] rects = go.GetComponentsInChildren<UIRect>();
		for (int i = 0; i < rects.Length; ++i) rects[i].UpdateAnchors();
	}

	/// <summary>
	/// Renumbers the depths of the active widgets under go to 0, 1, 2 ... in their order, widgets
	/// that shared a depth keeping a shared one; returns the number of depths used.
	/// </summary>
	static public int NormalizeWidgetDepths (GameObject go)
	{
		// a stable sort: widgets of equal depth keep their hierarchy order
		List<UIWidget> list = go.GetComponentsInChildren<UIWidget>().OrderBy(w => w.depth).ToList();
		if (list.Count == 0) return 0;
		int start = 0;
		int current = list[0].depth;
		for (int i = 0; i < list.Count; ++i)
		{
			UIWidget w = list[i];
			if (w.depth == current) w.depth = start;
			else
			{
				current = w.depth;
				w.depth = ++start;
			}
		}
		return start + 1;
	}
}
