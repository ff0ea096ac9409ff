/*
 * Defines the three drawer tiers and small data holders, then Harmony patches that let drawers
 * take part in the game. For the local player, crafting and building checks and manual smelter
 * loading count and draw from drawer stock. A smelter's network owner auto-feeds fuel and ore from
 * drawers in range, keeping the configured reserves. A drawer or ledger is taken over for removal
 * when its owner lacks the mod, game input is blocked while the ledger search field has focus, and
 * drawer prefabs are built when ZNetScene awakes. The three requirement checks each pass
 * CraftContext.Enter's result to a finalizer that calls CraftContext.Exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace ArcadeDrawers
{
	/// <summary>
	/// Fixed per-tier settings; All lists the three tiers in ascending Number, and the Name
	/// property resolves the display label through Key.
	/// </summary>
	internal sealed class TierDef
	{
		internal int Number; internal string Key; internal string RawName; internal string Section;
		internal string SourcePrefab; internal int Stacks; internal string Station;
		// "Item:Amount" pairs.
		internal string[] Requirements;
		internal float Health;
		internal WearNTear.MaterialType Material;
		/// <summary>
		/// Only the iron tier sets IronFittings and only the black marble tier sets Marble; the
		/// wooden tier leaves both false.
		/// </summary>
		internal bool IronFittings;
		internal bool Marble;

		// Display names come from the active language.
		internal string Name
		{
			get
			{
				// A Key outside the three known values falls back to the wooden label, so Name
				// never returns an unlocalized key.
				switch (Key)
				{
					case "wood":  return Loc.T("TierWood");
					case "iron":  return Loc.T("TierIron");
					case "marble": return Loc.T("TierMarble");
					default: return Loc.T("TierWood");
				}
			}
		}

		/// <summary>
		/// Each tier has three Requirements strings, each holding comma-separated Item:Amount
		/// pairs, such as "FineWood:12,Iron:3" for the iron tier's second entry.
		/// </summary>
		internal static readonly TierDef Wood = new TierDef { Number = 1, Key = "wood", RawName = "Wooden Drawer", Section = "3 - Wooden Drawers", SourcePrefab = "piece_chest_wood", Stacks = 24, Station = "piece_workbench", Requirements = new[] { "Wood:10", "Wood:12", "Wood:16" }, Health = 400f, Material = WearNTear.MaterialType.Wood };
		internal static readonly TierDef Iron = new TierDef { Number = 2, Key = "iron", RawName = "Iron-bound Drawer", Section = "4 - Iron-bound Drawers", SourcePrefab = "piece_chest", Stacks = 64, Station = "forge", Requirements = new[] { "FineWood:10,Iron:2", "FineWood:12,Iron:3", "FineWood:14,Iron:4" }, Health = 1000f, Material = WearNTear.MaterialType.Wood, IronFittings = true };
		internal static readonly TierDef BlackMarble = new TierDef { Number = 3, Key = "marble", RawName = "Black Marble Drawer", Section = "5 - Black Marble Drawers", SourcePrefab = "piece_chest_blackmetal", Stacks = 160, Station = "blackforge", Requirements = new[] { "BlackMarble:10,YggdrasilWood:6,Copper:2", "BlackMarble:12,YggdrasilWood:6,Copper:3", "BlackMarble:14,YggdrasilWood:8,Copper:4" }, Health = 1500f, Material = WearNTear.MaterialType.Stone, Marble = true };

		internal static readonly TierDef[] All = { Wood, Iron, BlackMarble };
	}

	/// <summary>
	/// Config entries mirror a tier's Stacks, Station and Requirements, plus an Enabled switch.
	/// </summary>
	internal sealed class TierConfig
	{
		internal ConfigEntry<bool> Enabled;
		internal ConfigEntry<int> Stacks;
		internal ConfigEntry<string> Station;
		internal ConfigEntry<string> Requirements;
	}

	internal sealed class StockEntry
	{
		internal string Prefab;
		internal string Data;
		internal ItemDrop Drop;
		internal int Count;
		internal int Compartments;
		internal string LocalName;
	}

	/// <summary>
	/// Each property reads through to the drawer on every access, so a SlotRef shows the slot's
	/// current state rather than a snapshot taken at construction.
	/// </summary>
	internal readonly struct SlotRef
	{
		internal readonly Drawer Drawer;
		internal readonly int Slot;

		internal SlotRef(Drawer drawer, int slot)
		{
			Drawer = drawer;
			Slot = slot;
		}

		internal string Item => Drawer.GetItem(Slot);
		internal string Data => Drawer.GetData(Slot);
		internal int Count => Drawer.GetCount(Slot);
		internal bool IsFree => Drawer.IsFree(Slot);

		internal bool Holds(string prefab, string data) => Drawer.Holds(Slot, prefab, data);
	}

	// -----------------------------------------------------------------------------------
	// Crafting and building: the first requirement the player lacks counts drawer stock too.
	// -----------------------------------------------------------------------------------
	[HarmonyPatch(typeof(Player), "GetFirstRequiredItem")]
	internal static class Player_GetFirstRequiredItem_Patch
	{
		/// <summary>
		/// Acts only when the game found no requirement to return, the option is on and the player
		/// is the local one. It then returns the first requirement whose inventory count plus
		/// drawer stock covers the need.
		/// </summary>
		[HarmonyPostfix]
		private static void Postfix(Player __instance, Inventory inventory, Recipe recipe, int qualityLevel, ref int amount, ref int extraAmount, int craftMultiplier, ref ItemDrop.ItemData __result)
		{
			if (__result != null || !ModConfig.CraftFromDrawers.Value || __instance != Player.m_localPlayer) return;
			if (recipe?.m_resources == null) return;

			CraftingStation station = __instance.GetCurrentCraftingStation();
			foreach (Piece.Requirement requirement in recipe.m_resources)
			{
				// At a station, only requirements whose upgrader flag matches the station's are
				// considered; with no station, upgrader-only requirements are skipped.
				if (station != null && station.m_upgrader != requirement.m_upgraderResource) continue;
				if (station == null && requirement.m_upgraderResource) continue;
				if (requirement.m_resItem == null) continue;

				// The need scales with the batch: an amount of 3 at this quality with
				// craftMultiplier 2 needs 6, met for instance by 2 in the inventory and 4 in
				// drawers.
				int needed = requirement.GetAmount(qualityLevel) * craftMultiplier;
				if (needed <= 0) continue;

				string name = requirement.m_resItem.m_itemData?.m_shared?.m_name;
				if (string.IsNullOrEmpty(name)) continue;

				int inInventory = 0;
				// The inventory is counted inside CraftContext.Without, while drawer stock is
				// counted separately below, and the two are summed.
				CraftContext.Without(() => { inInventory = inventory.CountItems(name); });
				// Drawers are looked up by the shared item name first, then by the prefab object's
				// name when that finds nothing.
				int inDrawers = DrawerNetwork.CraftCount(name);
				if (inDrawers <= 0 && requirement.m_resItem.gameObject != null)
					inDrawers = DrawerNetwork.CraftCount(requirement.m_resItem.gameObject.name);

				if (inInventory + inDrawers >= needed)
				{
					// The full need is reported as the amount, and the loop stops at the first
					// requirement that fits.
					amount = needed;
					extraAmount = requirement.m_extraAmountOnlyOneIngredient;
					__result = requirement.m_resItem.m_itemData;
					break;
				}
			}
		}
	}

	[HarmonyPatch(typeof(Player), "HaveRequirementItems")]
	internal static class Player_HaveRequirementItems_Patch
	{
		/// <summary>
		/// Enter's result travels in __state to the finalizer. Because a finalizer runs whether or
		/// not the original throws, every Enter is matched by an Exit, and returning __exception
		/// passes any exception on unchanged.
		/// </summary>
		private static void Prefix(Player __instance, out bool __state)
		{
			__state = CraftContext.Enter(__instance);
		}

		private static Exception Finalizer(Exception __exception, bool __state)
		{
			CraftContext.Exit(__state);
			return __exception;
		}
	}

	/// <summary>
	/// Same Enter/Exit bracketing, for the piece overload of HaveRequirements.
	/// </summary>
	[HarmonyPatch(typeof(Player), "HaveRequirements", new Type[] { typeof(Piece), typeof(Player.RequirementMode) })]
	internal static class Player_HaveRequirementsPiece_Patch
	{
		private static void Prefix(Player __instance, out bool __state)
		{
			__state = CraftContext.Enter(__instance);
		}

		private static Exception Finalizer(Exception __exception, bool __state)
		{
			CraftContext.Exit(__state);
			return __exception;
		}
	}

	/// <summary>
	/// Same bracketing, for the recipe overload of HaveRequirements.
	/// </summary>
	[HarmonyPatch(typeof(Player), "HaveRequirements", new Type[] { typeof(Recipe), typeof(bool), typeof(int), typeof(int) })]
	internal static class Player_HaveRequirementsRecipe_Patch
	{
		private static void Prefix(Player __instance, out bool __state)
		{
			__state = CraftContext.Enter(__instance);
		}

		private static Exception Finalizer(Exception __exception, bool __state)
		{
			CraftContext.Exit(__state);
			return __exception;
		}
	}

	// -----------------------------------------------------------------------------------
	// Manual smelter loading: what the inventory lacks is taken from the drawers. Holding
	// Shift fills the smelter as far as it goes.
	// -----------------------------------------------------------------------------------
	[HarmonyPatch(typeof(Smelter), "OnAddFuel")]
	internal static class Smelter_OnAddFuel_Patch
	{
		/// <summary>
		/// Returning true hands the call to the game's own OnAddFuel. Returning false skips it with
		/// __result set. The game keeps the call when the option is off, the user is not the local
		/// player, the view is invalid or the smelter has no fuel item.
		/// </summary>
		private static bool Prefix(Smelter __instance, Switch sw, Humanoid user, ItemDrop.ItemData item, ref bool __result)
		{
			if (!ModConfig.CraftFromDrawers.Value) return true;

			Player player = user as Player;
			ZNetView netView = __instance.GetComponent<ZNetView>();
			if (player == null || player != Player.m_localPlayer || netView == null || !netView.IsValid()) return true;
			if (__instance.m_fuelItem == null) return true;

			string fuelName = __instance.m_fuelItem.m_itemData.m_shared.m_name;
			if (item != null && item.m_shared.m_name != fuelName)
			{
				user.Message(MessageHud.MessageType.Center, "$msg_wrongitem");
				__result = false;
				return false;
			}

			bool holdingModifier = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
			// Drawers are used only when the inventory has no fuel or Shift is held. A plain click
			// with fuel on hand stays the game's single-item add.
			if (player.GetInventory().HaveItem(fuelName) && !holdingModifier) return true;

			var smelter = Traverse.Create(__instance);
			float fuel = smelter.Method("GetFuel").GetValue<float>();
			// Free space is floored: a maximum of 20 with 17.5 fuel loaded leaves 2.
			int space = Mathf.FloorToInt(__instance.m_maxFuel - fuel);
			if (space <= 0)
			{
				user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
				__result = false;
				return false;
			}

			// Shift asks for all free space, a plain click for one unit, and the request never
			// exceeds space.
			int requested = holdingModifier ? space : 1;
			requested = Mathf.Min(requested, space);
			int fromInventory = 0;
			if (player.GetInventory() != null)
			{
				// The inventory is drawn first and drawers cover the rest. With space 10 and 4 in
				// the inventory, 4 are removed and 6 asked of the drawers; if they give 3, 7 are
				// added.
				fromInventory = Mathf.Min(requested, player.GetInventory().CountItems(fuelName));
				if (fromInventory > 0) player.GetInventory().RemoveItem(fuelName, fromInventory);
			}
			int remaining = requested - fromInventory;
			int fromDrawers = 0;
			if (remaining > 0) fromDrawers = DrawerNetwork.TakeForCraft(fuelName, remaining);
			int added = fromInventory + fromDrawers;
			if (added > 0)
			{
				user.Message(MessageHud.MessageType.Center, "$msg_added " + fuelName + (added > 1 ? " x" + added : ""));
				// The add RPC is invoked once per unit added.
				for (int i = 0; i < added; i++) netView.InvokeRPC("RPC_AddFuel");
				__result = true;
				return false;
			}
			// Nothing could be taken from either source, so the game's own handling runs.
			return true;
		}
	}

	[HarmonyPatch(typeof(Smelter), "OnAddOre")]
	internal static class Smelter_OnAddOre_Patch
	{
		private static bool Prefix(Smelter __instance, Switch sw, Humanoid user, ItemDrop.ItemData item, ref bool __result)
		{
			if (!ModConfig.CraftFromDrawers.Value) return true;

			Player player = user as Player;
			ZNetView netView = __instance.GetComponent<ZNetView>();
			if (player == null || player != Player.m_localPlayer || netView == null || !netView.IsValid()) return true;

			var smelter = Traverse.Create(__instance);
			bool holdingModifier = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

			// Holding an item needs Shift to use drawers. Without an item, a cookable found in the
			// inventory goes to the game unless Shift is held, and otherwise becomes the item to
			// match.
			if (item != null) { if (!holdingModifier) return true; }
			else
			{
				ItemDrop.ItemData cookable = smelter.Method("FindCookableItem", player.GetInventory()).GetValue<ItemDrop.ItemData>();
				if (cookable != null && !holdingModifier) return true;
				item = cookable;
			}

			// The conversion is chosen in order: the one matching the ore already queued, so added
			// ore matches the queue, then the one matching the item, then the scan below.
			int queueSize = smelter.Method("GetQueueSize").GetValue<int>();
			Smelter.ItemConversion conversion = null;
			if (queueSize > 0)
			{
				string queued = smelter.Method("GetQueuedOre").GetValue<string>();
				if (!string.IsNullOrEmpty(queued))
				{
					string cleanQueued = ItemInfo.CleanPrefabName(queued);
					conversion = __instance.m_conversion
						.FirstOrDefault(c => c != null && c.m_from != null && ItemInfo.CleanPrefabName(c.m_from.gameObject.name) == cleanQueued);
				}
			}
			if (conversion == null && item != null)
			{
				string prefabName = ItemInfo.GetPrefabName(item);
				if (!string.IsNullOrEmpty(prefabName))
					conversion = __instance.m_conversion.FirstOrDefault(c => c != null && c.m_from != null && ItemInfo.CleanPrefabName(c.m_from.gameObject.name) == prefabName);
			}
			if (conversion == null)
			{
				// Any recipe whose ore the drawers hold, not just the first configured one.
				foreach (Smelter.ItemConversion c in __instance.m_conversion)
				{
					if (c == null || c.m_from == null) continue;
					string prefabName = ItemInfo.CleanPrefabName(c.m_from.gameObject.name);
					string outputName = c.m_to != null ? ItemInfo.CleanPrefabName(c.m_to.gameObject.name) : string.Empty;
					// Coal-producing conversions whose input is on the wood kiln blacklist are
					// skipped, as are inputs the smelter does not allow.
					if (outputName == "Coal" && ModConfig.IsWoodKilnBlacklisted(prefabName)) continue;
					if (!smelter.Method("IsItemAllowed", prefabName).GetValue<bool>()) continue;
					if (DrawerNetwork.CraftCount(c.m_from.m_itemData.m_shared.m_name) > 0) { conversion = c; break; }
				}
			}
			if (conversion == null || conversion.m_from == null) return true;

			string oreName = ItemInfo.CleanPrefabName(conversion.m_from.gameObject.name);
			string oreItem = conversion.m_from.m_itemData.m_shared.m_name;
			if (!smelter.Method("IsItemAllowed", oreName).GetValue<bool>())
			{
				user.Message(MessageHud.MessageType.Center, "$msg_wontwork");
				__result = false;
				return false;
			}

			// Free ore space is the maximum minus the queued count.
			int space = __instance.m_maxOre - queueSize;
			if (space <= 0)
			{
				user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
				__result = false;
				return false;
			}

			int requested = holdingModifier ? space : 1;
			requested = Mathf.Min(requested, space);
			int fromInventory = 0;
			if (player.GetInventory() != null)
			{
				fromInventory = Mathf.Min(requested, player.GetInventory().CountItems(oreItem));
				if (fromInventory > 0) player.GetInventory().RemoveItem(oreItem, fromInventory);
			}
			int remaining = requested - fromInventory;
			int fromDrawers = 0;
			if (remaining > 0) fromDrawers = DrawerNetwork.TakeForCraft(oreItem, remaining);
			int added = fromInventory + fromDrawers;
			if (added > 0)
			{
				user.Message(MessageHud.MessageType.Center, "$msg_added " + oreItem + (added > 1 ? " x" + added : ""));
				// One add RPC per unit carries the ore prefab name. The added-ore time is then
				// stamped, and the add animation is started when it has a duration.
				for (int i = 0; i < added; i++) netView.InvokeRPC("RPC_AddOre", oreName, false);
				smelter.Field("m_addedOreTime").SetValue(Time.time);
				if (__instance.m_addOreAnimationDuration > 0f) smelter.Method("SetAnimation", true).GetValue();
				__result = true;
				return false;
			}
			return true;
		}
	}

	// -----------------------------------------------------------------------------------
	// Automatic feeding by the smelter's owner: fuel and ore (or kiln wood) are taken from
	// drawers in range, keeping the configured reserve of each.
	// -----------------------------------------------------------------------------------
	[HarmonyPatch(typeof(Smelter), "UpdateSmelter")]
	internal static class Smelter_UpdateSmelter_Patch
	{
		/// <summary>
		/// These wood prefab names count as kiln input even when the conversion's output is not
		/// Coal.
		/// </summary>
		private static readonly string[] WoodInputs = { "Wood", "FineWood", "RoundLog", "YggdrasilWood", "ElderBark", "Ashwood", "Blackwood" };

		/// <summary>
		/// Kiln inputs follow the wood feed switch and wood reserve; everything else follows the
		/// ore switch and ore reserve.
		/// </summary>
		private static bool IsKilnInput(string outputName, string inputName)
		{
			return outputName == "Coal" || Array.IndexOf(WoodInputs, inputName) >= 0;
		}

		/// <summary>
		/// Runs after each UpdateSmelter, but only on the peer that owns the smelter's ZDO, so a
		/// single peer feeds each smelter.
		/// </summary>
		private static void Postfix(Smelter __instance)
		{
			if (!ModConfig.AutoFeedSmelters.Value) return;

			ZNetView netView = __instance.GetComponent<ZNetView>();
			if (netView == null || !netView.IsValid() || !netView.IsOwner()) return;

			Vector3 position = __instance.transform.position;
			float range = ModConfig.AutoFeedRange.Value;
			int reserveWood = ModConfig.AutoFeedReserveWood.Value;
			int reserveOre = ModConfig.AutoFeedReserveOre.Value;
			int reserveCoal = ModConfig.AutoFeedReserveCoal.Value;
			bool stopWhenOutputFull = ModConfig.AutoFeedStopWhenOutputFull.Value;

			var smelter = Traverse.Create(__instance);
			int queueSize = smelter.Method("GetQueueSize").GetValue<int>();
			int maxOre = __instance.m_maxOre;

			// Fuel is topped up only when fuel feeding is on and the smelter takes fuel at all.
			if (ModConfig.AutoFeedCoal.Value && __instance.m_maxFuel > 0 && __instance.m_fuelItem != null)
			{
				float fuel = smelter.Method("GetFuel").GetValue<float>();
				int space = Mathf.FloorToInt(__instance.m_maxFuel - fuel);
				if (space > 0)
				{
					string fuelPrefab = ItemInfo.CleanPrefabName(__instance.m_fuelItem.gameObject.name);
					string fuelName = __instance.m_fuelItem.m_itemData.m_shared.m_name;
					// Up to the free space is taken from drawers within range, subject to the coal
					// reserve, and one fuel RPC is sent per unit taken.
					int taken = DrawerNetwork.TakeWithReserve(fuelName, fuelPrefab, space, reserveCoal, position, range);
					for (int i = 0; i < taken; i++) netView.InvokeRPC("RPC_AddFuel");
				}
			}

			// Ore feeding needs ore capacity and a conversion list; fuel has already been handled
			// above.
			if (maxOre <= 0 || __instance.m_conversion == null) return;

			if (queueSize > 0)
			{
				// Only top up with what is already queued.
				string queued = smelter.Method("GetQueuedOre").GetValue<string>();
				if (string.IsNullOrEmpty(queued)) return;

				string cleanQueued = ItemInfo.CleanPrefabName(queued);
				Smelter.ItemConversion conversion = __instance.m_conversion
					.FirstOrDefault(c => c != null && c.m_from != null && ItemInfo.CleanPrefabName(c.m_from.gameObject.name) == cleanQueued);
				if (conversion == null || conversion.m_from == null) return;

				string outputName = conversion.m_to != null ? ItemInfo.CleanPrefabName(conversion.m_to.gameObject.name) : string.Empty;
				// Feeding stops when the drawer for this output is full, checked before the
				// capacity test.
				if (stopWhenOutputFull && !string.IsNullOrEmpty(outputName) && DrawerNetwork.OutputDrawerIsFull(outputName, position, range)) return;
				if (queueSize >= maxOre) return;

				int space = maxOre - queueSize;
				string oreItem = conversion.m_from.m_itemData.m_shared.m_name;
				bool kilnInput = IsKilnInput(outputName, cleanQueued);
				// A kiln input is skipped when wood feeding is off or the input is blacklisted;
				// other ores are skipped when ore feeding is off.
				if (kilnInput && (!ModConfig.AutoFeedWood.Value || ModConfig.IsWoodKilnBlacklisted(cleanQueued))) return;
				if (!kilnInput && !ModConfig.AutoFeedOre.Value) return;

				int reserve = kilnInput ? reserveWood : reserveOre;
				// Only the queued ore is added, so the queue never mixes inputs while it is
				// non-empty.
				int taken = DrawerNetwork.TakeWithReserve(oreItem, cleanQueued, space, reserve, position, range);
				for (int i = 0; i < taken; i++) netView.InvokeRPC("RPC_AddOre", cleanQueued, false);
			}
			else
			{
				// Empty smelter: start on the first recipe the drawers can supply.
				foreach (Smelter.ItemConversion conversion in __instance.m_conversion)
				{
					if (conversion == null || conversion.m_from == null) continue;

					string orePrefab = ItemInfo.CleanPrefabName(conversion.m_from.gameObject.name);
					string oreItem = conversion.m_from.m_itemData.m_shared.m_name;
					string outputName = conversion.m_to != null ? ItemInfo.CleanPrefabName(conversion.m_to.gameObject.name) : string.Empty;
					bool kilnInput = IsKilnInput(outputName, orePrefab);
					if (kilnInput && (!ModConfig.AutoFeedWood.Value || ModConfig.IsWoodKilnBlacklisted(orePrefab))) continue;
					if (!kilnInput && !ModConfig.AutoFeedOre.Value) continue;

					int reserve = kilnInput ? reserveWood : reserveOre;
					// Availability is checked after reserve, so a recipe whose drawers hold only
					// the reserve is passed over.
					int available = DrawerNetwork.AvailableWithReserve(oreItem, orePrefab, reserve, position, range);
					if (available <= 0) continue;
					if (stopWhenOutputFull && !string.IsNullOrEmpty(outputName) && DrawerNetwork.OutputDrawerIsFull(outputName, position, range)) continue;

					// Capped at the ore capacity: with maxOre 10 and 25 available, 10 are
					// requested.
					int amount = Mathf.Min(maxOre, available);
					int taken = DrawerNetwork.TakeWithReserve(oreItem, orePrefab, amount, reserve, position, range);
					if (taken > 0)
					{
						for (int i = 0; i < taken; i++) netView.InvokeRPC("RPC_AddOre", orePrefab, false);
						// After the first conversion that yields any ore, the loop stops, so one
						// pass starts the smelter on a single input.
						break;
					}
				}
			}
		}
	}

	// A drawer or ledger is removed by its owner; take ownership when the current owner
	// has no copy of the mod.
	[HarmonyPatch(typeof(WearNTear), "Remove")]
	internal static class WearNTear_Remove_Patch
	{
		/// <summary>
		/// Only drawers and ledgers are handled, and only when this peer is not already the owner.
		/// Ownership is claimed when there is no owner or the owner's peer lacks the mod.
		/// </summary>
		private static void Prefix(WearNTear __instance)
		{
			if (__instance.GetComponent<Drawer>() == null && __instance.GetComponent<Ledger>() == null) return;

			ZNetView netView = __instance.GetComponent<ZNetView>();
			if (netView == null || !netView.IsValid() || netView.IsOwner()) return;

			long owner = netView.GetZDO().GetOwner();
			if (owner == 0L || !ModNetwork.HasMod(owner)) netView.ClaimOwnership();
		}
	}

	// While the ledger search field has focus, game buttons and keys are swallowed.
	[HarmonyPatch]
	internal static class ZInput_Buttons_Patch
	{
		/// <summary>
		/// Patches the string-argument button queries of ZInput.
		/// </summary>
		private static IEnumerable<MethodBase> TargetMethods()
		{
			yield return AccessTools.Method(typeof(ZInput), "GetButtonDown", new Type[] { typeof(string) });
			yield return AccessTools.Method(typeof(ZInput), "GetButtonUp", new Type[] { typeof(string) });
			yield return AccessTools.Method(typeof(ZInput), "GetButton", new Type[] { typeof(string) });
		}

		/// <summary>
		/// While the ledger search field has focus, every button query reports false and the
		/// original is skipped, so typing does not trigger game actions.
		/// </summary>
		private static bool Prefix(ref bool __result)
		{
			if (!LedgerPanel.SearchFocused) return true;
			__result = false;
			return false;
		}
	}

	[HarmonyPatch]
	internal static class ZInput_Keys_Patch
	{
		private static IEnumerable<MethodBase> TargetMethods()
		{
			// Patches the KeyCode queries of ZInput that take an extra bool argument.
			yield return AccessTools.Method(typeof(ZInput), "GetKeyDown", new Type[] { typeof(KeyCode), typeof(bool) });
			yield return AccessTools.Method(typeof(ZInput), "GetKeyUp", new Type[] { typeof(KeyCode), typeof(bool) });
			yield return AccessTools.Method(typeof(ZInput), "GetKey", new Type[] { typeof(KeyCode), typeof(bool) });
		}

		private static bool Prefix(KeyCode key, ref bool __result)
		{
			// Escape still gets through so the panel can be closed.
			if (!LedgerPanel.SearchFocused || key == KeyCode.Escape) return true;
			__result = false;
			return false;
		}
	}

	[HarmonyPatch(typeof(ZNetScene), "Awake")]
	internal static class ZNetScene_Awake_Patch
	{
		/// <summary>
		/// Runs after ZNetScene.Awake, handing the scene to DrawerPrefabs.Build.
		/// </summary>
		private static void Postfix(ZNetScene __instance)
		{
			DrawerPrefabs.Build(__instance);
		}
	}
}
