/*
 * Holds canned auction dialogue for bidders in Czech and English, keyed by reaction strings, and
 * answers lookups by key, 1-based variant number and language. The table is filled once, when the
 * class is first used: Build calls L for each reaction, and L both stores the line array and adds
 * the key to the order list. That list lets Reactions return keys in registration order, which a
 * Dictionary does not promise. Each array is flat, with a variant's Czech line at an even index
 * and its English line right after it, so Count halves the length and Text works out the index
 * from the variant number and language. The order field must be initialized before table, because
 * Build writes to it while table's initializer is running.
 */
namespace RenewKnife.Core
{
    using System.Collections.Generic;

    /// <summary>
    /// Bidder dialogue variants, one array per reaction: an even count of lines laid out cs then en
    /// per variant.
    /// </summary>
    public static class BidderLines
    {
        /// <summary>
        /// Registration order of the keys, filled by L as a side effect of Build. Static field
        /// initializers run in textual order, so this list exists before Build runs. If it were
        /// declared after table, L would hit a null list during type initialization and the class
        /// would be unusable. A key registered twice still appears here once, at the position of
        /// its first registration.
        /// </summary>
        private static readonly List<string> order = new List<string>();
        /// <summary>
        /// Maps each reaction key to its flat array of alternating Czech and English lines. It is
        /// assigned once from Build's return value and never changed afterwards, so every lookup
        /// sees the complete set of lines.
        /// </summary>
        private static readonly Dictionary<string, string[]> table = Build();

        /// <summary>
        /// Gives the number of variants for a reaction, which is the array length halved. A null or
        /// unknown key yields 1 rather than 0, yet Text returns null for that same key at every
        /// variant number. So a count of 1 does not by itself mean a line exists.
        /// </summary>
        public static int Count(string reaction)
        {
            // Integer division turns a 10-line array such as auction.adamec.beauty into 5
            // variants. The four-line chef, butcher and reseller arrays give 2. An odd length
            // would drop its final line from the count.
            return reaction != null && table.TryGetValue(reaction, out var a) ? a.Length / 2 : 1;
        }

        /// <summary>Every reaction key, in table order.</summary>
        public static List<string> Reactions() { return new List<string>(order); }

        /// <summary>
        /// Returns one line, or null when the key is null or unknown or the variant number is out
        /// of range. The number n is 1-based. Only the exact string "en" selects English. Any other
        /// value, including null or a different casing such as "EN", falls through to the Czech
        /// line.
        /// </summary>
        public static string Text(string reaction, int n, string lang)
        {
            if (reaction == null || !table.TryGetValue(reaction, out var a)) return null;
            // Each variant occupies two slots, so variant n starts at slot (n - 1) * 2 and English
            // adds one. For example, n = 3 with "en" gives 2 * 2 + 1 = 5, which is the English
            // line of the third pair. The call n = 1 with "cs" gives slot 0.
            var i = ((n - 1) * 2) + (lang == "en" ? 1 : 0);
            // The range check turns bad variant numbers into null instead of an exception. With n
            // = 0 the index is -2 or -1. With n = 6 on a ten-line array it is 10 or 11. With n = 3
            // on a four-line array it is 4 or 5. All of these return null.
            return i >= 0 && i < a.Length ? a[i] : null;
        }

        /// <summary>
        /// Registers one reaction into the dictionary being built, which is passed in as t because
        /// table is still unassigned at this point. The params array is stored directly as the
        /// key's lines. Nothing checks that its length is even or that its entries are ordered
        /// Czech then English, so that layout is kept only by how each call is written.
        /// </summary>
        private static void L(Dictionary<string, string[]> t, string reaction, params string[] csEn)
        {
            // Indexer assignment replaces any earlier array for the same key instead of throwing,
            // so a repeated key keeps only its last set of lines.
            t[reaction] = csEn;
            // This is a linear search, which is acceptable for the few dozen keys here. It keeps
            // each key in the order list only once, so Reactions never returns duplicates even if
            // a key is registered again.
            if (!order.Contains(reaction)) order.Add(reaction);
        }

