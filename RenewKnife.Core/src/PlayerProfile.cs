using System.Collections.Generic;

namespace RenewKnife.Core
{
    /// <summary>
    /// Persistent player state: the save record kept between sessions.
    /// </summary>
    [System.Serializable]
    public sealed class PlayerProfile
    {
        public const int StartingMoney = 300;
        public const int CurrentSaveVersion = 1;

        public int SaveVersion = CurrentSaveVersion;
        public int Money;
        public int Reputation;
        public ToolSet Tools = new ToolSet();
        public DayState Day = new DayState();
        public List<KnifeState> Inventory = new List<KnifeState>();
        public List<StoneState> Stones = new List<StoneState>();
        public int KnivesSold;
        public int TotalEarned;
        public int TotalSpent;
        public string Language = "cs";

        public static PlayerProfile NewGame()
        {
            // TotalEarned and TotalSpent start at 0. The day starts as day 1 with 480 minutes (8
            // hours) left.
            return new PlayerProfile
            {
                Money = StartingMoney,
                Reputation = 0,
                Tools = new ToolSet(),
                Day = new DayState { DayNumber = 1, MinutesLeft = 8f * 60 },
                Inventory = new List<KnifeState>(),
                // every workshop starts with the river stone; the others come with the shop's tools
                Stones = new List<StoneState> { new StoneState(StoneKind.RiverStone) },
                KnivesSold = 0,
                Language = "cs",
            };
        }

        /// <summary>The player's stone of that kind; null until that part of the rack is bought.</summary>
        public StoneState GetStone(StoneKind kind)
        {
            // A save without a stone list gets an empty one, so the search below can't fail.
            if (Stones == null) Stones = new List<StoneState>();
            // Existing stones are found first, so a kind is created at most once. A stored stone
            // is returned even if the tools no longer include it.
            for (int i = 0; i < Stones.Count; i++)
                if (Stones[i] != null && Stones[i].Kind == kind) return Stones[i];
            // A new stone is only added for a kind the current tools include.
            if (Tools == null || !Tools.HasStone(kind)) return null;
            var s = new StoneState(kind);
            Stones.Add(s);
            return s;
        }

        public void StartNextDay()
        {
            // A profile loaded without day state gets a fresh DayState before advancing.
            if (Day == null) Day = new DayState();
            Day.BeginNextDay();
        }
    }
}
