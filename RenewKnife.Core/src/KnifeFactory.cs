/*
 * Turns a knife definition, a severity and a seed into a fresh KnifeState with dirt, rust, a
 * chipped and dulled edge, and repair problems. Create draws the surface and edge values from one
 * seeded generator. AddRepairDamage then draws handle, mechanism and part damage from a second
 * generator derived from the same seed, so identical inputs give identical knives as long as the
 * order of random draws stays the same. Roll decides which candidate problems occur, and the
 * severity caps how many of them are applied.
 */
using System;
using UnityEngine;

namespace RenewKnife.Core
{
    /// <summary>Генерирует состояния ножей; полностью детерминирован seed.</summary>
    public static class KnifeFactory
    {
        /// <summary>
        /// Upper limits used only for level 1 knives: one for rivet looseness, one for the tip bend
        /// before its sign is chosen.
        /// </summary>
        public const float Level1MaxLooseness = 0.5f;
        public const float Level1MaxTipBend = 0.3f;

        /// <summary>Severity → масштаб грязи и коррозии.</summary>
        public static float SeverityScale(Severity s)
        {
            // Any value other than Light or Medium, Heavy included, takes the highest scale.
            switch (s)
            {
                case Severity.Light: return 0.35f;
                case Severity.Medium: return 0.65f;
                default: return 0.95f;
            }
        }

        /// <summary>Доля начальной коррозии, оставляющая следы.</summary>
        public static float RustTraceFactor(Severity s)
        {
            switch (s)
            {
                case Severity.Light: return 0.08f;
                case Severity.Medium: return 0.40f;
                default: return 0.80f;
            }
        }

        /// <summary>
        /// A null definition falls back to the first catalog entry. Adding, removing or reordering
        /// any rnd call here changes every knife generated from existing seeds.
        /// </summary>
        public static KnifeState Create(KnifeDefinition def, Severity severity, int seed)
        {
            if (def == null) def = KnifeCatalog.All[0];
            var rnd = new System.Random(seed);
            float scale = SeverityScale(severity);
            // Maps severity to 0..1: Light 0, Medium (0.65 - 0.35) / 0.6 = 0.5, Heavy 1.
            float tS = (scale - SeverityScale(Severity.Light)) / (SeverityScale(Severity.Heavy) - SeverityScale(Severity.Light));
            var k = new KnifeState { DefinitionId = def.Id, Severity = severity, Seed = seed };

            // --- Грязь и коррозия ---
            float mud = def.MudBias * scale * Lerp(0.75f, 1.20f, (float)rnd.NextDouble());
            // A 25% chance of extra mud scaled by severity; at Light it adds 0.2 · 0.35 = 0.07.
            if (rnd.NextDouble() < 0.25) mud += 0.20f * scale;
            float rust = def.RustBias * scale * Lerp(0.75f, 1.20f, (float)rnd.NextDouble());
            if (rnd.NextDouble() < 0.25) rust += 0.15f * scale;
            mud = Mathf.Clamp01(mud); rust = Mathf.Clamp01(rust);
            // Amounts under 0.04 are zeroed, so a barely dirty knife starts with no mud or rust at
            // all.
            if (mud < 0.04f) mud = 0f;
            if (rust < 0.04f) rust = 0f;
            k.InitialMud = mud; k.InitialRust = rust;
            k.MudRemaining = mud; k.RustRemaining = rust;
            // Traces are the share of rust that polishing removes; at Medium a rust of 0.5 leaves
            // 0.5 · 0.40 = 0.2.
            k.RustTraces = Mathf.Clamp01(rust * RustTraceFactor(severity));

            // --- Кромка ---
            float chips = def.ChipBias * scale;
            // Light gives 32, Medium 19 and Heavy 6, before per-segment noise and chips.
            float baseSharpness = Lerp(32f, 6f, tS);
            // Every segment first gets shallow wear of 25–75% of the chip level, so with a
            // ChipBias above zero no segment starts perfectly intact.
            for (int i = 0; i < KnifeState.SegmentCount; i++)
                k.Edge[i].ChipDepth = chips * Lerp(0.25f, 0.75f, (float)rnd.NextDouble());
            // At least one chip is always placed. Example: cleaver at Heavy gives 0.95 * 0.95 * 5
            // = 4.51, which rounds to 5, so 6 chips.
            int chipCount = 1 + (int)Mathf.Round(def.ChipBias * scale * 5f);
            for (int c = 0; c < chipCount; c++)
            {
                int i = rnd.Next(KnifeState.SegmentCount);
                // Each chip peaks deeper than the base wear and spreads half its depth to each
                // neighbour; AddChip keeps the deeper value and ignores neighbours past either
                // end.
                float peak = chips * 1.2f + 0.08f + 0.1f * (float)rnd.NextDouble();
                AddChip(k, i, peak);
                AddChip(k, i - 1, peak * 0.5f);
                AddChip(k, i + 1, peak * 0.5f);
            }
            for (int i = 0; i < KnifeState.SegmentCount; i++)
            {
                var s = k.Edge[i];
                s.ChipDepth = Mathf.Clamp01(s.ChipDepth);
                // After ±4 noise, each unit of chip depth takes 20 points off; e.g. Medium base
                // 19, noise +2 and chip depth 0.5 give 11. The result stays within 0..100.
                s.Sharpness = Mathf.Clamp(baseSharpness + Lerp(-4f, 4f, (float)rnd.NextDouble()) - s.ChipDepth * 20f, 0f, 100f);
                s.BurrLeft = 0; s.BurrRight = 0; s.AngleError = 0; s.Scratch = 0;
            }

            // Recorded once all edge values are final, as the starting average with no cap in
            // effect.
            k.InitialAverageSharpness = k.AverageSharpness(100);

            // --- Ремонт ---
            AddRepairDamage(k, def, severity, seed);

            return k;
        }

