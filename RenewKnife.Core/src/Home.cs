/*
 * Declares the enums for cleaning tools and damage kinds, each a set of named values.
 */
namespace RenewKnife.Core
{
    public enum CleaningTool { WaterBrush, Rag, Sand, SteelWool, Sandpaper, Spirit }
    public enum DamageKind { Mud, SurfaceRust, DullEdge, HandleGrime, StiffMechanism, LooseHandle, BentTip, MissingPart, CrackedScale, BrokenTip }
}
