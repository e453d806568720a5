/*
 * Clicking destroys this button's grandparent object immediately, closing the dialog.
 */
using System;
using UnityEngine;

public class NoPlayerAvailableButton : MonoBehaviour
{
	private void OnClick()
	{
		UnityEngine.Object.DestroyImmediate(base.transform.parent.parent.gameObject);
	}
}
