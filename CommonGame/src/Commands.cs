/*
 * Serializes a window of per-tick client commands into a BitPacker and reads them back, spending
 * as few bits as possible on each one. Pack walks a ring buffer of commands and writes one
 * presence bit per expected tick. It then writes either a short respawn-only record or a full
 * record, where the observe-time delta and the buttons are sent only when they change from the
 * previous full record. Unpack reads the same bit sequence into a plain array starting at slot 0,
 * so both sides must start from the same previous values and agree on count and localTime.
 */
using System;
using Common.Game.Input;
using Common.Game.Physics;
using ES;

namespace Common.Game
{
    public static class Commands
    {
        /// <summary>
        /// Width in bits of the buttons field on the wire; Pack and Unpack both use it, so any
        /// button flag above bit 18 does not survive the round trip.
        /// </summary>
        public const int ButtonBits = 19;

        /// <summary>
        /// One input sample for one tick: timing, view angles, pressed buttons and an optional hit
        /// report.
        /// </summary>
        public struct Command : IComponent
        {
            [DontPack]
            public ulong client;

            [DontPack]
            public bool alive;

            [Size(24)]
            public int time;

            [Size(24)]
            public int observeTime;

            public Buttons buttons;
            public float yaw;
            public float pitch;

            public ulong hitMannequinID;
            public HitBoxType hitBoxType;
        }

        public static void Pack(Command[] commands, int count, int mask, int index, int localTime, BitPacker packer)
        {
            // Starting values of the change-tracking state. Unpack starts from the same 0 buttons
            // and delta 16, so a first full record whose delta is 16 costs a single bit.
            Buttons prevButtons = (Buttons)0;
            int prevObserveTimeDelta = 16;
            for (int p = 0; p < count; p++)
            {
                // Wraps around the ring with mask, which acts as a modulo only for a power-of-two
                // ring size; e.g. mask 31, index 30 and p 3 give slot 1.
                int cmd = (index + p) & mask;
                // Slot p is expected to hold tick localTime - (count - 1) + p, so the last slot is
                // localTime itself; e.g. count 4 and localTime 100 expect ticks 97 to 100. A stale
                // or missing slot costs one zero bit, and Unpack marks it with time 0.
                if (commands[cmd].time != localTime - (count - 1) + p)
                {
                    packer.PackByte(0, 1);
                }
                else
                {
                    packer.PackByte(1, 1);
                    // Dead players, and any window longer than 16, get the short record, which
                    // says only whether Respawn is pressed. This record leaves prevButtons and
                    // prevObserveTimeDelta untouched on both sides.
                    if (!commands[cmd].alive || count > 16)
                    {
                        packer.PackByte(0, 1);
                        if ((commands[cmd].buttons & Buttons.Respawn)!=0)
                        {
                            packer.PackByte(1,1);
                        }
                        else
                        {
                            packer.PackByte(0,1);
                        }
                    }
                    else
                    {
                        packer.PackByte(1,1);
                        // Age of the observed state in ticks, capped at 127 so it fits the 7 bits
                        // written below.
                        int observeTimeDelta = Math.Min(commands[cmd].time - commands[cmd].observeTime, 127);
                        if (observeTimeDelta == prevObserveTimeDelta)
                        {
                            packer.PackByte(0, 1);
                        }
                        else
                        {
                            packer.PackByte(1, 1);
                            packer.PackByte((byte)observeTimeDelta, 7);
                            prevObserveTimeDelta = observeTimeDelta;
                        }
                        packer.PackSingle(commands[cmd].yaw);
                        packer.PackSingle(commands[cmd].pitch);

                        Buttons buttons = commands[cmd].buttons;
                        // Buttons are sent in full only when they differ from the last full
                        // record's; otherwise one zero bit tells Unpack to reuse its previous
                        // value.
                        if (buttons == prevButtons)
                        {
                            packer.PackByte(0, 1);
                        }
                        else
                        {
                            packer.PackByte(1, 1);
                            packer.PackUInt32((uint)buttons, ButtonBits);
                            prevButtons = buttons;
                        }

                        ulong hitMannequinID = commands[cmd].hitMannequinID;
                        // Zero means no hit and costs one bit; a hit sends the full 64-bit id plus
                        // a 2-bit hit box type.
                        if (hitMannequinID == 0)
                        {
                            packer.PackByte(0, 1);
                        }
                        else
                        {
                            packer.PackByte(1, 1);
                            packer.PackUInt64(hitMannequinID, 64);
                            packer.PackByte((byte)(commands[cmd].hitBoxType), 2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of Pack: it must read bits in exactly the same order, and it fills
        /// commands[0..count-1] directly rather than a ring. Time is rebuilt from localTime and the
        /// slot index rather than read from the stream.
        /// </summary>
        public static void Unpack(Command[] commands, int count, int localTime, BitPacker packer)
        {
            Buttons prevButtons = (Buttons)0;
            Buttons buttons;
            int prevObserveTimeDelta = 16;
            for (int p = 0; p < count; p++)
            {
                if (packer.UnpackByte(1) == 0)
                {
                    // Absent tick: time 0 marks the slot as empty, and its other fields keep
                    // whatever they held.
                    commands[p].time = 0;
                    continue;
                }
                commands[p].time = localTime - (count - 1) + p;

                if (packer.UnpackByte(1) == 0)
                {
                    // less info
                    bool fired = (packer.UnpackByte(1) == 1);
                    // Short record: only buttons is rewritten, to Respawn or none; observe time,
                    // angles and hit fields keep their earlier values.
                    commands[p].buttons = fired ? Buttons.Respawn : 0;
                }
                else
                {

                    if (packer.UnpackByte(1) == 0)
                    {
                        // Unchanged-delta bit: reuse the last delta read, or 16 if none has been
                        // read yet in this call.
                        commands[p].observeTime = commands[p].time - prevObserveTimeDelta;
                    }
                    else
                    {
                        prevObserveTimeDelta = packer.UnpackByte(7);
                        commands[p].observeTime = commands[p].time - prevObserveTimeDelta;
                    }
                    commands[p].yaw = packer.UnpackSingle();
                    commands[p].pitch = packer.UnpackSingle();
                    if (packer.UnpackByte(1) == 1)
                    {
                        buttons = (Buttons)packer.UnpackUInt32(ButtonBits);
                        commands[p].buttons = buttons;
                        prevButtons = buttons;
                    }
                    else
                    {
                        commands[p].buttons = prevButtons;
                    }
                    if (packer.UnpackByte(1) == 1)
                    {
                        commands[p].hitMannequinID = packer.UnpackUInt64(64);
                        commands[p].hitBoxType = (HitBoxType)packer.UnpackByte(2);
                    }
                    else
                    {
                        commands[p].hitMannequinID = 0;
                    }
                }
            }
        }
    }
}
