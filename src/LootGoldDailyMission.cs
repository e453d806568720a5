	public partial class LootGoldDailyMission : BaseQuest
	{
		public LootGoldDailyMission()
		{
		}

		public LootGoldDailyMission(BaseQuest other) : base(other)
		{
		}

		/// <summary>
		/// Done once accumulated _progress reaches Rarity._requirement, e.g. 1200 against 1000.
		/// </summary>
		public override bool Completed()
		{
			return this._progress >= base.Rarity._requirement;
		}

		/// <summary>
		/// Loot counts only while the mission is visible, and flags the quest as Modified.
		/// </summary>
		public override void AddGoldLooted(int loot)
		{
			if (!this._visible)
			{
				return;
			}
			base.Modified = true;
			this._progress += loot;
		}

		public override BaseQuest CreateClone()
		{
			return new LootGoldDailyMission(this);
		}
	}