        public static int MaxRepairProblems(Severity s)
        {
            switch (s) { case Severity.Light: return 1; case Severity.Medium: return 2; default: return 4; }
        }

        /// <summary>Может ли рукоять из этого материала изначально быть треснутой.</summary>
        public static bool CanStartCracked(HandleMaterial m)
        {
            switch (m) { case HandleMaterial.Wood: case HandleMaterial.Antler: case HandleMaterial.Horn: case HandleMaterial.Bone: return true; default: return false; }
        }

        private static void AddRepairDamage(KnifeState k, KnifeDefinition def, Severity severity, int seed)
        {
            // A separate generator keeps the repair draws apart from Create's sequence, so
            // changing the draws here leaves dirt, rust and edge values unchanged for the same
            // seed.
            var rnd = new System.Random(seed * 486187739 + 1013904223);
            float scale = SeverityScale(severity);
            float t = (scale - SeverityScale(Severity.Light)) / (SeverityScale(Severity.Heavy) - SeverityScale(Severity.Light));
            // Only knives at level 1 or below get the looseness and tip-bend caps.
            bool level1 = def.Level <= 1;
            float grime = Mathf.Clamp01(def.GrimeBias * scale * Lerp(0.75f, 1.2f, (float)rnd.NextDouble()));
            if (grime < 0.04f) grime = 0f;
            k.HandleGrime = def.Grime; k.InitialHandleGrime = grime; k.HandleGrimeRemaining = grime;
            k.HandleScratches = 0f;
            k.Parts = new System.Collections.Generic.List<PartState>();
            if (def.Parts != null) for (int i = 0; i < def.Parts.Count; i++)
                k.Parts.Add(new PartState { Kind = def.Parts[i] });
            // One looseness slot per rivet; Max turns a negative count into an empty array.
            k.RivetLooseness = new float[Mathf.Max(0, def.RivetCount)];
            // Light gives chance 0.45 and signature floor 0.6, while Heavy gives 1 for both.
            float chance = 0.45f + 0.55f * t, sign = 0.6f + 0.4f * t;
            var found = new System.Collections.Generic.List<Problem>();
            // Candidates are rolled in a fixed order, and every Roll consumes two draws whether or
            // not the problem occurs, which keeps the later draws aligned.
            if (def.Folding && def.StiffBias > 0) Roll(found, rnd, def, DamageKind.StiffMechanism, KnifePartKind.None, def.StiffBias * chance, sign);
            if (def.RivetCount > 0 && def.LooseBias > 0) Roll(found, rnd, def, DamageKind.LooseHandle, KnifePartKind.Rivet, def.LooseBias * chance, sign);
            if (CanStartCracked(def.HandleMaterial) && def.CrackBias > 0) Roll(found, rnd, def, DamageKind.CrackedScale, KnifePartKind.None, def.CrackBias * chance, sign);
            if (def.BentTipBias > 0) Roll(found, rnd, def, DamageKind.BentTip, KnifePartKind.None, def.BentTipBias * chance, sign);
            if (def.MissingBias > 0 && def.Parts != null) for (int i = 0; i < def.Parts.Count; i++)
                Roll(found, rnd, def, DamageKind.MissingPart, def.Parts[i], def.MissingBias * chance, sign);
            // Signature problems carry order -1 and sort ahead of the random orders in [0,1), so
            // they survive the severity cap; the rest stay in random order.
            found.Sort((a, b) => a.Order.CompareTo(b.Order));
            // Light applies at most one problem, Medium two and Heavy four; problems past the cap
            // leave their fields at zero and their parts present.
            int count = Mathf.Min(found.Count, MaxRepairProblems(severity));
            for (int i = 0; i < count; i++)
            {
                var problem = found[i];
                switch (problem.Kind)
                {
                    case DamageKind.StiffMechanism:
                        // At Light the product is about 0.30–0.37 and is raised to at least 0.30;
                        // at Heavy it is about 0.81–1.0.
                        float stiffness = Lerp(0.35f, 0.95f, t) * Lerp(0.85f, 1.05f, (float)rnd.NextDouble());
                        k.MechanismStiffness = Mathf.Clamp(stiffness, 0.30f, 1f);
                        break;
                    case DamageKind.LooseHandle:
                        float looseness = Lerp(0.3f, 0.95f, t);
                        if (level1) looseness = Mathf.Min(looseness, Level1MaxLooseness);
                        // The array has at least one slot here, since LooseHandle is rolled only
                        // when RivetCount is above zero. The main rivet keeps at least 0.2, while
                        // each other rivet is set to zero with 30% chance.
                        int main = rnd.Next(k.RivetLooseness.Length);
                        for (int r = 0; r < k.RivetLooseness.Length; r++) {
                            // small is drawn for every rivet, main included, so each rivet always
                            // takes two draws.
                            double small = rnd.NextDouble();
                            float value = looseness * Lerp(0.55f, 1f, (float)rnd.NextDouble());
                            if (r != main && small < 0.30) value = 0f;
                            k.RivetLooseness[r] = Mathf.Clamp(value, r == main ? 0.2f : 0f, 1f); }
                        break;
                    case DamageKind.CrackedScale:
                        k.ScaleCrack = Mathf.Clamp01(Lerp(0.3f, 0.75f, t) * Lerp(0.8f, 1.1f, (float)rnd.NextDouble()));
                        break;
                    case DamageKind.BentTip:
                        float bend = Lerp(0.3f, 0.95f, t) * Lerp(0.8f, 1.1f, (float)rnd.NextDouble());
                        // Level 1 caps the bend at 0.3, the floor keeps it at least 0.12, and a
                        // coin flip then picks its direction.
                        if (level1) bend = Mathf.Min(bend, Level1MaxTipBend);
                        bend = Mathf.Clamp(bend, 0.12f, 1f);
                        k.TipBend = rnd.NextDouble() < 0.5 ? bend : -bend;
                        break;
                    case DamageKind.MissingPart:
                        // The part comes from the list built above from def.Parts, so the lookup
                        // finds it by kind; it is marked both currently and originally missing,
                        // with zero quality and fit.
                        var part = k.GetPart(problem.Part);
                        if (part != null)
                        {
                            part.Missing = true; part.WasMissing = true;
                            part.FitQuality = 0f; part.Quality = 0f;
                        }
                        break;
                }
            }
            // Snapshots taken after all problems are applied, so the Initial values record the
            // starting damage; for rivets the worst one is stored.
            k.InitialMechanismStiffness = k.MechanismStiffness;
            k.InitialRivetLooseness = k.MaxRivetLooseness();
            k.InitialScaleCrack = k.ScaleCrack;
            k.InitialTipBend = k.TipBend;
        }

