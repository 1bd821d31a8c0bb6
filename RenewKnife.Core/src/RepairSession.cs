/*
 * Declares the repair kinds and plain structs for a repair task, the overall repair status, and
 * the results of working a joint, tapping a rivet and tapping a tip. None of them holds logic.
 */
using UnityEngine;

namespace RenewKnife.Core
{
    public enum RepairKind { CleanHandle, FreeMechanism, TightenRivets, GlueCrack, StraightenTip, ReplacePart }

    /// <summary>
    /// A default task has Kind CleanHandle, Part None, both flags false and a null LabelKey.
    /// </summary>
    public struct RepairTask
    {
        public RepairKind Kind;
        public KnifePartKind Part;
        public bool Done;
        public bool Blocking;
        public string LabelKey;
    }

    public struct RepairStatus
    {
        public float Stiffness;
        public int ForcedCount;
        public float MaxLoose;
        public float AverageLoose;
        public float CrackCost;
        public float Bend;
        public bool Snapped;
        public int MissingParts;
        public int NonOriginalParts;
        public float FitShortfall;
        public bool Unrepaired;
    }

    public struct JointWorkResult
    {
        public float Open01;
        public float Stiffness;
        public bool Forced;
        public bool EdgeChipped;
        public bool TipBroken;
        public bool Blocked;
        public string MessageKey;
    }

    /// <summary>
    /// NoTool and Invalid are separate flags beside the looseness reading and the Tight and Cracked
    /// outcomes.
    /// </summary>
    public struct RivetTapResult
    {
        public bool NoTool;
        public bool Invalid;
        public float Looseness;
        public bool Tight;
        public bool Cracked;
        public string MessageKey;
    }

    public struct TipTapResult
    {
        public bool NoTool;
        public float Bend;
        public bool Straight;
        public bool Overshot;
        public bool Snapped;
        public string MessageKey;
    }
}
