using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Common.Game
{
    /// <summary>
    /// Game-server protocol over UDP. A message is its kind byte, its public non-DontPack fields
    /// (ComponentPacker) and then its additional data. Kinds are the MessageKind values named
    /// like the classes.
    /// </summary>
    public static class Protocol
    {
        /// <summary>Hash of every message layout, sent in Hello; set by LoadProtocolVersion.</summary>
        public static uint Version { get; private set; }

        private static readonly Dictionary<Type, KeyValuePair<byte, Action<Packet, BitPacker>>> writers = new Dictionary<Type, KeyValuePair<byte, Action<Packet, BitPacker>>>();

        public abstract class Packet
        {
            public void Pack(BitPacker packer)
            {
                var writer = writers[GetType()];
                packer.PackByte(writer.Key, 8);
                writer.Value(this, packer);
                PackAdditionalData(packer);
            }

            public virtual void PackAdditionalData(BitPacker packer) { }
            public virtual void UnpackAdditionalData(BitPacker packer) { }
        }

        /// <summary>Binds the field packers of every message (from ILGenerated when generateIL is false) and the kind table.</summary>
        public static void Init(bool generateIL = true)
        {
            Bind(typeof(C2GS), typeof(C2GS.MessageKind), C2GS.readers, generateIL);
            Bind(typeof(GS2C), typeof(GS2C.MessageKind), null, generateIL);
        }

        private static IEnumerable<Type> Messages(Type side)
        {
            return side.GetNestedTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(Packet))).OrderBy(t => t.Name, StringComparer.Ordinal);
        }

        private static void Bind(Type side, Type kinds, Func<BitPacker, Packet>[] readers, bool generateIL)
        {
            foreach (var type in Messages(side))
            {
                var packer = typeof(ComponentPacker<>).MakeGenericType(type);
                if (generateIL)
                {
                    packer.GetMethod("Init").Invoke(null, null);
                }
                else
                {
                    foreach (var name in new[] { "Pack", "Unpack" })
                    {
                        var method = Type.GetType("ILGenerated.ILGenerated, CommonGameGeneratedAssembly").GetMethod("DoC" + name, new Type[] { type, typeof(BitPacker) });
                        var field = packer.GetField(name.ToLowerInvariant() + "Action");
                        field.SetValue(null, Delegate.CreateDelegate(field.FieldType, method));
                    }
                }
                byte kind = Convert.ToByte(Enum.Parse(kinds, type.Name));
                var write = (Action<Packet, BitPacker>)Generic("Write", type, typeof(Action<Packet, BitPacker>));
                lock (writers)
                    writers[type] = new KeyValuePair<byte, Action<Packet, BitPacker>>(kind, write);
                if (readers != null)
                    readers[kind] = (Func<BitPacker, Packet>)Generic("Read", type, typeof(Func<BitPacker, Packet>));
            }
        }

        private static Delegate Generic(string name, Type type, Type delegateType)
        {
            return Delegate.CreateDelegate(delegateType, typeof(Protocol).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(type));
        }

        private static void Write<T>(Packet msg, BitPacker packer) where T : Packet
        {
            ComponentPacker<T>.PackComponentData((T)msg, packer);
        }

        private static T Read<T>(BitPacker packer) where T : Packet, new()
        {
            T msg = new T();
            ComponentPacker<T>.UnpackComponentData(msg, packer);
            msg.UnpackAdditionalData(packer);
            return msg;
        }

        /// <summary>Sets Version to an FNV-1a hash of the message names and their field names, kinds and widths.</summary>
        public static void LoadProtocolVersion()
        {
            uint hash = 2166136261;
            foreach (var type in Messages(typeof(C2GS)).Concat(Messages(typeof(GS2C))))
            {
                var layout = type.FullName + string.Concat(FieldColumn.Of(type).Select(c => ";" + c.field.Name + ":" + c.kind + c.bits));
                foreach (char ch in layout)
                    hash = unchecked((hash ^ ch) * 16777619);
            }
            Version = hash;
        }

        /// <summary>Client to game server: [u64 sessionKey][kind][fields].</summary>
        public static class C2GS
        {
            public enum MessageKind : byte { Ping, Hello, Acknowledge, Command, PerfReport }

            internal static readonly Func<BitPacker, Packet>[] readers = new Func<BitPacker, Packet>[256];

            public abstract class Message : Packet { }

            /// <summary>Reads a message from its kind byte on (the session key already read).</summary>
            public static Message Unpack(BitPacker packer)
            {
                return (Message)readers[packer.UnpackByte(8)](packer);
            }

            public class Ping : Message
            {
                public long timestamp;
            }

            public class Hello : Message
            {
                public uint protocolVersion = Version;
            }

            /// <summary>The versions the client holds; the server diffs each stream against them (-1: none).</summary>
            public class Acknowledge : Message
            {
                public int lastStateTime;
                public int profileVersion;
                public int physicsVersion;
                public int itemsVersion;
                public int cardsVersion;
                public int matchResultVersion;
                public int achievementVersion;
            }

            /// <summary>The last length commands of the ring, ending at localTime, coded by Commands.</summary>
            public class Command : Message
            {
                [DontPack] public Commands.Command[] commands;
                [DontPack] public int mask;
                [DontPack] public int index;
                public int localTime;
                public int lastStateTime;
                public int leadTime;
                [Size(6)] public uint lerpTime;
                [Size(6)] public uint length;

                public override void PackAdditionalData(BitPacker packer)
                {
                    Commands.Pack(commands, (int)length, mask, index, localTime, packer);
                }

                public override void UnpackAdditionalData(BitPacker packer)
                {
                    commands = new Commands.Command[length];
                    Commands.Unpack(commands, (int)length, localTime, packer);
                }
            }

            /// <summary>Followed by the Performance.ClientSample records from startTime to endTime.</summary>
            public class PerfReport : Message
            {
                public long pingTime;
                public uint startTime;
                public uint endTime;
            }
        }

        /// <summary>
        /// Game server to client: [u64 sessionKey][kind][header and fields][payload]. The kind is
        /// the PacketType slot of Net.incoming the packet is routed to; a ping reply has key 0.
        /// </summary>
        public static class GS2C
        {
            public enum MessageKind : byte { Ping = 0, MatchDoesNotExist = 1, FullState = 5, PhysicsDesc = 6, Profiles = 7, Items = 8, Cards = 9, MatchState = 10, MatchResult = 11, PendingAchievements = 12, PerfReport = 13 }

            /// <summary>
            /// Table-set messages carry one fragment of [u16 length][RLE0 diff from ackVersion to
            /// tablesVersion] as payload.
            /// </summary>
            public abstract class Message : Packet
            {
                [Size(7)] public int fragment;
                [Size(7)] public int totalFragments;
                public int tablesVersion;
                public int ackVersion;
                public uint packetsSent;
                public uint packetsReceived;
            }

            /// <summary>Reads a whole datagram from bit 0; the packer is left at the payload.</summary>
            public static P Unpack<P>(BitPacker packer) where P : Message, new()
            {
                // session key and kind, which Net has already routed by
                packer.Skip(64 + 8);
                return Read<P>(packer);
            }

            public class Ping : Message
            {
                public long timestamp;
            }

            public class FullState : Message
            {
                public int gameTime;
                public int lateCommandsCount;
                public int profilesVersion;
                public int lastAcceptedCommandTime;
                public bool debugPause;
            }

            public class Profiles : Message { }
            public class PhysicsDesc : Message { }
            public class Items : Message { }
            public class Cards : Message { }
            public class MatchState : Message { }
            public class MatchResult : Message { }
            public class MatchDoesNotExist : Message { }
            public class PendingAchievements : Message { }

            public class PerfReport : Message
            {
                public uint sinceTime;
                public long pingTime;
            }
        }
    }
}
