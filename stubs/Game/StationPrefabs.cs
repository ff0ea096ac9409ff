// Stand-in for the game's station prefabs (smelter, charcoal kiln, fire pit, fermenter, cooking station). Not the real
// game: each is a GameObject under the content holder (inactive, so no prefab wakes) with a ZNetView and the station,
// its conversions naming the content's own item prefabs. ZNetScene.Awake registers them.
using System.Collections.Generic;
using UnityEngine;

internal static class StationPrefabs
{
    internal static void AddTo(List<GameObject> prefabs, GameObject holder)
    {
        var smelter = New<Smelter>("smelter", holder, prefabs);
        smelter.m_name = "$piece_smelter";
        smelter.m_fuelItem = Item("Coal");
        (smelter.m_maxOre, smelter.m_maxFuel, smelter.m_fuelPerProduct, smelter.m_secPerProduct) = (10, 20, 2, 30f);
        smelter.m_addOreAnimationDuration = 1f;
        smelter.m_enabledObject = Child(smelter.transform, "_enabled");
        smelter.m_enabledObject.SetActive(false);
        foreach (var (from, to) in new[] { ("CopperOre", "Copper"), ("TinOre", "Tin"), ("IronScrap", "Iron") })
            smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = Item(from), m_to = Item(to) });

        // A kiln is a smelter without fuel that turns wood into coal.
        var kiln = New<Smelter>("charcoal_kiln", holder, prefabs);
        kiln.m_name = "$piece_charcoalkiln";
        (kiln.m_fuelItem, kiln.m_maxOre, kiln.m_maxFuel, kiln.m_fuelPerProduct, kiln.m_secPerProduct) = (null, 25, 0, 0, 15f);
        foreach (var wood in new[] { "Wood", "FineWood", "RoundLog", "ElderBark", "YggdrasilWood", "Blackwood", "Ashwood" })
            kiln.m_conversion.Add(new Smelter.ItemConversion { m_from = Item(wood), m_to = Item("Coal") });

        var fire = New<Fireplace>("fire_pit", holder, prefabs);
        fire.m_name = "$piece_firepit";
        (fire.m_fuelItem, fire.m_maxFuel, fire.m_startFuel, fire.m_secPerFuel) = (Item("Wood"), 10f, 2f, 3000f);

        var fermenter = New<Fermenter>("fermenter", holder, prefabs);
        fermenter.m_conversion.Add(new Fermenter.ItemConversion { m_from = Item("MeadBaseTasty"), m_to = Item("MeadTasty"), m_producedItems = 6 });

        var cooking = New<CookingStation>("piece_cookingstation", holder, prefabs);
        cooking.m_slots = new[] { Child(cooking.transform, "slot0").transform, Child(cooking.transform, "slot1").transform };
        cooking.m_conversion.Add(new CookingStation.ItemConversion { m_from = Item("RawMeat"), m_to = Item("CookedMeat"), m_cookTime = 25f });
    }

    private static T New<T>(string name, GameObject holder, List<GameObject> prefabs) where T : MonoBehaviour
    {
        var go = Child(holder.transform, name);
        go.AddComponent<ZNetView>();
        prefabs.Add(go);
        return go.AddComponent<T>();
    }

    private static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    private static ItemDrop Item(string prefab) => Content.Items.Find(p => p.name == prefab).GetComponent<ItemDrop>();
}
