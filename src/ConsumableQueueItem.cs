/*
 * Pairs a queued powerup with its completion time, defaulting to LAST_ITEM and DateTime.MaxValue.
 */
using UnityEngine;
using System;

public class ConsumableQueueItem
{
	public PowerupType Type = PowerupType.LAST_ITEM;
	public DateTime CompletedTime = DateTime.MaxValue;
}
