/*
 * Builds the translation-key strings the core emits and collects them into lists for export. Fixed
 * keys are constants. Enum-based keys come from helpers that lower-case the enum member name.
 * Pooled auction lines are numbered per reaction through LineKey and mapped back through
 * ReactionOf. AllKeys assembles the export by walking the knife catalog, each enum's values, the
 * listed constants, and the separate ConditionKeys, RepairKeys and AuctionLineKeys lists, in that
 * fixed order.
 */
using System.Collections.Generic;

namespace RenewKnife.Core
{
    /// <summary>Translation-key ids for everything the core emits (lower-case, dot-separated).</summary>
    public static class CoreKeys
    {
        /// <summary>
        /// Uses the enum member's name lower-cased with the invariant culture, so the result does
        /// not depend on the machine's locale. Renaming an enum member therefore renames every key
        /// built from it. A value with no declared member formats as its number, so it gives a key
        /// such as "damage.7".
        /// </summary>
        private static string Low(System.Enum e) => e.ToString().ToLowerInvariant();

        // Test descriptions & reasons.
        public const string PaperJerky = "test.paper.jerky";
        /// <summary>
        /// Ordinary constants cover the keys that are not derived from an enum or an id. AllKeys
        /// and its helper lists add them to the export one by one, so a new constant reaches the
        /// export only if it is also added there.
        /// </summary>
        public const string TomatoPressure = "test.tomato.pressure";
        public const string TestLocked = "test.locked";

        // Supply market.
        public const string MarketHintMissingPart = "market.hint.missingpart";

        // Repair tasks.
        public const string RepairBlockMechanism = "repair.block.mechanism";
        public const string RepairBlockLoose = "repair.block.loose";
        public const string RepairBlockBent = "repair.block.bent";
        public const string RepairBlockPart = "repair.block.part";
        public const string RepairMsgForced = "repair.msg.forced";
        public const string RepairMsgSnapped = "repair.msg.snapped";
        public const string RepairMsgChipped = "repair.msg.chipped";
        public const string RepairMsgFree = "repair.msg.free";
        public const string RepairMsgNeedHammer = "repair.msg.needhammer";
        public const string RepairMsgNeedOil = "repair.msg.needoil";
        public const string RepairMsgNeedFile = "repair.msg.needfile";
        public const string RepairMsgNeedKit = "repair.msg.needkit";
        public const string RepairMsgNeedButton = "repair.msg.needbutton";
        public const string RepairMsgCracked = "repair.msg.cracked";
        public const string RepairMsgTight = "repair.msg.tight";
        public const string RepairMsgOvershot = "repair.msg.overshot";
        public const string RepairMsgStraight = "repair.msg.straight";

