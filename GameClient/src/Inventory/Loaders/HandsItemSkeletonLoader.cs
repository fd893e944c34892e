/*
 * Builds a first-person arms rig. When the item name changes, it loads a skeleton prefab
 * asynchronously, instantiates it under the weapon-sway object of the
 * FirstPersonCameraWithWeaponCamera on this GameObject, and gives it an animator override
 * controller. Awake adds one clip loader and one model loader per ItemAnimationClipType value, and
 * each pair is bound to a bone of the new skeleton. Setting HandsName loads a hands model
 * separately, and CreateHands merges that model's skinned mesh onto the skeleton. The coroutines
 * poll until the prefabs, the camera component and the clips exist, so the item name and hands
 * name can be set in either order. Once every part is present, ResetAnimation shows the current
 * type's model and plays its clip.
 */
using System;
using System.Collections;
using UnityEngine;
using GameClient.Player;
using GameClient.Inventory.Items;
using GameClient.Resources;
using GameClient.Loaders;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Common.Debug;

namespace GameClient.Inventory.Loaders
{
    public class HandsItemSkeletonLoader : ItemLoader
    {
        private string handsName;

        public GameObject ItemRoot { get; protected set; }

        public Animator Animator { get; protected set; }

        public string HandsName
        {
            get
            {
                return handsName;
            }
            set
            {
                // Assigning the same name again is ignored, so the hands model is not reloaded.
                if (handsName == value)
                {
                    return;
                }

                handsName = value;
                HandsNameChanged();
            }
        }

        /// <summary>
        /// Created in InitializeItemAnimator for each new skeleton; SetAnimationClip swaps the clip
        /// in its "Action" slot.
        /// </summary>
        protected AnimatorOverrideController animatorOverrideController;

        protected HandsItemAnimationClipLoader[] animationClipLoaders;

        protected HandsItemModelLoader[] modelLoaders;

        /// <summary>
        /// Starts as the enum value 0 and changes only through SetAnimationClip; it indexes both
        /// loader arrays.
        /// </summary>
        protected ItemAnimationClipType currentClipType;

        /// <summary>
        /// Set by the load callback and cleared once instantiated, so CreateItem's wait loop only
        /// proceeds on a freshly loaded skeleton.
        /// </summary>
        protected GameObject handsSkeletonPrefab;

        /// <summary>
        /// Cleared before each hands load and after each merge, so CreateHands waits for the
        /// current load rather than reusing an old prefab.
        /// </summary>
        protected GameObject handsModelPrefab;

        public bool AnimationsLoaded { get; protected set; }

        private void Awake()
        {
            // Both arrays are indexed by the enum's integer value, which assumes the values run
            // from 0 to count-1. For example, with 3 names, loaders for types 0, 1 and 2 are
            // added.
            var typesCount = Enum.GetNames(typeof(ItemAnimationClipType)).Length;
            animationClipLoaders = new HandsItemAnimationClipLoader[typesCount];
            modelLoaders = new HandsItemModelLoader[typesCount];
            for (uint i = 0; i < typesCount; i++)
            {
                animationClipLoaders[i] = gameObject.AddComponent<HandsItemAnimationClipLoader>();
                animationClipLoaders[i].HandsItemSkeletonLoader = this;
                animationClipLoaders[i].Type = (ItemAnimationClipType)i;
                modelLoaders[i] = gameObject.AddComponent<HandsItemModelLoader>();
                modelLoaders[i].SkeletonLoader = this;
            }

            AnimationsLoaded = false;
        }

        protected override void ItemNameChanged()
        {
            // Cancels any pending CreateItem or CreateHands from the previous name before the new
            // skeleton is requested.
            StopAllCoroutines();
            ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(GetResourceName(), ResourceType.Hands,
                ResourceFormat.Skeleton), (asset) =>
                    {
                        handsSkeletonPrefab = asset as GameObject;
                        // The prefab is null when the load fails or the asset is not a GameObject;
                        // the error is logged and the existing rig is kept.
                        if (handsSkeletonPrefab == null)
                        {
                            var errorMessage = "Could not load item animation! File: \"" + GetResourceName()
                                + "\". Use \"Asset Exporter\" for building valid AssetBundle!";
                            ClientMonitor.logger.Fatal(LogTag.INSTANTIATE_CLIENT, errorMessage, 0UL);
                            return;
                        }

                        StartCoroutine(CreateItem());
                    });
        }

        public HandsItemAnimationClipLoader GetHandsItemAnimationClipLoader(ItemAnimationClipType type)
        {
            return animationClipLoaders[(int)type];
        }

