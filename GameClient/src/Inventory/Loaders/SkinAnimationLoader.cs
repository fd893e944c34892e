/*
 * Loads the animated skin rig for the item name synchronously from Resources and parents it at
 * this transform's origin. It removes every CharacterJoint and records each object carrying a
 * Collider, so ragdoll mode can move those objects between two layers. After creation it calls the
 * SkinInstanceCreated hook, applies the current ragdoll state and resets the Animator.
 */
using System.Collections.Generic;
using UnityEngine;
using GameClient.Resources;
using GameClient.Inventory.Items;
using GameClient.Loaders;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Common.Debug;

namespace GameClient.Inventory.Loaders
{
    public class SkinAnimationLoader : ItemLoader
    {
        private const int RagdollLayer = 13;

        private const int AnimationLayer = 12;

        [SerializeField]
        private List<GameObject> rigidBodies = new List<GameObject>();

        [SerializeField]
        private bool ragdollEnabled;
        public bool RagdollEnabled
        {
            get
            {
                return ragdollEnabled;
            }
            set
            {
                if (ragdollEnabled == value)
                {
                    return;
                }

                // Only an actual change re-applies the layers.
                ragdollEnabled = value;
                SetRagdollEnabled();
            }
        }

        public bool applyRootMotion;

        [SerializeField]
        private Animator skinAnimator;
        public Animator Animator
        {
            get
            {
                return skinAnimator;
            }
            protected set
            {
                skinAnimator = value;
            }
        }

        [SerializeField]
        protected GameObject skinInstance;

        protected override void OnDestroy()
        {
            
        }

        protected virtual void SetRagdollEnabled()
        {
            foreach (var body in rigidBodies)
            {
                // Ragdoll mode selects RagdollLayer for every recorded object; otherwise it
                // selects AnimationLayer.
                body.layer = ragdollEnabled ? RagdollLayer : AnimationLayer;
            }
        }

        protected override void ItemNameChanged()
        {
            var skinObject = UnityEngine.Resources.Load(ResourceUtility.GetPathForResource(GetResourceName(), ResourceType.Skin, ResourceFormat.Animation));
            // The previous skin and its collider list are removed before the load result is
            // checked, so a failed load leaves no skin behind.
            if (skinInstance != null)
            {
                Object.Destroy(skinInstance);
                rigidBodies.Clear();
            }

            if (skinObject == null)
            {
                var errorMessage = "Could not instantiate skin animation! File: \"" + GetResourceName();
                ClientMonitor.logger.Fatal(LogTag.INSTANTIATE_CLIENT, errorMessage, 0UL);
                Debug.LogError(errorMessage);
                return;
            }

            skinInstance = Instantiate(skinObject) as GameObject;
            skinInstance.name = "Skin";
            skinInstance.transform.SetParent(transform, false);
            Animator = skinInstance.GetComponent<Animator>();
            // The applyRootMotion field is copied only here, so a later change to it takes effect
            // only when a new skin is loaded.
            Animator.applyRootMotion = applyRootMotion;
            skinInstance.transform.localPosition = Vector3.zero;
            skinInstance.transform.localRotation = Quaternion.identity;
            var joints = Utility.FindObjectsOfType<CharacterJoint>(skinInstance.transform);
            foreach (var joint in joints)
            {
                Destroy(joint);
            }

            // One entry is added per collider, so an object with two colliders is listed twice;
            // setting its layer twice is harmless.
            var colliders = Utility.FindObjectsOfType<Collider>(skinInstance.transform);
            foreach (var collider in colliders)
            {
                rigidBodies.Add(collider.gameObject);
            }

            SkinInstanceCreated();
            SetRagdollEnabled();
            ResetAnimator();
        }

        public bool skipUiMode = true;
        public void ResetAnimator()
        {
            if (Animator != null)
            {
                Animator.enabled = true;
                Animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
                Animator.Rebind();
                // When skipUiMode is on and the controller has a "ui" parameter, it is cleared and
                // a zero-time update applies this at once.
                if (skipUiMode && Utility.ContainsParameter(Animator, "ui"))
                {
                    Animator.SetBool("ui", false);
                    Animator.Update(0.0f);
                }
            }
        }

        /// <summary>
        /// Override point that runs after the skin, Animator and collider list exist but before the
        /// ragdoll layers and animator reset are applied.
        /// </summary>
        protected virtual void SkinInstanceCreated()
        {

        }
    }
}