        // Auction narration.
        public const string AuctionChefSymmetry = "auction.chef.symmetry";
        public const string AuctionChefSharp = "auction.chef.sharp";
        public const string AuctionChefKitchen = "auction.chef.kitchen";
        public const string AuctionChefDull = "auction.chef.dull";
        public const string AuctionChefNotKitchen = "auction.chef.notkitchen";
        public const string AuctionButcherRust = "auction.butcher.rust";
        public const string AuctionButcherWork = "auction.butcher.work";
        public const string AuctionButcherClean = "auction.butcher.clean";
        public const string AuctionButcherMeh = "auction.butcher.meh";
        public const string AuctionResellerTooHigh = "auction.reseller.toohigh";
        public const string AuctionResellerBargain = "auction.reseller.bargain";
        public const string AuctionResellerMeh = "auction.reseller.meh";
        // Condition-driven bidder lines.
        public const string AuctionChefDirty = "auction.chef.dirty";
        /// <summary>
        /// The keys from here through AuctionSvobodaDirty reach the export through ConditionKeys.
        /// AuctionChefUnrepaired, AuctionButcherLoose and AuctionResellerDamaged are added by
        /// RepairKeys instead.
        /// </summary>
        public const string AuctionButcherDirty = "auction.butcher.dirty";
        public const string AuctionButcherTraces = "auction.butcher.traces";
        public const string AuctionResellerDirty = "auction.reseller.dirty";
        public const string AuctionAdamecBeauty = "auction.adamec.beauty";
        public const string AuctionAdamecDirty = "auction.adamec.dirty";
        public const string AuctionAdamecTraces = "auction.adamec.traces";
        public const string AuctionAdamecScratches = "auction.adamec.scratches";
        public const string AuctionAdamecWorn = "auction.adamec.worn";
        public const string AuctionAdamecMeh = "auction.adamec.meh";
        public const string AuctionSvobodaAutomatic = "auction.svoboda.automatic";
        public const string AuctionSvobodaStylish = "auction.svoboda.stylish";
        public const string AuctionSvobodaPocket = "auction.svoboda.pocket";
        public const string AuctionSvobodaPlain = "auction.svoboda.plain";
        public const string AuctionSvobodaDirty = "auction.svoboda.dirty";
        public const string AuctionDemoGood = "auction.demo.good";
        public const string AuctionDemoBad = "auction.demo.bad";
        public const string AuctionNoBids = "auction.nobids";
        public const string AuctionChefUnrepaired = "auction.chef.unrepaired";
        public const string AuctionButcherLoose = "auction.butcher.loose";
        public const string AuctionResellerDamaged = "auction.reseller.damaged";
        public const string AuctionAdamecNotOriginal = "auction.adamec.notoriginal";
        public const string AuctionAdamecMissing = "auction.adamec.missing";
        public const string AuctionAdamecCracked = "auction.adamec.cracked";
        public const string AuctionAdamecBrokenTip = "auction.adamec.brokentip";
        public const string AuctionAdamecUnrepaired = "auction.adamec.unrepaired";
        public const string AuctionSvobodaStiff = "auction.svoboda.stiff";
        public const string AuctionSvobodaNotOriginal = "auction.svoboda.notoriginal";
        public const string AuctionSvobodaMissing = "auction.svoboda.missing";
        public const string AuctionSvobodaDamaged = "auction.svoboda.damaged";
        public const string AuctionDanekDelight = "auction.danek.delight";
        public const string AuctionDanekMeh = "auction.danek.meh";
        public const string AuctionDanekToy = "auction.danek.toy";
        public const string AuctionDanekFragile = "auction.danek.fragile";
        public const string AuctionDanekLoose = "auction.danek.loose";
        public const string AuctionDanekDirty = "auction.danek.dirty";
        public const string AuctionDanekUnrepaired = "auction.danek.unrepaired";

        // Well-maintainedness rating.
        public const string RatingCleanliness = "rating.cleanliness";
        /// <summary>
        /// AllKeys adds the six score labels through RatingMultiplier directly. The notes are
        /// split: mud, rust, blood, traces, scratches and price-capped go through ConditionKeys,
        /// and the handle, mechanism, tip and part notes go through RepairKeys.
        /// </summary>
        public const string RatingRepair = "rating.repair";
        public const string RatingSharpness = "rating.sharpness";
        public const string RatingSymmetry = "rating.symmetry";
        public const string RatingOverall = "rating.overall";
        public const string RatingMultiplier = "rating.multiplier";
        public const string RatingNoteMud = "rating.note.mud";
        public const string RatingNoteRust = "rating.note.rust";
        public const string RatingNoteBlood = "rating.note.blood";
        public const string RatingNoteTraces = "rating.note.traces";
        public const string RatingNoteCrossScratches = "rating.note.crossscratches";
        public const string RatingNoteFlankScratches = "rating.note.flankscratches";
        public const string RatingRustTraces = "rating.rusttraces";
        public const string RatingScratches = "rating.scratches";
        public const string RatingPriceCapped = "rating.pricecapped";
        public const string RatingNoteHandleGrime = "rating.note.handlegrime";
        public const string RatingNoteHandleScratches = "rating.note.handlescratches";
        public const string RatingNoteStiff = "rating.note.stiff";
        public const string RatingNoteLoose = "rating.note.loose";
        public const string RatingNoteCrack = "rating.note.crack";
        public const string RatingNoteBentTip = "rating.note.benttip";
        public const string RatingNoteBrokenTip = "rating.note.brokentip";
        public const string RatingNoteMissingPart = "rating.note.missingpart";
        public const string RatingNoteNotOriginal = "rating.note.notoriginal";

        // Money.
        public const string MoneyFormat = "money.format";

        // ---- Knives, enums, shop, cut narration ----

        public static string KnifeName(string id) => "knife." + id + ".name";
        /// <summary>
        /// Unlike the enum helpers, these insert the id exactly as given, with no case change. A
        /// null id turns into an empty segment through string concatenation, giving "knife..name".
        /// </summary>
        public static string KnifeDesc(string id) => "knife." + id + ".desc";

