/*
 * Serializable pair linking a GameObject resource to a PanelContainer container ID.
 */
using UnityEngine;
using System;

[Serializable]
public class NewPanelContainer
{
    public GameObject resource;
    public PanelContainer.ContainerID ID;
}
