/*
 * Contract for a workbench stage: begun with a context, ended, reporting whether it can finish,
 * raising an event per cut outcome.
 */
using System;
using RenewKnife.Core;
using UnityEngine;

namespace RenewKnife.Game.Workbench
{
    public interface IWorkStage
    {
        string TitleKey { get; }
        void Begin(StageContext ctx);
        void End();
        bool CanFinish { get; }
        event System.Action<CutOutcome> CutHappened;
    }
}
