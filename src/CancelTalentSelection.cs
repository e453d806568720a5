/*
 * When clicked, calls Cancel on the first LeaderTalents found in the scene, if there is one.
 */
using System;
using UnityEngine;

public class CancelTalentSelection : MonoBehaviour
{
	private LeaderTalents talents;

	private void Awake()
	{
		this.talents = (LeaderTalents)UnityEngine.Object.FindObjectOfType(typeof(LeaderTalents));
	}

	private void OnClick()
	{
		if (this.talents)
		{
			this.talents.Cancel();
		}
	}
}
