/*
 * Stores up to four item slots in a networked piece, each slot holding one item name, a data
 * string and a count in the object's ZDO. Player actions in Interact and UseItem check room
 * locally, then Send packs an Add, Remove or Clear request. The owner runs it in Apply, either
 * directly or after claiming ownership, and changes the ZDO through Write. Leftover or withdrawn
 * items travel back to the requester through Reply and Receive, landing in the inventory or
 * dropped as whole stacks. Update redraws the faces when the ZDO revision, the per-slot stack
 * limit or the front version changes, and the owner spills all contents into crates when the piece
 * is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ArcadeDrawers.Visuals;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace ArcadeDrawers;

public class Drawer : MonoBehaviour
{
	/// <summary>
	/// Every drawer that reached the end of Awake with a ZDO is added here and removed in
	/// OnDestroy; drawers that returned early are never added.
	/// </summary>
	internal static readonly List<Drawer> All = new();

	/// <summary>
	/// Both the arcade and velsavik names are registered in Awake to the same handlers, so a peer
	/// calling either name reaches RPC_Change or RPC_Give.
	/// </summary>
	private const string RpcChange = "arcade_drawer_change";
	private const string RpcGive = "arcade_drawer_give";
	private const string LegacyRpcChange = "velsavik_drawer_change";
	private const string LegacyRpcGive = "velsavik_drawer_give";

	private const int MaxSlots = 4;

	/// <summary>
	/// Keys are hashed once per slot index, e.g. slot 2 uses the hash of "arcade_drawer_item2". The
	/// Legacy arrays are read when the primary value is missing, and Write always sets both sets.
	/// </summary>
	private static readonly int[] ItemKeys = Enumerable.Range(0, MaxSlots)
		.Select(i => $"arcade_drawer_item{i}".GetStableHashCode()).ToArray();
	private static readonly int[] CountKeys = Enumerable.Range(0, MaxSlots)
		.Select(i => $"arcade_drawer_count{i}".GetStableHashCode()).ToArray();
	private static readonly int[] DataKeys = Enumerable.Range(0, MaxSlots)
		.Select(i => $"arcade_drawer_data{i}".GetStableHashCode()).ToArray();
	private static readonly int[] LegacyItemKeys = Enumerable.Range(0, MaxSlots)
		.Select(i => $"velsavik_drawer_item{i}".GetStableHashCode()).ToArray();
	private static readonly int[] LegacyCountKeys = Enumerable.Range(0, MaxSlots)
		.Select(i => $"velsavik_drawer_count{i}".GetStableHashCode()).ToArray();
	private static readonly int[] LegacyDataKeys = Enumerable.Range(0, MaxSlots)
		.Select(i => $"velsavik_drawer_data{i}".GetStableHashCode()).ToArray();

	public int m_tier = 1;
	public Vector2 m_cellSize = new(0.8f, 0.8f);
	public float m_scale = 1f;

	// The prefab supplies one transform per visible face.
	public Transform[] m_faces;

	private ZNetView _nview;
	private Piece _piece;
	private DrawerFace[] _faceViews;
	/// <summary>
	/// These values make the first Update differ from the shown state; -1 alone guarantees it,
	/// since StacksPerSlot is at least 1.
	/// </summary>
	private uint _shownRevision = uint.MaxValue;
	private int _shownStacks = -1;
	/// <summary>
	/// Compared against ModConfig.FrontVersion each Update; a mismatch destroys and rebuilds the
	/// face visuals.
	/// </summary>
	private int _frontVersion;

	public int m_layout;

	/// <summary>
	/// m_tier counts from 1; clamping maps 0 or below to the first TierDef and values past the end
	/// to the last.
	/// </summary>
	internal TierDef Tier =>
		TierDef.All[Mathf.Clamp(m_tier - 1, 0, TierDef.All.Length - 1)];

	// ---- Layout ------------------------------------------------------------------------------------------

	internal LayoutDef Layout => LayoutDef.All[Mathf.Clamp(m_layout, 0, LayoutDef.All.Length - 1)];

	internal int Slots => Layout.Slots;

	internal bool IsValid => _nview != null && _nview.IsValid();

	internal string DisplayName => _piece != null ? _piece.m_name : Layout.DisplayName(Tier);

	/// <summary>
	/// The tier's total stack budget is split across slots with integer division and floored at
	/// one; e.g. 10 stacks over 4 slots gives 2 per slot, and 2 stacks over 4 slots gives 1.
	/// </summary>
	internal int StacksPerSlot =>
		Mathf.Max(1, ModConfig.Tier(Tier).Stacks.Value / Slots);

	// ---- lifecycle ---------------------------------------------------------------------------------------

	private void Awake()
	{
		_nview = GetComponent<ZNetView>();
		_piece = GetComponent<Piece>();
		// Without a ZDO the drawer is not listed, registers no RPCs and builds no faces, so Update
		// returns early forever.
		if (_nview == null || _nview.GetZDO() == null)
		{
			return;
		}

		All.Add(this);

		_nview.Register<ZPackage>(RpcChange, RPC_Change);
		_nview.Register<ZPackage>(RpcGive, RPC_Give);
		_nview.Register<ZPackage>(LegacyRpcChange, RPC_Change);
		_nview.Register<ZPackage>(LegacyRpcGive, RPC_Give);

		var wear = GetComponent<WearNTear>();
		if (wear != null)
		{
			wear.m_onDestroyed += OnDestroyed;
		}

		// BuildFaces also records the front version it was built for.
		BuildFaces();
	}

	private void OnDestroy()
	{
		All.Remove(this);
	}

	private void Update()
	{
		if (!IsValid || _faceViews is null)
		{
			return;
		}

		// Resetting _shownRevision after the rebuild forces the redraw below even when the data
		// did not change.
		if (_frontVersion != ModConfig.FrontVersion)
		{
			foreach (var face in _faceViews)
			{
				face?.Destroy();
			}

			BuildFaces();
			_shownRevision = uint.MaxValue;
		}

		var revision = _nview.GetZDO().DataRevision;
		var stacks = StacksPerSlot;
		// Capacity is compared too, because a config change can alter StacksPerSlot without
		// touching the ZDO.
		if (revision == _shownRevision && stacks == _shownStacks)
		{
			return;
		}

		_shownRevision = revision;
		_shownStacks = stacks;

		// A face with no stored item gets capacity 0 instead of a CapacityFor call on a missing
		// drop.
		for (var i = 0; i < _faceViews.Length; i++)
		{
			var drop = ItemInfo.Get(GetItem(i));
			_faceViews[i]?.Show(drop, GetCount(i), drop != null ? CapacityFor(drop) : 0);
		}
	}

	// ---- scaling -----------------------------------------------------------------------------------------

	internal static void Resize(GameObject root, float size)
	{
		var model = root.transform.Find("model");
		if (model != null)
		{
			model.localScale = Vector3.one * size;
		}

		// The snap points are scaled with the crate, or they sink into the widened body.
		foreach (Transform child in root.transform)
		{
			if (child.name != "_snappoint")
			{
				continue;
			}

			// Each snap point keeps only the signs of its x and z, moves to the scaled half-width
			// and half-depth corner, and goes to scaled full height if it was above 0.001 or to 0
			// otherwise; e.g. with size 2 a top point sits at DrawerModel.Height * 2.
			var p = child.localPosition;
			child.localPosition = new Vector3(Mathf.Sign(p.x) * DrawerModel.Width * 0.5f * size,
				p.y > 0.001f ? DrawerModel.Height * size : 0f,
				Mathf.Sign(p.z) * DrawerModel.Depth * 0.5f * size);
		}

		// Zero is nowhere in the clamp range, so the faces are rebuilt for the new size on the next Update.
		var drawer = root.GetComponent<Drawer>();
		if (drawer != null)
		{
			// m_scale is set before the version reset, so the faces rebuilt on the next Update use
			// the new size.
			drawer.m_scale = size;
			drawer._frontVersion = int.MinValue;
		}
	}

	// ---- data access -------------------------------------------------------------------------------------

	internal string GetItem(int slot)
	{
		if (!IsValid || slot < 0 || slot >= Slots)
		{
			return string.Empty;
		}

		// An empty primary value falls back to the Legacy key, and a null from that becomes an
		// empty string.
		var value = _nview.GetZDO().GetString(ItemKeys[slot]);
		return string.IsNullOrEmpty(value) ? (_nview.GetZDO().GetString(LegacyItemKeys[slot]) ?? string.Empty) : value;
	}

	internal string GetData(int slot)
	{
		if (!IsValid || slot < 0 || slot >= Slots)
		{
			return string.Empty;
		}

		var value = _nview.GetZDO().GetString(DataKeys[slot]);
		return string.IsNullOrEmpty(value) ? (_nview.GetZDO().GetString(LegacyDataKeys[slot]) ?? string.Empty) : value;
	}

	internal int GetCount(int slot)
	{
		if (!IsValid || slot < 0 || slot >= Slots)
		{
			return 0;
		}

		// A default of -1 tells an absent key apart from a stored 0, so a count of zero is not
		// overridden by the Legacy value.
		var count = _nview.GetZDO().GetInt(CountKeys[slot], -1);
		return count < 0 ? _nview.GetZDO().GetInt(LegacyCountKeys[slot]) : count;
	}

	internal bool IsFree(int slot)
	{
		return string.IsNullOrEmpty(GetItem(slot));
	}

	/// <summary>
	/// Names are compared after CleanPrefabName, case-insensitively; failing that, two prefabs
	/// match when ItemInfo.SharedName gives both the same non-empty value.
	/// </summary>
	internal bool Holds(int slot, string prefabName, string data)
	{
		if (IsFree(slot) || string.IsNullOrEmpty(prefabName))
		{
			return false;
		}

		// Null data matches any; other data must be the slot's own, so stacks with other data never merge.
		var held = GetItem(slot);
		if (string.IsNullOrEmpty(held) || (data != null && data != GetData(slot)))
		{
			return false;
		}

		var wanted = ItemInfo.CleanPrefabName(prefabName);
		var stored = ItemInfo.CleanPrefabName(held);
		if (string.Equals(stored, wanted, StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}

		var storedFamily = ItemInfo.SharedName(stored);
		var wantedFamily = ItemInfo.SharedName(wanted);
		return !string.IsNullOrEmpty(storedFamily) && !string.IsNullOrEmpty(wantedFamily) &&
		       storedFamily == wantedFamily;
	}

	internal int CapacityFor(ItemDrop drop)
	{
		// E.g. 2 stacks per slot of an item with max stack 50 gives 100.
		return StacksPerSlot * drop.m_itemData.m_shared.m_maxStackSize;
	}

	internal int RoomFor(int slot, string prefabName, string data)
	{
		// An unknown prefab has no room. E.g. a slot holding 70 of a 100 capacity returns 30, and
		// a slot holding a different item returns 0.
		var cleanName = ItemInfo.CleanPrefabName(prefabName);
		var drop = ItemInfo.Get(cleanName);
		if (drop == null)
		{
			return 0;
		}

		// A free slot takes any item at all and adopts it. Used, it holds exactly one thing.
		if (IsFree(slot))
		{
			return CapacityFor(drop);
		}

		return !Holds(slot, cleanName, data) ? 0 : Mathf.Max(0, CapacityFor(drop) - GetCount(slot));
	}

	// ---- public operations -------------------------------------------------------------------------------

	// Asks to put `amount` copies of an item into a slot; the rest is given back, so nothing a player
	// put in can come to harm. Returns how many were taken. Works on the owner directly, sends the RPC
	// otherwise.
	internal int RequestAdd(int slot, string prefabName, string data, int amount, Delivery overflow)
	{
		// Room is checked here and again by the owner in Add, so a stale local view at worst
		// causes a remainder to be sent back, never a slot past capacity.
		var accepted = Mathf.Min(amount, RoomFor(slot, prefabName, data));
		if (accepted > 0)
		{
			Send(Op.Add, slot, prefabName, data ?? string.Empty, accepted, overflow);
		}

		return accepted;
	}

	internal int RequestRemove(int slot, int amount, Delivery delivery)
	{
		// Only what this client sees is requested; the owner removes at most its own current
		// count.
		var wanted = Mathf.Min(amount, GetCount(slot));
		if (wanted > 0)
		{
			// Item and data are sent so the owner can refuse with Holds if the slot changed in
			// between.
			Send(Op.Remove, slot, GetItem(slot), GetData(slot), wanted, delivery);
		}

		return wanted;
	}

	internal void RequestClear(int slot)
	{
		// Nothing is handed back for a clear, so the delivery is Discard.
		Send(Op.Clear, slot, string.Empty, string.Empty, 0, Delivery.Discard);
	}

	private void Send(Op op, int slot, string prefabName, string data, int amount, Delivery delivery)
	{
		// Fields must be written in the order Apply reads them: op, slot, name, data, amount,
		// delivery.
		var pkg = new ZPackage();
		pkg.Write((int)op);
		pkg.Write(slot);
		pkg.Write(prefabName ?? string.Empty);
		pkg.Write(data ?? string.Empty);
		pkg.Write(amount);
		pkg.Write((int)delivery);

		if (!_nview.IsOwner())
		{
			var owner = _nview.GetZDO().GetOwner();
			// The RPC is sent only to an owner that ModNetwork.HasMod reports; any other owner is
			// replaced by this client.
			if (owner != 0 && ModNetwork.HasMod(owner))
			{
				_nview.InvokeRPC(owner, RpcChange, pkg);
				return;
			}

			// Owner is vanilla or has no mod: take over rather than degrade.
			_nview.ClaimOwnership();
		}

		// Parse our own request, so the owner path and the network path share one code path.
		pkg.SetPos(0);
		// SetPos(0) rewinds the package for reading; passing this session's ID makes Reply hand
		// results straight to Receive.
		Apply(ZDOMan.GetSessionID(), pkg);
	}

	// ---- owner side --------------------------------------------------------------------------------------

	private void RPC_Change(long sender, ZPackage pkg)
	{
		Apply(sender, pkg);
	}

	private void Apply(long sender, ZPackage pkg)
	{
		if (!IsValid)
		{
			return;
		}

		var op = (Op)pkg.ReadInt();
		var slot = pkg.ReadInt();
		var prefabName = pkg.ReadString();
		var data = pkg.ReadString();
		var amount = pkg.ReadInt();
		var delivery = (Delivery)pkg.ReadInt();

		if (slot < 0 || slot >= Slots)
		{
			return;
		}

		// A peer receiving the RPC without ownership claims it so its ZDO writes apply.
		if (!_nview.IsOwner())
		{
			_nview.ClaimOwnership();
		}

		switch (op)
		{
			case Op.Add:
			{
				// The shortfall goes back with the requested delivery, e.g. 120 sent with 100 room
				// returns 20.
				var taken = Add(slot, prefabName, data, amount);
				if (taken < amount)
				{
					Reply(sender, prefabName, data, amount - taken, delivery);
				}

				break;
			}
			case Op.Remove:
			{
				// Removal proceeds only if the slot still holds that item with that data; with
				// Discard the removed items are not sent anywhere.
				var taken = Holds(slot, prefabName, data) ? Remove(slot, amount) : 0;
				if (taken > 0 && delivery != Delivery.Discard)
				{
					Reply(sender, prefabName, data, taken, delivery);
				}

				break;
			}
			case Op.Clear:
			{
				// Only a slot whose count is already zero is reset, so a clear request never wipes
				// items still inside.
				if (GetCount(slot) <= 0)
				{
					Write(slot, string.Empty, string.Empty, 0);
				}

				break;
			}
		}
	}

	private int Add(int slot, string prefabName, string data, int amount)
	{
		var cleanName = ItemInfo.CleanPrefabName(prefabName);
		var room = RoomFor(slot, cleanName, data);
		var accepted = Mathf.Min(amount, room);
		if (accepted <= 0)
		{
			return 0;
		}

		// A free slot starts from 0 even if a stale count remains in the ZDO.
		var current = IsFree(slot) ? 0 : GetCount(slot);
		// A free slot takes the request's data; a used slot with empty data keeps it empty.
		var storedData = IsFree(slot) || !string.IsNullOrEmpty(GetData(slot))
			? data ?? string.Empty
			: string.Empty;
		var storedItem = GetItem(slot);
		// An occupied slot keeps its stored name, so adding a family-matched item under another
		// prefab name does not rename it.
		var itemToStore = !string.IsNullOrEmpty(storedItem) ? storedItem : cleanName;
		Write(slot, itemToStore, storedData, current + accepted);
		return accepted;
	}

	private int Remove(int slot, int amount)
	{
		var current = GetCount(slot);
		var taken = Mathf.Min(amount, current);
		if (taken <= 0)
		{
			return 0;
		}

		Write(slot, GetItem(slot), GetData(slot), current - taken);
		return taken;
	}

	private void Write(int slot, string prefabName, string data, int count)
	{
		var zdo = _nview.GetZDO();
		var normalizedName = ItemInfo.CleanPrefabName(prefabName);
		// Clearing the name also clears the data, and the count is floored at 0. Both key sets get
		// the same values so either read path agrees.
		var normalizedData = !string.IsNullOrEmpty(prefabName) ? data ?? string.Empty : string.Empty;
		var normalizedCount = Mathf.Max(0, count);

		zdo.Set(ItemKeys[slot], normalizedName);
		zdo.Set(DataKeys[slot], normalizedData);
		zdo.Set(CountKeys[slot], normalizedCount);
		zdo.Set(LegacyItemKeys[slot], normalizedName);
		zdo.Set(LegacyDataKeys[slot], normalizedData);
		zdo.Set(LegacyCountKeys[slot], normalizedCount);
		DrawerNetwork.Invalidate();
	}

	// ---- delivery ----------------------------------------------------------------------------------------

	private void Reply(long target, string prefabName, string data, int amount, Delivery delivery)
	{
		var pkg = new ZPackage();
		pkg.Write(prefabName);
		pkg.Write(data);
		pkg.Write(amount);
		pkg.Write((int)delivery);

		// When the target is this peer, the package is rewound and handed to Receive directly
		// instead of through an RPC.
		if (target == ZDOMan.GetSessionID())
		{
			pkg.SetPos(0);
			Receive(pkg);
			return;
		}

		_nview.InvokeRPC(target, RpcGive, pkg);
	}

	private void RPC_Give(long sender, ZPackage pkg)
	{
		Receive(pkg);
	}

	private void Receive(ZPackage pkg)
	{
		var item = ItemInfo.Get(pkg.ReadString());
		var data = pkg.ReadString();
		var amount = pkg.ReadInt();
		var delivery = (Delivery)pkg.ReadInt();
		// An unknown item, a non-positive amount or Discard ends delivery here.
		if (item == null || amount <= 0 || delivery == Delivery.Discard)
		{
			return;
		}

		var player = Player.m_localPlayer;
		// With no local player, even inventory deliveries are dropped at the drawer.
		if (delivery == Delivery.DropHere || player == null)
		{
			// In front of the drawer, where it stood, so nothing is lost and nothing is teleported.
			DropStacks(item, data, amount,
				transform.position + transform.forward * (0.4f * m_scale) + Vector3.up * 0.3f);
			return;
		}

		var inventory = player.GetInventory();
		// Only what fits goes into the inventory; e.g. 80 returned with room for 50 gives 50 in
		// the inventory and 30 dropped at the player.
		var room = Mathf.Min(amount, ItemInfo.Room(inventory, item));
		ItemInfo.Give(inventory, item, room, data);

		if (amount > room)
		{
			DropStacks(item, data, amount - room, player.transform.position + Vector3.up);
		}

		var name = item.m_itemData.m_shared.m_name;
		// Inventory delivery shows the added message; any other delivery shows the no-room
		// message. Both report the full amount.
		if (delivery == Delivery.Inventory)
		{
			player.Message(MessageHud.MessageType.TopLeft, "$msg_added " + name, amount,
				item.m_itemData.GetIcon());
		}
		else
		{
			player.Message(MessageHud.MessageType.TopLeft, Loc.T("MsgNoRoomDrawerBack", name), amount,
				item.m_itemData.GetIcon());
		}
	}

	// More than one stack may have come out, so split it back into whole stacks instead of
	// handing a player one 100kg sack.
	private static void DropStacks(ItemDrop drop, string data, int amount, Vector3 position)
	{
		// E.g. 130 with a max of 50 drops 50, 50 and 30, each slightly offset and turned at
		// random.
		var max = drop.m_itemData.m_shared.m_maxStackSize;
		while (amount > 0)
		{
			var chunk = Mathf.Min(amount, max);
			amount -= chunk;
			ItemDrop.DropItem(ItemInfo.NewStack(drop, chunk, data), chunk,
				position + Random.insideUnitSphere * 0.2f,
				Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
		}
	}

	// ---- interaction -------------------------------------------------------------------------------------

	internal string GetHoverText(int slot)
	{
		if (!IsValid)
		{
			return string.Empty;
		}

		var sb = new StringBuilder();
		sb.Append(DisplayName);

		var drop = ItemInfo.Get(GetItem(slot));
		// An empty or unknown slot only shows the empty state and how to store into it.
		if (drop == null)
		{
			sb.Append("\n<color=#a0a0a0>" + Loc.T("HoverEmpty") + "</color>");
			sb.Append("\n" + Loc.T("HoverStoreHotbar"));
			return ItemInfo.Localize(sb.ToString());
		}

		var held = GetCount(slot);
		var capacity = CapacityFor(drop);
		var modifier = KeyName(ModConfig.TakeOneKey.Value);

		// Item, then how full, then what the keys do about it.
		sb.Append($"\n<color=orange>{drop.m_itemData.m_shared.m_name}</color>  {held} / {capacity}");

		if (held > 0)
		{
			sb.Append("\n" + Loc.T("HoverTakeStack"));
			sb.Append("\n" + Loc.T("HoverTakeOne", modifier));
		}

		sb.Append("\n" + Loc.T("HoverStoreAll"));

		if (held <= 0)
		{
			// Empty can adopt a different item; naming the key keeps the free path discoverable.
			sb.Append("\n" + Loc.T("HoverFree", modifier));
		}

		return ItemInfo.Localize(sb.ToString());
	}

	/// <summary>
	///     E takes a stack (the take-one key one item, or frees an empty slot); alt stores all matching items.
	/// </summary>
	internal bool Interact(int slot, Humanoid user, bool hold, bool alt)
	{
		// Hold presses are ignored, and the ward check uses the drawer's position.
		if (hold || !IsValid || user is not Player player || !PrivateArea.CheckAccess(transform.position))
		{
			return false;
		}

		// A free slot has nothing to take; items go into it through UseItem.
		if (IsFree(slot))
		{
			player.Message(MessageHud.MessageType.Center, Loc.T("MsgEmptyChoose"));
			return false;
		}

		if (alt)
		{
			// Every matching stack puts itself away and any excess comes back, so the item cannot be destroyed.
			return StoreFromInventory(slot, player, GetItem(slot), GetData(slot));
		}

		// The take-one key held takes a single item.
		var takeOne = ModConfig.TakeOneKey.Value != KeyCode.None && Input.GetKey(ModConfig.TakeOneKey.Value);

		// A true empty has no contents to pick up.
		if (takeOne && GetCount(slot) <= 0)
		{
			RequestClear(slot);
			player.Message(MessageHud.MessageType.Center, Loc.T("MsgDrawerFreed"));
			return true;
		}

		// -1 stands for one full stack, resolved in Take to the item's max stack size.
		return Take(slot, player, takeOne ? 1 : -1);
	}

	/// <summary>
	///     Using an item while looking at a drawer puts it in, so sorting a heap of one resource into
	///     drawers is select, look, press use; no menu to navigate.
	/// </summary>
	internal bool UseItem(int slot, Humanoid user, ItemDrop.ItemData item)
	{
		if (!IsValid || user is not Player player || item is null || !PrivateArea.CheckAccess(transform.position))
		{
			return false;
		}

		// Returning true consumes the use, so the message is shown instead of other handling.
		if (!ItemInfo.CanStore(item))
		{
			player.Message(MessageHud.MessageType.Center,
				item.m_equipped
					? Loc.T("MsgUnequipFirst")
					: Loc.T("MsgOnlyStackable"));

			return true;
		}

		var prefabName = ItemInfo.GetPrefabName(item);
		var data = ItemInfo.DataKey(item);
		// A free slot accepts the item and adopts it; a used slot must already hold a match.
		if (!IsFree(slot) && !Holds(slot, prefabName, data))
		{
			player.Message(MessageHud.MessageType.Center,
				Loc.T("MsgDrawerHoldsElse"));

			return true;
		}

		StoreFromInventory(slot, player, prefabName, data);
		return true;
	}

	private bool Take(int slot, Player player, int amount)
	{
		var drop = ItemInfo.Get(GetItem(slot));
		if (drop == null)
		{
			return false;
		}

		if (GetCount(slot) <= 0)
		{
			player.Message(MessageHud.MessageType.Center, Loc.T("MsgNoLeft", drop.m_itemData.m_shared.m_name));
			return false;
		}

		// E.g. an item with a max stack of 50 takes up to 50, then is cut to the inventory room.
		if (amount < 0)
		{
			amount = drop.m_itemData.m_shared.m_maxStackSize;
		}

		var inventory = player.GetInventory();
		var room = Mathf.Min(amount, ItemInfo.Room(inventory, drop));
		if (room <= 0)
		{
			player.Message(MessageHud.MessageType.Center, "$inventory_full");
			return false;
		}

		// Items reach the inventory later through Reply and Receive, not here.
		return RequestRemove(slot, room, Delivery.Inventory) > 0;
	}

	internal bool StoreFromInventory(int slot, Player player, string prefabName, string data)
	{
		var cleanName = ItemInfo.CleanPrefabName(prefabName);
		var drop = ItemInfo.Get(cleanName);
		if (drop == null)
		{
			return false;
		}

		var inventory = player.GetInventory();
		var matching = ItemInfo.Matching(inventory, cleanName, data);
		if (matching.Count == 0)
		{
			player.Message(MessageHud.MessageType.Center, Loc.T("MsgNotInInventory", drop.m_itemData.m_shared.m_name));
			return false;
		}

		// How many of these fit, counted up front so total == 0 means there genuinely is nothing left to do.
		var room = RoomFor(slot, cleanName, data);
		if (room <= 0)
		{
			player.Message(MessageHud.MessageType.Center, Loc.T("MsgDrawerFull"));
			return false;
		}

		// Remove locally first (frees the inventory space), then ask the owner; anything it cannot take is
		// handed back, so no rejection path can lose an item.
		var total = 0;
		foreach (var item in matching)
		{
			// E.g. room 60 with inventory stacks of 50 and 30 removes 50, then 10, then stops.
			var chunk = Mathf.Min(room - total, item.m_stack);
			if (chunk <= 0)
			{
				break;
			}

			inventory.RemoveItem(item, chunk);
			total += chunk;
		}

		// Delivery.Return makes anything the owner rejects come back through Receive.
		RequestAdd(slot, cleanName, data, total, Delivery.Return);
		player.Message(MessageHud.MessageType.TopLeft, Loc.T("MsgStored", drop.m_itemData.m_shared.m_name), total,
			drop.m_itemData.GetIcon());

		return true;
	}

	private static string KeyName(KeyCode key)
	{
		// Left and right modifier keys get the same short label; other keys use their enum name.
		return key switch
		{
			KeyCode.LeftControl or KeyCode.RightControl => "Ctrl",
			KeyCode.LeftAlt or KeyCode.RightAlt => "Alt",
			KeyCode.LeftShift or KeyCode.RightShift => "Shift",
			_ => key.ToString()
		};
	}

	// ---- destruction -------------------------------------------------------------------------------------

	private void OnDestroyed()
	{
		// Only the owner spills the contents, so each item is dropped once and not by every peer.
		if (!IsValid || !_nview.IsOwner())
		{
			return;
		}

		// One container for however many stacks, spilled over into another as more are needed.
		var prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("CargoCrate") : null;
		Inventory inventory = null;

		for (var i = 0; i < Slots; i++)
		{
			var drop = ItemInfo.Get(GetItem(i));
			var remaining = GetCount(i);
			var data = GetData(i);
			if (drop == null || remaining <= 0)
			{
				continue;
			}

			var max = drop.m_itemData.m_shared.m_maxStackSize;
			while (remaining > 0)
			{
				var chunk = Mathf.Min(remaining, max);
				remaining -= chunk;
				var stack = ItemInfo.NewStack(drop, chunk, data);

				var at = transform.position + Vector3.up * 0.6f * m_scale + Random.insideUnitSphere * 0.4f;
				// Without the crate prefab every stack is dropped loose.
				if (prefab == null)
				{
					ItemDrop.DropItem(stack, chunk, at, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
					continue;
				}

				// A new crate is spawned only when there is none yet or the current one rejects
				// the stack.
				if (inventory == null || !inventory.AddItem(stack))
				{
					var crate = Instantiate(prefab, at, Random.rotation);
					inventory = crate.GetComponent<Container>()?.GetInventory();

					if (inventory == null || !inventory.AddItem(stack))
					{
						// Even an empty crate will not take it; drop it rather than lose it.
						ItemDrop.DropItem(stack, chunk, at, Quaternion.identity);
					}
				}
			}

			// Each spilled slot is written back as free.
			Write(i, string.Empty, string.Empty, 0);
		}
	}

	private void BuildFaces()
	{
		// With a null graphics device no visuals are built; _faceViews stays null and Update
		// returns early.
		if (m_faces is null || SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
		{
			return;
		}

		_frontVersion = ModConfig.FrontVersion;
		_faceViews = new DrawerFace[m_faces.Length];
		for (var i = 0; i < m_faces.Length; i++)
		{
			if (m_faces[i] != null)
			{
				_faceViews[i] = DrawerFace.Create(m_faces[i], m_cellSize, m_scale);
			}
		}
	}

	/// <summary>
	/// Values travel as ints in packages, so the member order must match on every peer.
	/// </summary>
	private enum Op
	{
		Add,
		Remove,
		Clear
	}
}
