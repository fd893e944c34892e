/*
 * Builds a character's third-person weapon from a weapon model description and attaches it to the
 * character rig. When the item name changes, any existing weapon is removed. The description is
 * then taken from the shared pool, or loaded from a text resource, deserialized and added to the
 * pool. Load fetches the shot effect prefabs and the model prefab, and CreateAndAttachWeapon turns
 * them into a parented model with anchor objects for shots, shells and hand IK, stopped particle
 * systems and an audio source. The prefab fields are cleared once used, so each rebuild has to go
 * through Load again.
 */
using System;
using UnityEngine;
using Common.Debug;
using GameClient.Resources;
using GameClient.Inventory.Weapons;
using Common;
using GameClient.Network;
using GameClient.Managers;
using GameClient.IK;
using GameClient.Audio;

namespace GameClient.Inventory.Loaders
{
	public class ThirdPersonWeaponLoader : WeaponLoader
	{
		/// <summary>
		/// Added to the root transform's object by CreateAndAttachWeapon and destroyed there before
		/// each rebuild, so repeated builds don't stack controllers.
		/// </summary>
		protected HandsIKController  ikController;
		public WeaponIKController weaponIkController;
		/// <summary>
		/// Empty anchor objects parented under weapon bones; the IK controller's hands point at
		/// their transforms.
		/// </summary>
		protected GameObject ikLeftHand;
		protected GameObject ikRightHand;
		/// <summary>
		/// Set by Load and cleared by CreateAndAttachWeapon right after the model is instantiated.
		/// </summary>
		protected GameObject weaponModelPrefab;
		/// <summary>
		/// When true, the menu transform path, menu pose and menu IK flags are used in place of the
		/// in-game ones.
		/// </summary>
		public bool menu;
		private bool ragdollEnabled;

		/// <summary>
		/// The same name serves as the description pool key and as the resource name of the
		/// description file.
		/// </summary>
		protected override string GetResourceName()
		{
			return WeaponUtility.GetWeaponModelDescriptionName(ItemName);
		}

        protected override void OnDestroy()
        {
            // The null check ensures WeaponDestroyed is called only when a weapon actually
            // existed.
            if (Weapon != null)
            {
                UnityEngine.Object.Destroy(Weapon);
                Weapon = null;
                WeaponDestroyed();
            }
        }

        /// <summary>
        /// Tears down the current weapon, resolves the description for the new name and then
        /// rebuilds through Load; any failure logs a fatal message and stops before Load.
        /// </summary>
        protected override void ItemNameChanged()
		{
            if (Weapon != null)
            {
                UnityEngine.Object.Destroy(Weapon);
                Weapon = null;
                WeaponDestroyed();
            }
            // A pooled description skips the resource load and deserialization, so loaders with
            // the same item share one description object.
            if (!DescriptionPoolManager.weaponDescriptions.ContainsKey(GetResourceName()))
            {
                TextAsset asset = UnityEngine.Resources.Load<TextAsset>(ResourceUtility.GetPathForResource(GetResourceName(), ResourceType.Weapon, ResourceFormat.Description));

                if (asset == null)
                {
                    ClientMonitor.logger.Fatal(LogTag.CONTENT, "failed to load description " + GetResourceName(), 0);
                    return;
                }

                Description = Common.Utility.DeserializeCustomObject<WeaponModelDescription>(asset.bytes, WeaponModelDescription.ExtraTypes);
            }
            else
            {
                Description = DescriptionPoolManager.weaponDescriptions[GetResourceName()];
            }

            // Deserialization can yield null for a malformed file, which is why this check follows
            // both branches.
            if (Description == null)
			{
                string errorMsg = "Could not deserialize WeaponModelDescription from file: \"" + GetResourceName() + "\". Use \"Weapon Model Exporter\" for building valid WeaponModelDescription!";
                ClientMonitor.logger.Fatal(LogTag.RESOURCE, errorMsg, 0);
                return;
            }

            // Checked again because Dictionary.Add throws on a duplicate key; a description taken
            // from the pool is not re-added.
            if (!DescriptionPoolManager.weaponDescriptions.ContainsKey(GetResourceName()))
            {
                DescriptionPoolManager.weaponDescriptions.Add(GetResourceName(), Description);
            }

            Load();
		}

