/*
 * Defines the client-to-lobby protocol: MessageKind gives each request its wire number, small
 * enums describe authorization and linking choices, and each nested Message class returns its kind
 * and declares the fields that are packed. Init passes this type to Utility.Init and stores the
 * unpacker array it returns.
 */
namespace Common.Lobby.Protocol
{
	using System;

	public static class C2L
	{
		/// <summary>
		/// Values are implicit, from Authorization = 0 to GetQuestReward = 31, and Kind returns
		/// them as a byte, so inserting or reordering members changes the numbers sent on the wire.
		/// </summary>
		public enum MessageKind : byte
		{
			Authorization,
			RestoreSession,
			Ping,
			Link,
			CheckAccountLink,
			GetItems,
			GetCards,
			GetProfile,
			GetProfileLevel,
			SetName,
			Purchase,
			PurchaseGoogle,
			Equip,
			Unequip,
			EquipWeaponModifier,
			UnequipWeaponModifier,
			TakeExtractedContent,
			ToBattle,
			ToMainMenu,
			GetServerTime,
			GetGameServers,
			RepairPossession,
			MatchFinishInfoRequest,
			CurrentMatchInfoRequest,
			GetLeaderboardTop,
			GetLeaderboardRelative,
			GetLeaderboardRankByScore,
			GetRandomNames,
			GetMaps,
			ActivateQuest,
			DeactivateQuest,
			GetQuestReward,
		}

		/// <summary>
		/// Also numbered by order, Internal = 0 through Bot = 6; Authorization and Link carry it as
		/// a field, so reordering changes the values those fields hold.
		/// </summary>
		public enum AuthorizationType
		{
			Internal,
			GuestSignUp,
			GuestSignIn,
			Vk,
			VkMobile,
			Google,
			Bot,
		}

		public enum LinkType
		{
			Default,
			TakeMine,
			TakeTheirs,
		}

		public enum WarningMessageCategory
		{
		}

		/// <summary>
		/// Set only by Init; null until Init has run.
		/// </summary>
		public static Func<BitPacker, Message>[] unpackers;

		public static void Init(bool generateIL = true)
		{
			unpackers = Utility.Init(typeof(C2L), generateIL);
		}
		public class GetServerTime : Message { public override byte Kind { get { return (byte)MessageKind.GetServerTime; } } }
		public class GetGameServers : Message { public override byte Kind { get { return (byte)MessageKind.GetGameServers; } } }
		public class Authorization : Message { public override byte Kind { get { return (byte)MessageKind.Authorization; } } public AuthorizationType authorizationType; public string id; public string key; }
		public class RestoreSession : Message { public override byte Kind { get { return (byte)MessageKind.RestoreSession; } } public ulong userId; public long restoreSessionKey; }
		public class Ping : Message { public override byte Kind { get { return (byte)MessageKind.Ping; } } }
		/// <summary>
		/// Carries the same credential fields as Authorization plus a LinkType.
		/// </summary>
		public class Link : Message { public override byte Kind { get { return (byte)MessageKind.Link; } } public AuthorizationType authorizationType; public LinkType linkType; public string id; public string key; }
		public class CheckAccountLink : Message { public override byte Kind { get { return (byte)MessageKind.CheckAccountLink; } } public string googleId; public ulong vkId; }
		public class GetItems : Message { public override byte Kind { get { return (byte)MessageKind.GetItems; } } }
		public class GetMaps : Message { public override byte Kind { get { return (byte)MessageKind.GetMaps; } } }
		public class GetCards : Message { public override byte Kind { get { return (byte)MessageKind.GetCards; } } }
		public class GetProfile : Message { public override byte Kind { get { return (byte)MessageKind.GetProfile; } } }
		public class GetProfileLevel : Message { public override byte Kind { get { return (byte)MessageKind.GetProfileLevel; } } public ulong userId; }
		public class Equip : Message { public override byte Kind { get { return (byte)MessageKind.Equip; } } public ulong possession; public ulong loadout; public EquipmentSlot slot; }
		public class Unequip : Message { public override byte Kind { get { return (byte)MessageKind.Unequip; } } public ulong loadout; public EquipmentSlot slot; }
		public class EquipWeaponModifier : Message { public override byte Kind { get { return (byte)MessageKind.EquipWeaponModifier; } } public ulong loadout; public ulong weaponPossession; public ulong modifierPossession; }
		public class UnequipWeaponModifier : Message { public override byte Kind { get { return (byte)MessageKind.UnequipWeaponModifier; } } public ulong loadout; public ulong weaponPossession; public ulong modifierPossession; }
		public class TakeExtractedContent : Message { public override byte Kind { get { return (byte)MessageKind.TakeExtractedContent; } } public ulong extractor; public bool forcibly; }
		public class SetName : Message { public override byte Kind { get { return (byte)MessageKind.SetName; } } [Size(512)] public string name; }
		/// <summary>
		/// amount defaults to 1, so a Purchase built without setting it carries 1 rather than 0.
		/// </summary>
		public class Purchase : Message { public override byte Kind { get { return (byte)MessageKind.Purchase; } } public int amount = 1; public ulong price; }
		public class ToBattle : Message
		{
			public override byte Kind { get { return (byte)MessageKind.ToBattle; } }
			public string map;
			public ulong matchId;
			/// <summary>
			/// The ping arrays are kept out of the default field packing and travel only through
			/// the additional-data overrides below.
			/// </summary>
			[DontPack]
			public ulong[] pingAddr;
			[DontPack]
			public int[] pingMs;

