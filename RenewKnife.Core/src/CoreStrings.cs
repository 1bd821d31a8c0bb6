/*
 * Supplies every localized text of the game as a key with a Czech and an English string, handing
 * each trio to Loc.Register. RegisterAll makes one straight pass through fixed entries grouped by
 * area, such as knives, damage, market hints, tools, bidders, auction, shop, repair, cuts and
 * rating. In the middle of that pass, one loop generates bidder speech lines from BidderLines,
 * using keys built by CoreKeys.LineKey. Nothing is stored here; every entry goes straight to Loc,
 * so RegisterAll has to be called before any of these keys is looked up. Keys are plain strings,
 * so lookups must spell them exactly as written here, and some texts carry a {0} slot for a value
 * supplied when the text is shown.
 */
namespace RenewKnife.Core
{
    /// <summary>
    /// Register all game-specific localization strings.
    /// </summary>
	public static class CoreStrings
	{
	    /// <summary>
	    /// Shorthand that keeps the long list readable; it adds nothing and passes the three
	    /// strings through. Every entry must give the Czech text before the English one, because
	    /// swapping them would show each language the other's text.
	    /// </summary>
	    private static void R(string key, string cs, string en)
	    {
	        // Argument order here decides which language each text lands in: cs is forwarded
	        // before en, matching R's own parameters.
	        Loc.Register(key, cs, en);
	    }