        /// <summary>
        /// Each helper is a prefix plus the lower-cased member name, so these keys line up with the
        /// enum declarations rather than with constants here.
        /// </summary>
        public static string Category(KnifeCategory c) => "category." + Low(c);
        public static string Damage(DamageKind d) => "damage." + Low(d);
        public static string SeverityName(Severity s) => "severity." + Low(s);
        public static string StoneName(StoneKind s) => "stone." + Low(s);

        public static string CleaningToolName(CleaningTool t) => "cleaning." + Low(t);

        /// <summary>
        /// Each test kind gets four keys that share the "test.&lt;kind&gt;" stem, and AllKeys adds
        /// all four together for every declared kind.
        /// </summary>
        public static string TestName(SharpnessTestKind t) => "test." + Low(t) + ".name";
        public static string TestDesc(SharpnessTestKind t) => "test." + Low(t) + ".desc";
        public static string TestPass(SharpnessTestKind t) => "test." + Low(t) + ".pass";
        public static string TestFail(SharpnessTestKind t) => "test." + Low(t) + ".fail";

        /// <summary>Dominant-damage wordings used by the market hints, in order.</summary>
        public static readonly string[] MarketDominants = { "mud", "rust", "edge" };

        public static string BidderName(BidderKind b) => "bidder." + Low(b) + ".name";
        public static string AuctionBid(BidderKind b) => "auction.bid." + Low(b);
        public static string AuctionSold(BidderKind b) => "auction.sold." + Low(b);
        public static string AuctionGiveUp(BidderKind b) => "auction.giveup." + Low(b);
        public static string AuctionWin(BidderKind b) => "auction.win." + Low(b);

        /// <summary>Line id for the <paramref name="n"/>-th wording of a reaction; 1 is the bare id.</summary>
        public static string LineKey(string reaction, int n) =>
            n <= 1 ? reaction : reaction + "." + n;
        /// <summary>
        /// LineKey numbers the wordings of a reaction: n of 1 or less returns the reaction
        /// unchanged, and n of 3 on "auction.chef.dull" gives "auction.chef.dull.3". The wording
        /// count comes from BidderLines.Count, and AuctionLineKeys uses it to bound the numbering.
        /// </summary>
        public static int LineCount(string reaction) => BidderLines.Count(reaction);

        /// <summary>The reaction a line id belongs to — the id without its numeric suffix.</summary>
        public static string ReactionOf(string lineKey)
        {
            // Null and empty input are returned as they are rather than throwing.
            if (string.IsNullOrEmpty(lineKey)) return lineKey;
            int dot = lineKey.LastIndexOf('.');
            // With no dot, a dot in first position, or a trailing dot, there is no suffix to
            // strip, so the key comes back whole.
            if (dot <= 0 || dot == lineKey.Length - 1) return lineKey;
            // The key is stripped only if every character after the last dot is a digit.
            // "auction.chef.dull.3" loses ".3", while "auction.chef.dull" stays whole because
            // "dull" is not numeric. ReactionOf therefore undoes LineKey only for reactions whose
            // own last segment is not all digits.
            for (int i = dot + 1; i < lineKey.Length; i++)
                if (lineKey[i] < '0' || lineKey[i] > '9') return lineKey;
            // Cuts at the last dot, so only one numeric suffix is removed: "a.2.3" becomes "a.2".
            return lineKey.Substring(0, dot);
        }
        public static string ShopName(ShopItemId id) => "shop." + Low(id) + ".name";
        public static string ShopDesc(ShopItemId id) => "shop." + Low(id) + ".desc";

        /// <summary>
        /// The dominant segment is inserted as passed, without a check. The export only enumerates
        /// the three words in MarketDominants, so a hint built with any other word is not in
        /// AllKeys.
        /// </summary>
        public static string MarketHint(Severity s, string dominant) =>
            "market.hint." + Low(s) + "." + dominant;

        /// <summary>
        /// CutOutcome.None would map to "cut.none", which the export loop leaves out.
        /// </summary>
        public static string CutOutcomeKey(CutOutcome o) => "cut." + Low(o);

