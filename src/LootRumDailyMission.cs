	public partial class LootRumDailyMission : BaseQuest
	{
		public LootRumDailyMission()
		{
		}

		public LootRumDailyMission(BaseQuest other) : base(other)
		{
		}

		/// <summary>
		/// Done once accumulated _progress reaches Rarity._requirement.
		/// </summary>
		public override bool Completed()
		{
			return this._progress >= base.Rarity._requirement;
		}

		/// <summary>
		/// Rum counts only while the mission is visible, and flags the quest as Modified.
		/// </summary>
		public override void AddRumLooted(int loot)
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
			// Clones through the BaseQuest copy constructor.
			return new LootRumDailyMission(this);
		}
	}
