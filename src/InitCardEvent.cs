/// <summary>
/// Replay event holding a card's name, level and amount; Execute adds them to the replay deck and
/// refreshes card data, and Save and Load use the keys L, A and N.
/// </summary>
public class InitCardEvent : ReplayEvent
{
	private int initialLevel;

	private int initialCount;

	private eCardName card;

	public InitCardEvent(PlayerCard card)
	{
		this.initialLevel = card.Level;
		this.initialCount = card.Amount;
		this.card = card.Name;
	}

	// Built from saved JSON when a downloaded replay is loaded.
	public InitCardEvent(JSONObject json)
	{
		// Load's result is not used, so a rejected record keeps whatever fields were read before
		// the failing check.
		Load(json);
	}

	public override void Execute()
	{
		CardManager.AddCardToReplayDeck(this.card, this.initialCount, this.initialLevel);
		CardManager.UpdatePlayersCardData(true);
	}

	public override string DebugPrint()
	{
		return string.Concat(new object[] { base.GetType(), " Card name is ", this.card.ToString(), " Level ", this.initialLevel, " Amount ", this.initialCount });
	}

	public override JSONObject Save()
	{
		JSONObject json = base.Save();
		json.AddField("L", this.initialLevel);
		json.AddField("A", this.initialCount);
		json.AddField("N", this.card.ToString());
		return json;
	}

	public override bool Load(JSONObject dict)
	{
		if (!base.Load(dict))
		{
			return false;
		}
		this.initialLevel = (!dict.HasField("L") ? -1 : (int)dict["L"].n);
		this.initialCount = (!dict.HasField("A") ? -1 : (int)dict["A"].n);
		// A missing L or A reads as -1 and fails here; level must be at least 1 and amount at
		// least 0.
		if (this.initialLevel < 1 || this.initialCount < 0)
		{
			return false;
		}
		if (!ToolKit.TryParseEnum<eCardName>(ref this.card, dict["N"].str))
		{
			return false;
		}
		return true;
	}
}
