/*
 * Checks the repair rules of the core model on catalog knives with all damage cleared: which
 * repair tasks are listed, which of them block sharpening, and how oiling, joint work, rivet and
 * tip hammer taps, and buying, making and fitting parts change a knife. Each test builds knives
 * with Clean and tool sets with Tools, adds only the damage it checks, then calls RepairModel
 * methods and reads both the returned result and the knife's own fields. Joint work gets a Random
 * seeded with 1, so its outcome repeats between runs, while the tap calls pass null.
 */
using System.Collections.Generic;
using RenewKnife.Core;
using Xunit;

namespace RenewKnife.Tests
{
    public class CoreRepairTests
    {
        /// <summary>
        /// Builds a Light knife of the given catalog id with seed 1, then zeroes stiffness, every
        /// rivet's looseness, the crack, tip bend and handle grime, and marks every part present
        /// and never missing. The initial values are zeroed too, because a task stays listed once
        /// done, as the first test shows by lowering only the current stiffness.
        /// </summary>
        static KnifeState Clean(string id)
        {
            var k = KnifeFactory.Create(KnifeCatalog.Get(id), Severity.Light, 1);
            k.MechanismStiffness = k.InitialMechanismStiffness = 0f;
            for (int i = 0; i < k.RivetLooseness.Length; i++) k.RivetLooseness[i] = 0f;
            k.InitialRivetLooseness = 0f;
            k.ScaleCrack = 0f; k.TipBend = k.InitialTipBend = 0f;
            k.HandleGrimeRemaining = k.InitialHandleGrime = 0f;
            foreach (var p in k.Parts) { p.Missing = p.WasMissing = false; }
            return k;
        }

        /// <summary>
        /// A ToolSet owning exactly the given items; Tools() with no arguments owns nothing, which
        /// the no-tool checks rely on.
        /// </summary>
        static ToolSet Tools(params ShopItemId[] ids) => new ToolSet { Owned = new List<ShopItemId>(ids) };

        /// <summary>
        /// First listed task of that kind, or the default that List.Find gives when none is listed.
        /// </summary>
        static RepairTask TaskOf(KnifeState k, RepairKind kind) => RepairModel.Tasks(k).Find(t => t.Kind == kind);

        [Fact]
        public void TasksStayListedWhenDoneAndOnlyHeavyDamageBlocks()
        {
            var k = Clean("rybicka");
            // A clean knife lists no task and nothing blocks sharpening.
            Assert.Empty(RepairModel.Tasks(k));
            Assert.True(RepairModel.CanSharpen(k));

            // Setting the initial stiffness as well lists FreeMechanism; at 0.8 it is undone,
            // blocks, and is reported under the mechanism key.
            k.MechanismStiffness = k.InitialMechanismStiffness = 0.8f;
            var t = TaskOf(k, RepairKind.FreeMechanism);
            Assert.False(t.Done);
            Assert.True(t.Blocking);
            Assert.Contains(CoreKeys.RepairBlockMechanism, RepairModel.SharpenBlockers(k));

            // Stiffness exactly at StiffFreeLimit counts as free: the task stays listed but is
            // done and no longer blocks.
            k.MechanismStiffness = RepairModel.StiffFreeLimit;
            t = TaskOf(k, RepairKind.FreeMechanism);
            Assert.True(t.Done);
            Assert.False(t.Blocking);
            Assert.True(RepairModel.AllTasksDone(k));

            // Loose rivets block only past LooseBlockLimit; a bent tip past BentBlockLimit, and not once snapped.
            k.RivetLooseness[0] = RepairModel.LooseBlockLimit;
            // Looseness equal to the limit does not block, yet AllTasksDone is false, so blocking
            // and doneness are judged separately.
            Assert.True(RepairModel.CanSharpen(k));
            Assert.False(RepairModel.AllTasksDone(k));
            // 0.01 past the limit is enough to block.
            k.RivetLooseness[0] = RepairModel.LooseBlockLimit + 0.01f;
            Assert.Contains(CoreKeys.RepairBlockLoose, RepairModel.SharpenBlockers(k));
            k.RivetLooseness[0] = 0f;
            k.TipBend = RepairModel.BentBlockLimit + 0.01f;
            Assert.Contains(CoreKeys.RepairBlockBent, RepairModel.SharpenBlockers(k));
            // Once snapped, the bend no longer blocks and StraightenTip counts as done.
            k.TipSnapped = true;
            Assert.True(RepairModel.CanSharpen(k));
            Assert.True(TaskOf(k, RepairKind.StraightenTip).Done);
        }