        /// <summary>
        /// Expects Description to be set; it loads the particle prefabs before the model so
        /// CreateAndAttachWeapon's shot effect checks can pass.
        /// </summary>
        private void Load()
        {
			if (string.IsNullOrEmpty(Description.thirdPersonWeaponModelResourceName))
			{
                string errorMsg = "Could not find weapon model name in WeaponModelDescription! File: \"" + GetResourceName() + "\". Use \"Weapon Model Exporter\" for building valid WeaponModelDescription!";
                ClientMonitor.logger.Fatal(LogTag.RESOURCE, errorMsg, 0);
                return;
            }

            // The third-person shot effect prefab is loaded from the first-person shot effect's
            // resource name.
            object resource = UnityEngine.Resources.Load(ResourceUtility.GetPathForResource(Description.firstPersonShotEffect.resourceName, ResourceType.Weapon, ResourceFormat.ParticlesEffect));

			if (resource == null)
			{
                string errorMsg = "Could not instantiate particle effect! File: \"" + Description.firstPersonShotEffect.resourceName;
                ClientMonitor.logger.Fatal(LogTag.RESOURCE, errorMsg, 0);
                Debug.LogError(errorMsg);
                return;
			}

            // The as cast leaves the field null if the resource is not a GameObject, and
            // CreateAndAttachWeapon then refuses to build.
            shotEffectPrefab1 = resource as GameObject;

			// Akimbo weapons need a second prefab; if it fails to load, the model is never built.
			if (Description.isAkimbo)
			{
				resource = UnityEngine.Resources.Load(ResourceUtility.GetPathForResource(Description.firstPersonShotEffect2.resourceName, ResourceType.Weapon, ResourceFormat.ParticlesEffect));

				if (resource == null)
				{
                    string errorMsg = "Could not instantiate weapon! File: \"" + Description.firstPersonShotEffect2.resourceName;
                    ClientMonitor.logger.Fatal(LogTag.RESOURCE, errorMsg, 0);
                    Debug.LogError(errorMsg);
                    return;
				}

                shotEffectPrefab2 = resource as GameObject;
			}

			// The model prefab is loaded under the WeaponLight resource type and is not
			// null-checked here.
			resource = UnityEngine.Resources.Load(ResourceUtility.GetPathForResource(Description.thirdPersonWeaponModelResourceName, ResourceType.WeaponLight, ResourceFormat.Model));
			weaponModelPrefab = resource as GameObject;

            // Sound initialisation runs before the weapon is built; the audio source set up at the
            // end of CreateAndAttachWeapon reads ShotAudioClip.
            InitSound();

            CreateAndAttachWeapon();
		}

		protected override void InitSound()
		{
			base.InitSound();
		}

		/// <summary>
		/// Looks up a direct child named "Skin"; if it returns null, CreateAndAttachWeapon stops
		/// and leaves the weapon inactive.
		/// </summary>
		protected virtual Transform GetRootTransform()
		{
			return transform.Find("Skin");
		}

		protected virtual bool EnabledIk()
		{
			return true;
		}

		/// <summary>
		/// Returning false keeps the model prefab's own local pose after parenting.
		/// </summary>
		protected virtual bool UseDescriptionPositionAndRotation()
		{
			return true;
		}

		/// <summary>
		/// Needs an existing Weapon; it restores the in-game pose relative to whatever parent the
		/// weapon currently has.
		/// </summary>
		public override void ApplyDefaultPosition()
		{
			Transform weaponTransform = Weapon.transform;
			weaponTransform.localPosition = Description.thirdPersonDefaultWeaponPos;
			weaponTransform.localRotation = Description.thirdPersonDefaultWeaponRot;
		}

