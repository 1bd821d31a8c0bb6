/*
 * Fills the game's bilingual text table by pairing each lookup key with a Czech and an English
 * string and handing the pair to Loc.Register through the private forwarder R. Register is the
 * only public method. It registers the general, menu, market, workshop, test, rating, auction and
 * summary texts, then calls RegisterRepair for the repair set and a few later additions. The class
 * keeps no state, so every text lives in Loc, and any code that looks texts up depends on Register
 * having run. Many texts quote or restate one another, so an edit to one often has to be carried
 * into others in both languages.
 */
using RenewKnife.Core;

namespace RenewKnife.Game.UI
{
    /// <summary>
    /// Czech and English texts for the player UI.
    /// </summary>
    public static class UIStrings
    {
        /// <summary>
        /// A thin forwarder so every entry fits on one line. The order is key, Czech, English.
        /// Swapping the two texts raises no error and only puts the wrong language on screen.
        /// </summary>
        private static void R(string key, string cs, string en)
        {
            // The arguments pass straight through in the same order, so the Czech text is always
            // Loc.Register's second argument and the English text its third. No checking of keys,
            // texts or placeholder counts happens here; any such rule belongs to Loc.
            Loc.Register(key, cs, en);
        }

        /// <summary>
        /// Registers every player-facing text and finishes with the repair set through
        /// RegisterRepair, so this is the single entry point callers need.
        /// </summary>
        public static void Register()
        {
            // Placeholders {0}, {1}… are positional. A translation may move them within the
            // sentence, but the Czech and English texts of one key must keep the same indices.
            R("ui.money", "{0} Kč", "{0} Kč");
            // Czech typesetting puts a space before the percent sign and English does not. For
            // example, 75 gives "75 %" in Czech and "75%" in English.
            R("ui.percent", "{0} %", "{0}%");
            // Both languages write the unit the same way, so the two texts are identical. For
            // example, 12 gives "12 s". Unlike the percent sign, this unit keeps its space in
            // English too.
            R("ui.seconds", "{0} s", "{0} s");
            // Czech puts "zbývá" before the number and English puts "left" after it, which is why
            // {0} sits in different places. For example, 25 gives "zbývá 25 min" and "25 min
            // left". Times that need hours use ui.time.left.hm instead.
            R("ui.time.left.min", "zbývá {0} min", "{0} min left");
            // Hours go in {0} and minutes in {1}. For example, 1 and 5 give "zbývá 1 h 5 min" and
            // "1 h 5 min left".
            R("ui.time.left.hm", "zbývá {0} h {1} min", "{0} h {1} min left");
            // The spaced dots are part of both texts, so the caller passes only the three values.
            R("ui.status.line", "Den {0}   ·   {1}   ·   Reputace {2}", "Day {0}   ·   {1}   ·   Reputation {2}");
            // These short labels are used across screens. ui.auction.back has the same words under
            // its own key, so rewording this one leaves the auction's back button as it was.
            R("ui.common.back", "Zpět", "Back");
            R("ui.common.yes", "Ano", "Yes");
            R("ui.common.no", "Ne", "No");
            // Each language's name is written in that language in both tables, so a player can
            // find it whichever language is active.
            R("ui.lang.cs", "Čeština", "Čeština");
            // Both entries are identical in the two tables, so switching the language never
            // changes how these two choices read.
            R("ui.lang.en", "English", "English");

            // Main menu.
            R("ui.title", "Renew Your Knife", "Renew Your Knife");
            R("ui.menu.subtitle", "Klidná dílna pro staré nože", "A quiet workshop for old knives");
            R("ui.menu.continue", "Pokračovat", "Continue");
            R("ui.menu.newgame", "Nová hra", "New game");
            R("ui.menu.settings", "Nastavení", "Settings");
            R("ui.menu.credits", "Autoři", "Credits");
            R("ui.menu.quit", "Ukončit hru", "Quit");
            // The footer is the same in both languages and takes no placeholder.
            R("ui.menu.footer", "BrateLor · Early Access", "BrateLor · Early Access");
            // This text takes no placeholder, so no detail about why loading failed reaches the
            // player through it.
            R("ui.menu.loadfailed", "Uloženou hru se nepodařilo načíst.", "The saved game could not be loaded.");
            // It warns that starting again replaces the existing save. It is the question asked
            // before the action labelled by ui.menu.newgame.
            R("ui.menu.overwrite", "Nová hra přepíše tvou uloženou dílnu. Opravdu chceš začít znovu?", "A new game will overwrite your saved workshop. Do you really want to start over?");

            // Pause menu.
            R("ui.pause.title", "Pauza", "Paused");
            R("ui.pause.resume", "Pokračovat", "Resume");
            // The label promises a save before leaving, and ui.pause.saved says the game saves
            // after every work step. Both describe the same saving behaviour, so a change to
            // either must keep them consistent.
            R("ui.pause.mainmenu", "Uložit a do menu", "Save and exit to menu");
            R("ui.pause.saved", "Hra se ukládá po každém kroku práce.", "The game saves after every step of your work.");

            // Settings.
            R("ui.settings.title", "Nastavení", "Settings");
            R("ui.settings.language", "Jazyk", "Language");
            R("ui.settings.volume", "Hlasitost", "Volume");
            // Each of the two mode labels below has a matching description under the same key with
            // ".desc" appended. Adding a third mode means adding both a label and a description in
            // both languages.
            R("ui.settings.pressure", "Tlak při broušení", "Sharpening pressure");
            R("ui.settings.pressure.hold", "Držením tlačítka", "Hold the button");
            R("ui.settings.pressure.stroke", "Tahem myši", "By the stroke");
            R("ui.settings.pressure.hold.desc", "Čím déle držíš levé tlačítko, tím víc čepel na kámen tlačíš.", "The longer you hold the left button, the harder the blade is pressed.");
            // Only this description says the left button merely lays the blade down. The
            // sharpening hint and the guide's stroke.lead step explain the same mode in their own
            // words and have to follow any change to it.
            R("ui.settings.pressure.stroke.desc", "Levé tlačítko čepel jen položí. Tlačíš tím, jak moc myší nůž v tahu předbíháš.", "The left button only lays the blade down. You press by how far the mouse runs ahead of the knife.");
            R("ui.settings.sparks", "Jiskry při broušení", "Sparks while sharpening");
            R("ui.settings.anglehelp", "Nápověda úhlu", "Angle help");
            // These are generic on/off values, kept apart from ui.common.yes and ui.common.no.
            R("ui.settings.on", "Zapnuto", "On");
            R("ui.settings.off", "Vypnuto", "Off");
            // There are five angle-help levels, ordered from far too flat, through right, to far
            // too steep. Only the two outer levels tell the player to use the wheel.
            R("ui.hud.anglehelp.flat2", "Úhel: hodně naplocho, přidej kolečkem", "Angle: far too flat, tilt up with the wheel");
            R("ui.hud.anglehelp.flat1", "Úhel: trochu naplocho, přidej", "Angle: a little too flat, tilt up");
            // This middle level gives only a verdict and no instruction, unlike the four levels
            // around it.
            R("ui.hud.anglehelp.ok", "Úhel: sedí", "Angle: right");
            R("ui.hud.anglehelp.steep1", "Úhel: trochu strmě, uber", "Angle: a little too steep, tilt down");
            R("ui.hud.anglehelp.steep2", "Úhel: hodně strmě, uber kolečkem", "Angle: far too steep, tilt down with the wheel");
            R("ui.settings.display", "Zobrazení", "Display");
            R("ui.settings.resolution", "Rozlišení", "Resolution");
            // ui.settings.applied is the confirmation sentence that goes with the action labelled
            // here.
            R("ui.settings.apply", "Použít zobrazení", "Apply display");
            R("ui.settings.fullscreen", "Celá obrazovka", "Fullscreen");
            R("ui.settings.windowed", "V okně", "Windowed");
            R("ui.settings.applied", "Zobrazení je nastavené.", "Display settings applied.");

            // Credits.
            R("ui.credits.title", "Autoři", "Credits");
            // This is only the heading for third-party material. None of the texts registered here
            // name any asset.
            R("ui.credits.assets", "Použité materiály třetích stran", "Third-party assets");
            // The <b> tag is TextMeshPro rich text and \n breaks the line. Both versions carry the
            // same markup. A translation must keep the tag closed, or the text after it turns bold
            // as well.
            R("ui.credits.default", "<b>Renew Your Knife</b>\nHra studia BrateLor\n\nNávrh a vývoj: BrateLor\n\nDíky, že dáváš starým nožům druhou šanci.", "<b>Renew Your Knife</b>\nA BrateLor game\n\nDesign and development: BrateLor\n\nThank you for giving old knives a second chance.");

            // The intro warns that a knife's real condition only shows after cleaning.
            // ui.guide.repair and ui.hint.repair take up that idea once cleaning has revealed the
            // flaws.
            R("ui.market.title", "Bleší trh", "Flea market");
            R("ui.market.intro", "Prohlédni si nože na stánku. Jak na tom doopravdy jsou, ukáže až čištění.", "Have a look at the knives on the stall. Their real condition only shows once you clean them.");
            // ui.market.dayover, ui.market.closed and ui.market.endday.confirm all speak of the
            // day ending. The reasons shown at the end of the day are worded separately under
            // ui.summary.reason.*.
            R("ui.market.dayover", "Dnes už se nic nekupuje, dílna se zavírá.", "No more buying today, the workshop is closing.");
            R("ui.market.empty", "Stánek je pro dnešek prázdný. Zítra přivezou další.", "The stall is empty for today. More knives come tomorrow.");
            R("ui.market.condition", "Na první pohled", "At first glance");
            R("ui.market.buy", "Koupit", "Buy");
            // There are two affordability texts here, a short label and a full sentence. The
            // sentence's wording is repeated word for word as ui.repair.nomoney, so editing one
            // leaves the other unchanged.
            R("ui.market.cantafford", "Málo peněz", "Not enough money");
            R("ui.market.closed", "Zavřeno", "Closed");
            R("ui.market.nomoney", "Na tohle teď nemáš dost peněz.", "You can't afford that right now.");
            R("ui.market.bench", "Na stole čeká", "Waiting on your bench");
            R("ui.market.resume", "Pracovat dál", "Keep working");
            // The Czech puts the count after a colon, so no word has to take the count-dependent
            // plural ending Czech would need. ui.summary.waiting uses the same pattern.
            R("ui.market.more", "a další: {0}", "and {0} more");
            // This label is identical to ui.shop.title in both languages.
            R("ui.market.shop", "Obchod s nářadím", "Tool shop");
            // Two end-of-day labels are worded differently. ui.auction.endday repeats the words of
            // ui.market.endday under its own key.
            R("ui.market.endday", "Ukončit den", "End the day");
            R("ui.market.closeday", "Zavřít dílnu", "Close the workshop");
            // This is phrased as a question, and it states that the remaining time of the day is
            // lost if the player confirms.
            R("ui.market.endday.confirm", "Ukončit dnešní den předčasně? Zbývající čas propadne.", "End today early? The remaining time will be lost.");

            R("ui.shop.title", "Obchod s nářadím", "Tool shop");
            // The intro says tools raise only the ceiling of sharpness. ui.test.locked, which asks
            // for better tools, relies on the same idea.
            R("ui.shop.intro", "Lepší nářadí zvedá strop ostrosti. Tahy myší ale pořád děláš ty.", "Better tools raise the sharpness ceiling. The strokes are still all yours.");
            R("ui.shop.back", "Zpět na trh", "Back to the market");
            R("ui.shop.owned", "Máš", "Owned");
            R("ui.shop.buy", "Koupit", "Buy");
            R("ui.shop.bought", "Nové nářadí leží na stole.", "Your new tool is on the bench.");

            // Workshop HUD.
            R("ui.phase.cleaning", "Čištění", "Cleaning");
            R("ui.phase.sharpening", "Broušení", "Sharpening");
            R("ui.phase.testing", "Zkouška ostrosti", "Sharpness test");
            // {0} is the target angle per side. Both languages put the degree sign directly after
            // the number, so 15 gives "15° na stranu" and "15° per side".
            R("ui.hud.angle", "Cílový úhel: {0}° na stranu", "Target angle: {0}° per side");
            R("ui.hud.singlebevel", "Jednostranný výbrus: brousí se jen jedna strana.", "Single bevel: sharpen one side only.");
            R("ui.hud.serrated", "Zoubkované ostří: broušení jde pomaleji.", "Serrated edge: sharpening takes longer.");
            R("ui.hud.damage", "Známé poškození", "Known damage");
            R("ui.hud.hands", "Ruce", "Hands");
            R("ui.hud.menu", "Menu [Esc]", "Menu [Esc]");
            R("ui.hud.pressure", "Tlak", "Pressure");
            R("ui.hud.wear", "opotřebení {0}", "wear {0}");
            R("ui.hud.cleanliness", "Čistota: {0}", "Cleanliness: {0}");
            // The left count goes in {0} and the right count in {1}. For example, 12 and 9 give
            // "Strokes – left: 12   right: 9". The en dash and the runs of spaces are the same in
            // both texts.
            R("ui.hud.strokes", "Tahy – levá: {0}   pravá: {1}", "Strokes – left: {0}   right: {1}");
            // ui.side.left and ui.side.right fill {0} here as bare adjectives. Their Czech forms
            // are feminine to agree with "strana", so rewording either side text also changes the
            // grammar of this line.
            R("ui.hud.side", "Na kameni: {0} strana", "On the stone: {0} side");
            R("ui.side.left", "levá", "left");
            R("ui.side.right", "pravá", "right");
            R("ui.hud.burr", "Jehla po délce ostří: {0}", "Burr along the edge: {0}");
            // The glove has two states, ready and used for the day. ui.cut.glove is the message
            // for a cut that the glove stops.
            R("ui.hud.glove.ready", "Rukavice: chrání", "Glove: on");
            R("ui.hud.glove.used", "Rukavice: dnes už použitá", "Glove: used up today");
            // Key names such as [Mezerník]/[Space], [Esc] and [Enter] are written into the texts
            // themselves. They go stale if those keys are rebound.
            R("ui.hud.next.sharpen", "Hotovo, k broušení [Mezerník]", "Done, on to sharpening [Space]");
            // The forward-step labels all name Space, as does ui.hud.next.repair in RegisterRepair
            // and ui.rating.toauction. The day summary's ui.summary.next names Enter instead.
            R("ui.hud.next.test", "Ke zkouškám [Mezerník]", "On to the tests [Space]");
            R("ui.hud.next.rating", "K hodnocení [Mezerník]", "On to the rating [Space]");
            R("ui.hud.back.clean", "Znovu čistit", "Clean again");
            // This label has the same words as ui.rating.back but is a separate key.
            R("ui.hud.back.stone", "Zpět ke kameni", "Back to the stone");
            R("ui.hud.test.cancel", "Zrušit zkoušku", "Cancel the test");
            // These not-yet messages explain why moving on is refused. ui.hud.notyet.repair,
            // registered in RegisterRepair, completes the set.
            R("ui.hud.notyet.clean", "Čepel ještě není dost čistá.", "The blade isn't clean enough yet.");
            R("ui.hud.notyet.sharpen", "Ostří ještě není hotové. Bruš dál.", "The edge isn't finished yet. Keep sharpening.");
            // This states the same rule as ui.hint.strop and ui.guide.sharpen.strop: on the strop,
            // the spine goes first.
            R("ui.hud.stropdamaged", "Pozor, ostří napřed! Na řemenu táhni hřbetem napřed, jinak ho prořízneš.", "Careful, edge first! On the strop pull spine first, or you'll cut the leather.");

            // Unlike the other keys, the segment after "ui.tool." is PascalCase. Any code forming
            // these keys must use the same spelling. The same holds for ui.stone.*, ui.bidder.*
            // and ui.tool.Spirit in the repair set.
            R("ui.tool.WaterBrush", "Kartáč a voda", "Brush and water");
            // Five tool names are registered here and a sixth, ui.tool.Spirit, comes from
            // RegisterRepair. The guide's cleaning steps name brush and water, sand and rag, so
            // their wording has to match these names.
            R("ui.tool.Rag", "Hadr", "Rag");
            R("ui.tool.Sand", "Písek", "Sand");
            R("ui.tool.SteelWool", "Ocelová vlna", "Steel wool");
            R("ui.tool.Sandpaper", "Brusný papír", "Sandpaper");
            // There are four stone names. Two of them carry a number that both languages keep, so
            // "Kámen 240" and "Stone 240" differ only in the word.
            R("ui.stone.RiverStone", "Říční kámen", "River stone");
            R("ui.stone.Coarse240", "Kámen 240", "Stone 240");
            R("ui.stone.Fine800", "Kámen 800", "Stone 800");
            R("ui.stone.Strop", "Kožený řemen", "Leather strop");

            // Damage keys use lowercase segments, unlike the tool and stone keys. Of the damage
            // texts registered here, only ui.damage.blood is phrased as an instruction.
            R("ui.damage.mud", "Bláto", "Mud");
            R("ui.damage.rust", "Povrchová rez", "Surface rust");
            R("ui.damage.chips", "Zuby na ostří", "Nicks in the edge");
            R("ui.damage.dull", "Tupé ostří", "Dull edge");
            R("ui.damage.scratches", "Škrábance napříč čepelí", "Scratches across the blade");
            R("ui.damage.blood", "Krev na čepeli, je třeba ji očistit", "Blood on the blade, clean it off");
            // This is a full sentence with its own full stop, unlike the damage names above it.
            R("ui.damage.none", "Nic dalšího není vidět.", "Nothing else visible.");
            // {0} comes before the colon and {1} after it in both languages, but Czech puts
            // "zbývá" before {1} while English puts "left" after it. For example, values A and B
            // give "A: zbývá B" and "A: B left".
            R("ui.damage.remaining", "{0}: zbývá {1}", "{0}: {1} left");

            // Sharpness test.
            R("ui.test.title", "Zkouška ostrosti", "Sharpness test");
            // The intro promises that a failed test can be fixed at the stone at a cost in time
            // and steel. Both ui.test.fail.* texts send the player back to the stone in the same
            // way.
            R("ui.test.intro", "Vyber si zkoušku. Každá splněná přidá do aukce štítek. Nepovedenou napravíš u kamene, stojí to ale čas a kus oceli.", "Choose a test. Each one you pass adds a label for the auction. A failed test can be fixed at the stone, but it costs time and a little steel.");
            // The two tests are paper and tomato. Each has a .desc text, a ui.test.fail.* text, a
            // ui.label.* auction label and a ui.hint.* text under the same segment, so adding a
            // test means adding all of these in both languages.
            R("ui.test.paper", "Papír", "Paper");
            R("ui.test.tomato", "Rajče", "Tomato");
            R("ui.test.paper.desc", "Plynulý řez listem shora dolů. Tupé místo papír natrhne.", "One smooth cut down through a sheet. A dull spot tears the paper.");
            R("ui.test.tomato.desc", "Řez bez tlaku, jen vahou nože. Ověří, jak jemné je ostří.", "A cut with no pressure, just the knife's weight. Shows how refined the edge is.");
            R("ui.test.try", "Vyzkoušet", "Try it");
            R("ui.test.again", "Zkusit znovu", "Try again");
            R("ui.test.passed", "Splněno: {0}", "Passed: {0}");
            R("ui.test.locked", "Zatím zamčeno, chce to lepší nářadí.", "Locked for now, you need better tools.");
            // Both result texts take a value before the colon in {0} and the score in {1}. For
            // example, A and 87 give "A: passed, score 87" or "A: failed, score 87".
            R("ui.test.result.pass", "{0}: povedlo se, skóre {1}", "{0}: passed, score {1}");
            R("ui.test.result.fail", "{0}: nevyšlo to, skóre {1}", "{0}: failed, score {1}");
            // Each language uses its own quotation marks, „…“ in Czech and “…” in English.
            R("ui.test.earned", "Nový štítek do aukce: „{0}“", "New auction label: “{0}”");
            // Like ui.market.more, this puts the count after a colon, so the Czech needs no plural
            // agreement.
            R("ui.test.snags", "Tupá místa na ostří: {0}", "Dull spots on the edge: {0}");
            // Both edge-map texts name red as the marking colour. Changing that colour means
            // rewording both texts in both languages.
            R("ui.test.edgemap", "Kde ostří drhlo (červeně). Tahle místa dobrus na kameni:", "Where the edge caught (red). Grind these spots on the stone:");
            R("ui.hud.edgemap.last", "Při poslední zkoušce drhlo červené:", "The last test caught at the red spots:");
            // These are single lowercase nouns for the two ends of the edge. The sharpening hint
            // and guide also run strokes from heel to tip.
            R("ui.edge.heel", "pata", "heel");
            R("ui.edge.tip", "špička", "tip");
            R("ui.test.fail.paper", "Papír se na tupých místech trhá. Vrať se ke kameni a dobrus je.", "The paper tears at the dull spots. Go back to the stone and work on them.");
            R("ui.test.fail.tomato", "Slupka se pod ostřím jen promáčkla. Ostří chce zjemnit a řez musí jít bez tlaku.", "The skin only dented under the edge. Refine the edge and let the knife's weight do the work.");
            R("ui.test.none", "Zatím žádné štítky ze zkoušek.", "No test labels yet.");
            R("ui.test.labels", "Štítky do aukce:", "Auction labels:");
            // The auction labels describe what the knife does rather than naming the test.
            // ui.test.earned shows one of them inside quotation marks.
            R("ui.label.paper", "Projde papírem", "Slices paper cleanly");
            R("ui.label.tomato", "Projde rajčetem", "Glides through a tomato");

            // Hints.
            R("ui.hint.ok", "Rozumím", "Got it");
            // The cleaning hint covers scrubbing, the tools for the handle, tilting with the held
            // right button and turning with a short right click. The ui.guide.clean.* steps split
            // the same instructions up, so a change in controls touches both.
            R("ui.hint.cleaning",
              "Drž levé tlačítko a drhni špínu. Bláto jde dolů krouživými pohyby, rez krátkými tahy po směru čepele. Nikdy nepřejížděj přes ostří, jinak se můžeš říznout. Vyčisti i rukojeť: zaschlou špínu sundá hadr, mastnotu líh. Podrž pravé tlačítko a pohybem myši si nůž nakloň, jak potřebuješ, i na hřbet a zespodu. Krátké kliknutí pravým ho otočí na druhou stranu. Nástroje přepínáš číslicemi, hotovo potvrdíš mezerníkem.",
              "Hold the left mouse button and scrub. Mud comes off with small circles, rust with short strokes along the blade. Never wipe across the edge or you may cut yourself. Clean the handle too: a rag takes off dried dirt, spirit takes off grease. Hold the right button and move the mouse to tilt the knife any way you need, onto its spine or underside too. A short right click turns it over. Switch tools with the number keys and press Space when you're done.");
            // The sharpening hint quotes the start of the ui.hud.anglehelp.* line as
            // "Úhel"/"Angle" and describes both pressure modes from ui.settings.pressure.*. It has
            // to follow changes to either.
            R("ui.hint.sharpening",
              "Myší vedeš nůž po kameni, jeden tah od paty ke špičce. Levé tlačítko přitlačí čepel na kámen. Tlak si vybereš v Nastavení: buď roste, čím déle tlačítko držíš, nebo ho děláš tahem (čím víc myší nůž předbíháš, tím víc tlačíš). Kolečkem myši naklápíš čepel, se Shiftem jemně. Řádek „Úhel“ vlevo nahoře ti řekne, jestli ležíš moc naplocho, nebo moc strmě. Pravým tlačítkem nůž otočíš. Bruš, dokud se po celé délce neobjeví jehla, pak přijde na řadu druhá strana. Táhni plynule a nikdy ne směrem k ruce.",
              "Move the mouse to guide the knife over the stone, one stroke from heel to tip. The left button presses the blade onto the stone. Choose how pressure works in Settings: it either grows the longer you hold the button, or comes from the stroke (the further your mouse runs ahead of the knife, the harder you press). The mouse wheel tilts the blade, hold Shift for fine steps. The Angle line at the top left tells you whether the blade lies too flat or too steep. The right button flips the knife. Grind until a burr runs along the whole edge, then do the other side. Keep strokes smooth and never pull toward your hand.");
            R("ui.hint.strop",
              "Na koženém řemenu táhni vždy hřbetem napřed, ostří jde až za ním. Lehký tlak a dlouhé tahy. Řemen odstraní jehlu a ostří vyleští.",
              "On the leather strop always pull spine first, with the edge trailing. Light pressure, long strokes. The strop removes the burr and polishes the edge.");
            // Keys 1 and 2 correspond to the two tests, paper and tomato, in the order they are
            // registered above.
            R("ui.hint.testing", "Vyber zkoušku a proveď ji myší. Každá splněná zkouška přidá do aukce štítek. Zkoušku vybereš i klávesou 1 nebo 2.", "Pick a test and do it with the mouse. Every test you pass adds an auction label. Keys 1 and 2 pick a test too.");
            // The paper hint says the knife stays put when the button is released. The tomato hint
            // forbids pushing, in line with ui.test.tomato.desc.
            R("ui.hint.paper", "Chyť nůž levým tlačítkem a drž. Nasaď patu ostří na horní okraj listu a jedním pomalým tahem veď čepel dolů a k sobě, ať papírem projde celé ostří. Tupé místo papír natrhne. Když tlačítko pustíš, nůž zůstane, kde je.", "Grab the knife with the left button and hold. Set the heel of the edge on the top of the sheet and draw the blade down and toward you in one slow stroke, so the whole edge passes through. A dull spot tears the paper. Let go of the button and the knife stays where it is.");
            R("ui.hint.tomato", "Chyť nůž levým tlačítkem a polož ho na rajče. Netlač, jen jemně táhni čepelí sem a tam. Ostrý nůž projde vlastní vahou, tupý nebo přitlačený rajče rozmáčkne.", "Grab the knife with the left button and lay it on the tomato. Don't push, just draw the blade gently back and forth. A sharp knife sinks through under its own weight; a dull or forced one squashes the tomato.");

            // The settings entry for the guide has its own name, different from ui.guide.title,
            // which heads the guide panel.
            R("ui.settings.guide", "Průvodce prvním nožem", "First knife guide");
            R("ui.guide.title", "Průvodce", "Guide");
            // {0} is the current step and {1} the number of steps. For example, 3 and 12 give
            // "Guide · step 3 of 12".
            R("ui.guide.title.step", "Průvodce · krok {0} z {1}", "Guide · step {0} of {1}");

            // The guide texts are registered in this order: market, cleaning steps, repair,
            // sharpening steps, test steps, rating and auction. Only ui.guide.market and
            // ui.guide.rating open with "Průvodce:"/"Guide:".
            R("ui.guide.market",
              "Průvodce: kup si první nůž. Na začátek vezmi levný kus, kterému stačí umýt bláto a nabrousit.",
              "Guide: buy your first knife. Start with a cheap one that only needs the mud washed off and a new edge.");
            // Each cleaning step names its tool: brush and water for mud, sand for rust, rag for
            // the handle and spirit for grease. These have to stay in line with the ui.tool.*
            // names the player sees.
            R("ui.guide.clean.mud",
              "Smyj bláto. Drž levé tlačítko a krouživě drhni po čepeli, nejlíp kartáčem s vodou. Až bude strana čistá, klikni pravým tlačítkem a nůž se otočí.",
              "Wash off the mud. Hold the left button and scrub the blade in circles, best with the brush and water. When a side is clean, right click to turn the knife over.");
            // This step places the tool switch "below" on screen, a position written into both
            // languages.
            R("ui.guide.clean.rust",
              "Teď rez. Přepni dole na písek a drhni krátkými tahy po délce čepele. Nepřejížděj přes ostří, říznul by ses. Nezapomeň na druhou stranu.",
              "Now the rust. Switch to sand below and scrub with short strokes along the blade. Don't wipe across the edge or you'll cut yourself. Remember the other side.");
            R("ui.guide.clean.handle",
              "Zbývá rukojeť. Vezmi hadr a přejeď ji celou. Podrž pravé tlačítko a pohybem myši si nůž nakloň, ať dosáhneš i na hřbet a zespodu.",
              "The handle is left. Take the rag and go over all of it. Hold the right button and move the mouse to tilt the knife, so you reach the spine and the underside too.");
            // This echoes ui.hud.handle.dirt and ui.hud.handle.spirit.missing: a rag for dried
            // dirt, spirit for grease. Changing which tool cleans what means rewording all of
            // them, along with the cleaning hint.
            R("ui.guide.clean.handle.grease",
              "Zbývá mastná rukojeť. Mastnotu pořádně sundá jen líh z obchodu, hadrem to jde pomalu. Můžeš pokračovat i bez toho, jen nůž prodáš levněji.",
              "The greasy handle is left. Only spirit from the shop really cuts grease, a rag is slow. You can go on without it, the knife will just sell for less.");
            // It offers two ways forward, a button at the bottom right and Space. Space is the
            // same key that ui.hud.next.sharpen names.
            R("ui.guide.clean.done",
              "Nůž je čistý. Pokračuj tlačítkem vpravo dole nebo mezerníkem.",
              "The knife is clean. Go on with the button at the bottom right or press Space.");
            // It points to a list on the right and a hint at the top, the same layout that
            // ui.hint.repair describes.
            R("ui.guide.repair",
              "Tenhle nůž potřebuje opravu. Vyber vpravo v seznamu, co opravit, a řiď se nápovědou nahoře.",
              "This knife needs repairs. Pick a job from the list on the right and follow the hint at the top.");
            // Holding the left button lays the blade on the stone here, the same action that
            // ui.settings.pressure.stroke.desc describes.
            R("ui.guide.sharpen.lay",
              "Najeď myší nad kámen a podrž levé tlačítko. Čepel si lehne na kámen.",
              "Move the mouse over the stone and hold the left button. The blade lies down on the stone.");
            // This quotes the ui.hud.anglehelp.ok text in both languages. If that HUD line is
            // reworded alone, the guide points the player at words that never appear.
            R("ui.guide.sharpen.angle",
              "Najdi úhel. Toč kolečkem myši, dokud vlevo nahoře nesvítí zeleně „Úhel: sedí“. Se Shiftem jde kolečko jemněji.",
              "Find the angle. Turn the mouse wheel until the line at the top left says 'Angle: right' in green. Hold Shift for finer steps.");
            // The .hold and .lead variants pair with the two pressure modes under
            // ui.settings.pressure, hold and stroke. "Jehla"/"Burr" names the HUD line from
            // ui.hud.burr, whose 100 % both variants set as the goal.
            R("ui.guide.sharpen.stroke.hold",
              "Úhel sedí. Drž levé tlačítko a táhni nůž po kameni od paty ke špičce. Tlak drž v zeleném pásmu vpravo. Opakuj, dokud Jehla nedojde ke 100 %.",
              "The angle is right. Hold the left button and draw the knife over the stone from heel to tip. Keep the pressure in the green zone on the right. Repeat until the Burr reaches 100%.");
            R("ui.guide.sharpen.stroke.lead",
              "Úhel sedí. Drž levé tlačítko a táhni nůž po kameni od paty ke špičce. Tlačíš tím, jak moc myší nůž předbíháš, drž tlak v zeleném pásmu vpravo. Opakuj, dokud Jehla nedojde ke 100 %.",
              "The angle is right. Hold the left button and draw the knife over the stone from heel to tip. You press by running the mouse ahead of the knife; keep the pressure in the green zone on the right. Repeat until the Burr reaches 100%.");
            // The flip step starts where the stroke steps end, with a burr along the whole edge.
            R("ui.guide.sharpen.flip",
              "Jehla je po celé délce. Klikni pravým tlačítkem, nůž se otočí, a stejně obrus druhou stranu.",
              "The burr runs along the whole edge. Right click to flip the knife and grind the other side the same way.");
            // It states that the edge now slices paper, which leads into ui.guide.test.pick
            // choosing the paper test.
            R("ui.guide.sharpen.done",
              "Ostří už projde papírem. Pokračuj mezerníkem ke zkouškám, nebo bruš dál. Ostřejší nůž se prodá dráž.",
              "The edge will now slice paper. Press Space to go to the tests, or keep grinding. A sharper knife sells for more.");
            R("ui.guide.sharpen.strop",
              "Na řemenu táhni nůž hřbetem napřed a jen lehce. Ostřím napřed bys řemen prořízl a ostří zkazil.",
              "On the strop pull the knife spine first and only lightly. Edge first would cut the strop and ruin the edge.");
            // Only the paper test is named in the guide. The tomato test is not mentioned in any
            // guide step.
            R("ui.guide.test.pick",
              "Vyzkoušej ostří na papíru. Každá splněná zkouška přidá nožu štítek, za který dražitelé připlatí.",
              "Try the edge on paper. Every test you pass gives the knife a label the bidders pay extra for.");
            R("ui.guide.test.passed",
              "Zkouška je splněná. Pokračuj mezerníkem k hodnocení.",
              "The test is passed. Press Space to go on to the rating.");
            // The multiplier mentioned here is the value that ui.rating.multiplier shows.
            R("ui.guide.rating",
              "Průvodce: tady vidíš, jak se ti práce povedla. Čím vyšší násobitel, tím víc nůž v aukci vynese.",
              "Guide: here you see how the work turned out. The higher the multiplier, the more the knife fetches at auction.");
            // This points to Settings, where ui.settings.guide switches the guide back on.
            R("ui.guide.auction",
              "Průvodce končí u první aukce. Nastav vyvolávací cenu a sleduj dražitele. Zapnout ho znovu můžeš v Nastavení.",
              "The guide ends at your first auction. Set the starting price and watch the bidders. You can switch it back on in Settings.");

            // There are three cut outcomes: the glove stops the cut, the player is bandaged, or
            // the day ends.
            R("ui.cut.glove", "Nůž sklouzl, ale kožená rukavice tě ochránila.", "The knife slipped, but the leather glove saved you.");
            // The bandage text promises two effects, harder fine work for a while and a blade that
            // needs cleaning again.
            R("ui.cut.bandaged", "Au! Nůž tě řízl. Obvaz chvíli ztíží jemnou práci a čepel bude potřeba znovu očistit.", "Ouch! The knife caught you. The bandage makes fine work harder for a while, and the blade needs cleaning again.");
            // The count of three is written out here and again in ui.summary.reason.cuts. If the
            // daily cut limit changes, both sentences need new wording in both languages.
            R("ui.cut.dayover", "Třetí říznutí za den. Pro dnešek dílnu zavíráš.", "That's the third cut today. The workshop closes for the day.");

            // Rating screen.
            R("ui.rating.title", "Hodnocení: {0}", "Rating: {0}");
            R("ui.rating.before", "Před", "Before");
            R("ui.rating.after", "Po", "After");
            R("ui.rating.nosnapshot", "Snímek není k dispozici.", "No snapshot available.");

            // Four rated areas are registered here along with the overall quality. RegisterRepair
            // adds ui.rating.repairs as a further line.
            R("ui.rating.cleanliness", "Čistota", "Cleanliness");
            R("ui.rating.repair", "Kvalita opravy", "Repair quality");
            R("ui.rating.sharpness", "Ostrost", "Sharpness");
            R("ui.rating.symmetry", "Symetrie ostří", "Edge symmetry");
            R("ui.rating.overall", "Celková kvalita", "Overall quality");
            // The × sign is part of both texts, and nothing is added to {0}. How the number is
            // written, for example with a decimal comma in Czech, is up to the caller: 1.5 gives
            // "×1.5" exactly as it arrives.
            R("ui.rating.multiplier", "Násobitel ceny: ×{0}", "Price multiplier: ×{0}");
            // The verdicts run from 1, the weakest result, to 4, the best.
            R("ui.rating.verdict.1", "Odbytá práce. Dražitelé budou opatrní.", "Rushed work. Bidders will be wary.");
            R("ui.rating.verdict.2", "Slušný kus, ale je co zlepšovat.", "A decent piece, with room to improve.");
            R("ui.rating.verdict.3", "Pěkná práce. Tenhle nůž se v aukci neztratí.", "Fine work. This knife will hold its own at auction.");
            R("ui.rating.verdict.4", "Mistrovský kus. Takový se jen tak nevidí.", "A masterpiece. You don't see one like this every day.");
            R("ui.rating.back", "Zpět ke kameni", "Back to the stone");
            R("ui.rating.toauction", "Do aukce [Mezerník]", "To the auction [Space]");

            // Auction.
            R("ui.auction.title", "Aukce", "Auction");
            // Quality goes in {0} and the multiplier in {1}, with × already written in. For
            // example, 3 and 1.2 give "Quality 3, multiplier ×1.2".
            R("ui.auction.quality", "Kvalita {0}, násobitel ×{1}", "Quality {0}, multiplier ×{1}");
            R("ui.auction.suggested", "Odhad ceny: {0}", "Estimated value: {0}");
            R("ui.auction.paid", "Koupeno za {0}", "Bought for {0}");
            R("ui.auction.startprice", "Vyvolávací cena: {0}", "Starting price: {0}");
            // The note explains the trade-off behind the starting price shown by
            // ui.auction.startprice.
            R("ui.auction.note", "Příliš vysoká vyvolávací cena dražitele odradí. Nižší přiláká víc zájemců.", "Set the starting price too high and nobody bids. A lower one draws more bidders.");
            R("ui.auction.back", "Zpět", "Back");
            R("ui.auction.start", "Zahájit dražbu", "Start the bidding");
            // These are the demo button, its used state and the result sentence. The result
            // describes cutting paper, the same act as the paper test.
            R("ui.auction.demo", "Předvést řez naživo", "Show a live cut");
            R("ui.auction.demo.used", "Už předvedeno", "Already shown");
            R("ui.auction.demo.done", "Před všemi projedeš ostřím list papíru. Dražitelé se naklánějí blíž.", "You slice a sheet of paper in front of everyone. The bidders lean in.");
            R("ui.auction.current", "Nejvyšší příhoz: {0}", "Highest bid: {0}");
            // Both texts end with three full stops rather than a single ellipsis character.
            R("ui.auction.waiting", "Vyvoláváme za {0}...", "Starting at {0}...");
            // This fragment starts in lowercase and has no subject, so it reads as a sentence only
            // with a name placed before it. ui.auction.giveup has the same shape.
            R("ui.auction.bids", "přihazuje {0}", "bids {0}");
            R("ui.auction.nobids", "Nikdo nepřihodil.", "No bids.");
            // {0} is whoever takes the knife and {1} the price. In Czech, {0} is the subject of
            // "si ho bere", so it must be in the nominative.
            R("ui.auction.soldto", "Prodáno! {0} si ho bere za {1}.", "Sold! {0} takes it for {1}.");
            R("ui.auction.result.sold", "Prodáno za {0}", "Sold for {0}");
            // Profit and loss have separate texts, so the wording, not the number, tells the
            // player which way the sale went.
            R("ui.auction.profit", "Zisk oproti nákupu: {0}", "Profit over the purchase price: {0}");
            R("ui.auction.loss", "Ztráta oproti nákupu: {0}", "Loss against the purchase price: {0}");
            // The unsold result comes with a tip that suggests a lower starting price, in line
            // with ui.auction.note.
            R("ui.auction.result.unsold", "Nůž se neprodal.", "The knife didn't sell.");
            R("ui.auction.result.unsold.tip", "Zkus nižší vyvolávací cenu, nebo nůž ještě vylepši a přijď později.", "Try a lower starting price, or improve the knife and come back later.");
            // Money goes in {0} and reputation in {1}, separated by the same spaced dot as in
            // ui.status.line.
            R("ui.auction.balance", "V kase: {0}   ·   Reputace: {1}", "In the till: {0}   ·   Reputation: {1}");
            R("ui.auction.again", "Dražit znovu", "Auction again");
            R("ui.auction.keep", "Nechat si ho", "Keep it");
            R("ui.auction.endday", "Ukončit den", "End the day");
            R("ui.auction.toshop", "Do obchodu", "To the shop");
            R("ui.auction.tomarket", "Na bleší trh", "To the flea market");
            // The three bidder keys use PascalCase segments, like the tool keys.
            R("ui.bidder.Chef", "Kuchař", "Chef");
            R("ui.bidder.Butcher", "Řezník", "Butcher");
            R("ui.bidder.Reseller", "Překupník", "Reseller");

            // Day summary.
            R("ui.summary.title", "Konec {0}. dne", "End of day {0}");
            // There are three reasons for ending the day: darkness, three cuts, or closing early.
            // The early reason goes with the confirmation in ui.market.endday.confirm.
            R("ui.summary.reason.time", "Venku se stmívá, dílna se zavírá.", "It's getting dark outside. Time to close up.");
            R("ui.summary.reason.cuts", "Tři říznutí za jeden den. Ruce potřebují odpočinek.", "Three cuts in one day. Your hands need a rest.");
            R("ui.summary.reason.early", "Dnes se zavíralo dřív.", "You closed up early today.");
            R("ui.summary.sold", "Prodané nože", "Knives sold");
            R("ui.summary.earned", "Utrženo", "Earned");
            R("ui.summary.spent", "Utraceno", "Spent");
            R("ui.summary.cuts", "Říznutí", "Cuts");
            R("ui.summary.money", "V kase", "In the till");
            R("ui.summary.reputation", "Reputace", "Reputation");
            R("ui.summary.total", "Prodáno celkem", "Sold in total");
            R("ui.summary.waiting", "Na stole čekají nože: {0}", "Knives waiting on the bench: {0}");
            R("ui.summary.menu", "Hlavní menu", "Main menu");
            R("ui.summary.next", "Další den [Enter]", "Next day [Enter]");
            // RegisterRepair runs last, after every key above. Besides repair texts it adds
            // market, shop, rating and auction entries, so those screens rely on this call as
            // well.
            RegisterRepair();
        }

