/*
 * Declares the enums that describe a knife's category, mechanism, handle material, parts, damage
 * severity, blade face and handle grime.
 */
using UnityEngine;

namespace RenewKnife.Core
{
    public enum KnifeCategory { Kitchen, Pocket, Work }
    public enum MechanismKind { Fixed, SlipJoint, TwistLock, Automatic, Multitool, Friction }
    public enum HandleMaterial { Wood, Plastic, Antler, Horn, Metal, Leather, Bone }
    /// <summary>
    /// None comes first, so any unset KnifePartKind field defaults to it.
    /// </summary>
    public enum KnifePartKind { None, Brush, HandleScale, Guard, LockRing, Button, Rivet }
    public enum Severity { Light, Medium, Heavy }
    /// <summary>
    /// SharpeningSession.Flip switches between these two faces.
    /// </summary>
    public enum BladeSide { Left, Right }
    public enum HandleGrimeKind { DriedDirt, Grease }
}
