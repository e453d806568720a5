/*
 * Holds a grid and the per-row skull and rank labels of a rewards list; closing destroys the
 * dialog object.
 */
using UnityEngine;

public class LeagueSkullRewardsDialog : MonoBehaviour
{
	public UIGrid grid;
	public Container[] containers;

	public void CloseClicked()
	{
		Destroy(this.gameObject);
	}

	[System.Serializable]
	public class Container
	{
		public GameObject gameObject;
		public UILabel skulls;
		public UILabel rank;
	}
}
