/*
 * Names the ten phases of game flow, from main menu to repair.
 */
namespace RenewKnife.Game.Flow
{
    public enum GamePhase
    {
        MainMenu,
        Market,
        Cleaning,
        Sharpening,
        Testing,
        Rating,
        Auction,
        Shop,
        DaySummary,
        Repair,
    }
}
