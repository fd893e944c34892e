using System;
using System.Collections.Generic;
using Common;
using GameClient.Network;

namespace GameClient.UI.MainMenu
{
	/// <summary>
	/// The signed-in player, read from LobbyNet's user tables. Level, experience, currencies and the arsenal group are
	/// the amounts of those items the account owns; the item possessions are built anew on each read.
	/// </summary>
	public class Profile
	{
		public ulong UserId { get; set; }

		public int Level { get { return OwnedAmount(ItemsManager.Instance.LevelId); } }

		public int Experience { get { return OwnedAmount(ItemsManager.Instance.ExperienceId); } }

		public int HardCurrency { get { return OwnedAmount(ItemsManager.Instance.HardCurrencyId); } }

		public int ArsenalGroup { get { return OwnedAmount(ItemsManager.Instance.ArsenalGroupId); } }

		public string PlayerName { get { return LobbyNet.instance.Users.account.GetCopy(UserId).login; } }

		public int FreeNameChangesCount { get { return LobbyNet.instance.Users.account.GetCopy(UserId).freeNameChangesCount; } }

		public Rating Rating { get { return LobbyNet.instance.Users.rating.GetCopy(UserId); } }

		/// <summary>The account's items that go in a slot (leased ones included), ordered by item id.</summary>
		public List<EquipItemPossession> EquipItemPossessions
		{
			get
			{
				var possession = LobbyNet.instance.Users.possession;
				var result = new List<EquipItemPossession>();
				for (int i = 0; i < possession.count; i++)
				{
					var row = possession.data[i];
					if (row.account != UserId)
					{
						continue;
					}
					var info = ItemsManager.Instance.GetItemInfoById(row.item);
					if (info == null || info.Slot == EquipmentSlot.None)
					{
						continue;
					}
					result.Add(info is LeaseEquipItemInfo ? new LeaseEquipItemPossession((LeaseEquipItemInfo)info, possession.ids[i])
						: new EquipItemPossession(info, possession.ids[i], row.amount));
				}
				result.Sort();
				return result;
			}
		}

		public LoadoutInfo[] Loadouts
		{
			get
			{
				var loadout = LobbyNet.instance.Users.loadout;
				var result = new List<LoadoutInfo>();
				var possessions = EquipItemPossessions;
				for (int i = 0; i < loadout.count; i++)
				{
					if (loadout.data[i].account == UserId)
					{
						result.Add(new LoadoutInfo(loadout.ids[i], possessions));
					}
				}
				return result.ToArray();
			}
		}

		/// <summary>The first loadout of the account, null before the profile is loaded.</summary>
		public LoadoutInfo CurrentLoadout
		{
			get
			{
				var loadouts = Loadouts;
				return loadouts.Length > 0 ? loadouts[0] : null;
			}
		}

		/// <summary>The slots of the extractors (chest slots) the account owns.</summary>
		public List<int> ExtractorPossessionsSlots
		{
			get
			{
				var extractor = LobbyNet.instance.Items.extractor;
				var result = new List<int>();
				for (int i = 0; i < extractor.count; i++)
				{
					if (QueryPossessionId(extractor.ids[i]) != 0)
					{
						result.Add(extractor.data[i].slot);
					}
				}
				return result;
			}
		}

		/// <summary>The extractors running for the account.</summary>
		public ActiveExtractor[] QueryExtractorsInfo
		{
			get
			{
				var active = LobbyNet.instance.Users.activeExtractor;
				var result = new List<ActiveExtractor>();
				for (int i = 0; i < active.count; i++)
				{
					if (active.data[i].account == UserId)
					{
						result.Add(active.data[i]);
					}
				}
				return result.ToArray();
			}
		}

		/// <summary>The extractor running in the slot, or null.</summary>
		public ActiveExtractorInfo QueryExtractor(int slot)
		{
			var active = LobbyNet.instance.Users.activeExtractor;
			for (int i = 0; i < active.count; i++)
			{
				if (active.data[i].account == UserId && active.data[i].slot == slot)
				{
					return new ActiveExtractorInfo { Id = active.ids[i], Extractor = active.data[i] };
				}
			}
			return null;
		}

		/// <summary>The account's possession of the item, 0 when it owns none.</summary>
		public ulong QueryPossessionId(ulong item)
		{
			ulong account = UserId;
			return LobbyNet.instance.Users.possession.First(p => p.account == account && p.item == item);
		}

		/// <summary>Equips the possession in its slot of the current loadout.</summary>
		public void RequiestEquip(EquipItemPossession item, Action onComplete, Action onError = null)
		{
			LobbyNet.instance.RequestEquip(item.PossessionId, CurrentLoadout.Id, item.Slot, onComplete, onError);
		}

		public void RequiestUnequip(EquipmentSlot slot, Action onComplete)
		{
			LobbyNet.instance.RequestUnequip(CurrentLoadout.Id, slot, onComplete);
		}

		public int OwnedAmount(ulong item)
		{
			var possession = LobbyNet.instance.Users.possession;
			int amount = 0;
			for (int i = 0; i < possession.count; i++)
			{
				if (possession.data[i].account == UserId && possession.data[i].item == item)
				{
					amount += possession.data[i].amount;
				}
			}
			return amount;
		}
	}

	/// <summary>A loadout of the account: the possession equipped in each slot.</summary>
	public class LoadoutInfo
	{
		public ulong Id { get; private set; }
		public Dictionary<EquipmentSlot, EquipItemPossession> Content { get; private set; }

		public LoadoutInfo(ulong id, List<EquipItemPossession> possessions)
		{
			Id = id;
			Content = new Dictionary<EquipmentSlot, EquipItemPossession>();
			var equipped = LobbyNet.instance.Users.equipped;
			for (int i = 0; i < equipped.count; i++)
			{
				var row = equipped.data[i];
				if (row.loadout == id)
				{
					Content[row.slot] = possessions.Find(p => p.PossessionId == row.possession);
				}
			}
		}

		public bool IsContainsItem(EquipItemPossession item)
		{
			foreach (var possession in Content.Values)
			{
				if (possession != null && possession.PossessionId == item.PossessionId)
				{
					return true;
				}
			}
			return false;
		}
	}
}
