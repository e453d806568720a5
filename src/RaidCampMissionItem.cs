/*
 * Holds references to one raid mission row's widgets and switches the row between its enabled and
 * disabled look.
 */
using UnityEngine;

public class RaidCampMissionItem : MonoBehaviour
{
	public StartRaidCampMission buttonScript;

	public string missionId;

	public UISprite bgLeft;

	public UISprite bgRight;

	public UISprite awardSprite;

	public UISprite skullIcon;

	public UILabel durationLabel;

	public UILabel nameLabel;

	public UILabel goldLabel;

	public UILabel rumLabel;

	public UILabel skullLabel;

	public GameObject queueBar;

	public RaidCamp parentPanel;

	/// <summary>
	/// Passes the state on to the button and swaps both background halves between their normal and
	/// '_disabled' sprite names.
	/// </summary>
	public void SetEnabled(bool state)
	{
		if (this.buttonScript)
		{
			this.buttonScript.SetEnabled(state);
		}
		if (this.bgLeft)
		{
			this.bgLeft.spriteName = ((!state) ? "bluebg_disabled_leftpart" : "bluebg_leftpart");
		}
		if (this.bgRight)
		{
			this.bgRight.spriteName = ((!state) ? "bluebg_disabled_rightpart" : "bluebg_rightpart");
		}
	}
}