        [Fact]
        public void OnlyEssentialMissingPartsBlock()
        {
            // A missing Brush on mushroom is listed as ReplacePart but does not block.
            var mushroom = Clean("mushroom");
            mushroom.GetPart(KnifePartKind.Brush).Missing = true;
            Assert.True(RepairModel.CanSharpen(mushroom));
            Assert.False(TaskOf(mushroom, RepairKind.ReplacePart).Blocking);

            // A missing LockRing on twistlock is the only blocker, reported once under the part
            // key.
            var twist = Clean("twistlock");
            twist.GetPart(KnifePartKind.LockRing).Missing = true;
            Assert.Equal(new List<string> { CoreKeys.RepairBlockPart }, RepairModel.SharpenBlockers(twist));

            // Without its Button the switchblade reads as fully shut, and working the joint is
            // refused with the need-button message.
            var auto = Clean("switchblade");
            auto.GetPart(KnifePartKind.Button).Missing = true;
            Assert.Equal(0f, RepairModel.Open01(auto));
            var r = RepairModel.WorkJoint(auto, 90f, 0.1f, new System.Random(1));
            Assert.True(r.Blocked);
            Assert.Equal(CoreKeys.RepairMsgNeedButton, r.MessageKey);
        }

        [Fact]
        public void OilSpeedsJointWorkAndForcingPastTheSafeForceCounts()
        {
            // Two identical knives at stiffness 0.8 with only one oiled, so every difference below
            // comes from the oil.
            var dry = Clean("rybicka"); dry.MechanismStiffness = 0.8f;
            var oiled = Clean("rybicka"); oiled.MechanismStiffness = 0.8f;
            // ApplyOil fails without Oil owned and succeeds once it is.
            Assert.False(RepairModel.ApplyOil(oiled, Tools(), 1f));
            Assert.True(RepairModel.ApplyOil(oiled, Tools(ShopItemId.Oil), 1f));

            // Same angle, force and seed for both, yet the oiled joint loosens more than five
            // times as much and uses up some of its oil.
            var rd = RepairModel.WorkJoint(dry, 90f, 0.2f, new System.Random(1));
            var ro = RepairModel.WorkJoint(oiled, 90f, 0.2f, new System.Random(1));
            Assert.False(rd.Forced || ro.Forced);
            Assert.True(0.8f - oiled.MechanismStiffness > 5f * (0.8f - dry.MechanismStiffness));
            Assert.True(oiled.PivotOil < 1f);

            // 0.5 is above the dry safe force but below the oiled one.
            var forced = RepairModel.WorkJoint(dry, 10f, 0.5f, new System.Random(1));
            // A forced move is counted on the knife's ForcedCount.
            Assert.True(forced.Forced);
            Assert.Equal(1, dry.ForcedCount);
            Assert.False(RepairModel.WorkJoint(oiled, 10f, 0.5f, new System.Random(1)).Forced);

            // Stiffness 0.16 with full oil: one 90-degree push at 0.5 frees the joint without
            // forcing, reports the free message, and the knife then opens fully.
            var nearlyFree = Clean("rybicka"); nearlyFree.MechanismStiffness = 0.16f; nearlyFree.PivotOil = 1f;
            var free = RepairModel.WorkJoint(nearlyFree, 90f, 0.5f, new System.Random(1));
            Assert.False(free.Forced);
            Assert.Equal(CoreKeys.RepairMsgFree, free.MessageKey);
            Assert.True(RepairModel.OpensFully(nearlyFree));
        }

