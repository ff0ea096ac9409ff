namespace ArcadeDrawers
{
    internal static class Loc
    {
        internal static bool IsBulgarian
        {
            get
            {
                // Either the config entry or its value may be null; both lead to the English
                // default below.
                string l = ModConfig.Language?.Value;
                if (string.IsNullOrEmpty(l)) { return false; }
                l = l.Trim();
                // Matching is by prefix and ignores case, so "bg", "BG-bg", "Bulgarian" and the
                // Cyrillic spelling all select Bulgarian; only leading and trailing whitespace is
                // trimmed before the test.
                return l.StartsWith("bg", System.StringComparison.OrdinalIgnoreCase)
                    || l.StartsWith("bulg", System.StringComparison.OrdinalIgnoreCase)
                    || l.StartsWith("бълг", System.StringComparison.OrdinalIgnoreCase);
            }
        }

        internal static bool IsGerman
        {
            get
            {
                string l = ModConfig.Language?.Value;
                if (string.IsNullOrEmpty(l)) { return false; }
                l = l.Trim();
                // Prefix "de" also accepts "deutsch" on its own, so the third test never adds a
                // match that the first has not already made.
                return l.StartsWith("de", System.StringComparison.OrdinalIgnoreCase)
                    || l.StartsWith("ger", System.StringComparison.OrdinalIgnoreCase)
                    || l.StartsWith("deutsch", System.StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Returns the text for a key in the language picked from the config setting. Unknown keys
        /// come back as the key itself, so a missing entry shows its name on screen instead of
        /// failing. The setting is read again on every call, so a change takes effect at the next
        /// lookup.
        /// </summary>
        internal static string T(string key, params object[] args)
        {
            string s;
            // Bulgarian is tested before German, so a setting that matched both prefixes would
            // show Bulgarian. Anything that matches neither, including an empty or missing
            // setting, gets English.
            if (IsBulgarian) s = GetBg(key);
            else if (IsGerman) s = GetDe(key);
            else s = GetEn(key);
            // With no arguments the text is returned untouched, so literal braces in a string are
            // only a problem when arguments are passed. A null args array is treated the same as
            // an empty one.
            if (args != null && args.Length > 0)
            {
                // A format string whose placeholders do not fit the arguments, for example "{2}"
                // with only two arguments, makes string.Format throw. The unformatted text is
                // returned instead, so the braces stay visible rather than the call failing.
                try { return string.Format(s, args); }
                catch { return s; }
            }
            return s;
        }

        /// <summary>
        /// English table. It also serves as the fallback language, and each key here should exist
        /// in the Bulgarian and German tables too. A key missing from one of them shows the raw key
        /// in that language, not the English text.
        /// </summary>
        private static string GetEn(string key)
        {
            switch (key)
            {
                case "LedgerName":   return "Drawer Ledger";
                case "LedgerDesc":   return "The book of everything kept in the drawers around it: browse it, search it, take from it, and put things away from one place.";
                // The three placeholders are drawer count, item count and free slots, in that
                // order. Every language keeps this order, so callers pass them the same way
                // whatever the language.
                case "StatusText":   return "Drawers: <b>{0}</b>   •   Items: <b>{1}</b>   •   Free slots: <b>{2}</b>";
                case "TierWood":     return "Wooden Drawer";
                case "TierIron":     return "Iron-bound Drawer";
                case "TierMarble":   return "Black Marble Drawer";
                case "HoverEmpty":   return "Empty";
                case "HoverStoreHotbar": return "[<color=yellow><b>1-8</b></color>] Store the hotbar item here";
                // "$KEY_Use" and "$KEY_AltPlace" are kept as literal tokens for the game's own
                // text handling to replace with key bindings. They are not format placeholders.
                case "HoverTakeStack": return "[<color=yellow><b>$KEY_Use</b></color>] Take a stack";
                // {0} is the name of the modifier key, so callers must pass it. Without an
                // argument the string comes back unformatted and "{0}" stays visible.
                case "HoverTakeOne": return "[<color=yellow><b>{0} + $KEY_Use</b></color>] Take one";
                case "HoverFree":    return "[<color=yellow><b>{0} + $KEY_Use</b></color>] Free it for another item";
                case "HoverStoreAll": return "[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] Store all from the inventory";

                case "LedgerHoverOpen": return "[<color=yellow><b>$KEY_Use</b></color>] Open";
                // {1:0} rounds the range to a whole number, so 12.6 becomes "13 m".
                case "LedgerHoverRange": return "{0} drawers within {1:0} m";
                // Rich-text colour tags such as <color=#E2B052> are part of the text and must stay
                // balanced in each translation.
                case "LedgerHintFooter": return "<color=#E2B052>Click:</color> Stack   •   <color=#E2B052>Shift+Click:</color> Max   •   <color=#E2B052>Right Click:</color> 1   •   <color=#E2B052>Ctrl+Click (inv):</color> Store";

                // The range is formatted with no decimal places, the same way as LedgerHoverRange.
                case "NoDrawersInRange": return "No drawers within {0:0} m";
                case "NoDrawerHolds": return "No drawer holds items from your inventory";
                case "SearchPlaceholder": return "Search items...";

                case "NothingMatches": return "Nothing matches the search";
                case "DrawersEmpty": return "The drawers are empty";

                case "CompartmentsSuffix": return "({0} compartments)";
                case "DrawerDescSingle": return "Holds a great many of one item. Its front shows what is inside and how much.";
                case "DrawerDescMulti": return "{0} compartments, each holding a great many of one item.";

                case "HintCtrl": return "Ctrl + click an item of your inventory to put it in the drawers";
                // The arguments are item name, drawer count and a plural suffix. The caller
                // supplies the suffix, so for English it would be "" for one drawer and "s"
                // otherwise. The German text writes "Schublade(n)" and leaves out {2}, so a third
                // argument is simply ignored there.
                case "HintClick": return "<color=#E8B849><b>{0}</b></color> in {1} drawer{2}\n\n<color=#5BE49B>Click</color>: Take stack\n<color=#5BE49B>Shift + Click</color>: Fill inventory\n<color=#5BE49B>Right click</color>: Take 1";

                // Toggles
                case "StateEnabled": return "ENABLED";
                case "StateDisabled": return "DISABLED";

                // AutoFeed UI
                case "AutoFeedModalTitle": return "Auto-Feed Smelters & Kilns";
                case "AutoFeedMasterTitle": return "Master Auto-Feed Switch";
                case "AutoFeedMasterDesc": return "Enable or pause all automatic feeding.";
                case "AutoFeedOffBadge": return "Auto-Feed: OFF";
                case "AutoFeedWoodTitle": return "Wood to Charcoal Kilns";
                case "AutoFeedWoodDesc": return "Feed normal wood from drawers into kilns to produce coal.";
                case "AutoFeedOreTitle": return "Metal Ores to Smelters";
                case "AutoFeedOreDesc": return "Feed raw ores (Copper, Tin, Iron, Silver, etc.) into smelters.";
                case "AutoFeedCoalTitle": return "Coal Fuel to Smelters";
                case "AutoFeedCoalDesc": return "Feed coal as fuel to keep smelters and blast furnaces burning.";

                // Store all
                case "StoreAllTooltipTitle": return "Store All";
                case "StoreAllTooltipDesc": return "Puts every item from your inventory that a drawer already holds into that drawer.";
                case "StoreAllBtn": return "Store All";
                case "StoredCount": return "Stored {0} items";
                case "AutoFeedBtn": return "Auto-Feed";

                // Messages
                case "MsgDrawerFreed": return "The drawer is free for another item";
                case "MsgOnlyStackable": return "Drawers only take stackable items";
                case "MsgEmptyChoose": return "Empty: use an item from the hotbar on it to choose what it holds";
                case "MsgDrawerFull": return "This drawer is full";
                case "MsgUnequipFirst": return "Unequip it first";
                case "MsgDrawerHoldsElse": return "This drawer holds something else";
                // {0} is the item text inserted by the caller.
                case "MsgStored": return "Stored {0}";
                case "MsgNoLeft": return "No {0} left";
                case "MsgNotInInventory": return "No {0} in your inventory";
                case "MsgNoRoomDrawer": return "No room for it in the drawers";
                // {0} is what was returned to the player because the drawer had no room.
                case "MsgNoRoomDrawerBack": return "No room in the drawer: {0} back";

                // Unknown keys fall through to the key itself.
                default: return key;
            }
        }

        /// <summary>
        /// Bulgarian table, with the same keys and placeholder positions as the English one.
        /// </summary>
        private static string GetBg(string key)
        {
            switch (key)
            {
                case "LedgerName":   return "Регистър на Склада";
                case "LedgerDesc":   return "Книгата на всички чекмеджета наоколо: преглеждай, търси, взимай и прибирай всичко от едно място.";
                case "StatusText":   return "Чекмеджета: <b>{0}</b>   •   Предмети: <b>{1}</b>   •   Свободни клетки: <b>{2}</b>";
                case "TierWood":     return "Дървено чекмедже";
                case "TierIron":     return "Оковано с желязо чекмедже";
                case "TierMarble":   return "Черно мраморно чекмедже";
                case "HoverEmpty":   return "Празно";
                case "HoverStoreHotbar": return "[<color=yellow><b>1-8</b></color>] Задай предмет от бързата лента";
                case "HoverTakeStack": return "[<color=yellow><b>$KEY_Use</b></color>] Вземи цял стак";
                case "HoverTakeOne": return "[<color=yellow><b>{0} + $KEY_Use</b></color>] Вземи 1 брой";
                case "HoverFree":    return "[<color=yellow><b>{0} + $KEY_Use</b></color>] Освободи за друг предмет";
                case "HoverStoreAll": return "[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] Прибери всичко от инвентара";

                case "LedgerHoverOpen": return "[<color=yellow><b>$KEY_Use</b></color>] Отвори";
                case "LedgerHoverRange": return "{0} чекмеджета в радиус от {1:0} м";
                case "LedgerHintFooter": return "<color=#E2B052>Клик:</color> Стак   •   <color=#E2B052>Shift+Клик:</color> Пълен инв.   •   <color=#E2B052>Десен клик:</color> 1 бр.   •   <color=#E2B052>Ctrl+Клик (инв.):</color> Прибиране";

                case "NoDrawersInRange": return "Няма чекмеджета в радиус от {0:0} м";
                case "NoDrawerHolds": return "Няма чекмедже за предметите от инвентара";
                case "SearchPlaceholder": return "Търсене на предмети...";

                case "NothingMatches": return "Няма намерени предмети";
                case "DrawersEmpty": return "Чекмеджетата са празни";

                case "CompartmentsSuffix": return "({0} отделения)";
                case "DrawerDescSingle": return "Побира огромно количество от един предмет. Лицевата страна показва какво има вътре и колко.";
                case "DrawerDescMulti": return "{0} отделения, всяко побира огромно количество от един предмет.";

                case "HintCtrl": return "Ctrl + клик върху предмет в инвентара за прибиране в склада";
                // The Bulgarian text keeps {2} after the singular noun, so the suffix passed in
                // must suit Bulgarian.
                case "HintClick": return "<color=#E8B849><b>{0}</b></color> в {1} чекмедже{2}\n\n<color=#5BE49B>Клик</color>: Вземи цял стак\n<color=#5BE49B>Shift + Клик</color>: Пълен инвентар\n<color=#5BE49B>Десен клик</color>: Вземи 1 брой";

                // Toggles
                case "StateEnabled": return "ВКЛЮЧЕНО";
                case "StateDisabled": return "ИЗКЛЮЧЕНО";

                // AutoFeed UI
                case "AutoFeedModalTitle": return "Авто Зареждане на Пещи";
                case "AutoFeedMasterTitle": return "Главно Автоматично Зареждане";
                case "AutoFeedMasterDesc": return "Главен превключвател за пускане или пауза на цялото зареждане.";
                case "AutoFeedOffBadge": return "Зареждане: ИЗКЛ";
                case "AutoFeedWoodTitle": return "Дърва за Пещите за Въглища";
                case "AutoFeedWoodDesc": return "Зарежда обикновени дърва от склада в пещите за въглища.";
                case "AutoFeedOreTitle": return "Руди за Топилните на Метали";
                case "AutoFeedOreDesc": return "Зарежда сурова руда (мед, калай, желязо, сребро и др.) в топилните.";
                case "AutoFeedCoalTitle": return "Въглища за Гориво в Топилните";
                case "AutoFeedCoalDesc": return "Зарежда въглища за поддържане на огъня в топилните.";

                // Store all
                case "StoreAllTooltipTitle": return "Прибери Всичко";
                case "StoreAllTooltipDesc": return "Прибира всеки предмет от инвентара в съответното чекмедже.";
                case "StoreAllBtn": return "Прибери Всичко";
                // The count is placed before a fixed plural noun form.
                case "StoredCount": return "Прибрани {0} предмета";
                case "AutoFeedBtn": return "Авто Зареждане";

                // Messages
                case "MsgDrawerFreed": return "Чекмеджето е свободно за нов предмет";
                case "MsgOnlyStackable": return "Чекмеджетата събират само стакващи се предмети";
                // Unlike the English text, this one names the hotbar range 1-8, matching
                // HoverStoreHotbar.
                case "MsgEmptyChoose": return "Празно: използвай предмет от лентата (1-8), за да избереш какво да съдържа";
                case "MsgDrawerFull": return "Това чекмедже е пълно";
                case "MsgUnequipFirst": return "Първо го свали от екипировката";
                case "MsgDrawerHoldsElse": return "Това чекмедже съдържа друг предмет";
                case "MsgStored": return "Прибран {0}";
                case "MsgNoLeft": return "Няма останал {0}";
                case "MsgNotInInventory": return "Нямаш {0} в инвентара";
                case "MsgNoRoomDrawer": return "Няма свободно място в чекмеджетата";
                // {0} is what went back to the player, placed after the verb here.
                case "MsgNoRoomDrawerBack": return "Няма място в чекмеджето: върнати {0}";

                // Unknown keys return the key, not the English text.
                default: return key;
            }
        }

        /// <summary>
        /// German table, with the same keys and placeholders as the English one.
        /// </summary>
        private static string GetDe(string key)
        {
            switch (key)
            {
                case "LedgerName":   return "Lager-Hauptbuch";
                case "LedgerDesc":   return "Das Buch aller umliegenden Schubladen: Durchsuchen, Entnehmen und Einlagern an einem zentralen Ort.";
                case "StatusText":   return "Schubladen: <b>{0}</b>   •   Gegenstände: <b>{1}</b>   •   Freie Fächer: <b>{2}</b>";
                case "TierWood":     return "Holzschublade";
                case "TierIron":     return "Eisenbeschlagene Schublade";
                case "TierMarble":   return "Schwarzmarmor-Schublade";
                case "HoverEmpty":   return "Leer";
                case "HoverStoreHotbar": return "[<color=yellow><b>1-8</b></color>] Gegenstand aus Schnellleiste hier zuweisen";
                case "HoverTakeStack": return "[<color=yellow><b>$KEY_Use</b></color>] Einen Stapel nehmen";
                case "HoverTakeOne": return "[<color=yellow><b>{0} + $KEY_Use</b></color>] Einzeln nehmen";
                case "HoverFree":    return "[<color=yellow><b>{0} + $KEY_Use</b></color>] Fach freigeben";
                case "HoverStoreAll": return "[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] Alles aus Inventar einlagern";

                case "LedgerHoverOpen": return "[<color=yellow><b>$KEY_Use</b></color>] Öffnen";
                case "LedgerHoverRange": return "{0} Schubladen im Umkreis von {1:0} m";
                case "LedgerHintFooter": return "<color=#E2B052>Klick:</color> Stapel   •   <color=#E2B052>Umschalt+Klick:</color> Max   •   <color=#E2B052>Rechtsklick:</color> 1   •   <color=#E2B052>Strg+Klick (Inv):</color> Einlagern";

                case "NoDrawersInRange": return "Keine Schubladen im Umkreis von {0:0} m";
                case "NoDrawerHolds": return "Keine passende Schublade für Gegenstände im Inventar";
                case "SearchPlaceholder": return "Gegenstände suchen...";

                case "NothingMatches": return "Keine Treffer für diese Suche";
                case "DrawersEmpty": return "Die Schubladen sind leer";

                case "CompartmentsSuffix": return "({0} Fächer)";
                case "DrawerDescSingle": return "Fasst riesige Mengen eines Gegenstands. Die Vorderseite zeigt Inhalt und Anzahl.";
                case "DrawerDescMulti": return "{0} Fächer, die jeweils riesige Mengen eines Gegenstands fassen.";

                case "HintCtrl": return "Strg + Klick auf einen Gegenstand im Inventar, um ihn einzulagern";
                case "HintClick": return "<color=#E8B849><b>{0}</b></color> in {1} Schublade(n)\n\n<color=#5BE49B>Klick</color>: Stapel nehmen\n<color=#5BE49B>Umschalt + Klick</color>: Inventar füllen\n<color=#5BE49B>Rechtsklick</color>: 1 nehmen";

                case "StateEnabled": return "AKTIV";
                case "StateDisabled": return "DEAKTIVIERT";

                case "AutoFeedModalTitle": return "Automatische Zufuhr für Öfen & Meiler";
                case "AutoFeedMasterTitle": return "Hauptschalter Zufuhr";
                case "AutoFeedMasterDesc": return "Automatische Zufuhr aktivieren oder pausieren.";
                case "AutoFeedOffBadge": return "Zufuhr: AUS";
                case "AutoFeedWoodTitle": return "Holz für Kohlenmeiler";
                case "AutoFeedWoodDesc": return "Normales Holz aus Schubladen automatisch in Meiler laden.";
                case "AutoFeedOreTitle": return "Metallerze für Schmelzöfen";
                case "AutoFeedOreDesc": return "Roherze (Kupfer, Zinn, Eisen, Silber etc.) in Schmelzer laden.";
                case "AutoFeedCoalTitle": return "Kohle als Brennstoff";
                case "AutoFeedCoalDesc": return "Kohle als Brennstoff für Schmelz- und Hochöfen nachlegen.";

                case "StoreAllTooltipTitle": return "Alles einlagern";
                case "StoreAllTooltipDesc": return "Lagert alle passenden Gegenstände aus deinem Inventar in bestehende Schubladen ein.";
                case "StoreAllBtn": return "Alles einlagern";
                // Here the count comes first and the verb is at the end.
                case "StoredCount": return "{0} Gegenstände eingelagert";
                case "AutoFeedBtn": return "Auto-Zufuhr";

                case "MsgDrawerFreed": return "Schublade ist nun frei für einen neuen Gegenstand";
                case "MsgOnlyStackable": return "Schubladen nehmen nur stapelbare Gegenstände auf";
                case "MsgEmptyChoose": return "Leer: Gegenstand aus Schnellleiste (1-8) benutzen, um Zuweisung festzulegen";
                case "MsgDrawerFull": return "Diese Schublade ist voll";
                case "MsgUnequipFirst": return "Zuerst ablegen";
                case "MsgDrawerHoldsElse": return "Diese Schublade enthält einen anderen Gegenstand";
                case "MsgStored": return "{0} eingelagert";
                // "Kein" takes the item name as passed, so the grammar may not agree for every
                // noun.
                case "MsgNoLeft": return "Kein {0} mehr vorhanden";
                case "MsgNotInInventory": return "Kein {0} in deinem Inventar";
                case "MsgNoRoomDrawer": return "Kein freier Platz in den Schubladen";
                case "MsgNoRoomDrawerBack": return "Kein Platz in der Schublade: {0} zurückgegeben";

                // Unknown keys return the key, not the English text.
                default: return key;
            }
        }
    }
}
