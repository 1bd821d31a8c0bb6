/*
 * Turns the player profile into indented JSON with Unity's JsonUtility and reads it back, starting
 * a new game for empty, malformed or null input. After a successful parse, Repair rebuilds missing
 * containers, corrects the day and language, requests the stones implied by owned tools and drops
 * knives whose definition the catalog cannot find. Each remaining knife has its edge resized to
 * the segment count, and RepairKnife then clamps its repair values and matches its rivets and
 * parts to the catalog definition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenewKnife.Core
{
    // Persistence helpers. JSON via JsonUtility (no Newtonsoft dependency).
    public static class SaveSystem
    {
        public static string ToJson(PlayerProfile p)
        {
            // A null profile is written out as a fresh game; the passed profile is stamped with
            // the current save version, so the caller's object changes too.
            if (p == null) p = PlayerProfile.NewGame();
            p.SaveVersion = PlayerProfile.CurrentSaveVersion;
            return JsonUtility.ToJson(p, true);
        }

        public static PlayerProfile FromJson(string json)
        {
            // An empty string, a parse exception or a null result all start a new game instead of
            // throwing.
            if (string.IsNullOrEmpty(json)) return PlayerProfile.NewGame();
            PlayerProfile p;
            try
            {
                p = JsonUtility.FromJson<PlayerProfile>(json);
            }
            catch (Exception)
            {
                return PlayerProfile.NewGame();
            }
            if (p == null) return PlayerProfile.NewGame();
            // Only a parsed profile goes through Repair.
            Repair(p);
            return p;
        }

        // Re-establish invariants after deserialization (JSON can produce nulls/short lists).
        private static void Repair(PlayerProfile p)
        {
            if (p.Tools == null) p.Tools = new ToolSet();
            if (p.Tools.Owned == null) p.Tools.Owned = new List<ShopItemId>();
            if (p.Day == null) p.Day = new DayState();
            // Day numbers start at 1, so zero or negative values are raised.
            if (p.Day.DayNumber < 1) p.Day.DayNumber = 1;
            if (p.Inventory == null) p.Inventory = new List<KnifeState>();
            if (p.Stones == null) p.Stones = new List<StoneState>();
            // Any language other than cs or en, including null, becomes cs.
            if (p.Language != "cs" && p.Language != "en") p.Language = "cs";

            // Removal walks backward so that RemoveAt does not shift the indices still to be
            // visited.
            for (int i = p.Stones.Count - 1; i >= 0; i--)
                if (p.Stones[i] == null) p.Stones.RemoveAt(i);
            // RiverStone is requested for every profile, the coarse and fine stones only with
            // DoubleStone, and the strop only with Strop.
            p.GetStone(StoneKind.RiverStone);
            if (p.Tools.Has(ShopItemId.DoubleStone))
            {
                p.GetStone(StoneKind.Coarse240);
                p.GetStone(StoneKind.Fine800);
            }
            if (p.Tools.Has(ShopItemId.Strop)) p.GetStone(StoneKind.Strop);

            for (int i = p.Inventory.Count - 1; i >= 0; i--)
            {
                KnifeState k = p.Inventory[i];
                // Knives the catalog cannot resolve are dropped, so RepairKnife only sees knives
                // with a known definition.
                if (k == null || KnifeCatalog.Get(k.DefinitionId) == null)
                {
                    p.Inventory.RemoveAt(i);
                    continue;
                }
                if (k.PassedTests == null) k.PassedTests = new List<SharpnessTestKind>();
                k.RustTraces = float.IsNaN(k.RustTraces) ? 0f : Mathf.Clamp01(k.RustTraces);
                // A wrong-length edge is rebuilt at SegmentCount, keeping saved segments by index
                // and dropping any extras; a shorter saved edge keeps its segments at the front
                // and gets fresh ones after them.
                if (k.Edge == null || k.Edge.Length != EdgeMath.SegmentCount)
                {
                    EdgeSegment[] fresh = KnifeState.CreateEdge();
                    if (k.Edge != null)
                        for (int j = 0; j < fresh.Length && j < k.Edge.Length; j++)
                            if (k.Edge[j] != null) fresh[j] = k.Edge[j];
                    k.Edge = fresh;
                }
                // JSON can leave single slots null, so each one gets a default segment.
                for (int j = 0; j < k.Edge.Length; j++)
                    if (k.Edge[j] == null) k.Edge[j] = new EdgeSegment();
                RepairKnife(k);
            }
        }

        /// <summary>
        /// NaN becomes 0, and every other value is clamped to 0..1.
        /// </summary>
        private static float Clean01(float v) { return float.IsNaN(v) ? 0f : Mathf.Clamp01(v); }

        private static void RepairKnife(KnifeState k)
        {
            KnifeDefinition def = k.Definition;

            // --- clean-and-repair state ---
            k.InitialHandleGrime = Clean01(k.InitialHandleGrime);
            k.HandleGrimeRemaining = Clean01(k.HandleGrimeRemaining);
            k.HandleScratches = Clean01(k.HandleScratches);
            // Non-folding knives have no mechanism, so their stiffness is set to 0.
            k.MechanismStiffness = def.Folding ? Clean01(k.MechanismStiffness) : 0f;
            k.InitialMechanismStiffness = Clean01(k.InitialMechanismStiffness);
            k.PivotOil = Clean01(k.PivotOil);
            if (k.ForcedCount < 0) k.ForcedCount = 0;
            k.ScaleCrack = Clean01(k.ScaleCrack);
            k.InitialScaleCrack = Clean01(k.InitialScaleCrack);
            k.CrackGlued = Clean01(k.CrackGlued);
            // Bend is signed, so it is clamped to -1..1 rather than 0..1.
            k.TipBend = float.IsNaN(k.TipBend) ? 0f : Mathf.Clamp(k.TipBend, -1f, 1f);
            k.InitialTipBend = float.IsNaN(k.InitialTipBend) ? 0f : Mathf.Clamp(k.InitialTipBend, -1f, 1f);
            // Fatigue is only floored at 0, because TapTip lets it exceed 1.
            k.TipFatigue = float.IsNaN(k.TipFatigue) ? 0f : Mathf.Max(0f, k.TipFatigue);
            k.TipLost = Clean01(k.TipLost);
            k.InitialRivetLooseness = Clean01(k.InitialRivetLooseness);

            // --- pinned rivets vs catalog ---
            int want = Mathf.Max(0, def.RivetCount);
            // Saved rivet values are kept by index, surplus rivets are dropped, and new rivets
            // start at 0 looseness.
            if (k.RivetLooseness == null || k.RivetLooseness.Length != want)
            {
                float[] nr = new float[want];
                if (k.RivetLooseness != null)
                    for (int i = 0; i < nr.Length && i < k.RivetLooseness.Length; i++) nr[i] = k.RivetLooseness[i];
                k.RivetLooseness = nr;
            }
            for (int i = 0; i < k.RivetLooseness.Length; i++)
                k.RivetLooseness[i] = Clean01(k.RivetLooseness[i]);

            // --- parts (repair existing saves when the catalog gains parts) ---
            if (k.Parts == null) k.Parts = new List<PartState>();
            for (int i = k.Parts.Count - 1; i >= 0; i--)
            {
                PartState ps = k.Parts[i];
                // Null entries and part kinds the definition lacks are removed and the rest are
                // clamped; then each part kind the definition lists but the knife lacks is added
                // with default state.
                if (ps == null || !def.HasPart(ps.Kind)) { k.Parts.RemoveAt(i); continue; }
                ps.Quality = Clean01(ps.Quality);
                ps.FitQuality = Clean01(ps.FitQuality);
            }
            if (def.Parts != null)
                for (int i = 0; i < def.Parts.Count; i++)
                    if (k.GetPart(def.Parts[i]) == null)
                    {
                        PartState fresh = new PartState();
                        fresh.Kind = def.Parts[i];
                        k.Parts.Add(fresh);
                    }
        }
    }
}
