/*
 * Rebuilds the local player's first-person weapon whenever ItemNameChanged runs. It first drops
 * the previous weapon, then takes the description from DescriptionPoolManager's cache or loads and
 * caches it. Next it puts the model under the camera's sway object and sets up the animator,
 * hands, effect anchors, particles and shot sound, in that order, before raising WeaponCreated.
 * HandsName can be set before or after the weapon exists, because hands are skinned only once a
 * weapon is present. If the description or the model fails to load, a Fatal entry is logged and no
 * weapon is left.
 */
using Common.Debug;
using GameClient.Audio;
using GameClient.Inventory.Weapons;
using GameClient.Player;
using GameClient.Resources;
using UnityEngine;

namespace GameClient.Inventory.Loaders
{
    /// <summary>
    /// Builds the local player's weapon: the first-person model under the camera's weapon sway
    /// object, its animator, the hands skinned onto it, muzzle and shell anchors, shot particles and sound.
    /// </summary>
    public class FirstPersonWeaponLoader : WeaponLoader
    {
        private string handsName;
        private GameObject hands;

        /// <summary>
        /// An unchanged value does nothing. A new value replaces the current hands, or only stores
        /// the name while no weapon exists yet.
        /// </summary>
        public string HandsName
        {
            get { return handsName; }
            set
            {
                if (handsName == value)
                {
                    return;
                }

                handsName = value;
                AttachHands();
            }
        }

        protected override string GetResourceName()
        {
            return WeaponUtility.GetWeaponModelDescriptionName(ItemName);
        }

        protected override void OnDestroy()
        {
            DestroyWeapon();
        }

        protected override void ItemNameChanged()
        {
            DestroyWeapon();

            var name = GetResourceName();
            WeaponModelDescription description;
            // Each description is loaded once per resource name and then shared by every later
            // loader through the pool.
            if (!DescriptionPoolManager.weaponDescriptions.TryGetValue(name, out description))
            {
                var asset = UnityEngine.Resources.Load<TextAsset>(ResourceUtility.GetPathForResource(name, ResourceType.Weapon, ResourceFormat.Description));
                // A missing text asset and a failed deserialization both leave null, which the
                // next check handles.
                description = asset == null ? null : Common.Utility.DeserializeCustomObject<WeaponModelDescription>(asset.bytes, WeaponModelDescription.ExtraTypes);
                if (description == null)
                {
                    ClientMonitor.logger.Fatal(LogTag.CONTENT, "failed to load description " + name, 0);
                    return;
                }
                DescriptionPoolManager.weaponDescriptions.Add(name, description);
            }
            // Description is set before the model loads, so a missing model leaves Description set
            // while Weapon stays null.
            Description = description;

            var model = UnityEngine.Resources.Load<GameObject>(ResourceUtility.GetPathForResource(Description.firstPersonWeaponModelResourceName, ResourceType.Weapon, ResourceFormat.Model));
            if (model == null)
            {
                ClientMonitor.logger.Fatal(LogTag.RESOURCE, "Could not instantiate weapon! File: \"" + Description.firstPersonWeaponModelResourceName, 0);
                return;
            }

            Weapon = Instantiate(model);
            Weapon.name = "Weapon";
            var camera = GetComponent<FirstPersonCameraWithWeaponCamera>();
            // Passing false keeps the model's local offsets relative to the sway object. Without
            // the camera component the model hangs on this object instead.
            Weapon.transform.SetParent(camera != null ? camera.WeaponSwayObject.transform : transform, false);

            Animator = Weapon.GetComponent<Animator>();
            if (Animator != null && !string.IsNullOrEmpty(Description.firstPersonWeaponAnimationResourceName))
            {
                // The controller is replaced only when the model has an Animator and the
                // description names an animation.
                Animator.runtimeAnimatorController = UnityEngine.Resources.Load<RuntimeAnimatorController>(
                    ResourceUtility.GetPathForResource(Description.firstPersonWeaponAnimationResourceName, ResourceType.Weapon, ResourceFormat.Animation));
            }
            BaseLayerIndex = 0;
            // Unity returns -1 when no "Reload" layer exists, and a weapon without an animator
            // gets 0.
            ReloadLayerIndex = Animator != null ? Animator.GetLayerIndex("Reload") : 0;

            // Hands are attached here because a HandsName set before the weapon existed was only
            // stored.
            AttachHands();

            // An anchor is null when its transformPath isn't found, and CreateShotParticles then
            // returns an empty array.
            WeaponShotEffectTransform1 = CreateAnchor(Description.firstPersonShotEffect, "Shot Effect");
            WeaponShellEffectTransform1 = CreateAnchor(Description.firstPersonShell, "Shell Effect 1");
            shotParticles1 = CreateShotParticles(Description.firstPersonShotEffect, WeaponShotEffectTransform1);
            // The second muzzle and shell are built only for akimbo weapons; otherwise their
            // transforms stay null from DestroyWeapon.
            if (Description.isAkimbo)
            {
                WeaponShotEffectTransform2 = CreateAnchor(Description.firstPersonShotEffect2, "Shot Effect 2");
                WeaponShellEffectTransform2 = CreateAnchor(Description.firstPersonShell2, "Shell Effect 2");
                shotParticles2 = CreateShotParticles(Description.firstPersonShotEffect2, WeaponShotEffectTransform2);
            }

            InitSound();
            // The audio item is added on Weapon, so it is destroyed together with the model.
            ShotAudioItem = Weapon.AddComponent<AudioSourceItem>();
            ShotAudioItem.Init(MixerGroupManager.GetFirstPersonGroup(MixerGroupManager.Group.Shooting), ShotAudioClip.name, ShotAudioClip.type, 5, ShotAudioClip.totalVariationsCount, true);

            WeaponType = Description.weaponType;
            // This runs after the hands, anchors and particles are parented, so they are set
            // together with the model.
            Utility.SetLayerRecursively(Weapon, LayerMask.NameToLayer("Weapon"));
            WeaponCreated();
        }

