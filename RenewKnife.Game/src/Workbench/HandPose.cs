/*
 * Lists five workbench hand poses, starting with Relaxed.
 */
namespace RenewKnife.Game.Workbench
{
    public enum HandPose
    {
        Relaxed,
        GripHandle,
        Pinch,
        FlatPress,
        Claw,
    }
}