        public static string MechanismName(MechanismKind m) => "mechanism." + Low(m);
        public static string HandleMaterialName(HandleMaterial m) => "handlematerial." + Low(m);
        public static string GrimeName(HandleGrimeKind g) => "grime." + Low(g);
        public static string PartName(KnifePartKind p) => "part." + Low(p);
        public static string RepairTaskLabel(RepairKind r) => "repair.task." + Low(r);
        public static string RepairTaskHint(RepairKind r) => "repair.task." + Low(r) + ".hint";

        /// <summary>Every key the core might emit.</summary>
        public static List<string> AllKeys()
        {
            // Each call builds a new list, so callers may change it without touching later
            // results. Keys keep the order in which they are added here, and nothing removes
            // duplicates.
            var keys = new List<string>();

            // Knife keys are read from the catalog entries' own NameKey and DescKey rather than
            // rebuilt with KnifeName and KnifeDesc.
            foreach (var k in KnifeCatalog.All) { keys.Add(k.NameKey); keys.Add(k.DescKey); }
            foreach (KnifeCategory c in System.Enum.GetValues(typeof(KnifeCategory))) keys.Add(Category(c));
            foreach (DamageKind d in System.Enum.GetValues(typeof(DamageKind))) keys.Add(Damage(d));
            // Each severity adds its name plus one hint per entry in MarketDominants. With three
            // severities that is 3 × (1 + 3) = 12 keys.
            foreach (Severity s in System.Enum.GetValues(typeof(Severity)))
            {
                keys.Add(SeverityName(s));
                for (int i = 0; i < MarketDominants.Length; i++)
                    keys.Add(MarketHint(s, MarketDominants[i]));
            }
            foreach (StoneKind s in System.Enum.GetValues(typeof(StoneKind))) keys.Add(StoneName(s));
            foreach (CleaningTool t in System.Enum.GetValues(typeof(CleaningTool))) keys.Add(CleaningToolName(t));
            foreach (SharpnessTestKind t in System.Enum.GetValues(typeof(SharpnessTestKind)))
            {
                keys.Add(TestName(t)); keys.Add(TestDesc(t)); keys.Add(TestPass(t)); keys.Add(TestFail(t));
            }
            // These three fixed test keys are added separately from the per-kind test keys built
            // above.
            keys.Add(PaperJerky); keys.Add(TomatoPressure); keys.Add(TestLocked);
            // For each bidder this adds the name, bid and sold lines, built from the lower-cased
            // member name.
            foreach (BidderKind b in System.Enum.GetValues(typeof(BidderKind)))
            {
                keys.Add(BidderName(b)); keys.Add(AuctionBid(b)); keys.Add(AuctionSold(b));
            }
            // Every shop item contributes a name key and a description key.
            foreach (ShopItemId id in System.Enum.GetValues(typeof(ShopItemId)))
            { keys.Add(ShopName(id)); keys.Add(ShopDesc(id)); }
            // None is left out of the export. Every other outcome gets a "cut." key.
            foreach (CutOutcome o in System.Enum.GetValues(typeof(CutOutcome)))
                if (o != CutOutcome.None) keys.Add(CutOutcomeKey(o));

            keys.Add(AuctionChefSymmetry); keys.Add(AuctionChefSharp); keys.Add(AuctionChefKitchen);
            keys.Add(AuctionChefDull); keys.Add(AuctionChefNotKitchen);
            keys.Add(AuctionButcherRust); keys.Add(AuctionButcherWork); keys.Add(AuctionButcherClean); keys.Add(AuctionButcherMeh);
            keys.Add(AuctionResellerTooHigh); keys.Add(AuctionResellerBargain); keys.Add(AuctionResellerMeh);
            keys.Add(AuctionDemoGood); keys.Add(AuctionDemoBad); keys.Add(AuctionNoBids);
            // The condition lines and notes are spliced in between the fixed auction lines and the
            // rating labels, which is where they appear in the exported order.
            keys.AddRange(ConditionKeys());
            keys.Add(RatingCleanliness); keys.Add(RatingRepair); keys.Add(RatingSharpness);
            keys.Add(RatingSymmetry); keys.Add(RatingOverall); keys.Add(RatingMultiplier);
            keys.Add(MoneyFormat);
            // Repair keys, and then the numbered auction pool, close the list, so the pooled lines
            // are always last.
            keys.AddRange(RepairKeys());
            keys.AddRange(AuctionLineKeys());
            return keys;
        }

