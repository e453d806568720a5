/*
 * Base for mission list entries, holding the shared labels for name, reward and progress.
 * Subclasses fill these in Refresh, while this class sets up the rudder and animates the glow.
 */
using UnityEngine;


public abstract class MissionItem : MonoBehaviour
{
	[Header("Info")]
	public UILabel _name;
	public UILabel _description;
	public UILabel _swapPriceLabel;

	[Header("Reward")]
	public UILabel _rewardTitle;
	public UIWidget _skullReward;
	public UILabel _skullRewardLabel;
	public UIWidget _xpReward;
	public UILabel _xpRewardLabel;


	[Header("Progress bar")]
	public UIProgressBar _progressBar;
	public UILabel _progressLabel;

	[Header("Glow")]
	public UIWidget _glowObject;
	public UIWidget _glowSprite;

	[Header("Rudder")]
	public DisplayRudder _rudder;


	protected abstract void Refresh();

	protected virtual void Awake()
	{
		if(_rudder)
		{
			_rudder.Init(_rudder.gameObject);
		}
	}

	protected virtual void Update()
	{
		if(_glowSprite)
		{
			// Pulses alpha between 0 and 1 about every 3.14 seconds, using real time so it keeps
			// going while the game's time scale is zero.
			_glowSprite.alpha = Mathf.Sin(Time.realtimeSinceStartup * 2f) * 0.5f + 0.5f;
		}
	}

	/// <summary>
	/// True shows the glow fully, false hides it.
	/// </summary>
	public void Glow(bool stage)
	{
		if(_glowObject)
		{
			_glowObject.alpha = stage ? 1f : 0f;
		}
	}
}