        [Fact]
        public void RivetTapsNeedAHammerTightenAndCrackWhenTooHard()
        {
            var k = Clean("cleaver"); // wood handle, three rivets
            k.RivetLooseness[0] = 0.5f;
            // With no hammer the tap reports NoTool and leaves looseness at 0.5.
            var none = RepairModel.TapRivet(k, Tools(), 0, 0.5f, null);
            Assert.True(none.NoTool);
            Assert.Equal(0.5f, k.RivetLooseness[0]);
            var hammer = Tools(ShopItemId.Hammer);
            // Index 3 is past the three rivets, so the tap is Invalid.
            Assert.True(RepairModel.TapRivet(k, hammer, 3, 0.5f, null).Invalid);

            // At FullTapForce one tap removes exactly TightenPerTap, so 0.5 falls to 0.5 minus
            // TightenPerTap; at half that force the next tap removes half as much.
            var gentle = RepairModel.TapRivet(k, hammer, 0, RepairModel.FullTapForce, null);
            Assert.Equal(0.5f - RepairModel.TightenPerTap, gentle.Looseness, 4);
            Assert.False(gentle.Cracked);
            var half = RepairModel.TapRivet(k, hammer, 0, RepairModel.FullTapForce / 2f, null);
            Assert.Equal(gentle.Looseness - RepairModel.TightenPerTap / 2f, half.Looseness, 4);

            // CrackRamp above the safe force always cracks, and the tap still tightens.
            float hard = RepairModel.SafeTapForce(HandleMaterial.Wood) + RepairModel.CrackRamp;
            var cracked = RepairModel.TapRivet(k, hammer, 0, hard, null);
            Assert.True(cracked.Cracked);
            // Cracking raises ScaleCrack to at least 0.4 and marks the crack as the player's.
            Assert.True(k.ScaleCrack >= 0.4f && k.CrackFromPlayer);
            Assert.True(cracked.Looseness < half.Looseness);
            // Taps at 0.5 repeat until one reports Tight, which must leave looseness at or below
            // TightLimit; the loop ends only when Tight is reported.
            while (!RepairModel.TapRivet(k, hammer, 0, 0.5f, null).Tight) { }
            Assert.True(k.RivetLooseness[0] <= RepairModel.TightLimit);
        }

        [Fact]
        public void TipTapsStraightenOvershootAndSnap()
        {
            var k = Clean("boning");
            var hammer = Tools(ShopItemId.Hammer);
            // From a bend of 0.2, one tap at IdealTipForce removes StraightenPerTap and a second
            // reports the tip straight with its message.
            k.TipBend = 0.2f;
            var r = RepairModel.TapTip(k, hammer, BladeSide.Right, RepairModel.IdealTipForce, null);
            Assert.Equal(0.2f - RepairModel.StraightenPerTap, r.Bend, 4);
            r = RepairModel.TapTip(k, hammer, BladeSide.Right, RepairModel.IdealTipForce, null);
            Assert.True(r.Straight);
            Assert.Equal(CoreKeys.RepairMsgStraight, r.MessageKey);

            // From 0.1 a tap at SnapForce overshoots to a negative bend without snapping, and a
            // half-force tap from the left moves the bend back up.
            k.TipBend = 0.1f;
            r = RepairModel.TapTip(k, hammer, BladeSide.Right, RepairModel.SnapForce, null);
            Assert.True(r.Overshot && !r.Snapped);
            float over = r.Bend;
            r = RepairModel.TapTip(k, hammer, BladeSide.Left, RepairModel.SnapForce / 2f, null);
            Assert.True(over < 0f && r.Bend > over);

            // SnapRamp above SnapForce snaps the tip: the bend resets to 0 and TipLost lands
            // between 0.08 and 0.12.
            r = RepairModel.TapTip(k, hammer, BladeSide.Left, RepairModel.SnapForce + RepairModel.SnapRamp, null);
            Assert.True(r.Snapped && k.TipSnapped);
            Assert.Equal(0f, k.TipBend);
            Assert.InRange(k.TipLost, 0.08f, 0.12f);
            // Even a snapped tip reports NoTool when tapped without a hammer.
            Assert.True(RepairModel.TapTip(k, Tools(), BladeSide.Left, 0.3f, null).NoTool);

            // Without a caller's random source each tap still draws anew, so even odds snap every tip soon.
            for (int seed = 1; seed <= 4; seed++)
            {
                // Four seeds, each with at most 12 taps alternating sides at SnapForce plus half
                // the ramp; every one of the four tips must snap.
                var t = Clean("boning");
                t.Seed = seed;
                for (int i = 0; i < 12 && !t.TipSnapped; i++)
                    RepairModel.TapTip(t, hammer, i % 2 == 0 ? BladeSide.Left : BladeSide.Right, RepairModel.SnapForce + RepairModel.SnapRamp / 2f, null);
                Assert.True(t.TipSnapped);
            }
        }

