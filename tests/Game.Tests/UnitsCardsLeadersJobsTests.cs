using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs of units, cards and consumables, cards and chests, and leaders, each from its handler
/// (a tap on a panel's button as the panel's prefab holds it, or time passing) to what it changes,
/// saved to the server stand-in.
/// </summary>
[Collection("Game")]
public class UnitsCardsLeadersJobsTests : IDisposable
{
	readonly GameWorld world;
	/// <summary>The UI root of the panels a test builds; destroyed after the test.</summary>
	readonly GameObject ui;

	public UnitsCardsLeadersJobsTests(GameWorld world)
	{
		this.world = world;
		Assert.True(world.AtHome());
		ui = new GameObject("TestUI");
		ui.AddComponent<UIRoot>();
	}

	public void Dispose()
	{
		UnityEngine.Object.Destroy(ui);
		world.Frames(2);
	}

	// ------------------------------------------------------------------ helpers

	/// <summary>A widget of a panel: a child of parent with a collider, so a finger can touch it, and the given components.</summary>
	static GameObject Widget(GameObject parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.AddComponent<BoxCollider>();
		foreach (Type t in components)
			go.AddComponent(t);
		return go;
	}

	static T Add<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	/// <summary>The player's card as the server keeps it.</summary>
	JsonNode ServerCard(eCardName card)
	{
		return world.ServerDoc("player_cards").AsArray().FirstOrDefault(c => (string)c["card"] == card.ToString());
	}

	/// <summary>The player's barracks as the server keeps it.</summary>
	JsonNode ServerBarracks()
	{
		return world.ServerDoc("buildings").AsArray().First(b => (string)b["_id"] == BuildingManager.mainBarracks.Data.Id);
	}

	static int Rum { get { return GameManager.Instance.LocalPlayerRumAmount(); } }
	static int Gold { get { return GameManager.Instance.LocalPlayerGoldAmount(); } }
	static int Skulls { get { return GameManager.Instance.GetSkullAmount(); } }

	/// <summary>The card comes back from a battle with damaged units, as a battle's end reports them.</summary>
	void DamageInBattle(eCardName card, UnitTypes unit, int amount)
	{
		CardManager.GetPlayerCardWithName(card).AddDamage(unit, amount);
		CardManager.SendDamagedCards();
		Assert.True(world.RunUntil(() => ServerCard(card)?["damage"]?.AsArray().Count > 0, 5));
	}

	// ------------------------------------------------------------------ units, cards & consumables

	[Fact]
	public void TrainUnits_ADamagedCardTappedInTheBarracksIsQueuedPaidAndHealedWhenItsTimeIsUp()
	{
		GameManager.Instance.AddRum(1000, false);
		DamageInBattle(eCardName.SQUAD1, UnitTypes.SCALLYWAG, 1);
		PlayerCard card = CardManager.GetPlayerCardWithName(eCardName.SQUAD1);
		int price = card.GetHealingPrice().Get(InGameCurrency.RUM);
		Assert.True(price > 0);

		// The barracks screen: the card's button heals it on a short tap.
		GameObject screen = Widget(ui, "ProductionScreen", typeof(ProductionScreen));
		LongPress button = Widget(screen, "SQUAD1", typeof(LongPress)).GetComponent<LongPress>();
		button.cardName = eCardName.SQUAD1;
		button.productionScreen = screen.GetComponent<ProductionScreen>();
		int rum = Rum;
		world.Tap(button.gameObject);

		Building barracks = BuildingManager.mainBarracks;
		Assert.True(barracks.Data.IsTraining(eCardName.SQUAD1));
		Assert.Equal(rum - price, Rum);
		Assert.True(world.RunUntil(() => ServerBarracks()["unit_queue_list"]?.AsArray().Count == 1, 5));

		// When its time is up the card is healed, and the barracks' queue is empty again.
		Assert.True(world.RunUntil(() => !card.IsDamaged() && ServerCard(eCardName.SQUAD1)["damage"].AsArray().Count == 0
			&& ServerBarracks()["unit_queue_list"] == null, 15));
		Assert.False(barracks.Data.IsTraining());
		world.AssertNoExceptions();
	}
}
