/*
 * Serializable pair linking a HUDPanel layer ID to its layer GameObject.
 */
using UnityEngine;
using System;

[Serializable]
public class PanelLayer
{
	public HUDPanel.Layer layerID;
    public GameObject layerObject;
}