        [Fact]
        public void PartsAreBoughtOrMadeOnceAndFitted()
        {
            var k = Clean("mushroom");
            var part = k.GetPart(KnifePartKind.Brush);
            // Brush marked both missing and previously missing.
            part.Missing = part.WasMissing = true;
            var p = PlayerProfile.NewGame();
            // Buying an original takes exactly OriginalPartPrice from the starting money; a second
            // buy and making one both fail while one is held, and buying leaves the part missing
            // until fitted.
            int price = RepairModel.OriginalPartPrice(k.Definition, KnifePartKind.Brush);
            Assert.True(RepairModel.BuyOriginalPart(p, k, KnifePartKind.Brush));
            Assert.Equal(PlayerProfile.StartingMoney - price, p.Money);
            Assert.False(RepairModel.BuyOriginalPart(p, k, KnifePartKind.Brush));
            Assert.False(RepairModel.MakeReplacementPart(p, k, KnifePartKind.Brush, 1f));
            Assert.True(part.Missing);

            // FitPart returns the quality passed as its third argument, 0.8 here, clears Missing
            // and completes ReplacePart.
            Assert.Equal(0.8f, RepairModel.FitPart(k, KnifePartKind.Brush, 0.8f), 4);
            Assert.False(part.Missing);
            Assert.True(TaskOf(k, RepairKind.ReplacePart).Done);

            // A made part needs the files, costs less and is worth less than an original.
            var m = Clean("mushroom");
            var mp = m.GetPart(KnifePartKind.Brush);
            mp.Missing = mp.WasMissing = true;
            // Money set to 1000 so the cost of the made part reads as 1000 minus Money.
            p.Money = 1000;
            // Without File making fails; with it the part costs less than the original's price,
            // has Quality below 1 and is not Original.
            Assert.False(RepairModel.MakeReplacementPart(p, m, KnifePartKind.Brush, 1f));
            p.Tools.Owned.Add(ShopItemId.File);
            Assert.True(RepairModel.MakeReplacementPart(p, m, KnifePartKind.Brush, 1f));
            Assert.True(1000 - p.Money < price);
            Assert.True(mp.Quality < 1f && !mp.Original);
            // paring's Rivet price is 15.
            Assert.Equal(15, RepairModel.OriginalPartPrice(KnifeCatalog.Get("paring"), KnifePartKind.Rivet));
            // On a fresh mushroom, whose Brush is not missing and with nothing bought or made,
            // FitPart returns -1.
            Assert.Equal(-1f, RepairModel.FitPart(Clean("mushroom"), KnifePartKind.Brush, 1f));
        }
    }
}
