/*
 * Holds the fixed list of knife definitions the game draws from, built once when the class is
 * first used. Each entry is made in three nested steps. Make sets the blade data, the dirt and
 * chip biases and level 1. Rep fills in the mechanism, the handle, the repair biases, the
 * signature damage and the parts. Level2 optionally promotes the result. Get looks entries up by
 * id and OfLevel by level, and both scan the list in catalog order; the entry at index 0 is the
 * fallback when KnifeFactory.Create gets a null definition or KnifeState.Definition meets an
 * unknown id.
 */
using System.Collections.Generic;

namespace RenewKnife.Core
{
    /// <summary>
    /// Статический каталог ножей для игры. ID — стабильные строковые имена,
    /// чтобы сохранения не зависели от порядка элементов перечислений.
    /// Damage-bias значения — первичная балансировка.
    /// </summary>
    public static class KnifeCatalog
    {
        /// <summary>
        /// Builds a level 1 definition from the blade and edge-damage data; the name key is derived
        /// from the id, so "paring" gets "knife.paring.name". The folding flag set here is
        /// overwritten by Rep, which every catalog entry passes through.
        /// </summary>
        private static KnifeDefinition Make(string id, KnifeCategory cat, float angle, int difficulty, int basePrice, float bladeCm,
            bool singleBevel, bool serrated, bool folding, float mud, float rust, float chips)
        {
            return new KnifeDefinition
            {
                Id = id, NameKey = "knife." + id + ".name", Level = 1, Category = cat,
                TargetAngleDeg = angle, Difficulty = difficulty, BasePrice = basePrice,
                BladeLengthCm = bladeCm, SingleBevel = singleBevel, Serrated = serrated, Folding = folding,
                MudBias = mud, RustBias = rust, ChipBias = chips,
            };
        }

        /// <summary>
        /// Fills in handle and repair data on the given definition and returns it, so the calls
        /// nest inside l.Add. After the rivet count and grime kind, the positional arguments are
        /// grime, stiff, loose, crack, bent-tip and missing biases, then the signature damage kind,
        /// which KnifeFactory rolls with a higher floor and places first.
        /// </summary>
        private static KnifeDefinition Rep(KnifeDefinition d, MechanismKind mech, HandleMaterial mat, int rivets,
            HandleGrimeKind grime, float grimeBias, float stiff, float loose, float crack, float bent, float missing,
            DamageKind signature, params KnifePartKind[] parts)
        {
            // Folding and Automatic come from the mechanism alone, so Fixed always gives a
            // non-folding knife whatever Make was given.
            d.Mechanism = mech; d.Folding = mech != MechanismKind.Fixed; d.Automatic = mech == MechanismKind.Automatic;
            d.HandleMaterial = mat; d.RivetCount = rivets; d.Grime = grime; d.GrimeBias = grimeBias;
            // A stiff bias is kept only for folding knives and a loose bias only when there are
            // rivets, so a knife lacking the matching hardware ends up with zero for that bias.
            d.StiffBias = d.Folding ? stiff : 0f; d.LooseBias = rivets > 0 ? loose : 0f;
            d.CrackBias = crack; d.BentTipBias = bent; d.MissingBias = missing; d.Signature = signature;
            // A new list is always made, so a call with no parts gives an empty list rather than
            // null; the null check covers an explicit null array.
            d.Parts = new List<KnifePartKind>();
            if (parts != null) for (int i = 0; i < parts.Length; i++) d.Parts.Add(parts[i]);
            return d;
        }

        /// <summary>
        /// Sets level 2, which exempts the knife from KnifeFactory's level 1 caps on rivet
        /// looseness and tip bend, and records whether it is an outdoor knife.
        /// </summary>
        private static KnifeDefinition Level2(KnifeDefinition d, bool outdoor)
        {
            d.Level = 2; d.Outdoor = outdoor; return d;
        }

