/*
 * Clicking asks the parent's MapMenu, when present, to open this button's map type.
 */
using UnityEngine;

public class MapMenuButton : MonoBehaviour
{
	public MAP_TYPE type;

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnClick()
	{
		MapMenu map = base.transform.parent.GetComponent<MapMenu>();
		if (map != null)
		{
			map.LoadMap(this.type);
		}
	}
}
