/*
 * Renders one weapon model off-screen into a RawImage. The constructor builds a camera and a
 * render texture sized from the image rect and passes both, with the image, to
 * HorizontalModelViewerRenderer. SetItem then loads the weapon's serialized description, builds
 * the model from its animation prefab plus the skinned mesh of its model prefab, freezes the
 * animator, and centres the mesh. It then applies a camera size and pivot and model transforms
 * read from a binary arsenal-position asset. Show and Hide only toggle the image.
 */
using GameClient.Inventory.Weapons;
using GameClient.Resources;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu
{
    public class HorizontalItems3DViewer
    {
        private HorizontalModelViewerRenderer modelViewer;
        private RawImage image;

        public HorizontalItems3DViewer(RawImage image)
        {
            // The image must be assigned before the renderer is built, because CreateRenderTexture
            // reads its rect. Overrides of these virtual factories run from this constructor.
            this.image = image;
            modelViewer = new HorizontalModelViewerRenderer(CreateCamera(), CreateRenderTexture(), image);
        }

        public GameObject RenderingModel { get { return modelViewer.RenderingModel; } }

        public void SetItem(string name, ResourceType resourceType)
        {

			// Skips all loading when the current model's GameObject name already equals the
			// requested name.
			if (modelViewer.RenderingModel != null && modelViewer.RenderingModel.name == name)
				return;

            TextAsset weaponDescription = UnityEngine.Resources.Load<TextAsset>(
                ResourceUtility.GetPathForResource(WeaponUtility.GetWeaponModelDescriptionName(name), ResourceType.Weapon, ResourceFormat.Description));

            // A missing description logs a fatal entry and returns, leaving any previously
            // rendered model in place.
            if (weaponDescription == null)
            {
                ClientMonitor.logger.Fatal(Common.Debug.LogTag.UI, "failed to load description " + name);
                return;
            }

            WeaponModelDescription weaponModelDescription =
                Common.Utility.DeserializeCustomObject<WeaponModelDescription>(weaponDescription.bytes, WeaponModelDescription.ExtraTypes);

            string animationPrefabPath = ResourceUtility.GetPathForResource(
                weaponModelDescription.firstPersonWeaponAnimationResourceName, ResourceType.Weapon, ResourceFormat.Animation);
            string weaponModelPrefabPath = ResourceUtility.GetPathForResource(
                weaponModelDescription.firstPersonWeaponModelResourceName, ResourceType.Weapon, ResourceFormat.Model);

            GameObject weaponModel = GameObject.Instantiate(
                UnityEngine.Resources.Load<GameObject>(animationPrefabPath));
            GameObject prefabWeaponModel = GameObject.Instantiate(
                UnityEngine.Resources.Load<GameObject>(weaponModelPrefabPath));
            // The skinned mesh from the separate model instance is attached under the animated
            // object's transform, after which the temporary model instance is no longer needed.
            SkinnedMeshTools.AddSkinnedMeshTo(prefabWeaponModel, weaponModel.transform);
            GameObject.Destroy(prefabWeaponModel);

            // The Weapon layer is the only one in the rendering camera's culling mask, so without
            // this the model would not appear in the texture.
            Utility.SetLayerRecursively(weaponModel, LayerMask.NameToLayer("Weapon"));
            WeaponUtility.InitializeWeaponAnimator(weaponModel);

            Animator animator = weaponModel.GetComponent<Animator>();
            // Advances the animator by 10 seconds to settle on a pose, then sets the speed to zero
            // so the pose stays frozen while displayed.
            animator.Update(10);
            animator.speed = 0;

            //Center model according to model mesh
            SkinnedMeshRenderer smr = weaponModel.GetComponentInChildren<SkinnedMeshRenderer>();
            Vector3 localSpaceCenter = weaponModel.transform.TransformPoint(smr.bounds.center);
            // Shifts the object by the computed mesh centre so the visible mesh, rather than the
            // prefab origin, sits near the world origin.
            weaponModel.transform.position = weaponModel.transform.position - localSpaceCenter;

            // The model is handed to the renderer before the pivot is read and the arsenal offsets
            // are applied.
            modelViewer.RenderingModel = weaponModel;

            //Center model according to arsenal preferences
            Transform pivot = modelViewer.GetPivot;

            TextAsset arsenalPositions = UnityEngine.Resources.Load<TextAsset>(
                ResourceUtility.GetPathForResource(WeaponUtility.GetWeaponArsenalPositionFileNameExtension(name), ResourceType.Weapon,
                    ResourceFormat.Description));

            // Without an arsenal-position asset, the model keeps only the mesh-centring offset and
            // the camera keeps its current size.
            if (arsenalPositions == null)
            {
                ClientMonitor.logger.Error(Common.Debug.LogTag.Weapon, "Could not load arsenal position by name " + name + "!");
                return;
            }

            // Expected layout is 15 consecutive little-endian floats (60 bytes): orthographic
            // size, pivot position xyz, pivot rotation xyzw, model local position xyz, model local
            // rotation xyzw. A shorter asset makes BinaryReader throw EndOfStreamException.
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(arsenalPositions.bytes))
            {
                using (System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(memoryStream))
                {
                    modelViewer.renderingCamera.orthographicSize = binaryReader.ReadSingle();

                    Vector3 position;
                    position.x = binaryReader.ReadSingle();
                    position.y = binaryReader.ReadSingle();
                    position.z = binaryReader.ReadSingle();

                    Quaternion rotation;
                    rotation.x = binaryReader.ReadSingle();
                    rotation.y = binaryReader.ReadSingle();
                    rotation.z = binaryReader.ReadSingle();
                    rotation.w = binaryReader.ReadSingle();

                    pivot.localPosition = position;
                    pivot.localRotation = rotation;

                    // The same locals are reused for the second block, which sets the model's
                    // transform relative to its parent instead of the pivot's.
                    position.x = binaryReader.ReadSingle();
                    position.y = binaryReader.ReadSingle();
                    position.z = binaryReader.ReadSingle();

                    rotation.x = binaryReader.ReadSingle();
                    rotation.y = binaryReader.ReadSingle();
                    rotation.z = binaryReader.ReadSingle();
                    rotation.w = binaryReader.ReadSingle();

                    weaponModel.transform.localPosition = position;
                    weaponModel.transform.localRotation = rotation;
                }
            }
        }
            
        public void Hide()
        {
            image.enabled = false;
        }

        public void Show()
        {
            image.enabled = true;
        }

        protected virtual Camera CreateCamera()
        {
            // The camera gets its own new GameObject, created with a Camera component attached.
            Camera renderingCamera = new GameObject("RenderingCamera", new System.Type[] { typeof(Camera) }).GetComponent<Camera>();
            // The mask is built by shifting 1 left by the Weapon layer index, so the camera draws
            // only objects on that layer.
            renderingCamera.cullingMask = 1 << LayerMask.NameToLayer("Weapon");
            renderingCamera.clearFlags = CameraClearFlags.SolidColor;
            renderingCamera.nearClipPlane = 0f;

            return renderingCamera;
        }

        protected virtual RenderTexture CreateRenderTexture()
        {
            ClientMonitor.logger.Log(Common.Debug.LogTag.Weapon,
                "Create render texture: width = " + (int)image.rectTransform.rect.width + ", height = " + (int)image.rectTransform.rect.height);
            // Abs guards against a negative rect size. The third argument requests a 24-bit depth
            // buffer.
            return new RenderTexture(Mathf.Abs((int)image.rectTransform.rect.width), Mathf.Abs((int)image.rectTransform.rect.height), 24);
        }
    }
}
