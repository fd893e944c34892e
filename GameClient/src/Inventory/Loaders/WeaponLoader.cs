/*
 * Abstract base for weapon loaders. It holds the built weapon object, its model description, its
 * animator layer indices, its muzzle and shell anchors, and a muzzle particle set for each hand;
 * subclasses fill these through the protected setters. Subclasses call WeaponCreated to raise
 * OnWeaponCreated once the weapon exists, and WeaponDestroyed to drop the particle and shell
 * references into it. PlayShotEffect and SetShotEffectState only act on particle sets that are
 * present, so before a build or after a destroy they do nothing. The static description dictionary
 * below is shared by every loader in the process.
 */
using System.Collections.Generic;
using GameClient.Audio;
using GameClient.Inventory.Weapons;
using GameClient.Resources;
using UnityEngine;

namespace GameClient.Inventory.Loaders
{
    /// <summary>
    /// Base of the weapon loaders: the built weapon, its description, muzzle and shell anchors, shot
    /// particles and sound.
    /// </summary>
    public abstract class WeaponLoader : ItemLoader
    {
        public delegate void WeaponChange(WeaponLoader weaponLoader);

        /// <summary>
        /// Raised only through WeaponCreated, with the loader itself as the argument.
        /// </summary>
        public event WeaponChange OnWeaponCreated;

        public GameObject Weapon { get; protected set; }
        public WeaponModelDescription Description { get; protected set; }
        public int WeaponType { get; protected set; }
        public Animator Animator { get; protected set; }
        public int BaseLayerIndex { get; protected set; }
        public int ReloadLayerIndex { get; protected set; }
        public bool IkActive { get; set; }
        /// <summary>
        /// Public and set from outside; it only matters when the description is akimbo, and then
        /// true selects the second hand's muzzle particles.
        /// </summary>
        public bool akimboSwitch;

        public Transform WeaponShotEffectTransform1 { get; protected set; }
        public Transform WeaponShotEffectTransform2 { get; protected set; }
        public Transform WeaponShellEffectTransform1 { get; protected set; }
        public Transform WeaponShellEffectTransform2 { get; protected set; }

        public AudioSourceItem ShotAudioItem { get; protected set; }
        protected AudioClipHandle ShotAudioClip;

        protected GameObject shotEffectPrefab1;
        protected GameObject shotEffectPrefab2;
        protected ParticleSystem[] shotParticles1;
        protected ParticleSystem[] shotParticles2;
        protected float[] shotParticlesEmission1;
        protected float[] shotParticlesEmission2;

        /// <summary>
        /// The shot sound of the weapon, named after its resource.
        /// </summary>
        protected virtual void InitSound()
        {
            // The returned handle is kept for the shot sound; the clip is registered under this
            // loader's resource name, the Weapon resource type and the Fire id.
            ShotAudioClip = AudioClipStore.Add(GetResourceName(), ResourceType.Weapon, (byte)AudioId.Fire);
        }

        public virtual void ApplyDefaultPosition()
        {
        }

        public virtual void SetRagdollEnabled(bool enabled)
        {
        }

        /// <summary>
        /// Plays the muzzle particles of the hand that fires next.
        /// </summary>
        public void PlayShotEffect()
        {
            // A null or non-akimbo description always takes set 1, whatever akimboSwitch holds;
            // only an akimbo description with akimboSwitch true takes set 2.
            var particles = Description != null && Description.isAkimbo && akimboSwitch ? shotParticles2 : shotParticles1;
            // The set is null before the weapon is built or after WeaponDestroyed.
            if (particles == null)
            {
                return;
            }

            foreach (var particle in particles)
            {
                particle.Play();
            }
        }

        /// <summary>
        /// Continuous weapons keep their muzzle particles running while the trigger is held.
        /// </summary>
        public void SetShotEffectState(bool triggerState)
        {
            // Both hands are switched together, whatever akimboSwitch holds.
            SetShotEffectState(shotParticles1, triggerState);
            SetShotEffectState(shotParticles2, triggerState);
        }

        private static void SetShotEffectState(ParticleSystem[] particles, bool triggerState)
        {
            if (particles == null)
            {
                return;
            }

            foreach (var particle in particles)
            {
                // Only particles whose state differs from the trigger are touched, so calling this
                // every frame with the same state leaves running effects as they are.
                if (triggerState && !particle.isPlaying)
                {
                    particle.Play();
                }
                else if (!triggerState && particle.isPlaying)
                {
                    particle.Stop();
                }
            }
        }

        protected void WeaponCreated()
        {
            // With no subscribers the event is null and nothing is called.
            if (OnWeaponCreated != null)
            {
                OnWeaponCreated(this);
            }
        }

        /// <summary>
        /// Drops what pointed into the destroyed weapon.
        /// </summary>
        protected void WeaponDestroyed()
        {
            // Afterwards PlayShotEffect and SetShotEffectState see null sets and return at once.
            shotParticles1 = null;
            shotParticles2 = null;
            WeaponShellEffectTransform1 = null;
            WeaponShellEffectTransform2 = null;
        }
    }

    /// <summary>
    /// Weapon descriptions read so far, by resource name.
    /// </summary>
    public static class DescriptionPoolManager
    {
        public static readonly Dictionary<string, WeaponModelDescription> weaponDescriptions = new Dictionary<string, WeaponModelDescription>();
    }
}
