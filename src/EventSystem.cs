/*
 * Keeps a list of event components, each on its own child GameObject, and fires them at a target
 * on demand. AddEvent and RemoveAction edit the list; Trigger stores the target in eventTarget and
 * starts one coroutine chosen by behaviour, which reads FireTime as a delay or, in Continuous
 * mode, as a duration it counts down.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Easy to use event system for creating various behaviours in game objects.
/// Behaviours are created and destroyed dynamically, as well as fully customisable.
/// </summary>
public class EventSystem : MonoBehaviour
{
	/// <summary>
	/// Does the event happens once, continuously or repeatedly (looped)
	/// </summary>
	public enum EventTriggerBehaviour { Once, Continuous, Looped }
	public List<ObjectEventBase> EventList;
	public EventTriggerBehaviour behaviour;
	public int FrameRate = 30;
	public bool bShowCountdown = true;
	public float FireTime;
	public string[] sEvents = new string[]{"EventSpawnParticle", "EventSpawnSound", "EventActivateTrap", "EventPlayAnimation"};
	
	/// <summary>
	/// Index a picks both the child's name from sEvents and the event type to add; each case
	/// parents the child under this object and sets its Parent before listing it.
	/// </summary>
	public void AddEvent(int a)
	{
		var NewGO = new GameObject(sEvents[a]);
		switch(a)
		{
		default:break;
		case 0:
			NewGO.transform.parent = transform;
			var spe = NewGO.AddComponent<EventSpawnParticle>();
			spe.Parent = this.gameObject;
			EventList.Add(spe);
			break;
		case 1:
			NewGO.transform.parent = transform;
			var sse = NewGO.AddComponent<EventSpawnSound>();
			sse.Parent = this.gameObject;
			EventList.Add(sse);
			break;
		case 2:
			NewGO.transform.parent = transform;
			var ate = NewGO.AddComponent<EventActivateTrap>();
			ate.Parent = this.gameObject;
			EventList.Add(ate);
			break;
		case 3:
			NewGO.transform.parent = transform;
			var pae = NewGO.AddComponent<EventPlayAnimation>();
			pae.Parent = this.gameObject;
			EventList.Add(pae);
			break;
		}
	}
	
	public ObjectEventBase GetEvent(int a = 0)
	{
		return EventList[a];
	}
	
	public void RemoveAction(ObjectEventBase a)
	{
		// An instance not in the list removes every entry of the same runtime type instead; i--
		// stops the loop skipping the entry shifted into slot i.
		if (EventList.Contains(a))
			EventList.Remove(a);
		else
			for (int i = 0; i < EventList.Count; i++)
				if (a.GetType() == EventList[i].GetType())
				{
					EventList.RemoveAt(i);
					i--;
				}
	}
	
	private Object eventTarget;
	
	/// <summary>
	/// Start up the event
	/// </summary>
	public void Trigger(Object a)
	{
		this.eventTarget = a;
		switch(behaviour)
		{
		default:StartCoroutine(StartEvent());break;
		case EventTriggerBehaviour.Once:StartCoroutine(StartEvent());break;
		case EventTriggerBehaviour.Continuous:StartCoroutine(ContinuousTrigger());break;
		case EventTriggerBehaviour.Looped:StartCoroutine(LoopTrigger());break;
		}
	}	
		
	private IEnumerator<object> StartEvent()
	{
		// One countdown appears per EventActivateTrap entry, 4.5 units above this object.
		if (bShowCountdown)
			foreach(var act in EventList)
			{
				if (act.GetType() == typeof(EventActivateTrap))
				{
					var g = new GameObject("GUICountdown");
					var t = g.AddComponent<GUICountDown>();
					t.StartCountdown(this.FireTime, this.transform.position + Vector3.up * 4.5f, 0.1f);
				}
			}
		yield return Yielders.Get(this.FireTime);
		foreach(var act in EventList)
		{
			// Execute actions
			act.Do(this.eventTarget);
		}
	}
	
	private IEnumerator<object> ContinuousTrigger()
	{
		// Seconds per tick: at FrameRate 30, c is about 0.033, so a FireTime of 1 runs roughly 30
		// ticks.
		var c = 1f / this.FrameRate;
		var y = Yielders.Get(c);
		while(this.FireTime > 0)
		{
			foreach(var act in EventList)
			{
				act.Do(this.eventTarget);
			}
			// FireTime itself is consumed, so a later Continuous trigger starts from what remains.
			this.FireTime -= c;
			yield return y;
		}
	}
	
	private IEnumerator<object> LoopTrigger()
	{
		yield return Yielders.Get(this.FireTime);
		foreach(var act in EventList)
		{
			act.Do(this.eventTarget);
		}
		// Each pass starts a fresh coroutine after firing, so looping has no exit.
		StartCoroutine(this.LoopTrigger());
	}
}
