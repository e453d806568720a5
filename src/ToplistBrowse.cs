using UnityEngine;

/// <summary>
/// The arrow row of a top list: a click shows the players above (up) or below (down) the ones
/// shown. Browsing costs rum, which the top list takes.
/// </summary>
public class ToplistBrowse : MonoBehaviour
{
	/// <summary>
	/// True on the up arrow, false on the down arrow.
	/// </summary>
	public bool up;
	public TopLists parentPanel;

	private void OnClick()
	{
		if (!parentPanel)
		{
			return;
		}
		if (up)
		{
			parentPanel.BrowseUpNearbyPlayers();
		}
		else
		{
			parentPanel.BrowseDownNearbyPlayers();
		}
	}
}
