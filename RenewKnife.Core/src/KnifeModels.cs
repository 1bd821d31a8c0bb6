using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenewKnife.Core
{
    /// <summary>Сегмент лезвия: состояние режущей кромки в одной точке длины клинка.</summary>
    [Serializable]
    public sealed class EdgeSegment
    {
        /// <summary>Поверхностная острота сегмента.</summary>
        public float Sharpness;
        /// <summary>Глубина скола кромки.</summary>
        public float ChipDepth;
        /// <summary>Отгиб буртика на левую сторону и правую.</summary>
        public float BurrLeft, BurrRight;
        /// <summary>Отклонение текущего угла от целевого.</summary>
        public float AngleError;
        /// <summary>Царапины.</summary>
        public float Scratch;
        /// <summary>Больший из двух буртиков.</summary>
        public float MaxBurr => Mathf.Max(BurrLeft, BurrRight);
    }

    /// <summary>Изменяемое состояние ножа: кромка, повреждения, счётчики ходов и то, что проверено.</summary>
    [Serializable]
    public sealed class KnifeState
    {
        /// <summary>
        /// The factory indexes Edge from 0 to SegmentCount - 1 on a fresh state, so every edge must
        /// have exactly this many segments.
        /// </summary>
        public const int SegmentCount = 24;
        /// <summary>Сколько пунктов острота теряет на единицу максимального отгиба (линейный вклад).</summary>
        public const float BurrSharpnessPenalty = 15f;

        public string DefinitionId;
        public Severity Severity;
        public int Seed;

        public float InitialMud, InitialRust;
        /// <summary>Оставшаяся грязь 0–1.</summary>
        public float MudRemaining;
        /// <summary>Оставшаяся коррозия 0–1.</summary>
        public float RustRemaining;
        public float CrossScratches;
        public float BloodStain;
        /// <summary>Счётчики штрихов по левой и правой стороне.</summary>
        public int StrokesLeft, StrokesRight;
        public float MaterialLoss;
        public int PurchasePrice;
        public float BackBevelDamage;
        public float InitialAverageSharpness;

        /// <summary>Остаток следов коррозии 0–1; снимается полировкой.</summary>
        public float RustTraces;

        // Состояние рукояти.
        public HandleGrimeKind HandleGrime;
        public float InitialHandleGrime;
        public float HandleGrimeRemaining;
        public float HandleScratches;

        // Механизм складного ножа. Жёсткость 0–1.
        public float MechanismStiffness;
        public float InitialMechanismStiffness;
        public float PivotOil;
        public int ForcedCount;

        public float InitialRivetLooseness;
        public float ScaleCrack;
        public float InitialScaleCrack;
        public bool CrackFromPlayer;
        public float CrackGlued;

        // Кончик и излишек усилия.
        public float TipBend;
        public float InitialTipBend;
        public float TipFatigue;
        public bool TipSnapped;
        public float TipLost;

        /// <summary>Полировка: уменьшает следы коррозии, не трогая саму коррозию.</summary>
        public void ApplyPolish(float amount)
        {
            // The negated test also rejects NaN, zero and negative amounts, so traces can only go
            // down.
            if (!(amount > 0f)) return;
            RustTraces = Mathf.Clamp01(RustTraces - amount);
        }

        /// <summary>
        /// Never null while the catalogue is non-empty, because a null or unknown id falls back to
        /// the first catalogue entry. Each read repeats the linear search.
        /// </summary>
        public KnifeDefinition Definition
        {
            get
            {
                var def = KnifeCatalog.Get(DefinitionId);
                return def ?? KnifeCatalog.All[0];
            }
        }

        public static EdgeSegment[] CreateEdge()
        {
            var arr = new EdgeSegment[SegmentCount];
            for (int i = 0; i < arr.Length; i++) arr[i] = new EdgeSegment();
            return arr;
        }

        /// <summary>Позиция сегмента вдоль кромки, 0..1 от пятки к кончику. Центр сегмента: (i+0.5)/SegmentCount.</summary>
        public static float SegmentT(int i) { return (i + 0.5f) / SegmentCount; }

        /// <summary>Средняя острота по клинку; каждый сегмент ограничен потолком <paramref name="cap"/>.</summary>
        public float AverageSharpness(float cap)
        {
            // A missing or empty edge averages to 0 instead of dividing by zero.
            if (Edge == null || Edge.Length == 0) return 0f;
            float sum = 0;
            for (int i = 0; i < Edge.Length; i++) sum += Mathf.Min(Edge[i].Sharpness, cap);
            return sum / Edge.Length;
        }

        /// <summary>Буртик не ниже порога по всей длине со стороны <paramref name="side"/>.</summary>
        public bool BurrAlongWholeEdge(BladeSide side, float threshold = 0.5f)
        {
            if (Edge == null || Edge.Length == 0) return false;
            for (int i = 0; i < Edge.Length; i++)
                if ((side == BladeSide.Left ? Edge[i].BurrLeft : Edge[i].BurrRight) < threshold - 0.0001f) return false;
            return true;
        }

        /// <summary>Доля длины, покрытая буртиком со стороны <paramref name="side"/>.</summary>
        public float BurrFraction(BladeSide side, float threshold = 0.5f)
        {
            if (Edge == null || Edge.Length == 0) return 0f;
            int covered = 0;
            for (int i = 0; i < Edge.Length; i++)
                if ((side == BladeSide.Left ? Edge[i].BurrLeft : Edge[i].BurrRight) >= threshold - 0.0001f) covered++;
            return (float)covered / Edge.Length;
        }

        /// <summary>Эффективная острота одного сегмента: поверхностная минус BurrSharpnessPenalty·maxburr,
        /// в пределах от 0 до <paramref name="cap"/>.</summary>
        public float SegmentEffectiveSharpness(int i, float cap)
        {
            var s = Edge[i];
            // Only the larger burr counts. Example: sharpness 40 with burrs 0.3 and 0.5 gives 40 -
            // 15 * 0.5 = 32.5. i must be a valid index into Edge.
            return Mathf.Clamp(s.Sharpness - BurrSharpnessPenalty * s.MaxBurr, 0f, cap);
        }

        /// <summary>Средняя эффективная острота по всей длине.</summary>
        public float EffectiveSharpness(float cap)
        {
            if (Edge == null || Edge.Length == 0) return 0f;
            float sum = 0;
            for (int i = 0; i < Edge.Length; i++) sum += SegmentEffectiveSharpness(i, cap);
            return sum / Edge.Length;
        }

        public float AverageChipDepth()
        {
            if (Edge == null || Edge.Length == 0) return 0f;
            float s = 0;
            for (int i = 0; i < Edge.Length; i++) s += Edge[i].ChipDepth;
            return s / Edge.Length;
        }

        public float AverageScratch()
        {
            if (Edge == null || Edge.Length == 0) return 0f;
            float s = 0;
            for (int i = 0; i < Edge.Length; i++) s += Edge[i].Scratch;
            return s / Edge.Length;
        }

        public float AverageAngleError()
        {
            if (Edge == null || Edge.Length == 0) return 0f;
            float s = 0;
            for (int i = 0; i < Edge.Length; i++) s += Edge[i].AngleError;
            return s / Edge.Length;
        }

        /// <summary>Видимые повреждения: грязь, ржавчина и тупая или выщербленная кромка.</summary>
        public List<DamageKind> PresentDamage()
        {
            var list = new List<DamageKind>();
            if (MudRemaining > 0.02f) list.Add(DamageKind.Mud);
            if (RustRemaining > 0.02f) list.Add(DamageKind.SurfaceRust);
            // Sharpness is capped at 100, so one very sharp segment cannot hide dull ones.
            // DullEdge appears when the mean falls below 40 or the mean chip depth exceeds 0.05.
            if (AverageSharpness(100f) < 40f || AverageChipDepth() > 0.05f) list.Add(DamageKind.DullEdge);
            return list;
        }

        public bool HasPassed(SharpnessTestKind kind) { return PassedTests != null && PassedTests.Contains(kind); }

        /// <summary>Известные повреждения: видимые из <see cref="PresentDamage"/>, грязь рукояти и
        /// недостающие детали; механические — только после очистки (<paramref name="cleaned"/>).</summary>
        public List<DamageKind> KnownDamage(bool cleaned)
        {
            var list = PresentDamage();
            if (HandleGrimeRemaining > 0.02f) list.Add(DamageKind.HandleGrime);
            if (Parts != null)
                for (int i = 0; i < Parts.Count; i++)
                    if (Parts[i] != null && Parts[i].Missing) { list.Add(DamageKind.MissingPart); break; }
            // Mechanical problems stay hidden until the knife has been cleaned.
            if (!cleaned) return list;
            // Stiffness counts only on folding definitions.
            if (Definition.Folding && MechanismStiffness > RepairModel.StiffFreeLimit) list.Add(DamageKind.StiffMechanism);
            if (MaxRivetLooseness() > RepairModel.TightLimit) list.Add(DamageKind.LooseHandle);
            if (ScaleCrack > 0.001f) list.Add(DamageKind.CrackedScale);
            // The sign of TipBend gives the bend direction, so only its size matters here.
            if (Mathf.Abs(TipBend) > RepairModel.StraightLimit) list.Add(DamageKind.BentTip);
            if (TipSnapped) list.Add(DamageKind.BrokenTip);
            return list;
        }

        /// <summary>
        /// These initialisers give every new state a full edge, an empty test list, no rivets and
        /// no parts. The factory then replaces RivetLooseness and Parts to match the definition.
        /// </summary>
        public EdgeSegment[] Edge = CreateEdge();
        public List<SharpnessTestKind> PassedTests = new List<SharpnessTestKind>();
        public float[] RivetLooseness = new float[0];
        public List<PartState> Parts = new List<PartState>();

        public PartState GetPart(KnifePartKind kind)
        {
            if (Parts == null) return null;
            for (int i = 0; i < Parts.Count; i++) if (Parts[i] != null && Parts[i].Kind == kind) return Parts[i];
            return null;
        }

        public bool IsPartMissing(KnifePartKind kind)
        {
            var p = GetPart(kind);
            return p != null && p.Missing;
        }

        /// <summary>
        /// Starts at 0, so an empty array gives 0.
        /// </summary>
        public float MaxRivetLooseness()
        {
            if (RivetLooseness == null) return 0f;
            float m = 0;
            for (int i = 0; i < RivetLooseness.Length; i++) m = Mathf.Max(m, RivetLooseness[i]);
            return m;
        }

        public float AverageRivetLooseness()
        {
            if (RivetLooseness == null || RivetLooseness.Length == 0) return 0f;
            float s = 0;
            for (int i = 0; i < RivetLooseness.Length; i++) s += RivetLooseness[i];
            return s / RivetLooseness.Length;
        }
    }

    /// <summary>
    /// The defaults describe an original part in place at full quality. The factory sets Missing
    /// and WasMissing and zeroes both qualities for a part rolled as missing.
    /// </summary>
    [Serializable]
    public sealed class PartState
    {
        public KnifePartKind Kind;
        /// <summary>Текущее физическое отсутствие детали.</summary>
        public bool Missing;
        /// <summary>Деталь отсутствовала изначально.</summary>
        public bool WasMissing;
        public bool Acquired;
        public bool Fitted;
        public bool Original = true;
        public float Quality = 1f;
        public float FitQuality = 1f;
    }
}
