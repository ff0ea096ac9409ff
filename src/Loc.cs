/*
 * Turns UI text keys into English, Bulgarian or German strings for the drawer, ledger and
 * auto-feed screens. T picks a language on every call by running the IsBulgarian and IsGerman
 * prefix checks against the configured language string. It then looks the key up in the matching
 * switch table and, only if arguments were passed, fills the template's placeholders with
 * string.Format. Nothing is cached, so a changed language setting shows up on the next lookup. A
 * key a table does not know comes back unchanged as the key itself.
 */
using System;

namespace ArcadeDrawers
{
    /// <summary>
    /// Stateless lookup class; every member is static, so any caller can use it without setup once
    /// ModConfig.Language has been bound.
    /// </summary>
    internal static class Loc
    {
        /// <summary>
        /// Re-reads the config value on each access rather than storing it, so switching the
        /// language setting at runtime affects the very next T call.
        /// </summary>
        internal static bool IsBulgarian
        {
            get
            {
                // The null-conditional yields null when the config entry itself is missing, and
                // the next line turns that, or an empty setting, into false, so English wins by
                // default.
                string lang = ModConfig.Language?.Value;
                if (string.IsNullOrEmpty(lang)) return false;
                // Trimming lets values typed with stray spaces, such as " bg ", still match the
                // prefixes below.
                lang = lang.Trim();
                // Matches by prefix with ordinal, case-insensitive comparison, so "BG", "bg-BG",
                // "Bulgarian" and a Cyrillic spelling of the language name all qualify. For
                // example, " Bulgarian " trims to "Bulgarian", fails "bg", then passes "bulg".
                return lang.StartsWith("bg", StringComparison.OrdinalIgnoreCase) ||
                       lang.StartsWith("bulg", StringComparison.OrdinalIgnoreCase) ||
                       lang.StartsWith("бълг", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Same shape as IsBulgarian: the setting is read fresh on each access, an unset or empty
        /// setting gives false, and the match is by case-insensitive prefix after trimming.
        /// </summary>
        internal static bool IsGerman
        {
            get
            {
                string lang = ModConfig.Language?.Value;
                if (string.IsNullOrEmpty(lang)) return false;
                lang = lang.Trim();
                // Any value starting with "de" qualifies, so "de", "de-DE" and "Deutsch" all
                // return true, and "German" passes through the "ger" prefix.
                return lang.StartsWith("de", StringComparison.OrdinalIgnoreCase) ||
                       lang.StartsWith("ger", StringComparison.OrdinalIgnoreCase) ||
                       lang.StartsWith("deutsch", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Main entry point: callers pass a key and optional format arguments and get display text
        /// back. Bulgarian is tested before German, so a setting that passed both checks would get
        /// Bulgarian; any other or missing setting falls back to English.
        /// </summary>
        internal static string T(string key, params object[] args)
        {
            string val;
            // Each branch returns the key itself for an unknown key, so a misspelled key shows up
            // on screen as its raw name rather than as null or an exception.
            if (IsBulgarian)
                val = GetBg(key);
            else if (IsGerman)
                val = GetDe(key);
            else
                val = GetEn(key);

            // Formatting runs only when arguments were given. A call like T("StatusText") with no
            // arguments therefore returns the template with its "{0}" markers left literally in
            // place.
            if (args != null && args.Length > 0)
            {
                // string.Format throws FormatException when a template refers to more arguments
                // than were passed. For example, StatusText needs three, so T("StatusText", 4,
                // 120) would fail here.
                try
                {
                    // Example: T("LedgerHoverRange", 5, 12.6) in English fills {0} with 5 and
                    // formats 12.6 with the "0" pattern as 13, giving "5 drawers within 13 m".
                    // Extra arguments beyond those a template uses are ignored by string.Format.
                    return string.Format(val, args);
                }
                catch
                {
                    // On any formatting failure the unfilled template is shown instead, so the UI
                    // keeps its text rather than the exception reaching the caller.
                    return val;
                }
            }
            return val;
        }

        /// <summary>
        /// English table. Strings carry Unity-style rich-text tags such as &lt;b&gt; and
        /// &lt;color=...&gt;, plus $KEY_ tokens. This method returns both unchanged, and the
        /// caller's text component renders them.
        /// </summary>
        private static string GetEn(string key)
        {
            switch (key)
            {
                case "HoverEmpty": return "Empty";
                case "LedgerName": return "Drawer Ledger";
                case "LedgerDesc": return "The book of everything kept in the drawers around it: browse it, search it, take from it, and put things away from one place.";
                // Expects three arguments in order: drawer count, item count, free slot count.
                case "StatusText": return "Drawers: <b>{0}</b>   •   Items: <b>{1}</b>   •   Free slots: <b>{2}</b>";
                case "TierMarble": return "Black Marble Drawer";
                case "HoverStoreHotbar": return "[<color=yellow><b>1-8</b></color>] Store the hotbar item here";
                case "MsgOnlyStackable": return "Drawers only take stackable items";
                // The {1:0} specifier rounds the distance to a whole number; {0} is the drawer
                // count.
                case "LedgerHoverRange": return "{0} drawers within {1:0} m";
                case "NoDrawersInRange": return "No drawers within {0:0} m";
                case "LedgerHintFooter": return "<color=#E2B052>Click:</color> Stack   •   <color=#E2B052>Shift+Click:</color> Max   •   <color=#E2B052>Right Click:</color> 1   •   <color=#E2B052>Ctrl+Click (inv):</color> Store";
                case "AutoFeedWoodDesc": return "Feed normal wood from drawers into kilns to produce coal.";
                case "AutoFeedOreTitle": return "Metal Ores to Smelters";
                case "AutoFeedCoalDesc": return "Feed coal as fuel to keep smelters and blast furnaces burning.";
                case "AutoFeedOffBadge": return "Auto-Feed: OFF";
                case "DrawerDescSingle": return "Holds a great many of one item. Its front shows what is inside and how much.";
                case "HoverTakeStack": return "[<color=yellow><b>$KEY_Use</b></color>] Take a stack";
                case "MsgEmptyChoose": return "Empty: use an item from the hotbar on it to choose what it holds";
                case "MsgDrawerFreed": return "The drawer is free for another item";
                case "NothingMatches": return "Nothing matches the search";
                case "StateProtected": return "PROTECTED";
                // {0} is the name of the modifier key that the caller supplies; $KEY_Use is left
                // as written here.
                case "HoverTakeOne": return "[<color=yellow><b>{0} + $KEY_Use</b></color>] Take one";
                case "DrawersEmpty": return "The drawers are empty";
                case "StateEnabled": return "ENABLED";
                case "StateBurnAll": return "BURN ALL";
                case "HoverStoreAll": return "[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] Store all from the inventory";
                case "MsgDrawerFull": return "This drawer is full";
                case "NoDrawerHolds": return "No drawer holds items from your inventory";
                case "StateDisabled": return "DISABLED";
                case "HoverFree": return "[<color=yellow><b>{0} + $KEY_Use</b></color>] Free it for another item";
                case "MsgNoLeft": return "No {0} left";
                case "MsgStored": return "Stored {0}";
                // Takes three arguments: item name, drawer count, and a suffix placed right after
                // "drawer", so a caller passing "s" for counts above one gets "drawers". The \n
                // sequences break the hint into lines.
                case "HintClick": return "<color=#E8B849><b>{0}</b></color> in {1} drawer{2}\n\n<color=#5BE49B>Click</color>: Take stack\n<color=#5BE49B>Shift + Click</color>: Fill inventory\n<color=#5BE49B>Right click</color>: Take 1";
                case "MsgUnequipFirst": return "Unequip it first";
                case "MsgNoRoomDrawer": return "No room for it in the drawers";
                case "LedgerHoverOpen": return "[<color=yellow><b>$KEY_Use</b></color>] Open";
                case "AutoFeedOreDesc": return "Feed raw ores (Copper, Tin, Iron, Silver, etc.) into smelters.";
                // {0} is the compartment count of a multi-compartment drawer, the counterpart of
                // DrawerDescSingle.
                case "DrawerDescMulti": return "{0} compartments, each holding a great many of one item.";
                case "MsgDrawerHoldsElse": return "This drawer holds something else";
                case "AutoFeedModalTitle": return "Auto-Feed Smelters & Kilns";
                case "AutoFeedMasterDesc": return "Enable or pause all automatic feeding.";
                case "WoodAllowedTooltip": return "{0}: ALLOWED to burn into coal";
                case "CompartmentsSuffix": return "({0} compartments)";
                case "MsgNotInInventory": return "No {0} in your inventory";
                case "SearchPlaceholder": return "Search items...";
                case "AutoFeedWoodTitle": return "Wood to Charcoal Kilns";
                case "AutoFeedCoalTitle": return "Coal Fuel to Smelters";
                // {0} is whatever description of the returned amount the caller formats in, such
                // as a count and item name.
                case "MsgNoRoomDrawerBack": return "No room in the drawer: {0} back";
                case "StoreAllTooltipDesc": return "Puts every item from your inventory that a drawer already holds into that drawer.";
                case "AutoFeedMasterTitle": return "Master Auto-Feed Switch";
                case "HintCtrl": return "Ctrl + click an item of your inventory to put it in the drawers";
                case "TierWood": return "Wooden Drawer";
                case "TierIron": return "Iron-bound Drawer";
                case "StoreAllBtn": return "Store All";
                case "StoredCount": return "Stored {0} items";
                case "AutoFeedBtn": return "Auto-Feed";
                case "FromDrawers": return "from drawers";
                case "StoreAllTooltipTitle": return "Store All";
                case "WoodProtectedTooltip": return "{0}: PROTECTED (kilns will never burn this)";
                case "AutoFeedRareWoodDesc": return "Charcoal kilns only burn regular Wood. Fine wood and precious bark are safe.";
                case "AutoFeedAllowedWoodsTitle": return "Allowed Wood in Kilns";
                case "AutoFeedAllowedWoodsDesc": return "Click icons to allow or protect specific woods.";
                case "AutoFeedRareWoodTitle": return "Protect Rare & Fine Wood";
                // Unknown keys return the key, which keeps missing entries visible on screen
                // during play.
                default: return key;
            }
        }

        /// <summary>
        /// Bulgarian table with the same keys and the same placeholders as the English one, so a
        /// caller's arguments fit either language. A key absent here returns the key itself, not
        /// the English text.
        /// </summary>
        private static string GetBg(string key)
        {
            switch (key)
            {
                case "HoverEmpty": return "Празно";
                case "LedgerName": return "Регистър на Склада";
                case "LedgerDesc": return "Книгата на всички чекмеджета наоколо: преглеждай, търси, взимай и прибирай всичко от едно място.";
                case "StatusText": return "Чекмеджета: <b>{0}</b>   •   Предмети: <b>{1}</b>   •   Свободни клетки: <b>{2}</b>";
                case "TierMarble": return "Черно мраморно чекмедже";
                case "HoverStoreHotbar": return "[<color=yellow><b>1-8</b></color>] Задай предмет от бързата лента";
                case "MsgOnlyStackable": return "Чекмеджетата събират само стакващи се предмети";
                // Same argument order as the English entry: drawer count first, then the distance
                // rounded by {1:0}.
                case "LedgerHoverRange": return "{0} чекмеджета в радиус от {1:0} м";
                case "NoDrawersInRange": return "Няма чекмеджета в радиус от {0:0} м";
                case "LedgerHintFooter": return "<color=#E2B052>Клик:</color> Стак   •   <color=#E2B052>Shift+Клик:</color> Пълен инв.   •   <color=#E2B052>Десен клик:</color> 1 бр.   •   <color=#E2B052>Ctrl+Клик (инв.):</color> Прибиране";
                case "AutoFeedWoodDesc": return "Зарежда обикновени дърва от склада в пещите за въглища.";
                case "AutoFeedOreTitle": return "Руди за Топилните на Метали";
                case "AutoFeedCoalDesc": return "Зарежда въглища за поддържане на огъня в топилните.";
                case "AutoFeedOffBadge": return "Зареждане: ИЗКЛ";
                case "DrawerDescSingle": return "Побира огромно количество от един предмет. Лицевата страна показва какво има вътре и колко.";
                case "HoverTakeStack": return "[<color=yellow><b>$KEY_Use</b></color>] Вземи цял стак";
                case "MsgEmptyChoose": return "Празно: използвай предмет от лентата (1-8), за да избереш какво да съдържа";
                case "MsgDrawerFreed": return "Чекмеджето е свободно за нов предмет";
                case "NothingMatches": return "Няма намерени предмети";
                case "StateProtected": return "ЗАЩИТЕНИ";
                case "HoverTakeOne": return "[<color=yellow><b>{0} + $KEY_Use</b></color>] Вземи 1 брой";
                case "DrawersEmpty": return "Чекмеджетата са празни";
                case "StateEnabled": return "ВКЛЮЧЕНО";
                case "StateBurnAll": return "ГОРИ ВСИЧКО";
                case "HoverStoreAll": return "[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] Прибери всичко от инвентара";
                case "MsgDrawerFull": return "Това чекмедже е пълно";
                case "NoDrawerHolds": return "Няма чекмедже за предметите от инвентара";
                case "StateDisabled": return "ИЗКЛЮЧЕНО";
                case "HoverFree": return "[<color=yellow><b>{0} + $KEY_Use</b></color>] Освободи за друг предмет";
                case "MsgNoLeft": return "Няма останал {0}";
                case "MsgStored": return "Прибран {0}";
                // Keeps the {2} suffix slot after the noun, so callers pass the same three
                // arguments as for English.
                case "HintClick": return "<color=#E8B849><b>{0}</b></color> в {1} чекмедже{2}\n\n<color=#5BE49B>Клик</color>: Вземи цял стак\n<color=#5BE49B>Shift + Клик</color>: Пълен инвентар\n<color=#5BE49B>Десен клик</color>: Вземи 1 брой";
                case "MsgUnequipFirst": return "Първо го свали от екипировката";
                case "MsgNoRoomDrawer": return "Няма свободно място в чекмеджетата";
                case "LedgerHoverOpen": return "[<color=yellow><b>$KEY_Use</b></color>] Отвори";
                case "AutoFeedOreDesc": return "Зарежда сурова руда (мед, калай, желязо, сребро и др.) в топилните.";
                case "DrawerDescMulti": return "{0} отделения, всяко побира огромно количество от един предмет.";
                case "MsgDrawerHoldsElse": return "Това чекмедже съдържа друг предмет";
                case "AutoFeedModalTitle": return "Авто Зареждане на Пещи";
                case "AutoFeedMasterDesc": return "Главен превключвател за пускане или пауза на цялото зареждане.";
                case "WoodAllowedTooltip": return "{0}: РАЗРЕШЕНО за горене на въглища";
                case "CompartmentsSuffix": return "({0} отделения)";
                case "MsgNotInInventory": return "Нямаш {0} в инвентара";
                case "SearchPlaceholder": return "Търсене на предмети...";
                case "AutoFeedWoodTitle": return "Дърва за Пещите за Въглища";
                case "AutoFeedCoalTitle": return "Въглища за Гориво в Топилните";
                case "MsgNoRoomDrawerBack": return "Няма място в чекмеджето: върнати {0}";
                case "StoreAllTooltipDesc": return "Прибира всеки предмет от инвентара в съответното чекмедже.";
                case "AutoFeedMasterTitle": return "Главно Автоматично Зареждане";
                case "HintCtrl": return "Ctrl + клик върху предмет в инвентара за прибиране в склада";
                case "TierWood": return "Дървено чекмедже";
                case "TierIron": return "Оковано с желязо чекмедже";
                case "StoreAllBtn": return "Прибери Всичко";
                case "StoredCount": return "Прибрани {0} предмета";
                case "AutoFeedBtn": return "Авто Зареждане";
                case "FromDrawers": return "от чекмеджета";
                case "StoreAllTooltipTitle": return "Прибери Всичко";
                case "WoodProtectedTooltip": return "{0}: ЗАЩИТЕНО (пещите никога няма да го горят)";
                case "AutoFeedRareWoodDesc": return "Пещите за въглища горят само обикновени дърва. Fine Wood и ценната дървесина са защитени.";
                case "AutoFeedAllowedWoodsTitle": return "Разрешени дърва за въглища";
                case "AutoFeedAllowedWoodsDesc": return "Кликни върху икона за разрешение или защита.";
                case "AutoFeedRareWoodTitle": return "Защита на Fine Wood и Ценни Дърва";
                // As in the other tables, the default returns the raw key.
                default: return key;
            }
        }

        /// <summary>
        /// German table; same keys and same fallback-to-key behavior as the English and Bulgarian
        /// tables.
        /// </summary>
        private static string GetDe(string key)
        {
            switch (key)
            {
                case "HoverEmpty": return "Leer";
                case "LedgerName": return "Lager-Hauptbuch";
                case "LedgerDesc": return "Das Buch aller umliegenden Schubladen: Durchsuchen, Entnehmen und Einlagern an einem zentralen Ort.";
                case "StatusText": return "Schubladen: <b>{0}</b>   •   Gegenstände: <b>{1}</b>   •   Freie Fächer: <b>{2}</b>";
                case "TierMarble": return "Schwarzmarmor-Schublade";
                case "HoverStoreHotbar": return "[<color=yellow><b>1-8</b></color>] Gegenstand aus Schnellleiste hier zuweisen";
                case "MsgOnlyStackable": return "Schubladen nehmen nur stapelbare Gegenstände auf";
                case "LedgerHoverRange": return "{0} Schubladen im Umkreis von {1:0} m";
                case "NoDrawersInRange": return "Keine Schubladen im Umkreis von {0:0} m";
                // Same layout as the English footer; only the labels inside the color tags change,
                // so the text still lines up with the shared markup.
                case "LedgerHintFooter": return "<color=#E2B052>Klick:</color> Stapel   •   <color=#E2B052>Umschalt+Klick:</color> Max   •   <color=#E2B052>Rechtsklick:</color> 1   •   <color=#E2B052>Strg+Klick (Inv):</color> Einlagern";
                case "AutoFeedWoodDesc": return "Normales Holz aus Schubladen automatisch in Meiler laden.";
                case "AutoFeedOreTitle": return "Metallerze für Schmelzöfen";
                case "AutoFeedCoalDesc": return "Kohle als Brennstoff für Schmelz- und Hochöfen nachlegen.";
                case "AutoFeedOffBadge": return "Zufuhr: AUS";
                case "DrawerDescSingle": return "Fasst riesige Mengen eines Gegenstands. Die Vorderseite zeigt Inhalt und Anzahl.";
                case "HoverTakeStack": return "[<color=yellow><b>$KEY_Use</b></color>] Einen Stapel nehmen";
                case "MsgEmptyChoose": return "Leer: Gegenstand aus Schnellleiste (1-8) benutzen, um Zuweisung festzulegen";
                case "MsgDrawerFreed": return "Schublade ist nun frei für einen neuen Gegenstand";
                case "NothingMatches": return "Keine Treffer für diese Suche";
                case "StateProtected": return "GESCHÜTZT";
                case "HoverTakeOne": return "[<color=yellow><b>{0} + $KEY_Use</b></color>] Einzeln nehmen";
                case "DrawersEmpty": return "Die Schubladen sind leer";
                case "StateEnabled": return "AKTIV";
                case "StateBurnAll": return "ALLES VERBRENNEN";
                case "HoverStoreAll": return "[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] Alles aus Inventar einlagern";
                case "MsgDrawerFull": return "Diese Schublade ist voll";
                case "NoDrawerHolds": return "Keine passende Schublade für Gegenstände im Inventar";
                case "StateDisabled": return "DEAKTIVIERT";
                case "HoverFree": return "[<color=yellow><b>{0} + $KEY_Use</b></color>] Fach freigeben";
                case "MsgNoLeft": return "Kein {0} mehr vorhanden";
                case "MsgStored": return "{0} eingelagert";
                // Writes the plural as "Schublade(n)" and has no {2} slot. The third argument
                // callers pass for the English suffix is simply ignored by string.Format, so the
                // same call works for every language.
                case "HintClick": return "<color=#E8B849><b>{0}</b></color> in {1} Schublade(n)\n\n<color=#5BE49B>Klick</color>: Stapel nehmen\n<color=#5BE49B>Umschalt + Klick</color>: Inventar füllen\n<color=#5BE49B>Rechtsklick</color>: 1 nehmen";
                case "MsgUnequipFirst": return "Zuerst ablegen";
                case "MsgNoRoomDrawer": return "Kein freier Platz in den Schubladen";
                case "LedgerHoverOpen": return "[<color=yellow><b>$KEY_Use</b></color>] Öffnen";
                case "AutoFeedOreDesc": return "Roherze (Kupfer, Zinn, Eisen, Silber etc.) in Schmelzer laden.";
                case "DrawerDescMulti": return "{0} Fächer, die jeweils riesige Mengen eines Gegenstands fassen.";
                case "MsgDrawerHoldsElse": return "Diese Schublade enthält einen anderen Gegenstand";
                case "AutoFeedModalTitle": return "Automatische Zufuhr für Öfen & Meiler";
                case "AutoFeedMasterDesc": return "Automatische Zufuhr aktivieren oder pausieren.";
                case "WoodAllowedTooltip": return "{0}: ERLAUBT für Holzkohle";
                case "CompartmentsSuffix": return "({0} Fächer)";
                case "MsgNotInInventory": return "Kein {0} in deinem Inventar";
                case "SearchPlaceholder": return "Gegenstände suchen...";
                case "AutoFeedWoodTitle": return "Holz für Kohlenmeiler";
                case "AutoFeedCoalTitle": return "Kohle als Brennstoff";
                case "MsgNoRoomDrawerBack": return "Kein Platz in der Schublade: {0} zurückgegeben";
                case "StoreAllTooltipDesc": return "Lagert alle passenden Gegenstände aus deinem Inventar in bestehende Schubladen ein.";
                case "AutoFeedMasterTitle": return "Hauptschalter Zufuhr";
                case "HintCtrl": return "Strg + Klick auf einen Gegenstand im Inventar, um ihn einzulagern";
                case "TierWood": return "Holzschublade";
                case "TierIron": return "Eisenbeschlagene Schublade";
                case "StoreAllBtn": return "Alles einlagern";
                // {0} is the stored item count; here the number comes first in the sentence,
                // unlike the English order, which the positional placeholder handles.
                case "StoredCount": return "{0} Gegenstände eingelagert";
                case "AutoFeedBtn": return "Auto-Zufuhr";
                case "FromDrawers": return "aus Schubladen";
                case "StoreAllTooltipTitle": return "Alles einlagern";
                case "WoodProtectedTooltip": return "{0}: GESCHÜTZT (wird niemals verbrannt)";
                case "AutoFeedRareWoodDesc": return "Kohlenmeiler verbrennen nur normales Holz. Edelholz und seltene Hölzer bleiben sicher.";
                case "AutoFeedAllowedWoodsTitle": return "Erlaubtes Holz im Meiler";
                case "AutoFeedAllowedWoodsDesc": return "Klicke auf ein Symbol, um Holzarten zu sperren/erlauben.";
                case "AutoFeedRareWoodTitle": return "Edelhölzer schützen";
                // Unknown keys fall through to the key itself, matching the other two tables.
                default: return key;
            }
        }
    }
}
