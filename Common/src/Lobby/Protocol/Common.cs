/*
 * Defines the lobby-to-client messages and the framing that carries them. Each message derives
 * from Message and gives its wire id through Kind. Plain fields go through ComponentPacker, while
 * fields marked DontPack are handled in the PackAdditionalData and UnpackAdditionalData overrides,
 * which must read in the same order they write. Utility.Pack and Unpack run those two stages with
 * byte padding between them, PackHeader and UnpackHeader frame a body with a 4-byte header, and
 * Utility.Init, reached through L2C.Init, builds the table that maps a received kind byte to the
 * Unpack method of the matching type.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace Common.Lobby.Protocol
{
    /// <summary>
    /// Utility.Init finds messages by reflecting over the public nested types here. A new message
    /// must therefore be a public nested class deriving from Message, with a public parameterless
    /// constructor and its own Kind value.
    /// </summary>
    public static class L2C
    {
        /// <summary>
        /// Each byte value is what a message's Kind returns, what PackHeader writes as the fourth
        /// header byte and the index into unpackers. Both ends must agree on every number.
        /// </summary>
        public enum MessageKind : byte
        {
            AuthorizationResult = 0,
            RestoreSessionResult = 1,
            Pong = 2,
            LinkResult = 3,
            CheckAccountLink = 4,
            Kick = 5,
            GetItemsResult = 6,
            GetCardsResult = 7,
            GetProfileResult = 8,
            GetProfileLevelResult = 9,

            TransactionResult = 10,
            EquipResult = 11,
            UnequipResult = 12,
            BuyBundleResult = 13,
            SetNameResult = 14,
            PurchaseGoogleResult = 15,

            TakeExtractedContentResult = 16,
            ToBattleResult = 17,
            ToMainMenuResult = 18,
            MatchAward = 19,
            AdditionalMatchAward = 20,
            MatchFinishTable = 21,
            GetServerTimeResult = 22,
            GetGameServersResult = 23,
            RepairPossessionResult = 24,
            CurrentMatchInfoResult = 25,
            GetLeaderboardTopResult = 26,
            GetLeaderboardRelativeResult = 27,
            GetLeaderboardRankByScore = 28,
            GetRandomNamesResult = 29,
            GetMapsResult = 30,

            ActivateQuestResult = 31,
            DeactivateQuestResult = 32,
            QuestReward = 33,
        }

        /// <summary>
        /// Indexed by a received kind byte; each entry builds and fills a message of the type whose
        /// Kind returned that byte. It stays null until Init runs, and any slot whose kind no type
        /// returns holds null.
        /// </summary>
        public static Func<BitPacker, Message>[] unpackers;

        /// <summary>
        /// Must run before any message is packed or unpacked, because it also prepares
        /// ComponentPacker for every message type here. With generateIL false, the packers are
        /// bound to methods in a prebuilt assembly instead.
        /// </summary>
        public static void Init(bool generateIL = true)
        {
            unpackers = Utility.Init(typeof(L2C), generateIL);
        }

        // An item amount entry takes 16 bytes and a message body is limited by its 24-bit size field.
        private static int UnpackItemAmountCount(BitPacker packer)
        {
            // 0xFFFFFF / 16 is 1,048,575, so any count up to that is returned. A negative count
            // also passes, and the callers treat zero or less as an empty list.
            var length = packer.UnpackSInt32(32);
            if (length > 0xFFFFFF / 16)
                throw new FormatException("Item amount count exceeds the maximum message size");
            return length;
        }

        public class GetServerTimeResult : Message
        {
            /// <summary>
            /// Sent by hand as the 64-bit DateTime.ToBinary value, which holds the DateTimeKind
            /// along with the ticks, so FromBinary restores both.
            /// </summary>
            [DontPack]
            public DateTime dateTime;

            public override void PackAdditionalData(BitPacker packer)
            {
                Int64 serializedDate = dateTime.ToBinary();
                packer.PackSInt64(serializedDate, 64);
            }

            public override void UnpackAdditionalData(BitPacker packer)
            {
                Int64 serializedDate = packer.UnpackSInt64(64);
                dateTime = DateTime.FromBinary(serializedDate);
            }

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.GetServerTimeResult;
                }
            }
        }

        public class GetGameServersResult : Message
        {
            /// <summary>
            /// Repeats the Kind byte as a compile-time constant for use where no instance is at
            /// hand.
            /// </summary>
            public const byte Id = (byte)MessageKind.GetGameServersResult;

            [DontPack]
            public ulong[] ips;

            /// <summary>
            /// The count uses 16 bits and each address 48, so at most 65,535 entries fit, and any
            /// bits of an entry above bit 47 are not sent. The ips array must be set before
            /// packing.
            /// </summary>
            public override void PackAdditionalData(BitPacker packer)
            {
                packer.PackUInt32((uint)ips.Length, 16);
                for (int i = 0; i < ips.Length; ++i)
                    packer.PackUInt64(ips[i], 48);
            }

            public override void UnpackAdditionalData(BitPacker packer)
            {
                // Mirrors the packing above: a 16-bit count, then that many 48-bit values, each
                // widened back to a ulong.
                int count = (int)packer.UnpackUInt32(16);
                ips = new ulong[count];
                for (int i = 0; i < count; ++i)
                    ips[i] = packer.UnpackUInt64(48);
            }

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.GetGameServersResult;
                }
            }
        }

        /// <summary>
        /// Adds account details to the result code inherited from TransactionResult. It has no
        /// additional-data overrides, so the base no-op versions apply and these plain fields
        /// travel through the component packing only.
        /// </summary>
        public class AuthorizationResult : TransactionResult
        {
            public bool isNewUser;
            public ulong userId;
            public DateTime singupDate;
            public int sessionNum;
            public long restoreSessionKey;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.AuthorizationResult;
                }
            }
        }

        public class RestoreSessionResult : TransactionResult
        {
            public const byte Id = (byte)MessageKind.RestoreSessionResult;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.RestoreSessionResult;
                }
            }
        }

        public class Pong : Message
        {
            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.Pong;
                }
            }
        }

        public class LinkResult : TransactionResult
        {
            public ulong newUserId;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.LinkResult;
                }
            }
        }

        public class CheckAccountLink : Message
        {
            /// <summary>
            /// Values are bit flags that combine: an account linked to both services reports Google
            /// | Vk, which is 3, and None is 0.
            /// </summary>
            [Flags]
            public enum AccountType
            {
                None = 0,
                Google = 1 << 0,
                Vk = 1 << 1,
            }

            public AccountType accounts;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.CheckAccountLink;
                }
            }
        }

        public class Kick : Message
        {
            public const byte Id = (byte)MessageKind.Kick;

            public enum Reason
            {
                AfkTime = 0,
            }

            public Reason reason;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.Kick;
                }
            }
        }

        public static class Item
        {
        }

        public class GetItemsResult : TransactionResult
        {
            /// <summary>
            /// Filled only when unpacking: UnpackAdditionalData creates a fresh ItemTables and
            /// reads the whole set after the padded field data. The inherited PackAdditionalData
            /// writes nothing.
            /// </summary>
            [DontPack]
            public ItemTables itemTables;

            public override void UnpackAdditionalData(BitPacker packer)
            {
                itemTables = new ItemTables();
                ES.TableSetPacker.UnpackFull(itemTables, packer);
            }

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.GetItemsResult;
                }
            }
        }

        public class GetMapsResult : TransactionResult
        {
            /// <summary>
            /// Handled like itemTables in GetItemsResult: a new MapTables is filled by
            /// TableSetPacker.UnpackFull on receipt.
            /// </summary>
            [DontPack]
            public MapTables mapTables;

            public override void UnpackAdditionalData(BitPacker packer)
            {
                mapTables = new MapTables();
                ES.TableSetPacker.UnpackFull(mapTables, packer);
            }

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.GetMapsResult;
                }
            }
        }

        public class GetCardsResult : TransactionResult
        {
            /// <summary>
            /// Handled like itemTables in GetItemsResult: a new CardTables is filled by
            /// TableSetPacker.UnpackFull on receipt.
            /// </summary>
            [DontPack]
            public CardTables cardTables;

            public override void UnpackAdditionalData(BitPacker packer)
            {
                cardTables = new CardTables();
                ES.TableSetPacker.UnpackFull(cardTables, packer);
            }

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.GetCardsResult;
                }
            }
        }

        public class GetProfileResult : TransactionResult
        {
            [DontPack]
            public UserTables userTables;

            /// <summary>
            /// Writes the full table set, so userTables must be set before packing. Unpacking
            /// always reads into a fresh UserTables, never into an existing one.
            /// </summary>
            public override void PackAdditionalData(BitPacker packer)
            {
                ES.TableSetPacker.PackFull(userTables, packer);
            }

            public override void UnpackAdditionalData(BitPacker packer)
            {
                userTables = new UserTables();
                ES.TableSetPacker.UnpackFull(userTables, packer);
            }

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.GetProfileResult;
                }
            }
        }

        public class GetProfileLevelResult : Message
        {
            public int level;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.GetProfileLevelResult;
                }
            }
        }

        /// <summary>
        /// Base for results that carry a Success, Failure or AuthenticationError code. Subclasses
        /// inherit the result field and override Kind; this class on its own reports kind 10.
        /// </summary>
        public class TransactionResult : Message
        {
            public enum Result
            {
                Success,
                Failure,
                AuthenticationError,
            }

            public Result result;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.TransactionResult;
                }
            }
        }

        public class EquipResult : TransactionResult
        {
            public ulong equippedId;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.EquipResult;
                }
            }
        }

        public class UnequipResult : TransactionResult
        {
            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.UnequipResult;
                }
            }
        }

        /// <summary>
        /// Implemented by BuyBundleResult, TakeExtractedContentResult and QuestReward, so code that
        /// handles granted items can read the list from any of them the same way.
        /// </summary>
        public interface IBuyOperationResult
        {
            ItemAmountType[] ItemAmountType
            {
                get;
                set;
            }
        }
        /// <summary>
        /// Each entry is sent as 64 + 32 + 32 bits, 16 bytes in all, which is the size
        /// UnpackItemAmountCount uses to bound the count.
        /// </summary>
        public struct ItemAmountType
        {
            public UInt64 item;
            public Int32 amount;
            public Int32 type;
        }

        public class SetNameResult : TransactionResult
        {
            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.SetNameResult;
                }
            }
        }

        public class BuyBundleResult : Message, IBuyOperationResult
        {
            public enum Result
            {
                Success,
                Failure,
                /// <summary>
                /// SUCCESS and Ok are aliases, so all three names share the value 0 and compare
                /// equal.
                /// </summary>
                SUCCESS = Success,
                Ok = Success,
            }

            public Result result;

            [DontPack]
            ItemAmountType[] itemAmountType;
            public ItemAmountType[] ItemAmountType { get { return itemAmountType; } set { itemAmountType = value; } }

            

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.BuyBundleResult;
                }
            }
            /// <summary>
            /// Writes a 32-bit count and then each entry in order; a null list is sent as count 0.
            /// Two entries, for example, take 4 + 2 × 16 = 36 bytes.
            /// </summary>
            public override void PackAdditionalData(BitPacker packer)
            {
                var length = itemAmountType != null ? itemAmountType.Length : 0;
                packer.PackSInt32(length, 32);
                for (var i = 0; i < length; i++)
                {
                    packer.PackUInt64(itemAmountType[i].item, 64);
                    packer.PackSInt32(itemAmountType[i].amount, 32);
                    packer.PackSInt32(itemAmountType[i].type, 32);
                }
            }

            public override void UnpackAdditionalData(BitPacker packer)
            {
                // UnpackItemAmountCount throws FormatException when a count is above the size
                // bound, before any array is allocated.
                var length = UnpackItemAmountCount(packer);

                // A zero or negative count yields an empty array, so after unpacking
                // ItemAmountType is never null.
                if (length <= 0)
                {
                    itemAmountType = new ItemAmountType[0];
                    return;
                }

                itemAmountType = new ItemAmountType[length];
                for (var i = 0; i < length; i++)
                {
                    itemAmountType[i].item = packer.UnpackUInt64(64);
                    itemAmountType[i].amount = packer.UnpackSInt32(32);
                    itemAmountType[i].type = packer.UnpackSInt32(32);
                }
            }
        }

        public class TakeExtractedContentResult : Message, IBuyOperationResult
        {
            public enum Result
            {
                Success,
                Failure,
            }

            public Result result;

            [DontPack]
            ItemAmountType[] itemAmountType;
            public ItemAmountType[] ItemAmountType { get { return itemAmountType; } set { itemAmountType = value; } }

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.TakeExtractedContentResult;
                }
            }
            public override void PackAdditionalData(BitPacker packer)
            {
                // Uses the same layout as BuyBundleResult: a 32-bit count, then 16 bytes per
                // entry.
                var length = itemAmountType != null ? itemAmountType.Length : 0;
                packer.PackSInt32(length, 32);
                for (var i = 0; i < length; i++)
                {
                    packer.PackUInt64(itemAmountType[i].item, 64);
                    packer.PackSInt32(itemAmountType[i].amount, 32);
                    packer.PackSInt32(itemAmountType[i].type, 32);
                }
            }

            public override void UnpackAdditionalData(BitPacker packer)
            {
                var length = UnpackItemAmountCount(packer);

                // Returns without assigning, so on a freshly created message the list stays null
                // for a zero or negative count, unlike in BuyBundleResult and QuestReward.
                if(length <= 0) return;

                itemAmountType = new ItemAmountType[length];
                for (var i = 0; i < length; i++)
                {
                    itemAmountType[i].item = packer.UnpackUInt64(64);
                    itemAmountType[i].amount = packer.UnpackSInt32(32);
                    itemAmountType[i].type = packer.UnpackSInt32(32);
                }
            }
        }

        public class PurchaseGoogleResult : Message
        {
            public bool success;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.PurchaseGoogleResult;
                }
            }
        }

        public class RepairPossessionResult : Message
        {
            public bool success;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.RepairPossessionResult;
                }
            }
        }

        public class ToBattleResult : Message
        {
            public const byte Id = (byte)MessageKind.ToBattleResult;

            public enum Result {
                Success,

                UserWithIdNotFound,
                MatchWithIdNotFound,
                AlreadyInMatch,
                AlreadyInMatchRequest,
                WeaponNotEquipped,
                WeaponLeaseExpired,
                CouldNotFindFreeGameServer,
                GameServerResponseFailed,
                Reconnect,
            }

            public Result result;

            public string map;
            public string serverAdress;
            public int serverPort;
            public UInt64 matchId;
            public UInt64 sessionKey;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.ToBattleResult;
                }
            }
        }

        public class ToMainMenuResult : Message
        {
            [DontPack]
            public ES.Table<PossessionHealth> possesionHealth;

            [DontPack]
            public ES.Table<Possession> possesion;

            public bool success;

            /// <summary>
            /// Each table is preceded by a one-bit presence flag: 1 followed by the full table, or
            /// 0 alone. A null table therefore costs a single bit.
            /// </summary>
            public override void PackAdditionalData(BitPacker packer)
            {
                if (possesionHealth == null)
                    packer.PackByte(0, 1);
                else
                {
                    packer.PackByte(1, 1);
                    ES.TablePacker.PackFull(possesionHealth, packer);
                }

                if (possesion == null)
                    packer.PackByte(0, 1);
                else
                {
                    packer.PackByte(1, 1);
                    ES.TablePacker.PackFull(possesion, packer);
                }
            }

            public override void UnpackAdditionalData(BitPacker packer)
            {
                // Both tables are always created, so after unpacking neither field is null, and a
                // table whose flag was 0 stays empty.
                possesionHealth = new ES.Table<PossessionHealth>();
                possesion = new ES.Table<Possession>();
                // The flags are read in the same order they are written: health first, then
                // possessions.
                if(packer.UnpackByte(1) == 1)
                    ES.TablePacker.UnpackFull(possesionHealth, packer);

                if(packer.UnpackByte(1) == 1)
                    ES.TablePacker.UnpackFull(possesion, packer);
            }

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.ToMainMenuResult;
                }
            }
        }

        public struct MatchAwardInfo
        {
            public UInt64 bundle;
            public Single amount;
        }

        public class MatchAward : Message
        {
            public const byte Id = (byte)MessageKind.MatchAward;

            public ulong matchId;

            [DontPack]
            public MatchAwardInfo[] receivedAwards;

            public ulong extractor;

            /// <summary>
            /// The count uses 16 bits, up to 65,535. Each award follows as a 64-bit bundle id and a
            /// 32-bit float, so receivedAwards must be set before packing.
            /// </summary>
            public override void PackAdditionalData(BitPacker packer)
            {
                packer.PackUInt32((UInt32)receivedAwards.Length, 16);
                foreach (var received in receivedAwards)
                {
                    packer.PackUInt64(received.bundle, 64);
                    packer.PackSingle(received.amount);
                }
            }

            public override void UnpackAdditionalData(BitPacker packer)
            {
                // Sizes the array from the 16-bit count, so an empty award list unpacks to an
                // empty array, not null.
                var length = packer.UnpackUInt32(16);
                receivedAwards = new MatchAwardInfo[length];
                for(int i = 0; i < length; ++i)
                {
                    var bundle = packer.UnpackUInt64(64);
                    var amount = packer.UnpackSingle();
                    receivedAwards[i] = new MatchAwardInfo { bundle = bundle, amount = amount };
                }
            }

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.MatchAward;
                }
            }
        }

        public class AdditionalMatchAward : Message
        {
            [DontPack]
            public MatchAwardInfo[] receivedAwards;

            /// <summary>
            /// Same body layout as MatchAward; this message carries only the award list in its
            /// additional data.
            /// </summary>
            public override void PackAdditionalData(BitPacker packer)
            {
                packer.PackUInt32((UInt32)receivedAwards.Length, 16);
                foreach (var received in receivedAwards)
                {
                    packer.PackUInt64(received.bundle, 64);
                    packer.PackSingle(received.amount);
                }
            }

            public override void UnpackAdditionalData(BitPacker packer)
            {
                var length = packer.UnpackUInt32(16);
                receivedAwards = new MatchAwardInfo[length];
                for (int i = 0; i < length; ++i)
                {
                    var bundle = packer.UnpackUInt64(64);
                    var amount = packer.UnpackSingle();
                    receivedAwards[i] = new MatchAwardInfo { bundle = bundle, amount = amount };
                }
            }

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.AdditionalMatchAward;
                }
            }
        }

        public class MatchFinishTable : Message
        {
            public const byte Id = (byte)MessageKind.MatchFinishTable;

            public ulong matchId;

            public bool success;

            [DontPack]
            public ES.Table<MatchFinishUserInfo> matchFinishUserInfo;

            public int score1;

            public int score2;

            public override void PackAdditionalData(BitPacker packer)
            {
                // Writes the whole table after the plain fields, so matchFinishUserInfo must be
                // set before packing; unpacking always reads into a new table.
                ES.TablePacker.PackFull(matchFinishUserInfo, packer);
            }

            public override void UnpackAdditionalData(BitPacker packer)
            {
                matchFinishUserInfo = new ES.Table<MatchFinishUserInfo>();
                ES.TablePacker.UnpackFull(matchFinishUserInfo, packer);
            }

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.MatchFinishTable;
                }
            }
        }

        /// <summary>
        /// Abstract, so Utility.Init skips it when building the unpacker table. The two concrete
        /// subclasses share this body layout and supply only Kind and their own plain fields.
        /// </summary>
        public abstract class GetLeaderboardResult : Message
        {
            [DontPack]
            public UInt64[] ids;

            [DontPack]
            public String[] names;

            [DontPack]
            public int[] scores;

            public override void PackAdditionalData(BitPacker packer)
            {
                // One 8-bit count taken from names comes first, followed by all ids, then all
                // names, then all scores. The three arrays must therefore be the same length and
                // hold at most 255 entries. Three entries, for example, become the byte 3, three
                // 64-bit ids, three strings and three 32-bit scores.
                packer.PackByte((byte)names.Length, 8);
                foreach(var id in ids)
                {
                    packer.PackUInt64(id, 64);
                }
                foreach(var name in names)
                {
                    packer.PackString(name, 512);
                }
                foreach(var score in scores)
                {
                    packer.PackSInt32(score, 32);
                }
            }

            public override void UnpackAdditionalData(BitPacker packer)
            {
                // Reads the three runs in the order they were written, all sized by the single
                // count.
                var length = packer.UnpackByte(8);
                ids = new UInt64[length];
                names = new String[length];
                scores = new int[length];
                for(int i = 0; i < length; ++i)
                {
                    ids[i] = packer.UnpackUInt64(64);
                }
                for (int i = 0; i < length; ++i)
                {
                    names[i] = packer.UnpackString(512);
                }
                for (int i = 0; i < length; ++i)
                {
                    scores[i] = packer.UnpackSInt32(32);
                }
            }
        }

        public class GetLeaderboardTopResult : GetLeaderboardResult
        {
            /// <summary>
            /// Starts at -1 unless the sender sets a rank.
            /// </summary>
            public long rank = -1;
            public int score;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.GetLeaderboardTopResult;
                }
            }
        }

        public class GetLeaderboardRelativeResult : GetLeaderboardResult
        {
            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.GetLeaderboardRelativeResult;
                }
            }
        }

        public class GetLeaderboardRankByScoreResult : TransactionResult
        {
            /// <summary>
            /// Paired with MessageKind.GetLeaderboardRankByScore, the only kind without the Result
            /// suffix.
            /// </summary>
            public long rank;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.GetLeaderboardRankByScore;
                }
            }
        };

        public class GetRandomNamesResult : Message
        {
            [DontPack]
            public string[] names;

            public override void PackAdditionalData(BitPacker packer)
            {
                // The count is a single byte, so at most 255 names are sent, each written with the
                // same 512 setting that unpacking uses.
                packer.PackByte((byte)names.Length, 8);
                foreach(var name in names)
                {
                    packer.PackString(name, 512);
                }
            }

            public override void UnpackAdditionalData(BitPacker packer)
            {
                var length = packer.UnpackByte(8);
                names = new String[length];
                for(int i = 0; i < length; ++i)
                {
                    names[i] = packer.UnpackString(512);
                }
            }

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.GetRandomNamesResult;
                }
            }
        }

        public class CurrentMatchInfoResult : Message
        {
            public UInt64 matchId;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.CurrentMatchInfoResult;
                }
            }
        }

        public class ActivateQuestResult : Message
        {
            public bool success;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.ActivateQuestResult;
                }
            }
        }

        public class DeactivateQuestResult : Message
        {
            public bool success;

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.DeactivateQuestResult;
                }
            }
        }

        public class QuestReward : Message, IBuyOperationResult
        {
            [DontPack]
            ItemAmountType[] itemAmountType;
            public ItemAmountType[] ItemAmountType { get { return itemAmountType; } set { itemAmountType = value; } }

            public override void PackAdditionalData(BitPacker packer)
            {
                // Same layout as BuyBundleResult: a 32-bit count, where null is sent as 0, then 16
                // bytes per entry.
                var length = itemAmountType != null ? itemAmountType.Length : 0;
                packer.PackSInt32(length, 32);
                for (var i = 0; i < length; i++)
                {
                    packer.PackUInt64(itemAmountType[i].item, 64);
                    packer.PackSInt32(itemAmountType[i].amount, 32);
                    packer.PackSInt32(itemAmountType[i].type, 32);
                }
            }

            public override void UnpackAdditionalData(BitPacker packer)
            {
                // As in BuyBundleResult, a count above the size bound throws, and zero or less
                // gives an empty array rather than null.
                var length = UnpackItemAmountCount(packer);

                if (length <= 0)
                {
                    itemAmountType = new ItemAmountType[0];
                    return;
                }

                itemAmountType = new ItemAmountType[length];
                for (var i = 0; i < length; i++)
                {
                    itemAmountType[i].item = packer.UnpackUInt64(64);
                    itemAmountType[i].amount = packer.UnpackSInt32(32);
                    itemAmountType[i].type = packer.UnpackSInt32(32);
                }
            }

            public override byte Kind
            {
                get
                {
                    return (byte)MessageKind.QuestReward;
                }
            }
        }
    }

    /// <summary>
    /// Base for every message. Kind gives the wire id, and the virtual pair carries data outside
    /// the component packing; both default to doing nothing, so messages made only of plain fields
    /// need no override.
    /// </summary>
    public abstract class Message
    {
        public UInt64 messageId;

        public virtual void PackAdditionalData(BitPacker packer)
        {
        }

        public virtual void UnpackAdditionalData(BitPacker packer)
        {
        }

        public abstract byte Kind
        {
            get;
        }
    }

    public static class Utility
    {
        /// <summary>
        /// Writes the plain fields, pads to a byte boundary, then the hand-packed data. At 13 bits
        /// the skip is 8 − 5 = 3, reaching 16. At exactly 16 bits the same expression gives 8, so a
        /// full byte is skipped. Unpack runs the identical step, so both sides stay aligned.
        /// </summary>
        public static void Pack<T>(T msg, BitPacker packer) where T : Message
        {
            ComponentPacker<T>.PackComponentData(msg, packer);
            packer.Skip(8 - packer.BitLength % 8);
            msg.PackAdditionalData(packer);
        }

        /// <summary>
        /// Mirror of Pack: a new instance is filled field by field, padded the same way, then
        /// passed its additional data; T needs a public parameterless constructor.
        /// </summary>
        public static T Unpack<T>(BitPacker packer) where T : Message, new()
        {
            T msg = new T();
            ComponentPacker<T>.UnpackComponentData(msg, packer);
            packer.Skip(8 - packer.BitLength % 8);
            msg.UnpackAdditionalData(packer);
            return msg;
        }

        /// <summary>
        /// Fills four bytes: the size, low byte first, in bytes 0 to 2 and the kind in byte 3. Size
        /// 0x012345 with kind 13 becomes 0x45, 0x23, 0x01, 0x0D. Any size bits above 24 are not
        /// written.
        /// </summary>
        public static void PackHeader(byte messageKind, UInt32 messageSize, byte[] array, int offset)
        {
            array[offset] = (byte)(0xFF & messageSize);
            array[offset + 1] = (byte)((0xFF00 & messageSize) >> 8);
            array[offset + 2] = (byte)((0xFF0000 & messageSize) >> 16);
            array[offset + 3] = (byte)messageKind;
        }

        public static void UnpackHeader(byte[] array, int offset, out byte messageKind, out UInt32 messageSize)
        {
            // Rebuilds the 24-bit size from the first three bytes, low byte first; the caller must
            // supply at least four bytes from offset.
            messageSize = (UInt32)(array[offset] | array[offset + 1] << 8 | array[offset + 2] << 16);
            messageKind = array[offset + 3];
        }

        public static Func<BitPacker, Message>[] Init(Type protocolType, bool generateIL = true)
        {
            // Only public types nested directly in protocolType are found, and only those deriving
            // from Message are kept; the static Item class is therefore left out.
            var types = protocolType.GetNestedTypes(BindingFlags.Public).
                Where(t => t.IsSubclassOf(typeof(Message))).ToArray();

            foreach (var type in types)
            {
                var genericType = typeof(ComponentPacker<>).MakeGenericType(type);
                if (generateIL)
                {
                    // Calls the static Init of the ComponentPacker built for this message type.
                    genericType.GetMethod("Init").Invoke(null, null);
                }
                else
                {
                    // The generated assembly must load by this name and hold a DoCPack and a
                    // DoCUnpack overload for each message type, each taking that type and a
                    // BitPacker.
                    var packMethod = Type.GetType("ILGenerated.ILGenerated, CommonGameGeneratedAssembly").GetMethod("DoCPack", new Type[] { type, typeof(BitPacker) });
                    var packDelegate = Delegate.CreateDelegate(genericType.GetField("packAction").FieldType, packMethod);
                    genericType.GetField("packAction").SetValue(null, packDelegate);

                    var unpackMethod = Type.GetType("ILGenerated.ILGenerated, CommonGameGeneratedAssembly").GetMethod("DoCUnpack", new Type[] { type, typeof(BitPacker) });
                    var unpackDelegate = Delegate.CreateDelegate(genericType.GetField("packAction").FieldType, unpackMethod);
                    genericType.GetField("unpackAction").SetValue(null, unpackDelegate);
                }
            }


            // One slot per message type found; each slot is indexed by the Kind byte rather than
            // by list position.
            Func<BitPacker, Message>[] unpackers = new Func<BitPacker, Message>[types.Length];
            var unpackGeneric = typeof(Utility).GetMethod("Unpack");
            foreach (var type in types)
            {
                // Abstract bases such as GetLeaderboardResult cannot be created and send no kind
                // of their own.
                if (type.IsAbstract)
                    continue;

                // The instance exists only to read Kind, which is an instance property.
                var obj = Activator.CreateInstance(type);

                var kind = (byte)type.GetProperty("Kind").GetValue(obj, null);
                var unpack = unpackGeneric.MakeGenericMethod(type);

                // Binds the static Unpack<type>; its return type derives from Message, so it fits
                // Func<BitPacker, Message>.
                unpackers[kind] = (Func<BitPacker, Message>)Delegate.CreateDelegate(typeof(Func<BitPacker, Message>), unpack);
            }

            return unpackers;
        }
    }
}
