// Stand-in for the game's characters (Character, Humanoid, Player, Skills, Hoverable, Interactable). Not the real
// game. What the player is shown is kept in `Messages` and raised skills in `RaisedSkills` for the host to read; the
// crafting and building requirement checks count and consume through the player's Inventory, in the plainest form.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public class Skills
{
    /// <summary>
    /// The game's SkillType has many more members, so these three stand for other numbers than they
    /// do in the game.
    /// </summary>
    public enum SkillType { None, WoodCutting, Cooking }
}

public class Character : MonoBehaviour
{
    [NonSerialized] public List<string> Messages = new List<string>();
    [NonSerialized] public Dictionary<Skills.SkillType, float> RaisedSkills = new Dictionary<Skills.SkillType, float>();

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool showInChat = false)
    {
        string text = Localization.instance.Localize(msg);
        Messages.Add(amount > 0 ? text + " x" + amount : text);
    }

    public void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        RaisedSkills.TryGetValue(skill, out float raised);
        RaisedSkills[skill] = raised + value;
    }
}

public class Humanoid : Character
{
    [NonSerialized] protected Inventory m_inventory;

    protected virtual void Awake() => m_inventory = new Inventory("Inventory", null, 8, 4);

    public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
    public enum RequirementMode { CanBuild, IsKnown, CanAlmostBuild }

    public static Player m_localPlayer;

    // The station the player crafts at (null: none), set by the host.
    public CraftingStation m_currentStation;

    protected override void Awake()
    {
        base.Awake();
        m_localPlayer = this;
    }

    private void OnDestroy()
    {
        if (m_localPlayer == this) m_localPlayer = null;
    }

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    /// <summary>
    /// IsKnown is answered like CanAlmostBuild, from the inventory alone. The game checks the
    /// materials the player has discovered, and for CanBuild also wants the piece's crafting
    /// station in range.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        foreach (var req in piece.m_resources)
        {
            if (req.m_resItem == null || req.m_amount <= 0) continue;
            string name = req.m_resItem.m_itemData.m_shared.m_name;
            if (mode == RequirementMode.CanBuild ? m_inventory.CountItems(name) < req.m_amount : !m_inventory.HaveItem(name))
                return false;
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount = 1)
    {
        // Only the station's name is compared here. The game also checks the station's level, and
        // when discovering, whether the player knows the station.
        if (!discover && recipe.m_craftingStation != null
            && (m_currentStation == null || m_currentStation.m_name != recipe.m_craftingStation.m_name))
            return false;
        return HaveRequirementItems(recipe, discover, qualityLevel, amount);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirementItems(Recipe piece, bool discover, int qualityLevel, int amount = 1)
    {
        foreach (var req in piece.m_resources)
        {
            if (req.m_resItem == null) continue;
            string name = req.m_resItem.m_itemData.m_shared.m_name;
            if (discover)
            {
                if (req.m_amount > 0 && !m_inventory.HaveItem(name)) return false;
                continue;
            }
            bool enough = m_inventory.CountItems(name) >= req.GetAmount(qualityLevel) * amount;
            if (piece.m_requireOnlyOneIngredient && enough) return true;
            if (!piece.m_requireOnlyOneIngredient && !enough) return false;
        }
        return discover || !piece.m_requireOnlyOneIngredient;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemDrop.ItemData GetFirstRequiredItem(Inventory inventory, Recipe recipe, int qualityLevel, out int amount,
        out int extraAmount, int craftMultiplier)
    {
        foreach (var req in recipe.m_resources)
        {
            if (req.m_resItem == null) continue;
            amount = req.GetAmount(qualityLevel) * craftMultiplier;
            extraAmount = req.m_extraAmountOnlyOneIngredient;
            if (inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) >= amount) return req.m_resItem.m_itemData;
        }
        amount = 0;
        extraAmount = 0;
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (var req in requirements)
        {
            if (req.m_resItem == null) continue;
            int amount = req.GetAmount(qualityLevel) * multiplier;
            if (amount > 0) m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, amount, itemQuality);
        }
    }
}
