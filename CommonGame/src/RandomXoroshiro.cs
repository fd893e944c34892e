/*
 * Runs a two-word xoroshiro128+ generator over an RNGState. Seed fills both words from one ulong,
 * and Next returns the sum of the words and then advances them. The ranged and float helpers
 * reduce that output, and Jump replaces the state with the XOR of states reached while stepping
 * through a fixed table.
 */
using System;

namespace Common.Game {
    // https://en.wikipedia.org/wiki/Xoroshiro128%2B
    // https://stackoverflow.com/questions/44257430/port-of-xorshift128-from-python-to-c-for-test/44259070#44259070
    public static class RandomXoroshiro {
        public static void Seed(ref RNGState state, ulong seed) {
            // seed is passed by ref, so the second call sees it already advanced by the added
            // constant and the two words get different values.
            SetStateNum(ref state.s0, ref seed);
            SetStateNum(ref state.s1, ref seed);
        }

        static void SetStateNum(ref ulong stateVal, ref ulong seed) {
            UInt64 z = (seed += 0x9E3779B97f4A7C15);
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EB;
            stateVal = z ^ (z >> 31);
        }

        static ulong Rotl(ulong x, int k) {
            return (x << k) | (x >> (64 - k));
        }

        public static ulong Next(ref RNGState state) {
            ulong s0 = state.s0;
            ulong s1 = state.s1;
            // The output is the sum of the old words, wrapping on overflow; the state is updated
            // only after the sum is taken.
            ulong result = s0 + s1;

            s1 ^= s0;
            state.s0 = Rotl(s0, 55) ^ s1 ^ (s1 << 14);
            state.s1 = Rotl(s1, 36);
            return result;
        }

        public static int NextInt(ref RNGState state) {
            const ulong Max = 0x7fffffff;
            return (int)(Next(ref state) & Max);
        }

        /// <summary>
        /// maxValue must be positive, since zero makes the modulo throw.
        /// </summary>
        public static int NextInt(ref RNGState state, int maxValue) {
            return (int)Next(ref state, (ulong)maxValue);
        }

        public static ulong Next(ref RNGState state, ulong min, ulong max) {
            // The result runs from min to max - 1, and max must exceed min because equal bounds
            // make the modulo throw.
            return min + (Next(ref state) % (max - min));
        }

        public static ulong Next(ref RNGState state, ulong max) {
            return Next(ref state) % max;
        }

        public static float NextFloat(ref RNGState state) {
            // Dividing as floats gives a value from 0 to 1, with 1 itself reachable through
            // rounding.
            return (float)Next(ref state) / ulong.MaxValue;
        }

        public static void Jump(ref RNGState state) {
            ulong[] JUMP =
            {
                13739361407582206667ul,
                15594563132006766882ul
            };

            ulong s0 = 0;
            ulong s1 = 0;
            // For each set bit of the table, the current state is XORed into the accumulators, and
            // every bit, set or not, then steps the generator once, for 128 steps in all.
            for (int i = 0; i < JUMP.Length; i++) {
                for (int b = 0; b < 64; b++) {
                    if ((JUMP[i] & (1UL << b)) != 0) {
                        s0 ^= state.s0;
                        s1 ^= state.s1;
                    }
                    Next(ref state);
                }
            }

            state.s0 = s0;
            state.s1 = s1;
        }
    }
}