        /// <summary>Condition-reactive bid lines and rating notes.</summary>
        public static List<string> ConditionKeys()
        {
            // Builds a new list on each call. AllKeys includes it, and it can also be called alone
            // when only condition-reactive keys are needed.
            var keys = new List<string>();
            keys.Add(AuctionChefDirty); keys.Add(AuctionButcherDirty); keys.Add(AuctionButcherTraces); keys.Add(AuctionResellerDirty);
            keys.Add(AuctionAdamecBeauty); keys.Add(AuctionAdamecDirty); keys.Add(AuctionAdamecTraces);
            keys.Add(AuctionAdamecScratches); keys.Add(AuctionAdamecWorn); keys.Add(AuctionAdamecMeh);
            keys.Add(AuctionSvobodaAutomatic); keys.Add(AuctionSvobodaStylish); keys.Add(AuctionSvobodaPocket);
            keys.Add(AuctionSvobodaPlain); keys.Add(AuctionSvobodaDirty);
            keys.Add(RatingNoteMud); keys.Add(RatingNoteRust); keys.Add(RatingNoteBlood); keys.Add(RatingNoteTraces);
            keys.Add(RatingNoteCrossScratches); keys.Add(RatingNoteFlankScratches); keys.Add(RatingRustTraces);
            keys.Add(RatingScratches); keys.Add(RatingPriceCapped);
            return keys;
        }

        /// <summary>Repair-task keys.</summary>
        public static List<string> RepairKeys()
        {
            // Collects the names for mechanisms, handle materials, grime and parts, the label and
            // hint for each repair kind, then the fixed repair messages, related notes and auction
            // lines.
            var keys = new List<string>();
            foreach (MechanismKind m in System.Enum.GetValues(typeof(MechanismKind))) keys.Add(MechanismName(m));
            foreach (HandleMaterial m in System.Enum.GetValues(typeof(HandleMaterial))) keys.Add(HandleMaterialName(m));
            foreach (HandleGrimeKind g in System.Enum.GetValues(typeof(HandleGrimeKind))) keys.Add(GrimeName(g));
            // KnifePartKind.None is skipped, so no "part.none" key is exported.
            foreach (KnifePartKind p in System.Enum.GetValues(typeof(KnifePartKind)))
                if (p != KnifePartKind.None) keys.Add(PartName(p));
            // Each repair kind gets a label and a hint, and the two differ only by the ".hint"
            // suffix.
            foreach (RepairKind r in System.Enum.GetValues(typeof(RepairKind)))
            { keys.Add(RepairTaskLabel(r)); keys.Add(RepairTaskHint(r)); }

            keys.Add(RepairBlockMechanism); keys.Add(RepairBlockLoose); keys.Add(RepairBlockBent); keys.Add(RepairBlockPart);
            keys.Add(RepairMsgForced); keys.Add(RepairMsgSnapped); keys.Add(RepairMsgChipped); keys.Add(RepairMsgFree);
            keys.Add(RepairMsgNeedHammer); keys.Add(RepairMsgNeedOil); keys.Add(RepairMsgNeedFile);
            keys.Add(RepairMsgNeedKit); keys.Add(RepairMsgNeedButton);
            keys.Add(RepairMsgCracked); keys.Add(RepairMsgTight); keys.Add(RepairMsgOvershot); keys.Add(RepairMsgStraight);
            keys.Add(MarketHintMissingPart);
            keys.Add(RatingNoteHandleGrime); keys.Add(RatingNoteHandleScratches); keys.Add(RatingNoteStiff);
            keys.Add(RatingNoteLoose); keys.Add(RatingNoteCrack); keys.Add(RatingNoteBentTip); keys.Add(RatingNoteBrokenTip);
            keys.Add(RatingNoteMissingPart); keys.Add(RatingNoteNotOriginal);
            keys.Add(AuctionChefUnrepaired); keys.Add(AuctionButcherLoose); keys.Add(AuctionResellerDamaged);
            return keys;
        }

        /// <summary>Every pooled auction line, numbered.</summary>
        public static List<string> AuctionLineKeys()
        {
            // Expands the pooled reactions that BidderLines.Reactions yields into their numbered
            // line ids.
            var keys = new List<string>();
            foreach (var id in BidderLines.Reactions())
                for (int n = LineCount(id), i = 1; i <= n; i++) keys.Add(LineKey(id, i));
            return keys;
        }
    }
}
