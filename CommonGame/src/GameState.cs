/*
 * Holds the shared constants for pickup reach, marker lifetimes, a 30 Hz tick and timer limits,
 * plus the table objects that make up one game state; the class is partial and its constructor
 * sets nothing, so every table field starts null.
 */
namespace Common.Game
{
    using BEPUphysics;
    using BEPUutilities;
    using BEPUphysics.CollisionShapes.ConvexShapes;
    using ES;
    using Common.Game.Physics;
    using System.Runtime.CompilerServices;
    using System;

    public partial class GameState
    {
        // in game units
        public const float pickupDistanceH = 0.9f;
        public const float pickupDistanceV = 1.8f;

        private const float HitIndicatorDuration = 2.0f;
        private const float DamageMarkerDuration = 3.0f;


        // tick duration constants:
        public const int HZ = 30;
        /// <summary>
        /// With HZ at 30 this is 1000.0f / 30, about 33.33 ms; the float literal keeps the division
        /// from being integer division.
        /// </summary>
        public const float TickDurationMs = 1000.0f / HZ;
        public const float TickDurationSec = 1.0f / HZ;


        // Server/client timer constants:
        public const int TimeBits = 24;
        public const int MaxTime = 8379608;
        /// <summary>
        /// 30 ticks times 300 seconds is 9000, so this is 8379608 - 9000 = 8370608 ticks, five
        /// minutes of ticks below MaxTime.
        /// </summary>
        public const int MaxMatchDurationTicks = MaxTime - (HZ * 300);


        /// <summary>
        /// With ThreadStatic, each thread sees its own array reference, which starts null on every
        /// thread.
        /// </summary>
        [ThreadStatic]
        private static ulong[] bodyStateID;
        [ThreadStatic]
        private static ulong[] moveStateID;
        [ThreadStatic]
        private static ulong[] aimStateID;
        [ThreadStatic]
        private static ulong[] weaponStateID;

        private Action<CardTables> generateCardsActions;

        public GameStateTables tables;
        public PhyDescTables phyDescTables;
        public UserTables profiles;
        public ItemTables items;
        public CardTables cards;

        public MatchStateTables matchState;

        public InputActionTables inputActions;
        // per avatar navmesh-agent state
        public NavAgentTables navTables;

        public AchievementTables pendingAchievements;
        public AchievementTables grantedAchievements;

        public CardTables megaCards;

        /// <summary>
        /// The only field given a value at construction.
        /// </summary>
        public TableComparer comparer = new TableComparer();

        public GameState()
        {
        }
    }
}