        /// <summary>
        /// Skins the hands model onto the weapon; the hands of an earlier name are removed.
        /// </summary>
        private void AttachHands()
        {
            // Old hands are removed even when no new ones will be built.
            if (hands != null)
            {
                Destroy(hands);
                hands = null;
            }
            if (Weapon == null || string.IsNullOrEmpty(handsName))
            {
                return;
            }

            var model = UnityEngine.Resources.Load<GameObject>(ResourceUtility.GetPathForResource(handsName, ResourceType.Hands, ResourceFormat.Model));
            if (model == null)
            {
                ClientMonitor.logger.Fatal(LogTag.INSTANTIATE_CLIENT, "Could not instantiate hands! File: \"" + handsName, 0UL);
                return;
            }

            var source = Instantiate(model);
            // The returned meshes are kept and regrouped, while the instantiated source copy is
            // destroyed.
            var results = SkinnedMeshTools.AddSkinnedMeshTo(source, Weapon.transform);
            Destroy(source);
            // Grouping the meshes under one object lets the next AttachHands remove them all with
            // a single Destroy.
            hands = new GameObject("Hands");
            hands.transform.SetParent(Weapon.transform, false);
            foreach (var mesh in results)
            {
                mesh.transform.SetParent(hands.transform, false);
            }
        }

        private Transform CreateAnchor(WeaponModelDescription.WeaponShotEffect effect, string name)
        {
            // The path is looked up below the weapon root, and the offsets below are local to the
            // transform found.
            var parent = Weapon.transform.Find(effect.transformPath);
            if (parent == null)
            {
                return null;
            }

            var anchor = new GameObject(name).transform;
            anchor.SetParent(parent, false);
            anchor.localPosition = effect.position;
            anchor.localRotation = effect.rotation;
            return anchor;
        }

        private ParticleSystem[] CreateShotParticles(WeaponModelDescription.WeaponShotEffect effect, Transform anchor)
        {
            var prefab = string.IsNullOrEmpty(effect.resourceName) ? null
                : UnityEngine.Resources.Load<GameObject>(ResourceUtility.GetPathForResource(effect.resourceName, ResourceType.Weapon, ResourceFormat.ParticlesEffect));
            if (prefab == null || anchor == null)
            {
                // An empty array rather than null lets callers loop over it without a null check.
                return new ParticleSystem[0];
            }

            var particles = Instantiate(prefab, anchor).GetComponentsInChildren<ParticleSystem>();
            foreach (var particle in particles)
            {
                // The particles are stopped at once, so nothing plays right after instantiation.
                particle.Stop();
            }
            return particles;
        }

        private void DestroyWeapon()
        {
            // With no weapon, nothing is cleared and WeaponDestroyed is not raised.
            if (Weapon == null)
            {
                return;
            }

            Destroy(Weapon);
            Weapon = null;
            // The hands are a child of Weapon and go with it, so only the reference needs
            // clearing.
            hands = null;
            Animator = null;
            WeaponShotEffectTransform1 = null;
            WeaponShotEffectTransform2 = null;
            WeaponDestroyed();
        }
    }
}
