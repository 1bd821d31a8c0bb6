/*
 * Enumerates the three reasons a day can end; no logic here.
 */
namespace RenewKnife.Game.Flow
{
    public enum DayEndReason
    {
        TimeUp,   // vypršel čas
        Cuts,
        Early,
    }
}
