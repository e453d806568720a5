/*
 * Plays the sound named Filename with the DontInterrupt setting, provided an AudioManager exists.
 */
using System;
using UnityEngine;

public class EventSpawnSound : ObjectEventBase
{
	public override void Do(UnityEngine.Object Param)
	{
		if (AudioManager.sharedInstance && !string.IsNullOrEmpty(this.Filename))
		{
			AudioManager.sharedInstance.PlaySound(this.Filename, SoundInterruptType.DontInterrupt, false);
		}
	}

	public string Filename;
}