        /// <summary>
        /// Adds the repair, handle and part texts plus a few market, rating and auction additions.
        /// It is called only from the end of Register.
        /// </summary>
        private static void RegisterRepair()
        {
            // The repair phase name and its forward, backward and not-yet texts complete sets
            // started in Register. ui.tool.Spirit keeps the PascalCase tool segment.
            R("ui.phase.repair", "Oprava", "Repair");
            R("ui.tool.Spirit", "Líh a hadr", "Spirit and rag");
            R("ui.hud.next.repair", "Hotovo, k opravě [Mezerník]", "Done, on to repairs [Space]");
            R("ui.hud.back.repair", "Zpět k opravě", "Back to repairs");
            R("ui.hud.notyet.repair", "Nůž ještě není připravený na broušení.", "The knife isn't ready for sharpening yet.");

            // This text is identical in both languages and joins two values with a spaced dot, so
            // A and B give "A · B". ui.hud.handle uses the same joiner after its label.
            R("ui.hud.build", "{0} · {1}", "{0} · {1}");
            R("ui.hud.blade", "Čepel: {0}", "Blade: {0}");
            R("ui.hud.handle", "Rukojeť: {0} · {1}", "Handle: {0} · {1}");
            R("ui.hud.handle.done", "Rukojeť je čistá.", "The handle is clean.");
            R("ui.hud.handle.dirt", "Zaschlou špínu z rukojeti nejlíp sundá hadr.", "A rag is best for dried dirt on the handle.");
            // {0} is a key name filled in by the caller, so this text does not fix a number into
            // its wording, unlike the [Mezerník]/[Space] labels.
            R("ui.hud.handle.spirit.use", "Na mastnotu na rukojeti vezmi líh (klávesa {0}).", "Use spirit on the greasy handle (key {0}).");
            // {0} is the shop price. ui.repair.tool.missing also shows a shop price, but in {1}.
            R("ui.hud.handle.spirit.missing", "Mastnotu z rukojeti sundá jen líh. Koupíš ho v obchodě za {0}.", "Only spirit takes the grease off the handle. The shop sells it for {0}.");
            R("ui.hud.handle.abrasive", "Pozor, drsný nástroj rukojeť poškrábe.", "Careful, an abrasive tool scratches the handle.");
            // Repaired items go in {0} and the total in {1}. For example, 2 and 3 give "Opraveno:
            // 2 z 3" and "Repaired: 2 of 3".
            R("ui.hud.repairs.progress", "Opraveno: {0} z {1}", "Repaired: {0} of {1}");

            // Czech puts {0} after a colon, so the part name can stay in the nominative.
            R("ui.damage.missingpart", "Chybí díl: {0}", "Missing part: {0}");
            // "slepená" is a feminine form, so the Czech only reads correctly when {0} is a
            // feminine noun.
            R("ui.damage.glued", "{0} (slepená)", "{0} (glued)");
            R("ui.damage.handlescratches", "Poškrábaná rukojeť", "Scratched handle");

            // The two status tags are lowercase words that sit beside the list entries.
            // ui.hint.repair quotes the "required" tag.
            R("ui.repair.title", "Co je potřeba opravit", "What needs fixing");
            R("ui.repair.required", "nutné", "required");
            R("ui.repair.done", "hotovo", "done");
            // A tool line comes in three forms: have, missing with the shop and a price, and a
            // note that the work can go on without the tool.
            R("ui.repair.tool.have", "Máš: {0}", "You have: {0}");
            R("ui.repair.tool.missing", "Chybí: {0} (obchod, {1})", "Missing: {0} (shop, {1})");
            R("ui.repair.tool.dryok", "jde to i bez něj, ale pomalu a riskantně", "it works without, but slowly and riskily");
            // The order is fixed: the button has to be replaced before the blade can come out.
            R("ui.repair.buttonfirst", "Nejdřív doplň tlačítko, bez něj čepel nevyskočí.", "Replace the button first, the blade won't come out without it.");
            // Each state fragment starts in lowercase and takes one value. ui.repair.state.snapped
            // is a full sentence for a tip with nothing left to measure.
            R("ui.repair.state.open", "otevře se na {0}", "opens {0}");
            R("ui.repair.state.loose", "nejvolnější nýt {0}", "loosest rivet {0}");
            R("ui.repair.state.glued", "slepeno {0}", "glued {0}");
            R("ui.repair.state.bend", "odchylka {0}°", "off by {0}°");
            R("ui.repair.state.snapped", "Špička je ulomená, rovnat už není co.", "The tip has broken off, there's nothing left to straighten.");
            // This offers the choice between an original part and a filed replacement. A
            // replacement is marked by ui.repair.part.notoriginal and later by
            // ui.rating.repairs.notoriginal.
            R("ui.repair.part.choose", "Kup původní díl, nebo si vyrob náhradní pilníky. Sběratelé náhradu poznají.", "Buy the original part or file a replacement. Collectors can tell a replacement.");
            // ui.repair.part.tray and ui.repair.partbought say nearly the same thing in different
            // words.
            R("ui.repair.part.tray", "Díl leží na podnosu. Přetáhni ho na místo.", "The part is in the tray. Drag it into place.");
            R("ui.repair.part.fitted", "Nasazeno, sedí na {0}", "Fitted, sits {0}");
            R("ui.repair.part.notoriginal", "neoriginální", "not original");
            R("ui.repair.buypart", "Koupit původní · {0}", "Buy original · {0}");
            R("ui.repair.makepart", "Vyrobit náhradní · {0}", "Make a replacement · {0}");
            R("ui.repair.makepart.nofile", "Vyrobit: chybí pilníky ({0})", "Make: no files ({0})");
            R("ui.repair.partbought", "Díl je na podnosu. Přetáhni ho myší na místo.", "The part is in the tray. Drag it into place with the mouse.");
            R("ui.repair.partmade", "Náhradní díl je hotový a leží na podnosu. Přetáhni ho na místo.", "The replacement is ready and lies in the tray. Drag it into place.");
            // The wording matches ui.market.nomoney word for word. Editing one leaves the other
            // unchanged.
            R("ui.repair.nomoney", "Na tohle teď nemáš dost peněz.", "You can't afford that right now.");
            // This quotes the button text of ui.hud.back.clean in both languages, and so does
            // ui.hint.repair_cleanhandle. Change all three together.
            R("ui.repair.handlelater", "Rukojeť je ještě špinavá. Vyčistíš ji po stisku „Znovu čistit“.", "The handle is still dirty. Press “Clean again” to clean it.");
            // This heads a list of things to do before sharpening. ui.repair.canskip and
            // ui.repair.alldone cover the two cases where sharpening is allowed.
            R("ui.repair.blocked", "Než půjdeš brousit:", "Before you sharpen:");
            R("ui.repair.canskip", "Můžeš brousit. Neopravené vady ale srazí cenu.", "You can sharpen now. Unrepaired flaws will lower the price, though.");
            R("ui.repair.alldone", "Všechno je opravené. Můžeš brousit.", "Everything is repaired. On to sharpening.");
            R("ui.repair.toshop", "Do obchodu pro nářadí", "To the shop for tools");
            // It promises that the knife stays on the bench, the same place that ui.market.bench
            // refers to.
            R("ui.repair.toshop.confirm", "Odejít do obchodu? Nůž na tebe počká na stole.", "Go to the shop? The knife will wait for you on the bench.");
            R("ui.repair.looking", "Prohlížíš si nůž", "Looking the knife over");
            // Like ui.hint.repair, this promises keys 1–9 for the flaw list.
            R("ui.repair.pick", "Vpravo vyber, co chceš opravit (kliknutím nebo klávesou 1–9).", "Pick what to fix on the right (click it or press 1–9).");
            // This labels the force gauge that the mechanism and rivet hints tell the player to
            // keep out of the red.
            R("ui.repair.force", "Síla", "Force");
            R("ui.repair.read.open", "Čepel se otevře na {0}", "The blade opens {0}");
            // The oil reading starts in lowercase, so it reads as a fragment beside another
            // reading, while ui.repair.read.open is a full clause.
            R("ui.repair.read.oil", "olej v čepu {0}", "oil in the pivot {0}");
            // {0} is the rivet's place, {1} the rivet count and {2} its play. For example, 2 and 4
            // read "Rivet 2 of 4: play …".
            R("ui.repair.read.rivet", "Nýt {0} z {1}: vůle {2}", "Rivet {0} of {1}: play {2}");
            R("ui.repair.read.aimrivet", "Najeď kurzorem na nýt.", "Point at a rivet.");
            // {0} is the deviation in degrees, {1} a side phrase and {2} the limit within which
            // the tip counts as straight. ui.repair.side.* are worded to read correctly in the {1}
            // slot. For example, 4, "to the left" and 2 give "The tip is off by 4° to the left
            // (straight within 2°)."
            R("ui.repair.read.tip", "Špička uhýbá o {0}° {1} (rovná je do {2}°).", "The tip is off by {0}° {1} (straight within {2}°).");
            // This is the reading for a tip with no bend, a full sentence with no placeholders.
            R("ui.repair.read.tipstraight", "Špička je rovná.", "The tip is straight.");
            R("ui.repair.side.left", "k levé straně", "to the left");
            R("ui.repair.side.right", "k pravé straně", "to the right");
            R("ui.repair.read.glue", "Slepeno: {0}", "Glued: {0}");
            // ui.repair.read.seat reports the fit that ui.hint.repair_replacepart asks the player
            // to improve.
            R("ui.repair.read.seat", "Usazení dílu: {0}", "Part seating: {0}");

            // This quotes the ui.repair.required label ("nutné"/"required") and promises keys 1–9.
            // It has to stay in step with that label and with the keys the flaw list actually
            // accepts.
            R("ui.hint.repair",
              "Čištění odhalilo, co je s nožem doopravdy. Vpravo je seznam vad: u každé vidíš, co na ni potřebuješ a jestli to máš. Vadu vyber kliknutím nebo klávesou 1–9 a pracuj myší přímo na noži. Vady označené „nutné“ musíš opravit, než půjdeš brousit. Ostatní můžeš nechat, ale srazí cenu. Chybějící nářadí koupíš v obchodě.",
              "Cleaning has shown what is really wrong with the knife. The list on the right shows each flaw, what you need for it and whether you have it. Pick a flaw with a click or keys 1–9 and work on the knife with the mouse. Flaws marked “required” must be fixed before sharpening. You can leave the rest, but they lower the price. The shop sells any tool you're missing.");
            // The mechanism hint says not to force the blade into the red.
            // ui.rating.repairs.forced later counts the times it was forced.
            R("ui.hint.repair_freemechanism",
              "Kápni olej: drž levé tlačítko nad čepem. Pak chyť čepel levým tlačítkem a pohybem myši ji otevírej a zavírej. Kde se čepel zastaví, nepřetlačuj ji, ukazatel síly nesmí do červené. S olejem povolí rychleji. Vystřelovák nakonec otevřeš kliknutím na tlačítko.",
              "Drip some oil: hold the left button over the pivot. Then grab the blade with the left button and swing it open and shut with the mouse. Where the blade stops, don't force it: keep the force gauge out of the red. Oil frees it faster. A switchblade finally opens with a click on its button.");
            // The rivet hint asks for every rivet in turn. ui.repair.read.rivet and
            // ui.repair.state.loose report the play of those rivets.
            R("ui.hint.repair_tightenrivets",
              "Najeď na nýt a drž levé tlačítko: kladívko se zvedá a síla roste. Pusť, dokud je ukazatel v zelené. Stačí lehké údery, silná rána střenku praskne. Dotáhni postupně každý nýt.",
              "Point at a rivet and hold the left button: the hammer rises and the force grows. Let go while the gauge is still green. Light taps are enough, a hard blow cracks the scale. Tighten every rivet in turn.");
            // This tells the player a glued crack costs only half. The sentence has to change with
            // any change to how a glued crack affects the price.
            R("ui.hint.repair_gluecrack",
              "Drž levé tlačítko a veď kurzor podél praskliny, epoxid do ní zateče. Prasklina zůstane vidět, ale cenu srazí jen napůl.",
              "Hold the left button and run the cursor along the crack so the epoxy flows in. The crack stays visible, but it costs only half as much.");
            // The right button turns the knife over here too, as it does in cleaning and
            // sharpening.
            R("ui.hint.repair_straightentip",
              "Nůž leží na kovadlince a pohled podél hřbetu ukáže, kam špička uhýbá. Drž levé tlačítko a pusť pro úder. Bij na stranu, kam se špička ohýbá, pravým tlačítkem nůž otočíš. Jemně: silná rána špičku přehne nebo ulomí.",
              "The knife lies on a small anvil, and sighting along the spine shows where the tip bends. Hold the left button and let go to strike. Hit the side the tip bends toward; the right button turns the knife over. Gently: a hard blow overbends or snaps the tip.");
            // "The better it sits" pairs with ui.repair.read.seat and with
            // ui.rating.repairs.poorfit on the rating screen.
            R("ui.hint.repair_replacepart",
              "Díl kup nebo vyrob vpravo v seznamu. Pak ho chyť na podnosu levým tlačítkem, přetáhni na místo a pusť. Čím přesněji sedí, tím líp. Špatně nasazený díl můžeš sundat a nasadit znovu.",
              "Buy or make the part in the list on the right. Then grab it in the tray with the left button, drag it into place and let go. The better it sits, the better. A badly seated part can be pulled off and seated again.");
            R("ui.hint.repair_cleanhandle",
              "Rukojeť se čistí při čištění. Vrať se tlačítkem „Znovu čistit“.",
              "The handle is cleaned in the cleaning step. Go back with “Clean again”.");

            // Each of these two additions takes one value in {0}: a level on the market and a use
            // list in the shop.
            R("ui.market.level", "úroveň {0}", "level {0}");
            R("ui.shop.useful", "Hodí se: {0}", "Useful for: {0}");

            // The lowercase forced, notoriginal and poorfit fragments are shaped to read inside a
            // list. ui.rating.repairs.ok is a full sentence that stands on its own.
            R("ui.rating.repairs", "Oprava: {0}", "Repairs: {0}");
            R("ui.rating.repairs.ok", "Oprava bez výhrad.", "Repairs: nothing to fault.");
            // {0} is a count followed by ×. For example, 2 gives "přetlačený mechanismus (2×)" and
            // "mechanism forced (2×)".
            R("ui.rating.repairs.forced", "přetlačený mechanismus ({0}×)", "mechanism forced ({0}×)");
            R("ui.rating.repairs.notoriginal", "neoriginální díl", "non-original part");
            R("ui.rating.repairs.poorfit", "díl špatně sedí", "part fits poorly");
            // This is a lowercase fragment like ui.auction.bids. ui.auction.bidders is the heading
            // above those lines.
            R("ui.auction.giveup", "odstupuje", "drops out");
            R("ui.auction.bidders", "Dražitelé:", "Bidders:");
        }
    }
}
