/*
 * Shows the end-of-brawl results and pays out the brawl skull reward. Start compares the current
 * brawl level with the previous one to choose a promote, demote or stay message and its colour. It
 * then fills in the division name, rank and reward, and shows only the trophy sprites matching the
 * level. Collect sends a LeagueSkullsRequest, and its response handler plays a skull effect and
 * adds the stored brawl skulls to the player's total. The handler then clears the stored skulls,
 * returns the league panel to its brawl view and hides the brawl indicator.
 */
using System;
using UnityEngine;

public class BrawlEndResult : MonoBehaviour
{
	public ShowLeaguePanel panel;

	public UILabel header;

	public UILabel message;

	public UILabel tierLabel;

	public UISprite[] trophyLeft;

	public UISprite[] trophyRight;

	public UILabel rank;

	public UILabel rewardAmount;

	private void Start()
	{
		header.text = Language.Get("BRAWL_RESULTS_TITLE");
		if (GameManager.Instance.LocalPlayerData.GetBrawlLvl() > GameManager.Instance.LocalPlayerData.GetBrawlPrevLvl())
		{
			message.text = Language.Get("BRAWL_RESULTS_PROMOTE");
			message.color = Color.green;
		}
		else if (GameManager.Instance.LocalPlayerData.GetBrawlLvl() < GameManager.Instance.LocalPlayerData.GetBrawlPrevLvl())
		{
			message.text = Language.Get("BRAWL_RESULTS_DEMOTE");
			message.color = Color.red;
		}
		else
		{
			message.text = Language.Get("BRAWL_RESULTS_STAY");
			message.color = Color.white;
		}
		// Levels are zero-based while keys start at one, so level 0 reads "DIVISION_1_NAME".
		tierLabel.text = Language.Get("DIVISION_" + (GameManager.Instance.LocalPlayerData.GetBrawlLvl() + 1) + "_NAME");
		// The previous position is zero-based, so position 0 shows as rank 1.
		rank.text = Language.Get("BRAWL_RESULTS_RANK").Replace("{X}", (GameManager.Instance.LocalPlayerData.GetBrawlPrevPos() + 1).ToString());
		rewardAmount.text = "+" + GameManager.Instance.LocalPlayerData.GetBrawlSkull();
		// The same index reads both arrays, so trophyRight needs at least as many entries as
		// trophyLeft.
		for (int i = 0; i < trophyLeft.Length; i++)
		{
			NGUITools.SetActive(trophyLeft[i].gameObject, GameManager.Instance.LocalPlayerData.GetBrawlLvl() == i);
			NGUITools.SetActive(trophyRight[i].gameObject, GameManager.Instance.LocalPlayerData.GetBrawlLvl() == i);
		}
	}

	public void Collect()
	{
		NetworkManager.Instance.BeginNetworkRequest(new LeagueSkullsRequest(new Action<string>(OnCollectRewardLeagueResponse), null, false));
	}

	private void OnCollectRewardLeagueResponse(string response)
	{
		// Unity treats a destroyed component as null here, so a response arriving after the screen
		// closes does nothing.
		if (!(this == null))
		{
			if (rewardAmount != null)
			{
				UnityEngine.Object original = Resources.Load("Particles/CardPickupSkulls01");
				if ((bool)original)
				{
					Vector3 position = rewardAmount.cachedTransform.position;
					GameObject gameObject = UnityEngine.Object.Instantiate(original, position, Quaternion.identity) as GameObject;
					if ((bool)gameObject)
					{
						// The effect is parented to the label's grandparent only when both parents
						// exist; otherwise it stays at the root.
						if ((bool)rewardAmount.cachedTransform.parent && (bool)rewardAmount.cachedTransform.parent.parent)
						{
							gameObject.transform.parent = rewardAmount.cachedTransform.parent.parent;
						}
						gameObject.transform.position = position;
						gameObject.transform.localScale = Vector3.one;
						UnityEngine.Object.Destroy(gameObject, 4f);
					}
				}
			}
			AudioManager.sharedInstance.PlaySound("general_confirm", false);
			// The total must be raised before SetBrawlSkull(0), since reading the reward
			// afterwards would add nothing.
			GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() + GameManager.Instance.LocalPlayerData.GetBrawlSkull());
			int reward = GameManager.Instance.LocalPlayerData.GetBrawlSkull();
			PirateEventCreator.CollectReward("TOURNAMENT", 0, 0, reward, 0, 0);
			GameManager.Instance.LocalPlayerData.SetBrawlSkull(0);
			if ((bool)panel)
			{
				panel.ShowBrawl();
			}
			GUIManager.Instance.HideBrawlIndicator();
		}
	}
}
