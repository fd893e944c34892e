using UnityEngine;
using GameClient.Player;

namespace GameClient.Managers.Game
{
    /// <summary>
    /// Holds tunable bullet-trail settings, reached through the static instance.
    /// </summary>
    class TracerManager : MonoBehaviour
    {
        public static TracerManager instance;

        void Awake()
        {
            // The last instance to wake replaces any earlier one.
            instance = this;
        }

        /// <summary>
        /// delay before apply effect
        /// </summary>
        public float tracerDelay = 50;

        /// <summary>
        /// tracer line length in meters
        /// </summary>
        public float tracerLength = 1;

        /// <summary>
        /// tracer line speed
        /// </summary>
        public float tracerSpeed = 150;

        /// <summary>
        /// tracer line speed random!
        /// </summary>
        public float tracerSpeedDeviation = 25;
    }
}