        private sealed class Problem { public DamageKind Kind; public KnifePartKind Part; public double Order; }
        /// <summary>
        /// Draws degree and then order on every call. A signature kind uses the higher of chance
        /// and signatureChance; e.g. cleaver at Light has chance 0.95 · 0.45 ≈ 0.43 but floor 0.6,
        /// so its loose handle occurs whenever degree &lt; 0.6.
        /// </summary>
        private static void Roll(System.Collections.Generic.List<Problem> found, System.Random r,
            KnifeDefinition def, DamageKind kind, KnifePartKind part, float chance, float signatureChance)
        {
            bool signature = def.Signature == kind;
            double degree = r.NextDouble(), order = r.NextDouble();
            float threshold = signature ? Mathf.Max(chance, signatureChance) : chance;
            if (degree >= threshold) return;
            found.Add(new Problem { Kind = kind, Part = part, Order = signature ? -1 : order });
        }

        private static void AddChip(KnifeState k, int i, float depth)
        {
            if (i < 0 || i >= KnifeState.SegmentCount) return;
            var s = k.Edge[i];
            s.ChipDepth = Mathf.Max(s.ChipDepth, depth);
        }

        /// <summary>
        /// Unclamped interpolation; here t always comes from NextDouble or the 0..1 severity
        /// factor.
        /// </summary>
        private static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
    }
}