	    /// <summary>
	    /// Public entry point that takes no input and returns nothing; its only effect is the
	    /// series of Loc.Register calls. Apart from the bidder-line loop, every key is a literal,
	    /// so adding a text means adding one R call with a new key. What happens to a key
	    /// registered twice is decided inside Loc, not here.
	    /// </summary>
	    public static void RegisterAll()
	    {
	        // --- Knife definitions ---
	        R("knife.paring.name", "Loupací kuchyňský nožík", "Paring knife");
	        // Description keys follow the pattern KnifeDefinition.DescKey builds from a knife's
	        // Id, "knife." + Id + ".desc". A definition whose Id is "paring" therefore resolves to
	        // this entry, and changing either the Id or this key's middle segment leaves that
	        // knife without its description.
	        R("knife.paring.desc",
	            "Výukový nůž s krátkou čepelí. Bývá zamaštěný a tupý.",
	            "A beginner's knife with a short blade. Usually greasy and dull.");
	        // The Czech name uses typographic quotes „…“, while the English one escapes straight
	        // double quotes with \" so the literal does not end early; both quote styles are part
	        // of the displayed text.
	        R("knife.rybicka.name", "Kapesní nůž „Rybička“", "\"Fish\" pocket knife");
	        R("knife.rybicka.desc",
	            "Klasický kapesní nůž s rukojetí ve tvaru rybičky. Bláto, lehká rez a zatuhlé zavírání.",
	            "A classic pocket knife with a fish-shaped handle. Mud, light rust and a stiff joint.");
	        R("knife.mushroom.name", "Houbařský nůž", "Mushroom knife");
	        R("knife.mushroom.desc",
	            "Zahnutá čepel na houby. Plný hlíny a jehličí, štěteček na konci rukojeti chybí.",
	            "A curved blade for mushrooms. Full of soil and pine needles; the brush on the handle is missing.");
	        R("knife.chef20.name", "Kuchařský nůž 20 cm", "Chef's knife 20 cm");
	        R("knife.chef20.desc",
	            "Dlouhé ostří s drobnými zuby. Trénink rovnoměrného broušení od paty ke špičce.",
	            "A long edge with small nicks. Training for even sharpening from heel to tip.");
	        R("knife.bread.name", "Nůž na chleba", "Bread knife");
	        R("knife.bread.desc",
	            "Vlnité ostří na chleba. Rez a zanesené zoubky, brousí se pomaleji.",
	            "A scalloped bread knife. Rust and clogged teeth; it sharpens slower.");
	        R("knife.twistlock.name", "Zavírací nůž s otočnou pojistkou", "Twist-lock folding knife");
	        // Several descriptions quote a blade angle: 18° here, then 22°, 30° and 15° further
	        // down. These numbers live only in the text, and KnifeDefinition keeps its own
	        // TargetAngleDeg, so nothing here keeps the two in agreement when either changes.
	        R("knife.twistlock.desc",
	            "Zavírací nůž s dřevěnou rukojetí. Rez a nabobtnalé dřevo, úhel jen 18°.",
	            "A folding knife with a wooden handle. Rust and swollen wood; the angle is only 18°.");
	        R("knife.grafting.name", "Zahradnický roubovací nůž", "Grafting knife");
	        R("knife.grafting.desc",
	            "Jednostranný výbrus: brousí se jen pravá strana, zadní plocha se jen srovná naplocho.",
	            "Single bevel: sharpen only the right side and keep the back flat on the stone.");
	        R("knife.electrician.name", "Elektrikářský nůž", "Electrician's knife");
	        R("knife.electrician.desc",
	            "Ovčí čepel se zářezy od drátů a lepidlem z pásky. Hodně práce na hrubém kameni, úhel 22°.",
	            "A sheepsfoot blade with wire nicks and tape glue. Lots of coarse stone work; the angle is 22°.");
	        R("knife.multitool.name", "Multifunkční kapesní nůž", "Multi-tool pocket knife");
	        R("knife.multitool.desc",
	            "Šest nástrojů v jedné rukojeti. Písek v mechanismu a často chybí jedna střenka.",
	            "Six tools in one handle. Sand in the mechanism, and one handle scale is often missing.");
	        R("knife.hunting.name", "Lovecký nůž s parohovou střenkou", "Hunting knife with an antler handle");
	        R("knife.hunting.desc",
	            "Pevná čepel do lesa. Rez a prasklý paroh, který se lepí epoxidem.",
	            "A sturdy blade for the woods. Rust and a cracked antler handle that needs epoxy.");
	        R("knife.puukko.name", "Finský nůž puukko", "Finnish puukko");
	        R("knife.puukko.desc",
	            "Skandinávský výbrus: celá fazeta leží na kameni. Bláto, pochva chybí.",
	            "Scandinavian grind: the whole bevel lies flat on the stone. Mud; the sheath is gone.");
	        R("knife.boning.name", "Řeznický vykosťovací nůž", "Butcher's boning knife");
	        R("knife.boning.desc",
	            "Úzká čepel a starý tuk na rukojeti. Ohnutou špičku narovnej jemnými údery.",
	            "A narrow blade and old fat on the handle. Straighten the bent tip with gentle taps.");
	        R("knife.cleaver.name", "Sekáček na maso", "Meat cleaver");
	        R("knife.cleaver.desc",
	            "Hluboké zuby v ostří a volná rukojeť. Nýty dotáhni kladívkem, úhel je 30°.",
	            "Deep nicks in the edge and a loose handle. Tighten the rivets with a hammer; the angle is 30°.");
	        R("knife.fillet.name", "Filetovací nůž na ryby", "Fish fillet knife");
	        R("knife.fillet.desc",
	            "Tenká pružná čepel se při tlaku prohýbá. Rez od soli, úhel jen 15°.",
	            "A thin, flexible blade that bends under pressure. Salt rust; the angle is only 15°.");
	        // The English name embeds the Czech word in escaped quotes, including the non-ASCII
	        // letters ř and á. The source file therefore has to stay in an encoding that preserves
	        // them, as the Czech texts throughout also need.
	        R("knife.krivak.name", "Pastevecký křivák", "Shepherd's folding knife \"křivák\"");
	        R("knife.krivak.desc",
	            "Zahnutá čepel na třecím čepu. Rez a vyviklaný čep, který se dotahuje kladívkem.",
	            "A curved blade on a friction pivot. Rust and a wobbly pivot that is tightened with a hammer.");
	        R("knife.machete.name", "Mačeta", "Machete");
	        R("knife.machete.desc",
	            "Velmi dlouhá čepel, brousí se po úsecích. Těžká rez a vyštípané ostří.",
	            "A very long blade, sharpened section by section. Heavy rust and a chipped edge.");
	        R("knife.military.name", "Vojenský polní nůž", "Military field knife");
	        R("knife.military.desc",
	            "Kožená rukojeť a oloupaný nátěr. Chybí záštita a sběratelé chtějí původní povrch.",
	            "A leather handle and peeling paint. The guard is missing, and collectors want the original finish.");
	        R("knife.switchblade.name", "Vystřelovací nůž", "Switchblade");
	        R("knife.switchblade.desc",
	            "Stiskneš tlačítko a pružina vymrští čepel. Zaschlé mazivo, mechanismus často drhne.",
	            "Press the button and a spring flicks the blade out. Dried grease; the mechanism often sticks.");

	        // --- Categories, damages, severities ---
	        R("category.kitchen", "Kuchyňský", "Kitchen");
	        // Category keys are "category." plus one lower-case word. KnifeDefinition stores a
	        // KnifeCategory value, so any code that turns one into the other has to produce
	        // exactly kitchen, pocket or work to find a text.
	        R("category.pocket", "Kapesní", "Pocket");
	        R("category.work", "Pracovní", "Work");

	        R("damage.mud", "Bláto a hlína", "Mud and soil");
	        R("damage.surfacerust", "Povrchová rez", "Surface rust");
	        // The ten damage keys use kind names lower-cased and run together. For example,
	        // "damage.dulledge" sits beside DamageKind.DullEdge, the default Signature of a
	        // KnifeDefinition, so any code building these keys from kind names has to follow the
	        // same lower-casing.
	        R("damage.dulledge", "Tupé ostří se zuby", "Dull, nicked edge");
	        R("damage.handlegrime", "Špinavá rukojeť", "Grimy handle");
	        R("damage.stiffmechanism", "Zatuhlý mechanismus", "Stiff mechanism");
	        R("damage.loosehandle", "Uvolněná rukojeť", "Loose handle");
	        R("damage.benttip", "Ohnutá špička", "Bent tip");
	        R("damage.missingpart", "Chybějící díl", "Missing part");
	        R("damage.crackedscale", "Prasklá střenka", "Cracked handle scale");
	        R("damage.brokentip", "Ulomená špička", "Broken tip");

	        // Three severity levels are registered; the market hints below reuse the same words,
	        // light, medium and heavy, as the middle segment of their keys.
	        R("severity.light", "Lehké poškození", "Light damage");
	        R("severity.medium", "Střední poškození", "Medium damage");
	        R("severity.heavy", "Těžké poškození", "Heavy damage");

	        // --- Market hints ---
	        R("market.hint.light.mud", "Jen trochu zablácený", "Just a bit muddy");
	        // Hints form a grid "market.hint.<severity>.<kind>" of three severities by three
	        // kinds, nine keys in all; for example, light rust is "market.hint.light.rust". The
	        // kind segments are mud, rust and edge, not surfacerust or dulledge as in the damage
	        // keys, so a damage key's suffix cannot be reused to build a hint key.
	        R("market.hint.light.rust", "Lehký nálet rzi", "A light film of rust");
	        R("market.hint.light.edge", "Trochu tupý", "A little dull");
	        R("market.hint.medium.mud", "Pořádně zablácený", "Properly muddy");
	        R("market.hint.medium.rust", "Rezavý", "Rusty");
	        R("market.hint.medium.edge", "Tupý, ostří má zuby", "Dull, with nicks in the edge");
	        R("market.hint.heavy.mud", "Celý obalený hlínou", "Caked in soil");
	        R("market.hint.heavy.rust", "Silně zrezivělý", "Badly rusted");
	        R("market.hint.heavy.edge", "Ostří plné zubů", "Edge full of nicks");
	        // The missing-part hint sits outside the grid: its key has no severity segment, so the
	        // same text is shown at every damage level.
	        R("market.hint.missingpart", "Něco mu chybí", "Something's missing");

	        // --- Workshop tools ---
	        R("stone.riverstone", "Říční kámen", "River stone");
	        // The 240 and 800 in these stone names also appear in the shop's double-sided stone
	        // texts; they are separate literals, so renaming one leaves the other out of step.
	        R("stone.coarse240", "Hrubý kámen 240", "Coarse stone 240");
	        R("stone.fine800", "Jemný kámen 800", "Fine stone 800");
	        R("stone.strop", "Kožený řemen", "Leather strop");
	        R("cleaning.waterbrush", "Voda a kartáč", "Water and brush");
	        R("cleaning.rag", "Hadr", "Rag");
	        R("cleaning.sand", "Písek", "Sand");
	        R("cleaning.steelwool", "Ocelová vlna", "Steel wool");
	        R("cleaning.sandpaper", "Brusný papír", "Sandpaper");
	        R("cleaning.spirit", "Líh a hadr", "Spirit and rag");
	        R("test.paper.name", "Papír", "Paper");
	        // Each test has name, desc, pass and fail keys, plus one test-specific failure reason:
	        // "jerky" for paper and "pressure" for tomato. A caller asking for the other test's
	        // reason finds nothing registered.
	        R("test.paper.desc", "Plynulý řez listem shora dolů. Tupé místo papír natrhne.", "A smooth cut through a sheet from top to bottom. A dull spot tears the paper.");
	        R("test.paper.pass", "Řeže papír", "Cuts paper");
	        R("test.paper.fail", "Papír se trhá", "Tears the paper");
	        R("test.paper.jerky", "Řez byl trhavý, zkus to plynuleji", "The cut was jerky, try it smoother");
	        R("test.tomato.name", "Rajče", "Tomato");
	        R("test.tomato.desc", "Řez bez tlaku, jen vahou nože.", "Cut without pressure, with only the weight of the knife.");
	        R("test.tomato.pass", "Projde rajčetem", "Slices a tomato");
	        R("test.tomato.fail", "Rajče se jen zmáčkne", "The tomato just gets squashed");
	        R("test.tomato.pressure", "Příliš velký tlak, rajče je rozmáčknuté", "Too much pressure, the tomato is squashed");
	        // The level 2 here is a literal in the text; nothing in this code ties it to the level
	        // at which a test actually unlocks.
	        R("test.locked", "Odemkne se s nástroji úrovně 2", "Unlocks with level 2 tools");
	        // --- Bidders ---
	        R("bidder.chef.name", "Kuchař", "Chef");
	        // Six bidder ids appear in this group, and each has a matching "auction.bid.<id>" and
	        // "auction.sold.<id>" key further down. Adding a bidder means adding all three keys,
	        // or its bids and its sale will have no text.
	        R("bidder.butcher.name", "Řezník", "Butcher");
	        R("bidder.reseller.name", "Překupník", "Reseller");
	        R("bidder.adamec.name", "V. Adamec", "V. Adamec");
	        R("bidder.svoboda.name", "J. Svoboda", "J. Svoboda");
	        R("bidder.danek.name", "T. Daněk", "T. Daněk");

	        // --- Bidder reactions ---
	        R("auction.chef.symmetry", "Ostří je mimo osu, bude řezat křivě.", "The edge is off-centre, it will cut crooked.");
	        // Reaction keys take the form "auction.<bidder>.<reaction>". Reaction names such as
	        // meh and dirty repeat across bidders, so the bidder segment keeps the keys distinct,
	        // and each bidder has its own set; for instance, only the reseller has toohigh and
	        // bargain.
	        R("auction.chef.sharp", "Tohle je ostré! Přesně takový nůž do kuchyně chci.", "Now that's sharp! Exactly what I want in my kitchen.");
	        R("auction.chef.kitchen", "Pěkný kuchyňský nůž, jen kdyby byl ostřejší.", "A nice kitchen knife, if only it were sharper.");
	        R("auction.chef.dull", "Tím bych ani cibuli nenakrájel.", "I couldn't even slice an onion with that.");
	        R("auction.chef.notkitchen", "Do kuchyně se nehodí, ale je to poctivá práce.", "Not for the kitchen, but it's honest work.");
	        R("auction.butcher.rust", "Pořád na něm vidím rez. To mi vadí.", "I can still see rust on it. I don't like that.");
	        R("auction.butcher.work", "Pracovní nůž, ten se vždycky hodí.", "A work knife, always handy.");
	        R("auction.butcher.clean", "Čistá práce. Když bude levný, beru.", "Clean work. If it's cheap, I'll take it.");
	        R("auction.butcher.meh", "Uvidíme, za kolik půjde.", "We'll see what it goes for.");
	        R("auction.reseller.toohigh", "Za tuhle vyvolávací cenu? Ani náhodou.", "At that starting price? No way.");
	        R("auction.reseller.bargain", "To je za babku, jdu do toho.", "That's a steal, I'm in.");
	        R("auction.reseller.meh", "Když to půjde pod cenou, přihodím.", "If it goes below value, I'll bid.");
	        // These dirty-knife reactions restate the rule given by rating.pricecapped, that a
	        // dirty or rusty knife does not sell above its base price; the texts only state the
	        // rule and enforce nothing.
	        R("auction.chef.dirty", "Do kuchyně by ho musel někdo nejdřív pořádně umýt. Víc než základní cenu nedám.", "Someone would have to wash it properly before it goes in a kitchen. I won't pay more than the base price.");
	        R("auction.butcher.dirty", "Špína na noži? Nejdřív umýt, pak se bavíme o ceně.", "Dirt on the knife? Wash it first, then we can talk about the price.");
	        R("auction.butcher.traces", "Rez je dole, ale stopy po ní zůstaly. Za to moc nedám.", "The rust is off, but it left marks. I won't pay much for that.");
	        R("auction.reseller.dirty", "Špinavý nůž. Nad základní cenu za něj nikdo nedá ani korunu.", "A dirty knife. Nobody will pay a crown over the base price for it.");
	        R("auction.chef.unrepaired", "Ten nůž není opravený. V kuchyni chci nástroj, na který se můžu spolehnout.", "This knife isn't repaired. In the kitchen I want a tool I can rely on.");
	        R("auction.butcher.loose", "Volná rukojeť? Ta mi v mastné ruce ujede. Nýty dotáhnout!", "A loose handle? It'll slip in a greasy hand. Tighten those rivets!");
	        R("auction.reseller.damaged", "Poškozený nebo neúplný kus se špatně prodává. Dám za něj málo.", "A damaged or incomplete piece sells badly. I'll offer little for it.");
	        // The demonstration has only two outcome texts, good and bad, with no neutral one.
	        R("auction.demo.good", "Předvedení zaujalo, dražitelé se naklánějí blíž.", "The demonstration impressed the bidders.");
	        R("auction.demo.bad", "Předvedení moc nevyšlo, zájem trochu opadl.", "The demonstration didn't go well, interest dropped a little.");
	        // {0} is a composite-format slot for the bid amount: filled with 120, the English text
	        // reads "The chef bids 120 Kč." The currency word is written into each literal rather
	        // than taken from money.format.
	        R("auction.bid.chef", "Kuchař přihazuje {0} Kč.", "The chef bids {0} Kč.");
	        R("auction.bid.butcher", "Řezník přihazuje {0} Kč.", "The butcher bids {0} Kč.");
	        R("auction.bid.reseller", "Překupník přihazuje {0} Kč.", "The reseller bids {0} Kč.");
	        R("auction.bid.adamec", "V. Adamec přihazuje {0} Kč.", "V. Adamec bids {0} Kč.");
	        R("auction.bid.svoboda", "J. Svoboda přihazuje {0} Kč.", "J. Svoboda bids {0} Kč.");
	        R("auction.bid.danek", "T. Daněk přihazuje {0} Kč.", "T. Daněk bids {0} Kč.");
	        R("auction.sold.chef", "Prodáno kuchaři za {0} Kč!", "Sold to the chef for {0} Kč!");
	        R("auction.sold.butcher", "Prodáno řezníkovi za {0} Kč!", "Sold to the butcher for {0} Kč!");
	        R("auction.sold.reseller", "Prodáno překupníkovi za {0} Kč!", "Sold to the reseller for {0} Kč!");
	        // Here the Czech text puts the amount before the buyer and the English text puts it
	        // after, so the {0} slot lets each language place the number where its own sentence
	        // needs it.
	        R("auction.sold.adamec", "Prodáno za {0} Kč, kupuje V. Adamec!", "Sold to V. Adamec for {0} Kč!");
	        R("auction.sold.svoboda", "Prodáno za {0} Kč, kupuje J. Svoboda!", "Sold to J. Svoboda for {0} Kč!");
	        R("auction.sold.danek", "Prodáno za {0} Kč, kupuje T. Daněk!", "Sold to T. Daněk for {0} Kč!");
	        // Unlike the bid and sold texts, this one has no slot, so it can be shown as is.
	        R("auction.nobids", "Nikdo nepřihodil. Nůž zůstává u tebe.", "No bids. The knife stays with you.");

	        // --- Bidder speech lines (keys built by CoreKeys.LineKey) ---
	        foreach (string reaction in BidderLines.Reactions())
	        {
	            // When a reaction's count is 0 the inner loop does not run and that reaction
	            // registers no lines.
	            int count = BidderLines.Count(reaction);
	            for (int i = 1; i <= count; i++)
	            {
	                // The same reaction and index feed the key and both texts, so each generated
	                // key pairs the Czech and English versions of one line. Code that reads a line
	                // must build its key through CoreKeys.LineKey with the same reaction and index
	                // for the lookup to match.
	                R(CoreKeys.LineKey(reaction, i), BidderLines.Text(reaction, i, "cs"), BidderLines.Text(reaction, i, "en"));
	            }
	        }

	        // --- Shop items ---
	        R("shop.doublestone.name", "Dvoustranný kámen 240/800", "Double-sided stone 240/800");
	        // Shop entries come in name/desc pairs. The cap of 75 quoted here exists only in the
	        // text, separate from whatever value is actually applied.
	        R("shop.doublestone.desc", "Hrubá strana srovná zuby, jemná ostří zahladí. Strop ostrosti stoupne na 75.", "The coarse side grinds out nicks, the fine side refines the edge. Raises the sharpness cap to 75.");
	        // This repeats the text of "stone.strop" under a separate key, so the shop item and
	        // the workshop tool can be renamed independently; changing one leaves the other as it
	        // is.
	        R("shop.strop.name", "Kožený řemen", "Leather strop");
	        R("shop.strop.desc", "Odstraní jehlu a ostří vyleští. Tahy vždy od ostří, jinak řemen prořízneš.", "Removes the burr and polishes the edge. Always stroke edge-trailing or you cut the strop.");
	        R("shop.steelwool.name", "Ocelová vlna", "Steel wool");
	        R("shop.steelwool.desc", "Rychle sundá povrchovou rez. Táhni po směru čepele.", "Takes surface rust off quickly. Rub along the blade.");
	        R("shop.sandpaper.name", "Brusný papír", "Sandpaper");
	        R("shop.sandpaper.desc", "Na rez nejrychlejší, ale napříč čepelí škrábe.", "The fastest on rust, but it scratches when used across the blade.");
	        R("shop.leatherglove.name", "Kožená rukavice", "Leather glove");
	        // The one-cut-per-day promise made here is echoed by cut.forgivenbyglove further down;
	        // both are plain text.
	        R("shop.leatherglove.desc", "Jedno pořezání za den odpustí.", "Forgives one cut per day.");
	        R("shop.oil.name", "Olej na mechanismy", "Oil for mechanisms");
	        R("shop.oil.desc", "Pár kapek do čepu a zatuhlý zavírák se dá rozhýbat. Na sucho hrozí ulomená špička.", "A few drops in the pivot and a stiff folder can be worked loose. Dry, you risk breaking the tip.");
	        R("shop.hammer.name", "Malé kladívko", "Small hammer");
	        R("shop.hammer.desc", "Dotáhne uvolněné nýty a srovná ohnutou špičku. Jemně, silná rána střenku praskne.", "Tightens loose rivets and straightens a bent tip. Gently: a hard blow cracks the scale.");
	        R("shop.spirit.name", "Líh", "Spirit");
	        R("shop.spirit.desc", "Rozpustí starý tuk a mastnotu na rukojeti.", "Dissolves old fat and grease on the handle.");
	        R("shop.rivetkit.name", "Nýty a epoxid", "Rivets and epoxy");
	        R("shop.rivetkit.desc", "Epoxidem slepíš prasklou střenku. Prasklina zůstane, ale cenu tolik nesrazí.", "Glue a cracked scale with epoxy. The crack stays, but it costs less.");
	        R("shop.file.name", "Sada pilníků", "Set of files");
	        R("shop.file.desc", "Vyrobíš si náhradní díl sám. Levné, ale neoriginální, a sběratelé to poznají.", "Make a replacement part yourself. Cheap but not original, and collectors can tell.");

	        // --- Mechanisms ---
	        R("mechanism.fixed", "Pevná čepel", "Fixed blade");
	        // Six mechanism keys are given as lower-case words; KnifeDefinition.Mechanism holds a
	        // MechanismKind, and any mapping between the two must produce these exact words.
	        R("mechanism.slipjoint", "Zavírák s pružinou", "Slip joint");
	        R("mechanism.twistlock", "Otočná pojistka", "Twist lock");
	        R("mechanism.automatic", "Vystřelovací mechanismus", "Automatic (switchblade)");
	        R("mechanism.multitool", "Více nástrojů", "Multi-tool");
	        R("mechanism.friction", "Třecí čep", "Friction folder");

	        // --- Handle materials ---
	        R("handlematerial.wood", "Dřevo", "Wood");
	        // Seven handle materials are registered; KnifeDefinition.HandleMaterial stores which
	        // one a knife has.
	        R("handlematerial.plastic", "Plast", "Plastic");
	        R("handlematerial.antler", "Paroh", "Antler");
	        R("handlematerial.horn", "Rohovina", "Horn");
	        R("handlematerial.metal", "Kov", "Metal");
	        R("handlematerial.leather", "Kůže", "Leather");
	        R("handlematerial.bone", "Kost", "Bone");

	        // --- Grime types ---
	        R("grime.drieddirt", "Zaschlá špína", "Dried dirt");
	        // There are two grime kinds, and KnifeDefinition.Grime holds one of them. The
	        // clean-handle hint below pairs each with its tool: dried dirt with a damp rag and
	        // grease with spirit.
	        R("grime.grease", "Mastnota", "Grease");

	        // --- Parts ---
	        R("part.brush", "Štěteček", "Brush");
	        // Part labels are keyed "part." plus a lower-case word; KnifeDefinition.Parts lists a
	        // knife's parts as KnifePartKind values.
	        R("part.handlescale", "Střenka", "Handle scale");
	        R("part.guard", "Záštita", "Guard");
	        R("part.lockring", "Pojistný kroužek", "Locking ring");
	        R("part.button", "Tlačítko", "Button");
	        R("part.rivet", "Nýt", "Rivet");

	        // --- Repair tasks ---
	        R("repair.task.cleanhandle", "Vyčistit rukojeť", "Clean the handle");
	        // Each repair task key has a sibling formed by appending ".hint", so a task's hint is
	        // found by adding that suffix to the task key.
	        R("repair.task.cleanhandle.hint", "Zaschlou špínu sundá vlhký hadr, mastnotu líh.", "A damp rag takes off dried dirt, spirit takes off grease.");
	        R("repair.task.freemechanism", "Rozhýbat mechanismus", "Free the mechanism");
	        R("repair.task.freemechanism.hint", "Kápni olej do čepu a hýbej čepelí tam a zpět. Nepřetlačuj ji.", "Drip oil into the pivot and work the blade back and forth. Don't force it.");
	        R("repair.task.tightenrivets", "Dotáhnout nýty", "Tighten the rivets");
	        R("repair.task.tightenrivets.hint", "Lehce poklepej kladívkem na každý nýt. Silná rána střenku praskne.", "Tap each rivet lightly with the hammer. A hard blow cracks the scale.");
	        R("repair.task.gluecrack", "Slepit prasklinu", "Glue the crack");
	        R("repair.task.gluecrack.hint", "Vetři do praskliny epoxid. Prasklina zůstane, ale cenu tolik nesrazí.", "Work epoxy into the crack. It stays visible, but costs less.");
	        R("repair.task.straightentip", "Narovnat špičku", "Straighten the tip");
	        R("repair.task.straightentip.hint", "Jemně klepej na stranu, kam se špička ohýbá, a mezi údery kontroluj rovinnost.", "Tap gently on the side the tip bends toward, and check it is straight between taps.");
	        // The {0} slot follows the "Replace the part:" label and takes a value supplied by the
	        // caller. The hint key below has no slot, so it reads the same for every part.
	        R("repair.task.replacepart", "Doplnit díl: {0}", "Replace the part: {0}");
	        R("repair.task.replacepart.hint", "Kup původní díl, nebo si náhradní vyrob pilníkem. Pak ho pečlivě nasaď.", "Buy the original part or file a replacement yourself. Then seat it carefully.");

	        // --- Repair blocks ---
	        R("repair.block.mechanism", "Čepel se neotevře celá. Nejdřív rozhýbej mechanismus.", "The blade doesn't open fully. Free the mechanism first.");
	        // Each block text names a precondition that pairs with a task above: free the
	        // mechanism, tighten the rivets, straighten the tip, or replace the part.
	        R("repair.block.loose", "Rukojeť se nebezpečně viklá. Nejdřív dotáhni nýty.", "The handle wobbles dangerously. Tighten the rivets first.");
	        R("repair.block.bent", "Špička je moc ohnutá. Nejdřív ji narovnej.", "The tip is bent too much. Straighten it first.");
	        R("repair.block.part", "Chybí důležitý díl. Bez něj je nůž nebezpečný.", "An essential part is missing. Without it the knife is unsafe.");

	        // --- Repair feedback ---
	        R("repair.msg.forced", "Moc velká síla! Mechanismus zaskřípal.", "Too much force! The mechanism grated.");
	        // The needhammer, needoil, needfile and needkit messages name the tool that is
	        // lacking, matching the shop items hammer, oil, file and rivetkit.
	        R("repair.msg.snapped", "Křup. Špička se ulomila.", "Snap. The tip broke off.");
	        R("repair.msg.chipped", "Ostří se o rukojeť vylomilo.", "The edge chipped against the handle.");
	        R("repair.msg.free", "Mechanismus povolil, čepel jde lehce.", "The mechanism is free, the blade moves easily.");
	        R("repair.msg.needhammer", "Na tohle potřebuješ kladívko.", "You need a hammer for this.");
	        R("repair.msg.needoil", "Na tohle potřebuješ olej.", "You need oil for this.");
	        R("repair.msg.needfile", "Na výrobu dílu potřebuješ pilníky.", "You need files to make a part.");
	        R("repair.msg.needkit", "Na lepení potřebuješ nýty a epoxid.", "You need rivets and epoxy to glue it.");
	        R("repair.msg.needbutton", "Bez tlačítka čepel nevyskočí. Nejdřív doplň tlačítko.", "Without the button the blade won't come out. Replace the button first.");
	        R("repair.msg.cracked", "Prásk! Rána byla moc silná a střenka praskla.", "Crack! The blow was too hard and the scale split.");
	        R("repair.msg.tight", "Nýt drží pevně.", "The rivet holds tight.");
	        R("repair.msg.overshot", "Přehnané, špička se ohnula na druhou stranu.", "Overdone, the tip bent the other way.");
	        R("repair.msg.straight", "Špička je rovná.", "The tip is straight.");

	        // --- Cuts ---
	        R("cut.forgivenbyglove", "Rukavice tě ochránila.", "The glove saved you.");
	        // These texts state that the glove forgives a cut and that the third cut closes the
	        // workshop for the day; those counts appear here only as text.
	        R("cut.bandaged", "Au! Pořezání – obvaz a chvíli se ti bude třást ruka.", "Ouch! A cut – a bandage, and your hand will shake for a while.");
	        R("cut.dayover", "Třetí pořezání. Dílna je pro dnešek zavřená.", "Third cut. The workshop is closed for today.");

	        // --- Rating ---
	        R("rating.cleanliness", "Čistota", "Cleanliness");
	        // The rating labels cover four component scores, an overall score and a quality
	        // multiplier, plus two penalty labels for rust traces and scratches.
	        R("rating.repair", "Kvalita opravy", "Repair");
	        R("rating.sharpness", "Ostrost", "Sharpness");
	        R("rating.symmetry", "Symetrie ostří", "Edge symmetry");
	        R("rating.overall", "Celková kvalita", "Overall quality");
	        R("rating.multiplier", "Násobitel kvality", "Quality multiplier");
	        R("rating.rusttraces", "Stopy po rzi", "Rust traces");
	        R("rating.scratches", "Škrábance", "Scratches");
	        R("rating.pricecapped", "Špinavý nebo rezavý nůž se neprodá nad základní cenu.", "A dirty or rusty knife won't sell above its base price.");
	        // Each "rating.note.*" key gives one reason the price was lowered or capped. The mud,
	        // rust and handle-grime notes repeat the base-price cap from rating.pricecapped in
	        // their own words.
	        R("rating.note.mud", "Na čepeli zůstalo bláto. Špinavý nůž se neprodá nad základní cenu.", "Mud is left on the blade. A dirty knife won't sell above its base price.");
	        R("rating.note.rust", "Na čepeli zůstala rez. Rezavý nůž se neprodá nad základní cenu.", "Rust is left on the blade. A rusty knife won't sell above its base price.");
	        R("rating.note.blood", "Na čepeli je krev. Před prodejem ji umyj.", "There's blood on the blade. Wash it off before selling.");
	        R("rating.note.traces", "Po rzi zůstaly stopy a ty srážejí cenu. Vyleštěním pískem, ocelovou vlnou nebo brusným papírem zmizí.", "The rust left marks that lower the price. Polishing with sand, steel wool or sandpaper fades them.");
	        R("rating.note.crossscratches", "Drhnutí napříč čepelí nechalo škrábance. Příště drhni po směru čepele.", "Scrubbing across the blade left scratches. Next time scrub along the blade.");
	        R("rating.note.flankscratches", "Boky čepele jsou poškrábané od broušení v příliš malém úhlu.", "The flats are scratched from sharpening at too low an angle.");
	        R("rating.note.handlegrime", "Rukojeť zůstala špinavá. Špinavý nůž se neprodá nad základní cenu.", "The handle is still dirty. A dirty knife won't sell above its base price.");
	        R("rating.note.handlescratches", "Rukojeť je poškrábaná od drsných nástrojů. Na rukojeť stačí hadr nebo líh.", "The handle is scratched by abrasive tools. A rag or spirit is enough for a handle.");
	        R("rating.note.stiff", "Mechanismus jde ztuha. Olej a rozhýbání by cenu zvedly.", "The mechanism is stiff. Oil and working it loose would raise the price.");
	        R("rating.note.loose", "Rukojeť se viklá. Dotažené nýty by cenu zvedly.", "The handle wobbles. Tightened rivets would raise the price.");
	        R("rating.note.crack", "Prasklá střenka srazila cenu. Epoxid ztrátu zmírní.", "The cracked scale lowered the price. Epoxy softens the loss.");
	        R("rating.note.benttip", "Špička je pořád ohnutá a to srazilo cenu.", "The tip is still bent, and that lowered the price.");
	        R("rating.note.brokentip", "Ulomená špička stojí hodně peněz. Příště rovnej a rozhýbávej jemněji.", "The broken tip costs a lot. Next time straighten and work the mechanism more gently.");
	        R("rating.note.missingpart", "Noži chybí díl a neúplný nůž se prodává špatně.", "The knife is missing a part, and an incomplete knife sells badly.");
	        R("rating.note.notoriginal", "Díl není původní nebo špatně sedí. Sběratelé za to dají méně.", "A part isn't original or fits poorly. Collectors pay less for that.");
	        // The text is the same in both languages; {0} takes the amount, so 250 becomes "250
	        // Kč" whichever language is active.
	        R("money.format", "{0} Kč", "{0} Kč");
	    }
	}
}