        /// <summary>
        /// The third-person loader ignores the flag.
        /// </summary>
        public override void SetRagdollEnabled(bool enabled)
		{
        }

        /// <summary>
        /// Rebuilds the third-person weapon from scratch and requires shotEffectPrefab1,
        /// shotEffectPrefab2 for akimbo weapons, and weaponModelPrefab to have been set by Load.
        /// </summary>
        protected void CreateAndAttachWeapon()
        {
            if (shotEffectPrefab1 == null)
            {
                Debug.LogError("Cannot create 3rd person weapon : no shot effect");
                return;
            }

            if (Description.isAkimbo && shotEffectPrefab2 == null)
            {
                Debug.LogError("Cannot create 3rd person weapon : no shot effect for akimbo");
                return;
            }

            if (weaponIkController != null)
            {
                Destroy(weaponIkController);
                weaponIkController = null;
            }

            if (ikController != null)
            {
                Destroy(ikController);
                ikController = null;
            }

            if (ikLeftHand != null)
            {
                Destroy(ikLeftHand);
                ikLeftHand = null;
            }

            if (ikRightHand != null)
            {
                Destroy(ikRightHand);
                ikRightHand = null;
            }

            if (Weapon != null)
            {
                Destroy(Weapon);
                Weapon = null;
                WeaponDestroyed();
            }

            // Anchors from an earlier build are dropped so stale transforms are not reused if the
            // new model lacks a path.
            WeaponShotEffectTransform1 = null;
            WeaponShotEffectTransform2 = null;
            Animator = null;


            Weapon = GameObject.Instantiate(weaponModelPrefab, this.transform.position, this.transform.rotation) as GameObject;
            Weapon.layer = 11;
            Weapon.name = "Weapon";

           
            // This second instance serves only as the source for SkinnedMeshTools.AddSkinnedMeshTo
            // and is destroyed right after.
            GameObject dump = GameObject.Instantiate(weaponModelPrefab) as GameObject;
           
           
            SkinnedMeshTools.AddSkinnedMeshTo(dump, Weapon.transform);

            GameObject.Destroy(dump);
            // After this, calling the method again without a new Load makes Instantiate receive a
            // null prefab.
            weaponModelPrefab = null;        

         
            // If no root transform is found, the method returns here, leaving the weapon inactive
            // without calling WeaponCreated.
            Weapon.SetActive(false);

            Transform targetTransform = GetRootTransform();
            
            if (targetTransform == null)
            {
                Debug.LogError("Cannot create 3rd person weapon : no root transform");
                return;
            }
            
            //for hierarchy
            Weapon.SetActive(true);
            Transform weaponTransform = Weapon.transform;


			// With a null path the weapon stays unparented, so the local pose below is then in
			// world space; an unmatched path falls back to the root itself.
			if (menu)
			{
				if (Description.thirdPersonWeaponTransformPathMenu != null)
				{
					Transform parentTransform = targetTransform.Find(Description.thirdPersonWeaponTransformPathMenu);
					weaponTransform.parent = parentTransform == null ? targetTransform : parentTransform;
				}

				if (UseDescriptionPositionAndRotation())
				{
					weaponTransform.localPosition = Description.thirdPersonWeaponPosMenu;
					weaponTransform.localRotation = Description.thirdPersonWeaponRotMenu;
				}
			}
			else
			{
				if (Description.thirdPersonWeaponTransformPath != null)
				{
					Transform parentTransform = targetTransform.Find(Description.thirdPersonWeaponTransformPath);
					weaponTransform.parent = parentTransform == null ? targetTransform : parentTransform;
				}	
				
				if (UseDescriptionPositionAndRotation())
				{
					weaponTransform.localPosition = Description.thirdPersonDefaultWeaponPos;
					weaponTransform.localRotation = Description.thirdPersonDefaultWeaponRot;
				}
			}

			if (ragdollEnabled)
            {
                ragdollEnabled = false; 
            }

            Animator = null;

            // An anchor is created only when the path resolves; otherwise
            // WeaponShotEffectTransform1 stays null and the effect is later instantiated with no
            // parent.
            Transform ThirdPersonShotEffectTransform = Weapon.transform.Find(Description.thirdPersonShotEffect.transformPath);

            if (ThirdPersonShotEffectTransform != null)
            {
                WeaponShotEffectTransform1 = new GameObject("Shot Effect").transform;
                WeaponShotEffectTransform1.parent = ThirdPersonShotEffectTransform;
                WeaponShotEffectTransform1.localPosition = Description.thirdPersonShotEffect.position;
                WeaponShotEffectTransform1.localRotation = Description.thirdPersonShotEffect.rotation;
            }

            if (Description.isAkimbo)
            {
                Transform ThirdPersonShotEffectTransform2 = Weapon.transform.Find(Description.thirdPersonShotEffect2.transformPath);

                if (ThirdPersonShotEffectTransform2 != null)
                {
                    WeaponShotEffectTransform2 = new GameObject("Shot Effect 2").transform;
                    WeaponShotEffectTransform2.parent = ThirdPersonShotEffectTransform2;
                    WeaponShotEffectTransform2.localPosition = Description.thirdPersonShotEffect2.position;
                    WeaponShotEffectTransform2.localRotation = Description.thirdPersonShotEffect2.rotation;
                }
            }

            // Shell anchors follow the same rule: they are created only if the description's
            // transform path exists in the model.
            Transform ThirdPersonShellTransform1 = Weapon.transform.Find(Description.thirdPersonShell.transformPath);

            if (ThirdPersonShellTransform1 != null)
            {
                WeaponShellEffectTransform1 = new GameObject("Shell Effect 1").transform;
                WeaponShellEffectTransform1.parent = ThirdPersonShellTransform1;
                WeaponShellEffectTransform1.localPosition = Description.thirdPersonShell.position;
                WeaponShellEffectTransform1.localRotation = Description.thirdPersonShell.rotation;
            }

            if (Description.isAkimbo)
            {
                Transform ThirdPersonShellTransform2 = Weapon.transform.Find(Description.thirdPersonShell2.transformPath);

                if (ThirdPersonShellTransform2 != null)
                {
                    WeaponShellEffectTransform2 = new GameObject("Shell Effect 2").transform;
                    WeaponShellEffectTransform2.parent = ThirdPersonShellTransform2;
                    WeaponShellEffectTransform2.localPosition = Description.thirdPersonShell2.position;
                    WeaponShellEffectTransform2.localRotation = Description.thirdPersonShell2.rotation;
                }
            }
            //now everything in place and attached
            if (EnabledIk())
            {
				if (menu)
				{
					if (Description.enableLeftHandIkMenu || Description.enableRightHandIkMenu)
					{
						ikController = targetTransform.gameObject.AddComponent<HandsIKController>();
						weaponIkController = targetTransform.gameObject.AddComponent<WeaponIKController>();
						weaponIkController.handsIkController = ikController;
						weaponIkController.weaponLoader = this;

						if (Description.enableLeftHandIkMenu)
						{
							// A hand anchor is made only if its bone path resolves; otherwise that
							// hand of the controller stays unassigned.
							Transform ikLeftHandParent = Weapon.transform.Find(Description.leftHandTransformPath);
							if (ikLeftHandParent != null)
							{
								ikLeftHand = new GameObject("Left Hand IK");
								ikLeftHand.transform.SetParent(ikLeftHandParent);

								ikLeftHand.transform.localPosition = Description.leftHandPosMenu;
								ikLeftHand.transform.localRotation = Description.leftHandRotMenu;

								ikController.leftHand = ikLeftHand.transform;
							}
						}
						if (Description.enableRightHandIkMenu)
						{
							Transform ikRightHandParent = Weapon.transform.Find(Description.rightHandTransformPathMenu);
							if (ikRightHandParent != null)
							{
								ikRightHand = new GameObject("Right Hand IK");
								ikRightHand.transform.SetParent(ikRightHandParent);

								ikRightHand.transform.localPosition = Description.rightHandPosMenu;
								ikRightHand.transform.localRotation = Description.rightHandRotMenu;

								ikController.rightHand = ikRightHand.transform;
							}
						}
					}
				}
				else if (Description.enableLeftHandIk || Description.enableRightHandIk)
				{
					ikController = targetTransform.gameObject.AddComponent<HandsIKController>();
					weaponIkController = targetTransform.gameObject.AddComponent<WeaponIKController>();
					weaponIkController.handsIkController = ikController;
					weaponIkController.weaponLoader = this;

					if (Description.enableLeftHandIk)
					{
						Transform ikLeftHandParent = Weapon.transform.Find(Description.leftHandTransformPath);
						if (ikLeftHandParent != null)
						{
							ikLeftHand = new GameObject("Left Hand IK");
							ikLeftHand.transform.SetParent(ikLeftHandParent);

							ikLeftHand.transform.localPosition = Description.leftHandPos;
							ikLeftHand.transform.localRotation = Description.leftHandRot;

							ikController.leftHand = ikLeftHand.transform;
						}
					}
					if (Description.enableRightHandIk)
					{
						Transform ikRightHandParent = Weapon.transform.Find(Description.rightHandTransformPath);
						if (ikRightHandParent != null)
						{
							ikRightHand = new GameObject("Right Hand IK");
							ikRightHand.transform.SetParent(ikRightHandParent);

							ikRightHand.transform.localPosition = Description.rightHandPos;
							ikRightHand.transform.localRotation = Description.rightHandRot;

							ikController.rightHand = ikRightHand.transform;
						}
					}
				}	
            }

			// Each particle system is stopped at once and its constant rateOverTime stored at the
			// same index, so with three systems both arrays have length 3 and entry i describes
			// shotParticles1[i].
			GameObject shotEffects = GameObject.Instantiate(shotEffectPrefab1, WeaponShotEffectTransform1) as GameObject;
			shotParticles1 = shotEffects.GetComponentsInChildren<ParticleSystem>();
			shotParticlesEmission1 = new float[shotParticles1.Length];
			for (int i = 0; i < shotParticles1.Length; i++)
			{
				shotParticles1[i].Stop();
				shotParticlesEmission1[i] = shotParticles1[i].emission.rateOverTime.constant;
			}
			shotEffectPrefab1 = null;

			if (Description.isAkimbo)
            {
                GameObject shotEffects2 = GameObject.Instantiate(shotEffectPrefab2, WeaponShotEffectTransform2) as GameObject;
                shotParticles2 = shotEffects2.GetComponentsInChildren<ParticleSystem>();
                shotParticlesEmission2 = new float[shotParticles2.Length];
                for (int i = 0; i < shotParticles2.Length; i++)
                {
                    shotParticles2[i].Stop();
                    shotParticlesEmission2[i] = shotParticles2[i].emission.rateOverTime.constant;
                }
                shotEffectPrefab2 = null;
            }

            // The audio source sits on the weapon and routes through the third-person shooting
            // mixer group.
            ShotAudioItem = Weapon.AddComponent<AudioSourceItem>();
            ShotAudioItem.Init(MixerGroupManager.GetThirdPersonGroup(MixerGroupManager.Group.Shooting), ShotAudioClip.name, ShotAudioClip.type, 5, ShotAudioClip.totalVariationsCount, false);

            WeaponType = Description.weaponType;

            // Called last, after pose, anchors, IK, particles, audio and WeaponType are all set.
            WeaponCreated();
        }
	}
}
