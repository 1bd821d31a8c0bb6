using System.Collections.Generic;

namespace RenewKnife.Core
{
    /// <summary>Things you can buy with the knives' money: tools and tool upgrades.</summary>
    public sealed class ShopItem
    {
        public ShopItemId Id;
        public string NameKey;
        public string DescKey;
        public int Price;
    }

    public static class Shop
    {
        /// <summary>
        /// Built once when the type is first used. Callers share these ShopItem objects.
        /// </summary>
        static readonly List<ShopItem> items = BuildItems();
        public static IReadOnlyList<ShopItem> Items => items;

        public static ShopItem Get(ShopItemId id)
        {
            // Returns the first match, or null for an id that isn't listed.
            for (int i = 0; i < items.Count; i++) if (items[i].Id == id) return items[i];
            return null;
        }

        /// <summary>Buys the item if the player can afford it and doesn't already own it.</summary>
        public static bool TryBuy(PlayerProfile p, ShopItemId id)
        {
            if (p == null) return false;
            var item = Get(id);
            if (item == null) return false;
            if (p.Tools == null) p.Tools = new ToolSet();
            // An owned item returns false just like a purchase the player can't afford, so callers
            // can't tell the two apart.
            if (p.Tools.Has(id)) return false;
            if (p.Money < item.Price) return false;
            p.Money -= item.Price;
            p.TotalSpent += item.Price;
            // This must come before GetStone. GetStone only creates a stone once HasStone sees its
            // item in Owned; otherwise it would return null and no stone would be added.
            p.Tools.Owned.Add(id);
            // the stones arrive with the item: the double stone brings 240 and 800,
            // the strop brings its own
            if (id == ShopItemId.DoubleStone)
            {
                p.GetStone(StoneKind.Coarse240);
                p.GetStone(StoneKind.Fine800);
            }
            else if (id == ShopItemId.Strop) p.GetStone(StoneKind.Strop);
            return true;
        }

        static ShopItem Make(ShopItemId id, int price) => new ShopItem
        {
            Id = id,
            NameKey = CoreKeys.ShopName(id),
            DescKey = CoreKeys.ShopDesc(id),
            Price = price
        };

        static List<ShopItem> BuildItems() => new List<ShopItem>
        {
            Make(ShopItemId.DoubleStone,price:800),      // 240 + 800 whetstones
            Make(ShopItemId.Strop,      price:450),
            Make(ShopItemId.SteelWool,  price:150),
            Make(ShopItemId.Sandpaper,  price:100),
            Make(ShopItemId.LeatherGlove,price:250),
            Make(ShopItemId.Oil,        price:40),
            Make(ShopItemId.Hammer,     price:90),
            Make(ShopItemId.Spirit,     price:60),
            Make(ShopItemId.RivetKit,   price:180),
            Make(ShopItemId.File,       price:220),
        };
    }

    /// <summary>What the player has bought for the workshop. Everyone starts with the basics.</summary>
    [System.Serializable]
    public sealed class ToolSet
    {
        public List<ShopItemId> Owned = new List<ShopItemId>();

        public bool Has(ShopItemId id) => Owned != null && Owned.Contains(id);

        /// <summary>
        /// Only the double stone or the strop raises the level. No other purchase changes the
        /// sharpness cap.
        /// </summary>
        public int Level => Has(ShopItemId.DoubleStone) || Has(ShopItemId.Strop) ? 2 : 1;
        public const float CapLevel1 = 60f;     // sharpness cap with the basic tools
        public const float CapLevel2 = 75f;     // once a stone set or the strop is owned

        public float SharpnessCap => Level >= 2 ? CapLevel2 : CapLevel1;

        public IReadOnlyList<StoneKind> AvailableStones
        {
            // Builds a new list on each read, with the river stone always first.
            get
            {
                var list = new List<StoneKind> { StoneKind.RiverStone };
                if (Has(ShopItemId.DoubleStone)) { list.Add(StoneKind.Coarse240); list.Add(StoneKind.Fine800); }
                if (Has(ShopItemId.Strop)) list.Add(StoneKind.Strop);
                return list;
            }
        }

        public IReadOnlyList<CleaningTool> AvailableCleaningTools
        {
            get
            {
                // These three are always available, whatever the player owns.
                var list = new List<CleaningTool> { CleaningTool.WaterBrush, CleaningTool.Rag, CleaningTool.Sand };
                if (Has(ShopItemId.SteelWool)) list.Add(CleaningTool.SteelWool);
                if (Has(ShopItemId.Sandpaper)) list.Add(CleaningTool.Sandpaper);
                if (Has(ShopItemId.Spirit)) list.Add(CleaningTool.Spirit);
                return list;
            }
        }

        /// <summary>Whether the tools include that stone: the river stone always,
        /// 240/800 with the double stone, the strop once the strop is bought.</summary>
        public bool HasStone(StoneKind kind) => kind switch
        {
            StoneKind.RiverStone => true,
            StoneKind.Coarse240 or StoneKind.Fine800 => Has(ShopItemId.DoubleStone),
            _ => Has(ShopItemId.Strop)
        };
    }
}
