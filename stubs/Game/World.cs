// Stand-in for the game's world objects (Game, GlobalKeys, ZoneSystem, Localization, ZNetScene). Not the real game.
// The scene finds its prefabs by name hash through m_namedPrefabs; the English texts are a small table.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Stands in for game singletons: each MonoBehaviour sets its static instance in Awake, ZNetScene
/// fills an empty prefab list from Content and StationPrefabs and indexes every prefab by the
/// stable hash of its name, and Localization lazily builds an English table, adding item names from
/// Content.ItemDefs, that replaces $tokens and then $1, $2 with localized words.
/// </summary>
public class Game : MonoBehaviour
{
    public static Game instance;
    public static int m_worldLevel;

    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }
}

public enum GlobalKeys { NoMap, TeleportAll }

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    private readonly HashSet<GlobalKeys> m_globalKeys = new HashSet<GlobalKeys>();

    private void Awake() => instance = this;

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key);
}

// English only: "$token" becomes its text, unknown tokens stay as written; "$1", "$2"... take the given words.
public class Localization
{
    private static Localization s_instance;
    private static readonly Regex Token = new Regex(@"\$\w+");
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>
    {
        ["KEY_Use"] = "E", ["KEY_AltPlace"] = "Shift",
        ["inventory_full"] = "Inventory full", ["msg_added"] = "Added", ["msg_itsfull"] = "It's full",
        ["msg_wrongitem"] = "Wrong item", ["msg_wontwork"] = "Won't work", ["msg_cantaddmore"] = "Can't add more $1",
        ["msg_fireadding"] = "Adding $1 to fire", ["ship_cargo"] = "Cargo",
        ["piece_fermenter_add"] = "Add", ["piece_chest_wood"] = "Chest", ["piece_chest"] = "Reinforced chest",
        ["piece_chest_blackmetal"] = "Black metal chest", ["piece_workbench"] = "Workbench", ["piece_forge"] = "Forge",
        ["piece_blackforge"] = "Black forge", ["piece_smelter"] = "Smelter", ["piece_charcoalkiln"] = "Charcoal kiln",
        ["piece_firepit"] = "Campfire", ["piece_fermenter"] = "Fermenter", ["piece_container_empty"] = "Empty",
        ["piece_fermenter_fermenting"] = "Fermenting", ["piece_fermenter_ready"] = "Ready", ["piece_fermenter_tap"] = "Tap",
        ["piece_fermenter_exposed"] = "Exposed", ["msg_fermenter_exposed"] = "The fermenter is exposed",
        ["msg_fermenter_noroof"] = "The fermenter needs a roof",
        ["msg_nocookitems"] = "Nothing to cook", ["msg_nocookroom"] = "No room", ["msg_donthaveany"] = "You don't have any",
        ["msg_noprocessableitems"] = "No processable items", ["msg_outof"] = "Out of",
        ["inventory_craftbutton"] = "Craft", ["inventory_upgradebutton"] = "Upgrade", ["inventory_stackall"] = "Place stacks",
    };

    public static Localization instance => s_instance ??= new Localization();

    private Localization()
    {
        foreach (var (prefab, text, _) in Content.ItemDefs) m_translations["item_" + prefab.ToLowerInvariant()] = text;
    }

    public string Localize(string text) =>
        text == null ? null : Token.Replace(text, m => m_translations.TryGetValue(m.Value.Substring(1), out var t) ? t : m.Value);

    public string Localize(string text, params string[] words)
    {
        text = Localize(text);
        for (int i = 0; i < words.Length; i++) text = text.Replace("$" + (i + 1), Localize(words[i]));
        return text;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        if (m_prefabs.Count == 0)
        {
            m_prefabs.AddRange(Content.Items.Concat(Content.Pieces));
            StationPrefabs.AddTo(m_prefabs, Content.Holder);
        }
        foreach (var prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());

    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out var prefab) ? prefab : null;
}
