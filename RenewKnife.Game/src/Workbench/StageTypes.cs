/*
 * Declares two workbench enums: what the bench focuses on and the pressure input mode.
 */
using RenewKnife.Core;
using RenewKnife.Game.KnifeModel;
using UnityEngine;
using UnityEngine.UI;
using RenewKnife.Game.UI;


namespace RenewKnife.Game.Workbench
{
    public enum BenchFocus { Overview, Stone, Paper, Tomato }

    public enum PressureMode { Hold, Stroke }
}
