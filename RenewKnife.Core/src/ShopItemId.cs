/*
 * Names the shop items as enum values, from DoubleStone to File.
 */
namespace RenewKnife.Core
{
    public enum ShopItemId { DoubleStone, Strop, SteelWool, Sandpaper, LeatherGlove, Oil, Hammer, Spirit, RivetKit, File }
}
