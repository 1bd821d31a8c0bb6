/*
 * Lists five button styles: Primary, Secondary, Ghost, Danger and Selected.
 */
namespace RenewKnife.Game.UI
{
    public enum ButtonStyle { Primary, Secondary, Ghost, Danger, Selected }
}