        /// <summary>
        /// Builds the whole dialogue table during static initialization and returns it to be stored
        /// in table. The keys are either string literals or come from CoreKeys for each bidder's
        /// give-up and win lines. The call order here decides the order Reactions reports. Changing
        /// the order of these calls changes that list but not the lookups.
        /// </summary>
        private static Dictionary<string, string[]> Build()
        {
            // The table is built in a local and only published through the return statement. Text
            // and Count therefore never see a half-filled table through this code.
            var t = new Dictionary<string, string[]>();

            // A spotless blade with a straight edge. Praise is the obvious call.
            L(t, "auction.adamec.beauty",
                "Krásně čistá čepel a rovné ostří. Ten si vystavím do vitríny.",
                "A spotless blade and an even edge. This one goes in my display case.",
                "Podívejte, jak se na té čepeli leskne světlo. Ten ani nebudu vyndávat z krabičky.",
                "Look how the light plays on that blade. I won't even take it out of its box.",
                "Tohle je kus, kvůli kterému jsem kdysi začal sbírat. Krásná, poctivá práce.",
                "This is the kind of piece that made me start collecting. Beautiful, honest work.",
                "Ach. Ten bych nejradši hned položil na samet a jen se na něj díval.",
                "Oh. I'd like to lay this one on velvet right away and just look at it.",
                "Řezat s ním nebudu, to ne. Ale dívat se na něj budu každý večer.",
                "I won't cut anything with it, no. But I'll look at it every evening.");

            // Well kept, entirely dull to talk about.
            L(t, "auction.adamec.meh",
                "Ostrost mě moc nezajímá, já se na nože hlavně dívám. Tenhle ujde.",
                "I don't care much about sharpness, I mostly look at my knives. This one is all right.",
                "Hm, slušný kus. Do vitríny by se vešel, ale srdce mi nebuší.",
                "Hm, a decent piece. It would fit in the display case, but my heart isn't racing.",
                "Pěkné, pěkné. Jen mu chybí to něco, co mě na noži chytne.",
                "Nice, nice. It just lacks that something that grabs me in a knife.",
                "Takové mám doma už tři. Ale čtvrtý by se taky snesl.",
                "I have three like it at home already. But a fourth wouldn't hurt.",
                "Prohlédnu si ho ještě jednou... ano, ujde. Nic víc, nic míň.",
                "Let me look at it once more... yes, it's all right. Nothing more, nothing less.");

            // Dirt left on the knife.
            L(t, "auction.adamec.dirty",
                "Na noži je pořád špína. Takový kus do sbírky nepatří.",
                "There's still dirt on the knife. That's no piece for a collection.",
                "Za nehtem mi zůstala špína z rukojeti. Takhle se přece nůž do aukce nedává.",
                "I got dirt from the handle under my fingernail. You don't bring a knife to auction like that.",
                "Kdyby ho někdo aspoň umyl... Takhle ho do vitríny nedám.",
                "If only someone had at least washed it... I won't put it in my case like this.",
                "Ještě je na něm vidět, kde ležel. Sběratel chce vidět nůž, ne bláto.",
                "You can still see where it was lying. A collector wants to see the knife, not the mud.",
                "Promiňte, ale špinavé kusy neberu. Tedy leda hodně levně.",
                "Forgive me, but I don't take dirty pieces. Well, only very cheaply.");

            // Rust traces. A collector's complaint.
            L(t, "auction.adamec.traces",
                "Rez je pryč, ale pořád je vidět, kde byla. To sběratele nepotěší.",
                "The rust is gone, but you can still see where it was. No collector likes that.",
                "Ty tmavé skvrnky po rzi... Oko se k nim pořád vrací, i když nechce.",
                "Those dark rust spots... your eye keeps going back to them, even when you don't want it to.",
                "Důlky po rzi už nikdo nevrátí. Ale vyleštit se to dalo líp.",
                "Nobody can undo rust pitting. But it could have been polished better.",
                "Krásný tvar, jen ty stopy po rzi. Škoda, opravdu škoda.",
                "A beautiful shape, only those rust marks. A pity, a real pity.",
                "Patinu mám rád, ale tohle už patina není. To jsou jizvy.",
                "I like patina, but this isn't patina any more. Those are scars.");

            // Scratches. The sharp scolding.
            L(t, "auction.adamec.scratches",
                "Škrábance na čepeli. Z toho mě bolí u srdce.",
                "Scratches on the blade. That breaks my heart.",
                "Kdo to drhnul napříč? Ty rýhy se táhnou přes celou čepel.",
                "Who scrubbed this crosswise? Those lines run over the whole blade.",
                "Pod lampou je vidět každý škrábanec. A tady jich je hodně.",
                "Under the lamp you can see every scratch. And there are a lot here.",
                "Ach jo. Takový pěkný nůž a takhle poškrábaný.",
                "Oh dear. Such a nice knife, and so scratched.",
                "Škrábance se schovat nedají. Vždycky bych o nich věděl.",
                "Scratches can't be hidden. I'd always know they're there.");

            // Too much steel taken off.
            L(t, "auction.adamec.worn",
                "Je z něj ubroušeno moc oceli, už nemá původní tvar.",
                "Too much steel has been ground away, it has lost its original shape.",
                "Čepel je užší, než bývala. Původní profil je pryč.",
                "The blade is narrower than it used to be. The original profile is gone.",
                "Někdo z něj ubrousil kus historie. To mě mrzí.",
                "Someone ground away a piece of its history. That saddens me.",
                "Takhle ubroušený už nevypadá jako z výroby. Sběratelsky ztratil.",
                "Ground down like this, it no longer looks factory made. It has lost collector value.",
                "Pořád je to on, ale je ho nějak méně. Rozumíte?",
                "It's still the same knife, but there's somehow less of it. You understand?");

            // The replaced part.
            L(t, "auction.adamec.notoriginal",
                "Tenhle díl není původní, to poznám na první pohled. Sběratelsky to hodně ztrácí.",
                "That part isn't original, I can tell at first glance. It loses a lot of collector value.",
                "Náhradní díl? Hm. Z kusu do sbírky je teď nůž na používání.",
                "A replacement part? Hm. A collector's piece has become a knife for everyday use.",
                "Šikovně udělané, to ano. Ale originál to není a já sbírám originály.",
                "Skilfully made, yes. But it isn't original, and I collect originals.",
                "Ten díl tam nepatří. Vypadá jinak, než má. Mrzí mě to.",
                "That part doesn't belong there. It looks different from how it should. I'm sorry.",
                "S původním dílem bych dal mnohem víc. Takhle jen opatrně.",
                "With the original part I'd pay much more. As it is, only carefully.");

            // The missing part.
            L(t, "auction.adamec.missing",
                "Chybí mu díl. Neúplný kus do sbírky nedám, to nejde.",
                "It's missing a part. An incomplete piece can't go in my collection.",
                "Kde je ten chybějící kousek? Bez něj je to jen půlka nože.",
                "Where is the missing bit? Without it, it's only half a knife.",
                "Neúplné nože mě vždycky trochu bolí. Ale možná ho jednou doplním.",
                "Incomplete knives always hurt me a little. But maybe I'll complete it someday.",
                "Kompletní by stál za hřích. Takhle za moc ne.",
                "Complete, it would be worth a fortune. Like this, not much.",
                "Chybějící díl je pro sběratele jako vytržená stránka z knihy.",
                "To a collector, a missing part is like a page torn out of a book.");

            // The crack that will not heal.
            L(t, "auction.adamec.cracked",
                "Prasklá střenka... ta už se nikdy úplně nezacelí, i když ji slepíte.",
                "A cracked scale... it never quite heals, even when glued.",
                "Ta prasklina se táhne přes rukojeť. Škoda, byl to krásný materiál.",
                "That crack runs across the handle. A shame, it was beautiful material.",
                "Vidím tu vlasovou trhlinu. Vy ji možná nevidíte, ale já ano.",
                "I see that hairline crack. Maybe you don't, but I do.",
                "Rukojeť je prasklá. Do vitríny to půjde, ale na čestné místo ne.",
                "The handle is cracked. It can go in the case, but not in the place of honour.",
                "Slepená prasklina je pořád prasklina. Promiňte, že jsem tak puntičkářský.",
                "A glued crack is still a crack. Forgive me for being so fussy.");

            // The ruined tip.
            L(t, "auction.adamec.brokentip",
                "Ulomená špička. To mě opravdu mrzí, měl tak krásnou siluetu.",
                "A broken tip. That really saddens me, it had such a lovely silhouette.",
                "Kde je špička? Takhle zkrácený nůž už není to, co býval.",
                "Where's the tip? Cut short like this, the knife isn't what it used to be.",
                "Zkrácená čepel... Sběratelská hodnota odešla i se špičkou.",
                "A shortened blade... the collector value left along with the tip.",
                "Kdo ho rovnal kladivem? Tohle se mělo dělat jemněji.",
                "Who straightened it with a hammer? That should have been done more gently.",
                "Bez špičky je to smutný pohled. Vezmu ho jen levně.",
                "Without its tip it's a sad sight. I'll only take it cheaply.");

            // Not finished yet.
            L(t, "auction.adamec.unrepaired",
                "Tenhle nůž ještě potřebuje opravu. Nespěchejte s ním do aukce.",
                "This knife still needs repairing. Don't rush it to auction.",
                "Něco na něm není dotažené. Sběratel chce kus, na který se nemusí sahat.",
                "Something about it isn't finished. A collector wants a piece he never has to fix.",
                "Vzal jsem ho do ruky a hned to bylo znát. Oprava skončila na půl cesty.",
                "I picked it up and could tell at once. The repair stopped halfway.",
                "Krásná čepel, ale zbytek nože by si zasloužil ještě trochu péče.",
                "A lovely blade, but the rest of the knife deserves a bit more care.",
                "Neopravené kusy nechám jiným. Já chci nůž hotový.",
                "I'll leave unfinished pieces to others. I want a knife that's done.");

            // The give-up key comes from CoreKeys.AuctionGiveUp rather than a literal, so the
            // stored key is whatever string that call returns. Here it gets five Czech and English
            // pairs, giving Count 5.
            L(t, CoreKeys.AuctionGiveUp(BidderKind.Adamec),
                "Ne, ne. Tolik ne. Nechám ho vám, pánové.",
                "No, no. Not that much. I'll leave it to you, gentlemen.",
                "Manželka by mě zabila. Končím.",
                "My wife would kill me. I'm out.",
                "Je krásný, ale vitrína už je skoro plná. Dál nejdu.",
                "It's beautiful, but my display case is almost full. I'll stop here.",
                "Škoda. Budu se na něj aspoň dívat v cizí sbírce.",
                "A pity. At least I'll admire it in someone else's collection.",
                "Tak to už je nad moje poměry. Ať vám dělá radost.",
                "That's beyond my means now. May it bring you joy.");
            // The win key for this bidder also comes from CoreKeys and is registered right after
            // the give-up key. Both therefore follow the literal auction.adamec keys in the order
            // that Reactions returns.
            L(t, CoreKeys.AuctionWin(BidderKind.Adamec),
                "Můj! Dostane místo hned vedle mého nejstaršího kusu.",
                "Mine! It gets a place right next to my oldest piece.",
                "Děkuji. Doma ho zabalím do sametu a už ho nikdy nikdo nepoužije.",
                "Thank you. At home I'll wrap it in velvet and nobody will ever use it again.",
                "Konečně. Na tenhle kus jsem čekal celé roky... no, celé dopoledne.",
                "At last. I've waited years for this piece... well, all morning.",
                "Výborně. Ještě dnes mu napíšu štítek do vitríny.",
                "Excellent. I'll write it a label for the display case this very day.",
                "Je můj. Budu se na něj dívat, dokud nezhasnu lampu.",
                "It's mine. I'll look at it until I switch off the lamp.");

            // Svoboda. The gadget-collector collects automatics.
            L(t, "auction.svoboda.automatic",
                "Vystřelovák! Přesně takový kus hledám.", "A switchblade! That's exactly the piece I'm looking for.",
                "Slyšíte to cvaknutí? To je hudba, pánové.", "Hear that click? That's music, gentlemen.",
                "Tlačítko, pružina a čepel je venku. Tohle já miluju.", "A button, a spring, and the blade's out. I love this.",
                "Takový vystřelovák jsem dlouho neviděl. Ten musí být můj.", "I haven't seen a switchblade like this in ages. It has to be mine.",
                "Ať si ostatní berou kuchyňské nože. Já chci tenhle.", "Let the others have their kitchen knives. I want this one.");

            // From here on, each Czech line and its English counterpart share one source line. The
            // array still alternates cs, en in the same way. Five pairs here give five variants.
            L(t, "auction.svoboda.stylish",
                "Zavírák s čistým, souměrným ostřím. To má styl.", "A folder with a clean, symmetrical edge. Now that has style.",
                "Jak hezky se otvírá! Čistá linie, nic navíc. Krása.", "How nicely it opens! Clean lines, nothing extra. Beautiful.",
                "Tohle je design. Člověk by ho otvíral a zavíral pořád dokola.", "This is design. You'd open and close it over and over.",
                "Souměrný, čistý a s krásným chodem. Přesně podle mého gusta.", "Symmetrical, clean and with a lovely action. Exactly to my taste.",
                "Dejte mi ho do ruky... jo, tohle je ono. Styl i funkce.", "Put it in my hand... yes, that's it. Style and function.");

            // This key has five variants like its neighbours. So n runs from 1 to 5, and n = 6
            // returns null from Text.
            L(t, "auction.svoboda.pocket",
                "Kapesní nůž, to se mi líbí. Jen kdyby vypadal o něco líp.", "A pocket knife, I like that. If only it looked a bit better.",
                "Zavírák mě zajímá vždycky. Tenhle by se ale dal ještě vyladit.", "A folder always interests me. This one could use some more fine-tuning, though.",
                "Nápad dobrý, provedení tak napůl. Ale přihodit můžu.", "A good idea, a so-so execution. But I might bid.",
                "Hezký tvar. Kdyby se víc leskl, byl bych nadšený.", "A nice shape. If it shone more, I'd be thrilled.",
                "Kapesňák do sbírky? Proč ne, když nebude drahý.", "A pocket knife for my collection? Why not, if it's not expensive.");

            // This key holds ten strings, which is five Czech and English pairs stored at slots 0
            // to 9.
            L(t, "auction.svoboda.plain",
                "Obyčejný nůž do kuchyně nebo do dílny? To nechám jiným.", "A plain kitchen or work knife? I'll leave that to others.",
                "Pevná čepel, žádný mechanismus. To mě moc nebere.", "A fixed blade, no mechanism. That doesn't really grab me.",
                "Na tom se nedá nic otevřít. Nuda.", "There's nothing to open on it. Boring.",
                "Poctivý nůž, ale design? Ten tu nevidím.", "An honest knife, but design? I don't see any.",
                "Tohle je pro kuchaře nebo pro řezníka. Já si počkám na zavírák.", "This one's for the chef or the butcher. I'll wait for a folder.");

            // The key auction.svoboda.dirty differs from auction.adamec.dirty only in its middle
            // segment. The two arrays are separate dictionary entries, and neither overwrites the
            // other.
            L(t, "auction.svoboda.dirty",
                "Špinavý nůž? Já chci kus, který se dá ukázat.", "A dirty knife? I want a piece I can show off.",
                "Fuj, ta rukojeť lepí. Tohle bych kamarádům neukázal.", "Ugh, the handle is sticky. I wouldn't show this to my friends.",
                "Design je k ničemu, když je pod špínou. Umýt, prosím.", "Design is worthless when it's under dirt. Wash it, please.",
                "Pořád na něm zůstala špína. Takhle nevynikne ani ten nejhezčí tvar.", "There's still dirt on it. Like this, even the nicest shape won't stand out.",
                "Špinavý kus beru jen za hubičku.", "I only take a dirty piece for peanuts.");

            // This key has five pairs. For n = 4 in English, Text reads slot (4 - 1) * 2 + 1 = 7.
            L(t, "auction.svoboda.stiff",
                "Jde to ztuha. Zavírák se má otvírat lehce, jedním prstem.", "It's stiff. A folder should open easily, with one finger.",
                "Slyšíte, jak to drhne? Tomu mechanismu chybí olej a péče.", "Hear it grinding? That mechanism needs oil and care.",
                "Žádné pěkné cvaknutí, jen skřípání. To mě netěší.", "No nice click, just a creak. That doesn't please me.",
                "Mechanismus je jak zarezlý. Kde je ta lehkost?", "The mechanism feels rusted up. Where's the lightness?",
                "Čepel se v půlce zasekává. Tohle by chtělo ještě rozhýbat.", "The blade catches halfway. It needs working in a bit more.");

            // Like the Adamec notoriginal entry, this key uses a distinct full string, so both are
            // kept and both appear in Reactions.
            L(t, "auction.svoboda.notoriginal",
                "Ten díl tam nesedí. Kazí celou linii nože.", "That part doesn't fit in. It spoils the knife's whole line.",
                "Náhradní díl? Je to vidět a design takové věci neodpouští.", "A replacement part? It shows, and design doesn't forgive such things.",
                "Funguje to, ale není to ono. Originál by vypadal líp.", "It works, but it isn't right. The original would look better.",
                "Domácí výroba, co? Šikovné, ale na můj vkus moc hrubé.", "Homemade, huh? Clever, but too rough for my taste.",
                "S původním dílem bych přihazoval s chutí.", "With the original part I'd be bidding with gusto.");

            // This key has five variants. Its Czech lines sit at even slots 0, 2, 4, 6 and 8.
            L(t, "auction.svoboda.missing",
                "Chybí mu díl. Neúplný nůž je jako auto bez kola.", "It's missing a part. An incomplete knife is like a car without a wheel.",
                "Bez toho dílu nemá ten správný tvar.", "Without that part it doesn't have the right shape.",
                "Kde je zbytek? Já chci nůž celý.", "Where's the rest? I want the whole knife.",
                "Neúplný kus? To si nechám líbit jen hodně levně.", "An incomplete piece? I'll only put up with that very cheaply.",
                "Doplnit díl a byl by to pěkný kus. Takhle ne.", "Add the part and it would be a nice piece. Not like this.");

            // This is the last literal-key reaction for Svoboda. The CoreKeys entries follow it,
            // so they come after it in the registration order.
            L(t, "auction.svoboda.damaged",
                "Poškozený kus. Na ten se nedá dívat s radostí.", "A damaged piece. You can't look at it with joy.",
                "Tohle už je zlomené. Design je pryč.", "This is broken now. The design is gone.",
                "Škoda té práce. Něco se pokazilo a je to vidět.", "Shame about the work. Something went wrong and it shows.",
                "Poškozenou věc si nevystavím. Leda by byla skoro zadarmo.", "I won't display a damaged thing. Unless it's nearly free.",
                "Tohle by chtělo spíš nový nůž než opravu.", "This calls for a new knife rather than a repair.");

            // The Svoboda give-up key comes from CoreKeys. It has five pairs, so Count reports 5
            // for it.
            L(t, CoreKeys.AuctionGiveUp(BidderKind.Svoboda),
                "Tak dost, za tohle už ne. Počkám si na vystřelovák.", "Enough, not for this. I'll wait for a switchblade.",
                "Pff, to je moc. Mějte se.", "Pff, that's too much. Take care.",
                "Za tu cenu si koupím dva jiné. Končím.", "For that price I'll buy two others. I'm out.",
                "Hezký, ale zase ne tak hezký. Pas.", "Nice, but not that nice. I pass.",
                "Nechám ho vám. Já šetřím na něco s pružinou.", "I'll leave it to you. I'm saving for something with a spring.");
            // The Svoboda win key comes from CoreKeys and also holds five pairs.
            L(t, CoreKeys.AuctionWin(BidderKind.Svoboda),
                "Jo! Doma ho stokrát otevřu a zavřu.", "Yes! At home I'll open and close it a hundred times.",
                "Můj! Na tenhle kus jsem měl spadeno od začátku.", "Mine! I had my eye on this piece from the start.",
                "Paráda. Dám si ho na stůl, ať ho všichni vidí.", "Brilliant. I'll put it on my desk for everyone to see.",
                "Vyhrál jsem! Kamarádi budou koukat.", "I won! My friends will stare.",
                "Výborně. Přesně tenhle kus mi ve sbírce chyběl.", "Excellent. Exactly the piece my collection was missing.");

            // Danek. The forester, hard outdoor use of a knife.
            L(t, "auction.danek.delight",
                "Tohle je nůž do lesa. Pevný, poctivý, vydrží.", "Now that's a knife for the woods. Solid, honest, it'll last.",
                "S tímhle bych klidně vyvrhl jelena. Beru.", "I'd happily dress a stag with this. I'm in.",
                "Pevná čepel, pořádná rukojeť a ostří, co hned nepovolí. Přesně tak.", "A fixed blade, a proper handle and an edge that won't give up. Exactly.",
                "Tenhle by mi na honitbě vydržel roky.", "This one would last me years out hunting.",
                "Konečně nůž pro někoho, kdo opravdu chodí ven. Žádná hračka.", "Finally a knife for someone who actually goes outdoors. No toy.");

            // The literal key auction.danek.meh is distinct from auction.adamec.meh, so both keep
            // their own lines.
            L(t, "auction.danek.meh",
                "Ujde. Do lesa bych si vzal něco pevnějšího, ale proč ne.", "It'll do. I'd take something sturdier to the woods, but why not.",
                "Na kempování by stačil. Na honitbu nevím.", "Good enough for camping. For hunting, I'm not sure.",
                "Nic moc, nic špatného. Uvidíme, kolik půjde.", "Nothing special, nothing bad. We'll see what it goes for.",
                "Hm. Do batohu jako záložní by šel.", "Hm. It could go in the backpack as a spare.",
                "Poctivý kus, jen ne úplně můj styl.", "An honest piece, just not quite my style.");

            // This key has five variants, with the English text at odd slots 1 to 9.
            L(t, "auction.danek.toy",
                "Hračka do kapsy. Tu bych v lese ztratil a ani bych se neohlédl.", "A pocket toy. I'd lose it in the woods and not even look back.",
                "Tohle je spíš na parádu než do práce.", "This is more for show than for work.",
                "S tímhle bych třísky na oheň neštípal.", "I wouldn't split kindling with this.",
                "Pěkné na pohled, ale do terénu? Kdepak.", "Nice to look at, but out in the field? No way.",
                "Zavírák se mi v lese jednou zavřel na prstech. Od té doby jen pevné čepele.", "A folder once snapped shut on my fingers in the woods. Since then, fixed blades only.");

            // This key holds ten strings, laid out Czech then English for each variant.
            L(t, "auction.danek.fragile",
                "Tenké ostří. Na první kosti se vylomí.", "A thin edge. It'll chip on the first bone.",
                "Jemné jak žiletka. V lese to dlouho nevydrží.", "Fine as a razor blade. It won't last long in the woods.",
                "Ostří má zuby. To bych musel hned po koupi brousit.", "The edge has nicks. I'd have to sharpen it right after buying.",
                "Moc ostrý úhel, moc křehké. Já chci ostří, co vydrží.", "Too acute an angle, too fragile. I want an edge that lasts.",
                "Do kuchyně možná. Na zvěřinu je to ostří moc slabé.", "For the kitchen, maybe. For game, that edge is too weak.");

            // This key has five pairs. For n = 2 in Czech, Text reads slot 2.
            L(t, "auction.danek.loose",
                "Rukojeť se viklá. S tím bych se v lese pořezal.", "The handle wobbles. I'd cut myself with that in the woods.",
                "Volná rukojeť je první věc, co v terénu povolí úplně.", "A loose handle is the first thing to give out completely in the field.",
                "Ukažte... ano, hýbe se to. Takový nůž nechci.", "Let me see... yes, it moves. I don't want a knife like that.",
                "Prasklá nebo volná rukojeť? To je nůž, který vás zradí.", "A cracked or loose handle? That's a knife that'll let you down.",
                "Nejdřív pořádně dotáhnout nýty, pak se bavíme.", "Tighten those rivets properly first, then we'll talk.");

            // The key auction.danek.dirty is the third dirty reaction in the table. Each of the
            // three is keyed by its own full string.
            L(t, "auction.danek.dirty",
                "Bláto na noži mi nevadí, ale prodávat ho takhle? To ne.", "Mud on a knife doesn't bother me, but selling it like that? No.",
                "Rukojeť je pořád umaštěná. V dešti by mi z ruky ujížděla.", "The handle is still greasy. It would slip out of my hand in the rain.",
                "Zbytky rzi. V lese chytí další rez dřív, než dojdu k autu.", "Rust residue. In the woods it'll catch more rust before I'm back at the car.",
                "Špinavý. Umýt by ho zvládl každý, tak proč to nikdo neudělal?", "Dirty. Anyone could wash it, so why didn't anyone?",
                "Takhle zanedbaný ho můžu vzít leda levně.", "This neglected, I can only take it cheap.");

            // This is the last literal-key Danek reaction before that bidder's CoreKeys entries.
            L(t, "auction.danek.unrepaired",
                "Tenhle nůž ještě není v pořádku. Do terénu ho nevezmu.", "This knife isn't right yet. I won't take it out in the field.",
                "Něco na něm chybí nebo je to pokřivené. To se v lese nevyplácí.", "Something's missing or bent. That doesn't pay off in the woods.",
                "Nejdřív opravit, pak prodávat. Takhle je to polovičatá práce.", "Repair first, then sell. This is half a job.",
                "Takový nůž by mě v lese mohl nechat ve štychu.", "A knife like that could leave me stranded in the woods.",
                "Vidím, že na něm někdo pracoval. Jen ho zapomněl dodělat.", "I can see someone worked on it. They just forgot to finish it.");

            // This key has five variants, so Count returns 5 for it.
            L(t, CoreKeys.AuctionGiveUp(BidderKind.Danek),
                "To je víc, než dám za celou výbavu. Končím.", "That's more than I'd pay for all my gear. I'm out.",
                "Za tolik si radši koupím nové boty do lesa.", "For that much I'd rather buy new boots for the woods.",
                "Ne. Můj starý nůž ještě poslouží.", "No. My old knife will do for a while yet.",
                "Dobře, nechám ho vám. Ať vám slouží.", "Fine, I'll leave it to you. May it serve you well.",
                "Moc drahé. Počkám na další.", "Too pricey. I'll wait for the next one.");
            // The Danek win key from CoreKeys holds five pairs and completes this bidder's group.
            L(t, CoreKeys.AuctionWin(BidderKind.Danek),
                "Můj. Zítra ráno ho beru na posed.", "Mine. Tomorrow morning I'm taking it up to the hide.",
                "Dobrý obchod. Tenhle mě přežije.", "A good deal. This one will outlive me.",
                "Beru. Pořádná pochva a jde se do lesa.", "Sold. A proper sheath and off to the woods.",
                "Díky. Takový nůž se nekupuje každý den.", "Thanks. You don't buy a knife like this every day.",
                "Výborně. Konečně něco, na co se dá spolehnout.", "Excellent. Finally something I can rely on.");

            // The chef, buying for the kitchen.
            L(t, CoreKeys.AuctionGiveUp(BidderKind.Chef),
                "Za tolik ne. To radši nakoupím zeleninu na celý týden.", "Not for that much. I'd rather buy vegetables for the whole week.",
                "Končím. Nožů mám v kuchyni dost.", "I'm out. I have enough knives in my kitchen.");
            // The chef win key has only two pairs, so Count gives 2 here. Text returns null for n
            // = 3, which maps to slots 4 and 5 beyond the four-line array.
            L(t, CoreKeys.AuctionWin(BidderKind.Chef),
                "Výborně, zítra s ním krájím cibuli.", "Excellent, tomorrow I'm slicing onions with it.",
                "Ten půjde rovnou na magnetickou lištu.", "This one goes straight onto the magnetic strip.");

            // The butcher needs a knife for work.
            L(t, CoreKeys.AuctionGiveUp(BidderKind.Butcher),
                "Moc drahé. Potřebuju nůž do práce, ne do muzea.", "Too expensive. I need a knife for work, not for a museum.",
                "Pas. Za tolik mám dva nové.", "Pass. For that I could get two new ones.");
            // The butcher win key also has two variants. For n = 2 in English, Text reads slot (2
            // - 1) * 2 + 1 = 3, the last entry.
            L(t, CoreKeys.AuctionWin(BidderKind.Butcher),
                "Beru. V pondělí s ním stojím za pultem.", "Taken. On Monday it's behind the counter with me.",
                "Dobře. Hned se s ním pustím do bůčku.", "Good. I'll start on the pork belly with it right away.");

            // The reseller, thinking of the profit.
            L(t, CoreKeys.AuctionGiveUp(BidderKind.Reseller),
                "Tady už není co vydělat. Končím.", "There's no profit left here. I'm out.",
                "Za tuhle cenu ho dál neprodám. Pas.", "I can't resell it at that price. Pass.");
            // The reseller win key is the final registration, so it is last in the list returned
            // by Reactions, unless it repeats an earlier key.
            L(t, CoreKeys.AuctionWin(BidderKind.Reseller),
                "Výborně, zítra ho prodám za dvojnásobek.", "Excellent, tomorrow I'll sell it for double.",
                "Obchod je obchod. Děkuji.", "Business is business. Thank you.");

            // At this point every L call has run, so both order and the returned dictionary are
            // complete when the result is assigned to table.
            return t;
        }
    }
}
