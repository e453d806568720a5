using UnityEngine;

/// <summary>
/// The details window of one card: its art, level, copies against what the next level needs,
/// its stats and the price of the next level; for a unit card, the unit's info screen in the
/// window shows the unit's stats and its next level. Its upgrade button levels the card up when the
/// player has the copies and can pay the price; the upgrade is refused otherwise. While the
/// window is open, instance points at it.
/// </summary>
public class CardDetailsPanel : MonoBehaviour
{
	public static CardDetailsPanel instance;

	public UISprite cardIcon;
	public UISprite cardFrame;
	public UILabel nameLabel;
	public UILabel rarityLabel;
	public UILabel levelLabel;
	public UILabel amountLabel;
	public UIProgressBar amountBar;
	public UILabel damageLabel;
	public UILabel healingLabel;
	public UILabel hitpointsLabel;

	[Header("Upgrade")]
	public GameObject upgradeButton;
	public UILabel upgradePriceLabel;
	public GameObject upgradeParticles;
	/// <summary>
	/// The panel that plays the level-up once the server has taken the upgrade.
	/// </summary>
	public GameObject cardUpgradePanelPrefab;

	private eCardName cardName = eCardName.NONE;

	private bool upgrading;

	private void Awake()
	{
		instance = this;
		ShowUpgradeParticles(false);
		CardManager.onCardUpdated += OnCardUpdated;
	}

	private void OnDestroy()
	{
		CardManager.onCardUpdated -= OnCardUpdated;
		if (instance == this)
		{
			instance = null;
		}
	}

	public void Init(eCardName name)
	{
		cardName = name;
		Refresh();
	}

	private void OnCardUpdated(eCardName name)
	{
		if (name == cardName)
		{
			Refresh();
		}
	}

	private void Refresh()
	{
		CardData data = CardManager.GetCardDataWithName(cardName);
		PlayerCard playerCard = CardManager.GetPlayerCardWithName(cardName);
		int level = playerCard == null ? 0 : playerCard.Level;

		if (cardIcon)
			cardIcon.spriteName = CardManager.GetCardSprite(cardName);
		if (nameLabel)
			nameLabel.text = Language.Get("CARD_" + cardName, "Cards");
		if (data != null)
		{
			if (cardFrame)
				cardFrame.spriteName = CardManager.GetCardBackground(data.Rarity);
			if (rarityLabel)
			{
				rarityLabel.text = Language.Get("CARD_RARITY_" + data.Rarity, "Cards");
				rarityLabel.color = CardManager.GetColorForRarity(data.Rarity);
			}
			if (damageLabel)
				damageLabel.text = data.GetDamage(level).ToString();
			if (healingLabel)
				healingLabel.text = data.GetHealing(level).ToString();
			if (hitpointsLabel)
				hitpointsLabel.text = data.GetHitPoints(level).ToString();
		}
		UnitInfoScreen unitInfo = GetComponentInChildren<UnitInfoScreen>();
		UnitCardData unitCard = data as UnitCardData;
		if (unitInfo && unitCard != null)
		{
			int cardLevel = Mathf.Max(1, level);
			System.Collections.Generic.List<UnitTypes> units = unitCard.GetUnits(cardLevel);
			if (units.Count > 0)
				unitInfo.Init(units[0], unitCard.GetUnitLevel(units[0], cardLevel));
		}
		if (levelLabel)
			levelLabel.text = Language.Get("CARD_LEVEL", "Cards").Replace("{X}", level.ToString());

		int required = CardManager.GetNextLevelAmountRequirement(cardName);
		bool hasNextLevel = required != int.MaxValue;
		if (amountLabel)
			amountLabel.text = hasNextLevel ? CardManager.GetNextLevelAmountRequirementAsString(cardName) : string.Empty;
		if (amountBar)
			amountBar.value = (!hasNextLevel || required <= 0 || playerCard == null) ? 1f : Mathf.Clamp01((float)playerCard.Amount / required);

		if (upgradePriceLabel)
		{
			PriceData price = CardManager.GetNextLevelCost(cardName);
			int gold = 0;
			int rum = 0;
			if (price != null)
			{
				price.TryGetPrice(InGameCurrency.GOLD, out gold);
				price.TryGetPrice(InGameCurrency.RUM, out rum);
			}
			upgradePriceLabel.text = (gold > 0 ? gold : rum).ToString();
			upgradePriceLabel.color = GameManager.Instance.CanAfford(price) ? Color.white : Color.red;
		}
		if (upgradeButton)
			NGUITools.SetActive(upgradeButton, playerCard != null && CardManager.CanUpgrade(playerCard));
	}

	/// <summary>
	/// Levels the card up: it needs the copies the next level asks for and its price, which is
	/// paid once the server has taken the upgrade.
	/// </summary>
	public void UpgradeClicked()
	{
		if (upgrading)
			return;

		if (!CardManager.CanUpgrade(cardName))
			return;
		PriceData price = CardManager.GetNextLevelCost(cardName);
		if (!GameManager.Instance.CanAfford(price))
		{
			GUIManager.Instance.ShowNotEnoughDialog(price);
			return;
		}

		upgrading = true;
		ShowUpgradeParticles(true);
		CardManager.UpgradeCard(cardName, OnUpgraded);
	}

	private void OnUpgraded(bool success)
	{
		if (this == null)
			return;

		upgrading = false;
		ShowUpgradeParticles(false);
		Refresh();
		if (!success)
			return;

		if (cardUpgradePanelPrefab && GUIManager.Instance && GUIManager.Instance.uiAnchor)
		{
			GameObject panelObject = NGUITools.AddChild(GUIManager.Instance.uiAnchor, cardUpgradePanelPrefab);
			CardUpgradePanel panel = panelObject.GetComponent<CardUpgradePanel>();
			if (panel)
				panel.StartUpgrade(cardName);
		}
	}

	/// <summary>
	/// The particles shown while an upgrade waits for the server.
	/// </summary>
	public void ShowUpgradeParticles(bool show)
	{
		if (upgradeParticles)
			NGUITools.SetActive(upgradeParticles, show);
	}

	public void CloseClicked()
	{
		Destroy(gameObject);
	}
}