			/// <summary>
			/// Layout: a 16-bit count, then per entry a 48-bit address and a 16-bit time; null
			/// sends count 0. Example: 3 entries take 16 + 3 × 64 = 208 bits. pingMs needs at least
			/// as many entries as pingAddr, and counts and times must fit 16 bits (0 to 65535).
			/// </summary>
			public override void PackAdditionalData(BitPacker packer)
			{
				if (pingAddr == null)
				{
					packer.PackUInt32(0, 16);
				}
				else
				{
					packer.PackUInt32((uint)pingAddr.Length, 16);
					for (int i = 0; i < pingAddr.Length; ++i) {
						packer.PackUInt64(pingAddr[i], 48);
						packer.PackUInt32((uint)pingMs[i], 16);
					}
				}
			}

			public override void UnpackAdditionalData(BitPacker packer)
			{
				// Reads the layout written above; both arrays are always allocated, so a null
				// pingAddr on the sending side arrives as two empty arrays.
				int pingArrLen = (int)packer.UnpackUInt32(16);
				pingAddr = new ulong[pingArrLen];
				pingMs = new int[pingArrLen];
				for (int i = 0; i < pingArrLen; ++i)
				{
					pingAddr[i] = packer.UnpackUInt64(48);
					pingMs[i] = (int)packer.UnpackUInt32(16);
				}
			}
		}
		public class PurchaseGoogle : Message { public override byte Kind { get { return (byte)MessageKind.PurchaseGoogle; } } [Size(16 * 1024)] public string receipt; }
		public class ToMainMenu : Message { public override byte Kind { get { return (byte)MessageKind.ToMainMenu; } } }
		public class RepairPossession : Message { public override byte Kind { get { return (byte)MessageKind.RepairPossession; } } public ulong possession; }
		public class MatchFinishInfoRequest : Message { public override byte Kind { get { return (byte)MessageKind.MatchFinishInfoRequest; } } public ulong matchId; }
		public class CurrentMatchInfoRequest : Message { public override byte Kind { get { return (byte)MessageKind.CurrentMatchInfoRequest; } } }
		public class GetLeaderboardTop : Message { public override byte Kind { get { return (byte)MessageKind.GetLeaderboardTop; } } public ulong league; }
		public class GetLeaderboardRelative : Message { public override byte Kind { get { return (byte)MessageKind.GetLeaderboardRelative; } } }
		public class GetLeaderboardRankByScore : Message { public override byte Kind { get { return (byte)MessageKind.GetLeaderboardRankByScore; } } public ulong league; public int topScore; }
		public class GetRandomNames : Message { public override byte Kind { get { return (byte)MessageKind.GetRandomNames; } } }
		public class ActivateQuest : Message { public override byte Kind { get { return (byte)MessageKind.ActivateQuest; } } public ulong achievementQuest; }
		public class DeactivateQuest : Message { public override byte Kind { get { return (byte)MessageKind.DeactivateQuest; } } public ulong accountAchievementQuest; }
		public class GetQuestReward : Message { public override byte Kind { get { return (byte)MessageKind.GetQuestReward; } } public ulong accountQuest; }
	}
}
