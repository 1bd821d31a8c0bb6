/*
 * Carries the player profile, knife, view, bench and shared random source between stage helpers.
 */
using RenewKnife.Core;

namespace RenewKnife.Game.Workbench
{
    public sealed class StageContext
    {
        public PlayerProfile Profile;
        public KnifeState Knife;
        public KnifeView View;
        public WorkbenchScene Bench;
        public System.Random Rng;
    }
}
