using System;
using UnityEngine;

namespace RenewKnife.Core
{
    /// <summary>
    /// The current working day: its clock, the cuts taken, the glove and the hand's tremor. Saved
    /// with the profile.
    /// </summary>
    [Serializable]
    public sealed class DayState
    {
        /// <summary>Length of a working day in game minutes (08:00 - 16:00).</summary>
        const float DayMinutes = 8f * 60f;
        /// <summary>Game minutes that pass per real second of work.</summary>
        const float MinutesPerSecond = 1f;
        /// <summary>The third cut ends the day.</summary>
        const int MaxCuts = 3;
        /// <summary>Real seconds the hand shakes after a cut.</summary>
        const float TremorSeconds = 120f;

        public int DayNumber = 1;
        /// <summary>Game minutes left today.</summary>
        public float MinutesLeft = DayMinutes;
        public int Cuts;
        /// <summary>The leather glove has already taken today's cut.</summary>
        public bool GloveUsed;
        /// <summary>Real seconds of tremor left.</summary>
        public float TremorSecondsLeft;

        public bool IsOver => MinutesLeft <= 0f || Cuts >= MaxCuts;

        /// <summary>Runs the day's clock and the tremor by <paramref name="seconds"/> of real time.</summary>
        public void Tick(float seconds)
        {
            MinutesLeft = Mathf.Max(0f, MinutesLeft - seconds * MinutesPerSecond);
            TremorSecondsLeft = Mathf.Max(0f, TremorSecondsLeft - seconds);
        }

        /// <summary>
        /// An owned leather glove takes the first cut of the day. Any other cut counts, starts the
        /// tremor, and the third one ends the day.
        /// </summary>
        public CutOutcome RegisterCut(ToolSet tools)
        {
            if (!GloveUsed && tools != null && tools.Has(ShopItemId.LeatherGlove))
            {
                GloveUsed = true;
                return CutOutcome.ForgivenByGlove;
            }
            Cuts++;
            TremorSecondsLeft = TremorSeconds;
            return Cuts >= MaxCuts ? CutOutcome.DayOver : CutOutcome.Bandaged;
        }

        /// <summary>Starts the next day: a full clock, no cuts, the glove ready, steady hands.</summary>
        public void BeginNextDay()
        {
            DayNumber++;
            MinutesLeft = DayMinutes;
            Cuts = 0; GloveUsed = false; TremorSecondsLeft = 0f;
        }
    }
}
