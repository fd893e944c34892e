/*
 * Turns each new flinch entry in the game state into a small random rotation, flinchRotation, that
 * starts at full strength and eases back to flinchRoot over half a second.
 */
using Common.Game;
using UnityEngine;

using ES;

namespace GameClient.Managers.Game
{
    public class FlinchManager : Manager
    {
        //---- Flinch ----
        public float flinchForce;
        private int lastFlinchTime = 0;
        public Quaternion flinchRotation = Quaternion.identity;
        private Quaternion flinchRoot = Quaternion.identity;
        private Quaternion flinchTarget = Quaternion.identity;

        private const float minX = -2f;
        private const float maxX = 0f;
        private const float minY = -2f;
        private const float maxY = 2f;
        private const float minZ = -2f;
        private const float maxZ = 2f;
        private const float flinchSpeed = 2f;

        public FlinchManager(GameMatch gameMatch, QueryExecutor queryExecutor)
            : base(gameMatch)
        {
            name = "FlinchManager";
        }

        public override void FrameUpdate()
        {
            Table<Flinch> table = gameMatch.gamestate.tables.flinch;
            // An entry counts as new only when the table holds exactly one row and its time is
            // later than the last one handled.
            if (table.count == 1 && table.data[0].time > lastFlinchTime)
            {
                // On flinch
                lastFlinchTime = table.data[0].time;
                // Euler angles in degrees: X between -2 and 0, Y and Z between -2 and 2.
                flinchTarget = Quaternion.Euler(Random.Range(minX, maxX), Random.Range(minY, maxY), Random.Range(minZ, maxZ));
                flinchForce = 1f;
            }

            // Force falls by 2 per second and stops at 0, so a flinch fades in 0.5 s; after 0.25 s
            // the force is 0.5 and the rotation is halfway from flinchRoot to the target.
            flinchForce -= Time.deltaTime * flinchSpeed;
            flinchForce = Mathf.Max(0, flinchForce);
            flinchRotation = Quaternion.Slerp(flinchRoot, flinchTarget, flinchForce);
        }
    }
}
