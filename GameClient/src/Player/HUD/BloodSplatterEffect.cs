/*
 * Draws six blood textures as a full-screen overlay on the attached camera, fading them in after a
 * requested delay and back out again. Show arms the delay and rerolls per-patch offsets; Update
 * counts the delay down, raises a shared intensity at showSpeed until it reaches 1.2, then lowers
 * it at hideSpeed to zero. While the effect is active, Update rebuilds the command buffer every
 * frame, which Start attaches to the camera only once.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace GameClient.Player.HUD
{
	internal class BloodSplatterEffect : MonoBehaviour
	{
		float showSpeed = 1;
		float hideSpeed = 0.5f;

        CommandBuffer cb;

        Mesh mesh;
        Material material;

        MaterialPropertyBlock properties;

        int parametersId;
        int textureId;

        Texture[] blood;

        float delay = 0;

        bool show;
        float intensity;

        float[] intensityOffset;

        int[] order;

        void Start()
		{
            cb = new CommandBuffer();

            var m = new Mesh();
            // Six quads, one per submesh: submeshes 0 and 1 cover the lower-left and lower-right
            // quarters of a -1..1 square, and 2 to 5 are smaller strips reaching the top edge.
            m.vertices = new[]{
	            new Vector3(-1, -1), new Vector3(0, -1), new Vector3(1, -1),
                new Vector3(-1,  0), new Vector3(0,  0), new Vector3(1,  0),

                new Vector3(-1, -0.5f), new Vector3(-0.5f, -0.5f), new Vector3(-1, 1), new Vector3(-0.5f, 1),
                new Vector3(-0.9f, 0.5f), new Vector3(-0.1f, 0.5f), new Vector3(-0.9f, 1), new Vector3(-0.1f, 1),
                new Vector3(-0.4f, 0.5f), new Vector3(0.6f, 0.5f), new Vector3(-0.4f, 1), new Vector3(0.6f, 1),
                new Vector3(0.5f, 0), new Vector3(1, 0), new Vector3(0.5f, 1), new Vector3(1, 1),
            };
            mesh = m;

            mesh.subMeshCount = 6;
            mesh.SetTriangles(new int[] { 0, 3, 1, 3, 4, 1 }, 0);
            mesh.SetTriangles(new int[] { 1, 4, 2, 4, 5, 2 }, 1);
            mesh.SetTriangles(new int[] { 6, 8, 7, 8, 9, 7 }, 2);
            mesh.SetTriangles(new int[] { 10, 12, 11, 12, 13, 11 }, 3);
            mesh.SetTriangles(new int[] { 14, 16, 15, 16, 17, 15 }, 4);
            mesh.SetTriangles(new int[] { 18, 20, 19, 20, 21, 19 }, 5);

            material = new Material(Shader.Find("Hidden/Overlay"));

            blood = new Texture[6];
            blood[0] = UnityEngine.Resources.Load<Texture>("Textures/Blood/blood_0");
            blood[1] = UnityEngine.Resources.Load<Texture>("Textures/Blood/blood_1");
            blood[2] = UnityEngine.Resources.Load<Texture>("Textures/Blood/blood_2");
            blood[3] = UnityEngine.Resources.Load<Texture>("Textures/Blood/blood_3");
            blood[4] = UnityEngine.Resources.Load<Texture>("Textures/Blood/blood_4");
            blood[5] = UnityEngine.Resources.Load<Texture>("Textures/Blood/blood_5");

            GetComponent<Camera>().AddCommandBuffer(CameraEvent.BeforeImageEffects, cb);

            properties = new MaterialPropertyBlock();

            parametersId = Shader.PropertyToID("_Paramaters");
            textureId = Shader.PropertyToID("_MainTex");

            order = new[] { 0, 1, 2, 3, 4, 5 };

            intensityOffset = new float[6];
        }

        void Update()
        {
	        // Once the delay runs out, show turns on in the same frame, so the fade-in starts
	        // without waiting a frame.
	        if (delay > 0)
	        {
		        delay -= Time.deltaTime;
		        if (delay > 0)
			        return;
		        show = true;
	        }

            if (show)
            {
                intensity += Time.deltaTime * showSpeed;
                // Overshooting 1 lets patches with offsets reach a higher peak; an offset of 0.3
                // peaks at 1.2 - 0.3 = 0.9.
                if (intensity >= 1.2f)
                    show = false;
            }
            else
            {
                // After fading out, the frame that reached zero already cleared the buffer, so
                // later frames skip the rebuild.
                if (intensity == 0)
                    return;

                intensity -= Time.deltaTime * hideSpeed;
                if (intensity < 0) intensity = 0;
            }

            UpdateCommandBuffer();
        }

        public void Show(float delay)
        {
            if (show)
                return;

	        // A pending delay can only be shortened: pending 0.8 with a new 0.3 becomes 0.3, while
	        // a new 1.0 keeps 0.8.
	        if (this.delay > 0)
	        {
		        if (this.delay > delay)
		        {
			        this.delay = delay;
			        Randomize();
		        }
	        }
	        else
	        {
                this.delay = delay;
                Randomize();
            }
        }

        void Randomize()
        {
	        for (int j = 0; j < 3; j++)
	        {
		        var i1 = ((int) (Random.value * 6)) % 6;
		        var i2 = ((int) (Random.value * 6)) % 6;
		        var t = order[i1];
		        order[i1] = order[i2];
		        order[i2] = t;
	        }

	        // Offsets in 0..0.5 stagger the patches, so they appear and vanish at different times.
	        for (int i = 0; i < 6; ++i)
		        intensityOffset[i] = Random.value * 0.5f;
        }

        private void UpdateCommandBuffer()
        {
            cb.Clear();

            properties.Clear();

            if (intensity > 0)
            {
                for (int i = 0; i < 6; ++i)
                {
                    // Each patch lags the shared intensity by its offset: intensity 0.6 with
                    // offset 0.4 gives 0.2.
                    var localIntensity = Mathf.Clamp01(intensity - intensityOffset[i]);

                    properties.SetVector(parametersId, new Vector4(localIntensity, 0, 0, 0));
                    properties.SetTexture(textureId, blood[i]);

                    // Submesh i is drawn with texture blood[i].
                    cb.DrawMesh(mesh, Matrix4x4.identity, material, i, 0, properties);
                }
            }
        }
	}
}
