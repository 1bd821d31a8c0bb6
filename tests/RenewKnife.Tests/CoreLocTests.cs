/*
 * Checks Loc, the static text lookup: fallback from a missing translation to the other language
 * and then to the key, GetIn and Has reading one language, odd language codes settling on a known
 * one, Changed firing only on a real change, and Format. Loc.Language and Changed are shared
 * static state, so each test restores them in finally, and the Game collection keeps xUnit from
 * running these tests in parallel with others in that collection.
 */
using RenewKnife.Core;
using Xunit;

namespace RenewKnife.Tests
{
    [Collection("Game")]
    public class CoreLocTests
    {
        [Fact]
        public void MissingTextFallsBackToTheOtherLanguageThenTheKey()
        {
            string before = Loc.Language;
            try
            {
                // A key with Czech only and a key with both texts empty or null; in English the
                // first falls back to Czech, while the second, an unknown key and null give back
                // the key or an empty string.
                Loc.Register("test.core.loc.csonly", "jen česky", "");
                Loc.Register("test.core.loc.none", "", null);
                Loc.Language = "en";
                Assert.Equal("jen česky", Loc.Get("test.core.loc.csonly"));
                Assert.Equal("test.core.loc.none", Loc.Get("test.core.loc.none"));
                Assert.Equal("test.core.loc.unknown", Loc.Get("test.core.loc.unknown"));
                Assert.Equal(string.Empty, Loc.Get(null));
                // GetIn reads one language only.
                Assert.Equal("test.core.loc.csonly", Loc.GetIn("test.core.loc.csonly", "en"));
                Assert.False(Loc.Has("test.core.loc.csonly", "en"));
                Assert.True(Loc.Has("test.core.loc.csonly"));
                // Core strings are there without registering anything.
                Assert.Equal("Rag", Loc.Get(CoreKeys.CleaningToolName(CleaningTool.Rag)));
            }
            finally { Loc.Language = before; }
        }

        [Fact]
        public void LanguageFallsBackAndFormatSurvivesABadTemplate()
        {
            string before = Loc.Language;
            int changes = 0;
            System.Action count = () => changes++;
            Loc.Changed += count;
            try
            {
                Loc.Language = "cs";
                changes = 0;
                // From cs, the unknown de ends as en, which counts as one change; EN with a
                // trailing space also ends as en, so it raises no second Changed, and null gives
                // cs.
                Loc.Language = "de";
                Assert.Equal("en", Loc.Language);
                Loc.Language = "EN ";
                Assert.Equal(1, changes); // no event without a real change
                Loc.Language = null;
                Assert.Equal("cs", Loc.Language);

                Loc.Register("test.core.loc.fmt", "{0} a {1}", "{0} and {1}");
                // The language is cs here, and the expected 1.5 keeps a point rather than a Czech
                // comma; with too few arguments Format returns the raw template instead of
                // throwing.
                Assert.Equal("1.5 a x", Loc.Format("test.core.loc.fmt", 1.5, "x"));
                Assert.Equal("{0} a {1}", Loc.Format("test.core.loc.fmt", 1));
            }
            finally { Loc.Changed -= count; Loc.Language = before; }
        }
    }
}