        public HandsItemModelLoader GetHandsItemModelLoader(ItemAnimationClipType type)
        {
            return modelLoaders[(int)type];
        }

        public void ResetAnimation()
        {
            // The flag starts as true, and any missing root, animator, override controller, clip
            // or model instance turns it false and returns early.
            AnimationsLoaded = true;
            if (ItemRoot == null || Animator == null || animatorOverrideController == null)
            {
                AnimationsLoaded = false;
                return;
            }

            foreach (var loader in animationClipLoaders)
            {
                if (loader.ItemAnimationClip == null)
                {
                    AnimationsLoaded = false;
                    return;
                }
            }

            foreach (var loader in modelLoaders)
            {
                if (loader.ItemInstance == null)
                {
                    AnimationsLoaded = false;
                    return;
                }
            }

            // Reaching this point means every check passed, so the current clip type is reapplied
            // to the rig.
            if (AnimationsLoaded)
            {
                SetAnimationClip(currentClipType);
            }
        }

        public void SetAnimationClip(ItemAnimationClipType type)
        {
            // Precondition: the model instances for both the old and the new type must exist;
            // ResetAnimation checks this before calling.
            modelLoaders[(int)currentClipType].ItemInstance.SetActive(false);

            currentClipType = type;
            // "Action" is the clip slot of the Animators/Item controller that each type's clip
            // overrides.
            animatorOverrideController["Action"] = animationClipLoaders[(int)currentClipType].ItemAnimationClip;

            modelLoaders[(int)currentClipType].ItemInstance.SetActive(true);

            // Rebinding makes the animator pick up the newly activated model and the overridden
            // clip.
            Animator.Rebind();
        }

        private FirstPersonCameraWithWeaponCamera GetFirstPersonCameraWithWeaponCameraComponent()
        {
            return GetComponent<FirstPersonCameraWithWeaponCamera>();
        }

        protected void Clear()
        {
            StopAllCoroutines();
            handsSkeletonPrefab = null;
            handsModelPrefab = null;
        }

        protected override void OnDestroy()
        { 
            // Stops pending loads' coroutines and drops the prefabs before the instantiated rig is
            // destroyed.
            Clear();
            if (ItemRoot != null)
            {
                Destroy(ItemRoot);
            }
        }

        private void HandsNameChanged()
        {
            // Nulling the prefab first makes any CreateHands wait until this load's callback
            // stores the new model.
            handsModelPrefab = null;
            ResourceLoader.LoadAsync(ResourceUtility.GetPathForResource(handsName, ResourceType.Hands, ResourceFormat.Model), (asset) =>
                {
                    handsModelPrefab = asset as GameObject;
                    if (handsModelPrefab == null)
                    {
                        var errorMessage = "Could not load hands model! File: \"" + handsName
                            + "\". Use \"Asset Exporter\" for building valid AssetBundle!";
                        ClientMonitor.logger.Fatal(LogTag.INSTANTIATE_CLIENT, errorMessage, 0UL);
                        Debug.LogError(errorMessage);
                        return;
                    }

                    StartCoroutine(CreateHands());
                });
        }

