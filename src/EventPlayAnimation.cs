/*
 * Plays the clip named Filename on the parent's Animation component, and does nothing if the
 * parent, component or name is missing.
 */
using System;
using UnityEngine;

public class EventPlayAnimation : ObjectEventBase
{
	public override void Do(UnityEngine.Object Param)
	{
		if (this.Parent == null)
		{
			return;
		}
		Animation component = this.Parent.GetComponent<Animation>();
		if (component)
		{
			if (!string.IsNullOrEmpty(this.Filename))
			{
				component.Play(this.Filename);
			}
		}
	}

	public string Filename;
}
