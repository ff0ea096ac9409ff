/*
 * Tests that the Language setting picks the text table used by the ledger panel and by lookups
 * through Loc.T. A two-letter code or an English language name both select a table, and an open
 * panel relabels on the next world step.
 */
using System.Linq;
using ArcadeDrawers.Example;
using UnityEngine;
using Xunit;

namespace ArcadeDrawers.Tests
{
    public class LanguageTests : WorldTest
    {
        /// <summary>
        /// Texts of every text component, inactive ones included.
        /// </summary>
        private static string[] Texts(LedgerPanel panel) =>
            panel.GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text).ToArray();

        /// <summary>
        /// The text of the single active tooltip for one item topic.
        /// </summary>
        private static string Tooltip(LedgerPanel panel, string topic) =>
            panel.GetComponentsInChildren<UITooltip>(true).Single(t => t.m_topic == topic && t.gameObject.activeSelf).m_text;

        [Fact]
        public void LanguageSetting_RelabelsTheOpenLedger()
        {
            Fill(PlaceDrawer(), 0, "Wood", 10);
            var panel = OpenLedger();
            Assert.Contains("❖ DRAWER LEDGER ❖", Texts(panel));

            // Changing the setting relabels the panel that is already open, once the world steps.
            ModConfig.Language.Value = "Bulgarian";
            World.Step();
            Assert.Contains("❖ РЕГИСТЪР НА СКЛАДА ❖", Texts(panel));
            Assert.Contains("Прибери Всичко", Texts(panel));

            ModConfig.Language.Value = "German";
            World.Step();
            Assert.Contains("❖ LAGER-HAUPTBUCH ❖", Texts(panel));
            Assert.Contains("Alles einlagern", Texts(panel));
            Assert.Contains(Texts(panel), t => t.StartsWith("Schubladen: <b>1</b>"));
            // An unknown key comes back as the key itself.
            Assert.Equal("NoSuchKey", Loc.T("NoSuchKey"));
        }

        [Fact]
        public void BulgarianTileTooltip_NamesOneDrawerOrMore()
        {
            // "bg" selects the same table as "Bulgarian". Wood in two drawers totals 10 + 5 = 15
            // and takes the plural form; Stone in one drawer takes the singular.
            ModConfig.Language.Value = "bg";
            Fill(PlaceDrawer(), 0, "Wood", 10);
            Fill(PlaceDrawer(x: 1f), 0, "Wood", 5);
            Fill(PlaceDrawer(x: -1f), 0, "Stone", 5);
            var panel = OpenLedger();

            Assert.StartsWith("<color=#E8B849><b>15</b></color> в 2 чекмеджета\n", Tooltip(panel, "$item_wood"));
            Assert.StartsWith("<color=#E8B849><b>5</b></color> в 1 чекмедже\n", Tooltip(panel, "$item_stone"));
        }

        [Fact]
        public void LanguagePrefixes_SelectTheTable()
        {
            // Each setting maps to its table, and "en" gives the English text.
            foreach (var (setting, text) in new[] { ("bg", "Празно"), ("Bulgarian", "Празно"), ("de", "Leer"),
                ("German", "Leer"), ("en", "Empty") })
            {
                ModConfig.Language.Value = setting;
                Assert.Equal(text, Loc.T("HoverEmpty"));
            }
        }
    }
}