        protected IEnumerator CreateItem()
        {
            // The load callback sets the prefab before starting this coroutine, so the loop
            // normally ends at once.
            while (handsSkeletonPrefab == null)
            {
                yield return new WaitForSeconds(0.03f);
            }

            // The previous root is removed and the model instances and loaders unbound from its
            // bones so they are bound to the new skeleton below.
            if (ItemRoot != null)
            {
                foreach (var loader in modelLoaders)
                {
                    loader.ItemRoot = null;
                    if (loader.ItemInstance != null)
                    {
                        loader.ItemInstance.transform.parent = null;
                    }
                }

                Destroy(ItemRoot);
            }

            // Clearing Animator while rebuilding makes ResetAnimation treat the rig as incomplete
            // until the new animator is fetched.
            Animator = null;
            ItemRoot = Instantiate(handsSkeletonPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            if (ItemRoot == null)
            {
                ClientMonitor.logger.Fatal(LogTag.INSTANTIATE_CLIENT, "Could not instantiate item animation! Use \"Asset Exporter\" for building valid AssetBundle!", 0UL);
                Debug.LogError("Could not instantiate item animation! Use \"Asset Exporter\" for building valid AssetBundle!");
                yield break;
            }

            InitializeItemAnimator(ItemRoot);
            ItemRoot.name = "Item" + ItemName;
            handsSkeletonPrefab = null;
            FirstPersonCameraWithWeaponCamera firstPersonCameraWithWeaponCameraComponent = GetFirstPersonCameraWithWeaponCameraComponent();
            // Waits in 0.03 s steps until the camera component exists on this GameObject, because
            // the rig must be parented to its sway object.
            while (null == firstPersonCameraWithWeaponCameraComponent)
            {
                yield return new WaitForSeconds(0.03f);
                firstPersonCameraWithWeaponCameraComponent = GetFirstPersonCameraWithWeaponCameraComponent();
            }

            ItemRoot.transform.parent = firstPersonCameraWithWeaponCameraComponent.WeaponSwayObject.transform;
            ItemRoot.SetActive(true);
            Animator = ItemRoot.GetComponent<Animator>();
            int typesCount = Enum.GetNames(typeof(ItemAnimationClipType)).Length;
            for (int i = 0; i < typesCount; i++)
            {
                // Only loaders with no root are bound. That covers all of them on the first run,
                // or the ones unbound above on a rebuild. The clip must be present first because
                // its loader supplies RootBoneName.
                if (modelLoaders[i].ItemRoot == null)
                {
                    while (null == animationClipLoaders[i].ItemAnimationClip)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    var rootBoneName = animationClipLoaders[i].RootBoneName;
                    modelLoaders[i].ItemRoot = Utility.FindChildRecursively(ItemRoot.transform, rootBoneName);
                    modelLoaders[i].AssignToRoot();
                }
            }

            // A new skeleton needs the hands merged again. If the hands prefab was already used
            // up, it is reloaded first.
            if (!string.IsNullOrEmpty(HandsName))
            {
                if (null == handsModelPrefab)
                {
                    HandsNameChanged();
                }

                StartCoroutine(CreateHands());
            }

            // This runs right after CreateHands is started, so the hands may not be merged yet;
            // AnimationsLoaded reflects only the clips, models, animator and controller.
            ResetAnimation();
            // Resets the pose relative to the sway object after parenting, so the rig sits at the
            // sway object's origin.
            ItemRoot.transform.localPosition = Vector3.zero;
            ItemRoot.transform.localRotation = Quaternion.identity;
        }

        private void InitializeItemAnimator(GameObject itemObject)
        {
            Animator newAnimator = itemObject.GetComponent<Animator>();
            // Loads the base controller from Resources at "Animators/Item"; the override
            // controller wraps it so per-type clips can replace its "Action" clip.
            var animatorController = UnityEngine.Resources.Load<RuntimeAnimatorController>("Animators/Item");
            animatorOverrideController = new AnimatorOverrideController()
            {
                name = "Override item animation controller",
                runtimeAnimatorController = animatorController,
            };
            newAnimator.runtimeAnimatorController = animatorOverrideController;
            // A zero-time update applies the new controller immediately instead of on the next
            // frame.
            newAnimator.Update(0.0f);
        }

        protected IEnumerator CreateHands()
        {
            // Both the skeleton and the hands prefab must exist, whichever finished loading last.
            while (ItemRoot == null || handsModelPrefab == null)
            {
                yield return new WaitForSeconds(0.03f);
            }

            var temporaryHandsInstance = Instantiate(handsModelPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            if (temporaryHandsInstance == null)
            {
                ClientMonitor.logger.Fatal(LogTag.INSTANTIATE_CLIENT, "Could not instantiate hands model! Use \"Asset Exporter\" for building valid AssetBundle!", 0UL);
                Debug.LogError("Could not instantiate hands model! Use \"Asset Exporter\" for building valid AssetBundle!");
                yield break;
            }

            temporaryHandsInstance.name = "Hands";
            // The hands' skinned mesh is copied onto the skeleton's bones, after which the
            // temporary instance is no longer needed.
            SkinnedMeshTools.AddSkinnedMeshTo(temporaryHandsInstance, ItemRoot.transform);
            Destroy(temporaryHandsInstance);
            // Puts the whole rig, including the merged hands, on the "Weapon" layer.
            Utility.SetLayerRecursively(ItemRoot, LayerMask.NameToLayer("Weapon"));
            handsModelPrefab = null;

            // Each model instance is awaited and activated in turn. The next loop then deactivates
            // them all, leaving every model hidden until SetAnimationClip shows one.
            foreach (var loader in modelLoaders)
            {
                while (loader.ItemInstance == null)
                {
                    yield return new WaitForSeconds(0.03f);
                }

                loader.ItemInstance.SetActive(true);
            }

            foreach (var loader in modelLoaders)
            {
                loader.ItemInstance.SetActive(false);
            }
        }
    }
}