        /// <summary>
        /// Order matters: index 0 (paring) is the fallback definition, and OfLevel returns entries
        /// in this order. There are 18 entries, 8 at level 1 and 10 at level 2.
        /// </summary>
        private static List<KnifeDefinition> BuildAll()
        {
            var l = new List<KnifeDefinition>();

            // Уровень 1: бытовые и кухонные.
            l.Add(Rep(Make("paring", KnifeCategory.Kitchen, 20f, 1, 80, 8f, false, false, false, 0.55f, 0.20f, 0.10f),
                MechanismKind.Fixed, HandleMaterial.Plastic, 2, HandleGrimeKind.Grease, 0.70f, 0f, 0.25f, 0f, 0.15f, 0f,
                DamageKind.DullEdge));
            l.Add(Rep(Make("rybicka", KnifeCategory.Pocket, 20f, 1, 120, 7f, false, false, true, 0.75f, 0.45f, 0.15f),
                MechanismKind.SlipJoint, HandleMaterial.Plastic, 2, HandleGrimeKind.DriedDirt, 0.60f, 0.85f, 0.15f, 0f, 0.10f, 0f,
                DamageKind.StiffMechanism));
            l.Add(Rep(Make("mushroom", KnifeCategory.Pocket, 20f, 1, 150, 6.5f, false, false, true, 0.95f, 0.25f, 0.10f),
                MechanismKind.SlipJoint, HandleMaterial.Wood, 1, HandleGrimeKind.DriedDirt, 0.90f, 0.35f, 0.20f, 0.15f, 0.10f, 0.85f,
                DamageKind.MissingPart, KnifePartKind.Brush));

            l.Add(Rep(Make("chef20", KnifeCategory.Kitchen, 20f, 2, 250, 20f, false, false, false, 0.25f, 0.30f, 0.70f),
                MechanismKind.Fixed, HandleMaterial.Wood, 3, HandleGrimeKind.Grease, 0.50f, 0f, 0.35f, 0.10f, 0.15f, 0f,
                DamageKind.DullEdge));
            l.Add(Rep(Make("bread", KnifeCategory.Kitchen, 20f, 2, 200, 22f, false, true, false, 0.35f, 0.85f, 0.20f),
                MechanismKind.Fixed, HandleMaterial.Wood, 3, HandleGrimeKind.Grease, 0.45f, 0f, 0.30f, 0.10f, 0.05f, 0f,
                DamageKind.DullEdge));
            l.Add(Rep(Make("twistlock", KnifeCategory.Pocket, 18f, 2, 220, 8.5f, false, false, true, 0.45f, 0.75f, 0.20f),
                MechanismKind.TwistLock, HandleMaterial.Wood, 0, HandleGrimeKind.DriedDirt, 0.55f, 0.90f, 0f, 0.20f, 0.10f, 0.20f,
                DamageKind.StiffMechanism, KnifePartKind.LockRing));
            l.Add(Rep(Make("grafting", KnifeCategory.Work, 20f, 2, 260, 6f, true, false, true, 0.60f, 0.60f, 0.20f),
                MechanismKind.SlipJoint, HandleMaterial.Plastic, 2, HandleGrimeKind.DriedDirt, 0.65f, 0.40f, 0.20f, 0f, 0.10f, 0f,
                DamageKind.DullEdge));
            l.Add(Rep(Make("electrician", KnifeCategory.Work, 22f, 2, 180, 6.5f, false, false, true, 0.50f, 0.30f, 0.90f),
                MechanismKind.SlipJoint, HandleMaterial.Plastic, 2, HandleGrimeKind.Grease, 0.60f, 0.45f, 0.20f, 0f, 0.20f, 0f,
                DamageKind.DullEdge));
            // Though listed with the level 1 group, multitool is wrapped in Level2 and so belongs
            // to level 2.
            l.Add(Level2(Rep(Make("multitool", KnifeCategory.Pocket, 20f, 3, 600, 6f, false, false, true, 0.80f, 0.30f, 0.30f),
                MechanismKind.Multitool, HandleMaterial.Plastic, 0, HandleGrimeKind.DriedDirt, 0.70f, 0.90f, 0f, 0f, 0.10f, 0.80f,
                DamageKind.MissingPart, KnifePartKind.HandleScale), false));

            l.Add(Level2(Rep(Make("hunting", KnifeCategory.Work, 22f, 3, 900, 12f, false, false, false, 0.40f, 0.75f, 0.35f),
                MechanismKind.Fixed, HandleMaterial.Antler, 0, HandleGrimeKind.DriedDirt, 0.60f, 0f, 0f, 0.85f, 0.15f, 0.15f,
                DamageKind.CrackedScale, KnifePartKind.Guard), true));
            l.Add(Level2(Rep(Make("puukko", KnifeCategory.Work, 23f, 2, 700, 9.5f, false, false, false, 0.90f, 0.35f, 0.25f),
                MechanismKind.Fixed, HandleMaterial.Wood, 0, HandleGrimeKind.DriedDirt, 0.80f, 0f, 0f, 0.15f, 0.15f, 0f,
                DamageKind.DullEdge), true));
            l.Add(Level2(Rep(Make("boning", KnifeCategory.Kitchen, 18f, 3, 450, 15f, false, false, false, 0.20f, 0.30f, 0.30f),
                MechanismKind.Fixed, HandleMaterial.Wood, 3, HandleGrimeKind.Grease, 0.90f, 0f, 0.30f, 0.10f, 0.95f, 0f,
                DamageKind.BentTip), false));
            l.Add(Level2(Rep(Make("cleaver", KnifeCategory.Kitchen, 30f, 3, 550, 18f, false, false, false, 0.20f, 0.40f, 0.95f),
                MechanismKind.Fixed, HandleMaterial.Wood, 3, HandleGrimeKind.Grease, 0.70f, 0f, 0.95f, 0.15f, 0f, 0f,
                DamageKind.LooseHandle), false));
            l.Add(Level2(Rep(Make("fillet", KnifeCategory.Kitchen, 15f, 3, 500, 18f, false, false, false, 0.20f, 0.85f, 0.25f),
                MechanismKind.Fixed, HandleMaterial.Wood, 0, HandleGrimeKind.Grease, 0.50f, 0f, 0f, 0.10f, 0.30f, 0f,
                DamageKind.DullEdge), false));
            l.Add(Level2(Rep(Make("krivak", KnifeCategory.Pocket, 20f, 3, 800, 8f, false, false, true, 0.40f, 0.80f, 0.30f),
                MechanismKind.Friction, HandleMaterial.Wood, 2, HandleGrimeKind.DriedDirt, 0.55f, 0.40f, 0.90f, 0.15f, 0.10f, 0f,
                DamageKind.LooseHandle), false));
            l.Add(Level2(Rep(Make("machete", KnifeCategory.Work, 30f, 3, 650, 45f, false, false, false, 0.50f, 0.95f, 0.90f),
                MechanismKind.Fixed, HandleMaterial.Wood, 3, HandleGrimeKind.DriedDirt, 0.60f, 0f, 0.45f, 0.15f, 0.25f, 0f,
                DamageKind.DullEdge), true));
            l.Add(Level2(Rep(Make("military", KnifeCategory.Work, 25f, 3, 1100, 17f, false, false, false, 0.90f, 0.40f, 0.40f),
                MechanismKind.Fixed, HandleMaterial.Leather, 0, HandleGrimeKind.DriedDirt, 0.80f, 0f, 0f, 0f, 0.15f, 0.85f,
                DamageKind.MissingPart, KnifePartKind.Guard), true));
            l.Add(Level2(Rep(Make("switchblade", KnifeCategory.Pocket, 20f, 3, 950, 8.5f, false, false, true, 0.30f, 0.45f, 0.20f),
                MechanismKind.Automatic, HandleMaterial.Horn, 2, HandleGrimeKind.Grease, 0.60f, 0.75f, 0.20f, 0.20f, 0.10f, 0.20f,
                DamageKind.StiffMechanism, KnifePartKind.Button), false));

            return l;
        }

        /// <summary>
        /// Built once during static initialisation; All exposes this same list as a read-only view,
        /// so no entry can be added or removed through it.
        /// </summary>
        private static readonly List<KnifeDefinition> all = BuildAll();

        public static IReadOnlyList<KnifeDefinition> All => all;

        /// <summary>
        /// Linear scan with ordinal string equality; returns null for a null, empty or unknown id,
        /// and the first match if ids repeat.
        /// </summary>
        public static KnifeDefinition Get(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            int c = all.Count;
            for (int i = 0; i < c; i++) if (all[i].Id == id) return all[i];
            return null;
        }

        /// <summary>
        /// A new list on every call, in catalog order; a level with no entries gives an empty list.
        /// </summary>
        public static List<KnifeDefinition> OfLevel(int level)
        {
            var result = new List<KnifeDefinition>();
            for (int i = 0; i < all.Count; i++) if (all[i].Level == level) result.Add(all[i]);
            return result;
        }
    }
}
