/*
 * Fills the Loc table with every workbench text: stage titles, control hints, status lines and the
 * outcomes of a cut. Each entry is a key, a Czech text and an English text, always in that order.
 * A static flag makes Register run its registrations at most once, so later calls return at once.
 * The keys are plain strings, so the code that shows these texts must look them up with exactly
 * the same spelling, prefix included.
 */
using RenewKnife.Core;

namespace RenewKnife.Game.Workbench
{
    /// <summary>
    /// Workbench-specific text, registered once with Loc in Czech and English.
    /// </summary>
    public static class WorkbenchStrings
    {
        /// <summary>
        /// Set on the first Register call and never cleared here. Because it is private, nothing
        /// outside this class can reset it.
        /// </summary>
        static bool registered;

        /// <summary>
        /// Can be called from any place that needs the texts ready. A repeat call costs only the
        /// flag check.
        /// </summary>
        public static void Register()
        {
            if (registered) return;
            // The flag is set before any Loc.Register call. If one of those calls throws part way,
            // later calls still skip the whole block, and the keys after the failing one stay
            // unregistered.
            registered = true;

            // Stage titles follow the pattern stage.<name>.title. The five stages here are
            // cleaning, sharpening, the paper test, the tomato test and repair.
            Loc.Register("stage.cleaning.title", "Čištění", "Cleaning");
            Loc.Register("stage.sharpening.title", "Broušení", "Sharpening");
            Loc.Register("stage.paper.title", "Zkouška: papír", "Test: paper");
            Loc.Register("stage.tomato.title", "Zkouška: rajče", "Test: tomato");
            Loc.Register("stage.repair.title", "Oprava", "Repair");

            // Control hints for each stage.
            Loc.Register("bench.hint.cleaning",
                "Drž levé tlačítko a drhni po čepeli i po rukojeti. Bláto krouživě, rez krátkými tahy po délce čepele, mastnotu lihem. Drž pravé tlačítko a myší si nůž nakloň, kliknutí pravým ho otočí.",
                "Hold the left button and scrub the blade and the handle. Mud: circles. Rust: short strokes along the blade. Grease: spirit. Hold the right button and move the mouse to tilt the knife; a right click flips it.");
            // Repair hints share the bench.hint.repair. prefix, with one key per repair kind.
            // select is for the list and cleanhandle sends the player back to cleaning.
            Loc.Register("bench.hint.repair.select",
                "Vyber v seznamu, co opravit. Pravé tlačítko nůž otočí.",
                "Pick what to repair from the list. The right button turns the knife over.");
            Loc.Register("bench.hint.repair.cleanhandle",
                "Rukojeť se čistí v Čištění. Vrať se tam.",
                "The handle is cleaned in the Cleaning step. Go back there.");
            Loc.Register("bench.hint.repair.mechanism",
                "Podrž levé tlačítko na čepu a kápni olej. Pak chyť čepel a hýbej s ní tam a zpět. Netlač přes odpor.",
                "Hold the left button on the pivot to drip oil. Then grab the blade and swing it back and forth. Don't force it past the resistance.");
            // mechanism_auto is the variant of the mechanism hint for a blade that springs out on
            // a button click. Choosing between mechanism and mechanism_auto is left to the caller.
            Loc.Register("bench.hint.repair.mechanism_auto",
                "Kápni olej do čepu a rozhýbej čepel rukou. Až čep povolí, klikni na tlačítko a čepel vyskočí.",
                "Drip oil into the pivot and work the blade by hand. Once the joint is free, click the button and the blade springs out.");
            Loc.Register("bench.hint.repair.rivets",
                "Najeď na nýt a podrž levé tlačítko, kladívko se zvedá. Pusť a klepne. Stačí lehké údery.",
                "Aim at a rivet and hold the left button to raise the hammer. Release to strike. Light taps are enough.");
            // Both texts state that the straightedge shows the bend three times larger. If that
            // display's scale changes, both languages need the new figure.
            Loc.Register("bench.hint.repair.tip",
                "Klepej na stranu, kam se špička ohýbá. Pravítko ukazuje ohyb třikrát zvětšený. Pravé tlačítko nůž otočí.",
                "Tap the side the tip bends toward. The straightedge shows the bend three times larger. The right button turns the knife over.");
            Loc.Register("bench.hint.repair.crack",
                "Podrž levé tlačítko a veď tubu s epoxidem po prasklině.",
                "Hold the left button and run the epoxy tube along the crack.");
            Loc.Register("bench.hint.repair.part",
                "Vezmi díl z misky, dotáhni ho na místo, kolečkem ho natoč a pusť. Nasazený díl jde sundat a nasadit znovu.",
                "Take the part from the tray, drag it into place, turn it with the wheel and let go. A fitted part can be pulled off and seated again.");
            // part_none complements part: part explains how to fit a part, and part_none is for
            // when there is no part to fit.
            Loc.Register("bench.hint.repair.part_none",
                "Díl nejdřív kup, nebo si ho vyrob.",
                "Buy the part or make one first.");
            // The wheel tilts the blade here, with Shift for fine steps, and the right button
            // flips the knife, as in the cleaning hint.
            Loc.Register("bench.hint.sharpening",
                "Veď nůž myší po kameni od paty ke špičce. Levé tlačítko položí čepel, tlak děláš tahem myši před nožem, kolečko mění úhel (se Shiftem jemně), pravé tlačítko otočí nůž.",
                "Guide the knife over the stone from heel to tip. Left button lays the blade down, pressure comes from leading the knife with the mouse, the wheel tilts the blade (Shift for fine steps), right button flips the knife.");
            // The strop has its own hint key apart from sharpening, though there is no separate
            // strop stage title above.
            Loc.Register("bench.hint.strop",
                "Na řemenu táhni nůž hřbetem napřed, ostří musí jít vzadu.",
                "On the strop, pull the knife spine first, the edge must trail.");
            Loc.Register("bench.hint.paper",
                "Chyť nůž levým tlačítkem. Nasaď patu ostří na horní okraj listu a jedním pomalým tahem veď čepel dolů a k sobě, ať papírem projde celé ostří od paty ke špičce.",
                "Grab the knife with the left button. Set the heel of the edge on the top of the sheet and draw the blade down and toward you in one slow stroke, so the whole edge passes through, heel to tip.");
            Loc.Register("bench.hint.tomato",
                "Chyť nůž levým tlačítkem a polož ho na rajče. Netlač, jen jemně táhni čepelí sem a tam. Ostrý nůž projde vlastní vahou.",
                "Grab the knife with the left button and lay it on the tomato. Don't push, just draw the blade gently back and forth. A sharp knife sinks through under its own weight.");

            // Status lines.
            Loc.Register("bench.status.no_contact", "Ostří není na kameni.", "The edge is not on the stone.");
            // Edge-first is the stroke direction the strop hint forbids.
            Loc.Register("bench.status.strop_damaged", "Pozor! Ostřím napřed nůž řemen prořízne.", "Careful! Edge first cuts into the strop.");
            Loc.Register("bench.status.burr", "Na ostří se tvoří jehla.", "A burr is forming on the edge.");
            // burr and burr_full mark two steps of the same progress. Only burr_full, when the
            // burr runs along the whole edge, asks the player to flip the knife.
            Loc.Register("bench.status.burr_full", "Jehla je po celé délce. Otoč nůž.", "The burr runs along the whole edge. Flip the knife.");
            Loc.Register("bench.status.pressure_high", "Moc velký tlak.", "Too much pressure.");
            Loc.Register("bench.status.clean_done", "Nůž je čistý.", "The knife is clean.");
            Loc.Register("bench.status.handle_left", "Čepel je čistá. Zbývá rukojeť.", "The blade is clean. The handle is left.");
            Loc.Register("bench.status.handle_grease", "Mastnotu z rukojeti sundá líh.", "Spirit takes the grease off the handle.");
            // handle_grease_shop differs from handle_grease only by pointing to the shop as the
            // place to buy spirit.
            Loc.Register("bench.status.handle_grease_shop", "Na mastnotu je nejlepší líh. Koupíš ho v obchodě.", "Spirit works best on grease. You can buy it in the shop.");
            Loc.Register("bench.status.pivot_grime", "U čepu špína drží, dokud se mechanismus nerozhýbe.", "The dirt at the pivot holds until the mechanism is freed.");
            Loc.Register("bench.status.handle_scratch", "Pozor, tímhle se rukojeť škrábe.", "Careful, this scratches the handle.");

            // Repair statuses use the deeper prefix bench.repair.status., unlike the bench.status.
            // lines around them.
            Loc.Register("bench.repair.status.oiled", "Kapka oleje v čepu.", "A drop of oil in the pivot.");
            Loc.Register("bench.repair.status.snap", "Cvak! Čepel vyskočila.", "Click! The blade sprang open.");
            // button_stuck pairs with snap: the same button press either frees the blade or leaves
            // the joint still holding.
            Loc.Register("bench.repair.status.button_stuck", "Tlačítko cvaklo, ale čep ještě drží.", "The button clicked, but the joint still sticks.");
            Loc.Register("bench.repair.status.tapped", "Nýt trochu dosedl.", "The rivet settled a little.");
            Loc.Register("bench.repair.status.tip_tapped", "Špička se trochu pohnula.", "The tip moved a little.");
            Loc.Register("bench.repair.status.miss", "Rána šla vedle.", "The blow missed.");
            Loc.Register("bench.repair.status.no_target", "Miř na nýt.", "Aim at a rivet.");
            Loc.Register("bench.repair.status.glued", "Prasklina je zalitá epoxidem.", "The crack is filled with epoxy.");
            // part_good, part_ok and part_bad grade how well a fitted part sits, from best to
            // worst. Only part_bad tells the player to pull the part off and seat it again.
            Loc.Register("bench.repair.status.part_good", "Díl sedí přesně.", "The part sits perfectly.");
            Loc.Register("bench.repair.status.part_ok", "Díl drží, ale nesedí úplně.", "The part holds, but doesn't sit quite right.");
            Loc.Register("bench.repair.status.part_bad", "Díl sedí špatně. Sundej ho a nasaď znovu.", "The part sits badly. Pull it off and seat it again.");
            Loc.Register("bench.repair.status.no_part", "Nemáš díl, který bys nasadil.", "You have no part to fit.");
            // mud_first keeps the bench.status. prefix even though it sits among the repair
            // statuses, so lookups must use that prefix.
            Loc.Register("bench.status.mud_first", "Nejdřív smyj bláto.", "Wash off the mud first.");

            // Paper outcomes: paper_clean is the success, and paper_torn and paper_jerky are two
            // different failures.
            Loc.Register("bench.status.paper_clean", "Čistý řez.", "A clean cut.");
            Loc.Register("bench.status.paper_torn", "Papír se natrhl.", "The paper tore.");
            Loc.Register("bench.status.paper_jerky", "Řez nebyl plynulý.", "The cut was not smooth.");
            // grab_knife repeats the opening step shared by the paper and tomato hints.
            Loc.Register("bench.status.grab_knife", "Chyť nůž levým tlačítkem.", "Grab the knife with the left button.");
            // The tomato test has one success text and one failure text, tomato_cut and
            // tomato_squashed.
            Loc.Register("bench.status.tomato_cut", "Rajče je rozkrojené.", "The tomato is sliced.");
            Loc.Register("bench.status.tomato_squashed", "Rajče se rozmačkalo.", "The tomato got squashed.");

            // Outcomes of cutting yourself.
            Loc.Register("bench.cut.glove", "Rukavice tě ochránila.", "The glove saved you.");
            // The bandage text says the player's hands will shake for a while.
            Loc.Register("bench.cut.bandage", "Au! Pořezal ses. Obvaz a chvíli se ti budou třást ruce.", "Ouch! You cut yourself. A bandage, and your hands will shake for a while.");
            // Both texts call this the third cut. If the count that leads to this key changes,
            // both languages must change with it.
            Loc.Register("bench.cut.dayover", "Třetí pořezání. Dílna pro dnešek končí.", "Third cut. The workshop closes for today.");
        }
    }
}
