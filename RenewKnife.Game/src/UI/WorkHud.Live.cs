using RenewKnife.Core;
using RenewKnife.Game.Flow;
using RenewKnife.Game.Workbench;
using UnityEngine;

namespace RenewKnife.Game.UI
{
    /// <summary>The in-place refresh of the HUD that Build laid out: run once after each build and then every frame.</summary>
    public sealed partial class WorkHud
    {
        /// <summary>
        /// How often the knife texts (damage list, cleanliness, handle, repairs, test labels) are
        /// recomputed, in unscaled seconds. The status, the buttons and the gauges follow every
        /// frame.
        /// </summary>
        private const float SlowRefresh = 0.2f;

        private void UpdateLive()
        {
            GameDirector dir = Director;
            if (dir == null || Profile == null) return;
            UpdateStatus(Profile);

            KnifeState k = dir.CurrentKnife;
            if (k == null) return;

            // The Next button is enabled exactly when FinishStage would accept the press.
            if (m_Next != null)
            {
                bool can = dir.CanFinishStage;
                if (can != m_NextShownEnabled)
                {
                    m_NextShownEnabled = can;
                    m_Next.interactable = can;
                }
            }

            // The chosen cleaning tool or stone is drawn Selected, the rest Secondary.
            if (m_ToolButtons.Count > 0)
            {
                int chosen = m_Mode == GamePhase.Sharpening ? (int)dir.SelectedStone : (int)dir.SelectedCleaningTool;
                if (chosen != m_ShownToolValue)
                {
                    m_ShownToolValue = chosen;
                    for (int i = 0; i < m_ToolButtons.Count; i++)
                        UIKit.SetStyle(m_ToolButtons[i], m_ToolValues[i] == chosen ? ButtonStyle.Selected : ButtonStyle.Secondary);
                }
            }

            if (m_StropToastCooldown > 0f) m_StropToastCooldown -= Time.unscaledDeltaTime;
            SharpeningStage ss = dir.Sharpening;
            if (m_Mode == GamePhase.Sharpening && ss != null) UpdateSharpening(ss, k);
            if (m_Mode == GamePhase.Testing && m_BuiltTest == SharpnessTestKind.Tomato && m_Gauge != null)
            {
                // The tomato gauge's band is pinned to the pressure the tomato test allows.
                TomatoTestStage tomato = dir.CurrentStage as TomatoTestStage;
                float p = tomato != null ? Mathf.Clamp01(tomato.Pressure) : 0f;
                m_Gauge.Set(p);
                m_Gauge.Fill.color = p <= SharpnessTests.TomatoMaxPressure ? UIKit.Good : UIKit.Bad;
            }

            if (m_Repair != null) m_Repair.UpdateLive();

            m_SlowTimer -= Time.unscaledDeltaTime;
            if (m_SlowTimer <= 0f)
            {
                m_SlowTimer = SlowRefresh;
                UpdateKnifeTexts(dir, k);
            }

            UpdateAutoHint();
            UpdateGuide();
        }

        /// <summary>Clock, time left, money, the glove and one hand per cut of the day.</summary>
        private void UpdateStatus(PlayerProfile p)
        {
            DayState day = p.Day;
            if (day != null)
            {
                string clock = UIFormat.Clock(day.MinutesLeft);
                if (clock != m_LastClock) { m_LastClock = clock; SetText(m_Clock, clock); }
                string left = UIFormat.TimeLeft(day.MinutesLeft);
                if (left != m_LastTimeLeft) { m_LastTimeLeft = left; SetText(m_TimeLeft, left); }
                SetText(m_Glove, Loc.Get(day.GloveUsed ? "ui.hud.glove.used" : "ui.hud.glove.ready"));
                if (day.Cuts != m_LastCuts)
                {
                    m_LastCuts = day.Cuts;
                    for (int i = 0; i < m_Hands.Length; i++)
                        if (m_Hands[i] != null) m_Hands[i].SetCut(i < day.Cuts);
                }
            }
            string money = UIFormat.Money(p.Money);
            if (money != m_LastMoney) { m_LastMoney = money; SetText(m_Money, money); }
        }

        private void UpdateKnifeTexts(GameDirector dir, KnifeState k)
        {
            SetText(m_Damage, DamageText(k));
            switch (m_Mode)
            {
                case GamePhase.Cleaning:
                {
                    float clean = BladeCleanliness(k);
                    // With the handle as its own task the blade line says "Blade", else "Cleanliness".
                    SetText(m_StageInfo, Loc.Format(m_HandleInfo != null ? "ui.hud.blade" : "ui.hud.cleanliness", UIFormat.Percent100(clean)));
                    if (m_StageBar != null) m_StageBar.Set(clean / 100f);
                    if (m_HandleInfo != null)
                    {
                        float handle = 1f - Mathf.Clamp01(k.HandleGrimeRemaining);
                        SetText(m_HandleInfo, Loc.Format("ui.hud.handle", Loc.Get(CoreKeys.GrimeName(k.HandleGrime)), UIFormat.Percent01(handle)));
                        if (m_HandleBar != null) m_HandleBar.Set(handle);
                        SetText(m_HandleTip, HandleTipText(k, dir.Cleaning));
                    }
                    break;
                }
                case GamePhase.Repair:
                    SetText(m_StageInfo, RepairProgressText(k));
                    break;
                case GamePhase.Testing:
                    SetText(m_StageInfo, PassedText(k));
                    break;
            }
        }

        /// <summary>
        /// A hint whose id comes up while the phase runs, such as the hint for a repair job once
        /// it is picked, opens as Build opens the phase's own: unread, not covered by the guide,
        /// and with no other hint open.
        /// </summary>
        private void UpdateAutoHint()
        {
            string id = CurrentHintId();
            if (id == m_AutoHint) return;
            m_AutoHint = id;
            if (id != null && m_Hint == null && !Hints.Seen(id) && !Guide.Covers(id)) ShowHint(id);
        }
    }
}
