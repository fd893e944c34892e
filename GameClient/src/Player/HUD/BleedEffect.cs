/*
 * Draws a blood overlay around the screen edges after the camera renders, growing stronger as the
 * local avatar loses health. Update eases the current amount toward a target taken from health,
 * and while burning it first resets the amount from the burn indicator. OnPostRender passes the
 * amount to the Hidden/Blood shader along with the mesh built once in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace GameClient.Player.HUD
{
    public class BleedEffect : MonoBehaviour
    {
        [Range(0.01f, 1)]
        public float bloodThreshold = 0.215f;
        [Range(0, 1)]
        public float bloodRoundness = 0.116f;

        private float targetBloodAmount;
        private float currentBloodAmount;

        private Material material;

        private Mesh mesh;

        private AvatarDescription avatarDescription;

        private void Awake()
        {
            if (material)
                return;

            // Outer corners sit at ±1 and inner ones at ±0.8; the triangles fill only the four
            // bands between them, leaving the centre open.
            var vertices = new Vector3[]
            {
                new Vector3(-1, -1), new Vector3(1, -1),
                new Vector3(-1, 1), new Vector3(1, 1),
                new Vector3(-.8f, -.8f), new Vector3(.8f, -.8f),
                new Vector3(-.8f, .8f), new Vector3(.8f, .8f)
            };

            var triangles = new int[]
            {
                0, 4, 1, 4, 5, 1,
                2, 3, 6, 6, 3, 7,
                0, 2, 4, 4, 2, 6,
                1, 5, 3, 5, 7, 3
            };

            mesh = new Mesh {vertices = vertices, triangles = triangles};

            var shader = Shader.Find("Hidden/Blood");

            material = new Material(shader);
        }

        void Update()
        {
            if (GameMatch.instance.localAvatarID == 0)
            {
                targetBloodAmount = 0;
                return;
            }

            if (avatarDescription == null)
                avatarDescription = GameMatch.instance.GetAvatarManager().LocalAvatarDescription;

            if (avatarDescription.burningState && GameClient.UI.HUD.BurningIndicator.instance != null)
            {
                currentBloodAmount = GameClient.UI.HUD.BurningIndicator.instance.burnAlpha * 1.8f;
            }

            // With hp 30 of 100 this gives 1 - 0.3 = 0.7; the float cast keeps the ratio from
            // integer division.
            targetBloodAmount = Mathf.Clamp01(1 - (float)avatarDescription.health.hp / avatarDescription.health.maxHp);
            var speed = 10f;

            // At 60 fps t is about 0.17, so each frame closes roughly a sixth of the remaining
            // gap.
            currentBloodAmount = Mathf.Lerp(currentBloodAmount, targetBloodAmount, Time.deltaTime * speed);
        }

        void OnPostRender()
        {
            // Packs aspect ratio, inverse threshold (about 4.65 at the default), roundness and
            // amount into one vector for the shader.
            material.SetVector("_Params", new Vector4((float)Screen.width / Screen.height, 1 / bloodThreshold, bloodRoundness, currentBloodAmount));
            material.SetPass(0);
            Graphics.DrawMeshNow(mesh, Matrix4x4.identity);
        }
    }
}
