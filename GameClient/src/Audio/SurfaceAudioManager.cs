/*
 * Maps physic material names to clip containers for bullet impacts and left and right footsteps,
 * and plays impacts through AudioSourcePool using MixerGroupManager groups. The constructor only
 * builds the containers; Load calls Load on the ricochet container and on each surface's three
 * containers. Unknown material names are logged as errors and produce no sound or a null clip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using Common.Debug;
using GameClient.Resources;
using GameClient.Audio;


namespace GameClient.Audio
{
    public class SurfaceAudioManager
    {
        /// <summary>
        /// Keys use the default string comparer, so a lookup must match the material name exactly,
        /// including case.
        /// </summary>
        private readonly Dictionary<string, SurfaceInfo> SurfaceSoundEffects = new Dictionary<string, SurfaceInfo>();

        public float ImpactSoundDelay = 0.05f;

        private AudioClipContainer richochete;

		public SurfaceAudioManager() {
            // Dictionary.Add throws on a repeated key, so each material name may appear only once;
            // several surfaces share the same impact clip name.
            SurfaceSoundEffects.Add("Gravel", new SurfaceInfo() {
                impact = new AudioClipContainer("concrete_hit", ResourceType.General, 3),
                leftStep = new AudioClipContainer("step_gravel_1", ResourceType.General, 1),
                rightStep = new AudioClipContainer("step_gravel_2", ResourceType.General, 1)
            });
            SurfaceSoundEffects.Add("Concrete", new SurfaceInfo() {
                impact = new AudioClipContainer("concrete_hit", ResourceType.General, 3),
                leftStep = new AudioClipContainer("step_concrete_1", ResourceType.General, 1),
                rightStep = new AudioClipContainer("step_concrete_2", ResourceType.General, 1)
            });
            SurfaceSoundEffects.Add("Sand", new SurfaceInfo() {
                impact = new AudioClipContainer("concrete_hit", ResourceType.General, 3),
                leftStep = new AudioClipContainer("step_sand_1", ResourceType.General, 1),
                rightStep = new AudioClipContainer("step_sand_2", ResourceType.General, 1)
            });
            SurfaceSoundEffects.Add("Brick", new SurfaceInfo() {
                impact = new AudioClipContainer("concrete_hit", ResourceType.General, 3),
                leftStep = new AudioClipContainer("step_brick_1", ResourceType.General, 1),
                rightStep = new AudioClipContainer("step_brick_2", ResourceType.General, 1)
            });
            SurfaceSoundEffects.Add("Wood", new SurfaceInfo() {
                impact = new AudioClipContainer("wood_hit", ResourceType.General, 3),
                leftStep = new AudioClipContainer("step_wood_1", ResourceType.General, 1),
                rightStep = new AudioClipContainer("step_wood_2", ResourceType.General, 1)
            });
            SurfaceSoundEffects.Add("Metal", new SurfaceInfo() {
                impact = new AudioClipContainer("metal_hit", ResourceType.General, 3),
                leftStep = new AudioClipContainer("step_metal_1", ResourceType.General, 1),
                rightStep = new AudioClipContainer("step_metal_2", ResourceType.General, 1)
            });
            SurfaceSoundEffects.Add("Meat", new SurfaceInfo() {
                impact = new AudioClipContainer("meat", ResourceType.General, 3),
                leftStep = new AudioClipContainer("step_gravel_1", ResourceType.General, 1),
                rightStep = new AudioClipContainer("step_gravel_2", ResourceType.General, 1)
            });
            SurfaceSoundEffects.Add("Glass", new SurfaceInfo() {
                impact = new AudioClipContainer("concrete_hit", ResourceType.General, 3),
                leftStep = new AudioClipContainer("step_glass_1", ResourceType.General, 1),
                rightStep = new AudioClipContainer("step_glass_2", ResourceType.General, 1)
            });

			richochete = new AudioClipContainer("ricochet", ResourceType.General, 7);
        }

		/// <summary>
		/// Unknown materials log an error; known ones play one random impact clip, and some can
		/// also play a delayed ricochet.
		/// </summary>
		public void PlaySurfaceHitSound(Vector3 position, string materialName, bool useRicochete) {
            SurfaceInfo surface;
			if (SurfaceSoundEffects.TryGetValue(materialName, out surface)) {
				if (surface.impact != null) {
					// Random.Range with int bounds excludes the upper bound, so index runs from 0
					// to Length - 1.
					int index = UnityEngine.Random.Range(0, surface.impact.audioClips.Length);

					AudioSourcePool.Instance.PlayOneShot(position, surface.impact.audioClips[index], MixerGroupManager.GetGroup(MixerGroupManager.Group.BulletImpact));

					// Ricochet plays on about half of eligible hits, never on "Meat", starting 0.3
					// s after the impact.
					if (useRicochete && UnityEngine.Random.value < 0.5f && materialName != "Meat") {
						int ricocheteIndex = UnityEngine.Random.Range(0, richochete.audioClips.Length);

						AudioSourcePool.Instance.PlayOneShot(position, richochete.audioClips[ricocheteIndex], MixerGroupManager.GetGroup(MixerGroupManager.Group.Richochete), 0.3f);
					}
				}
			} else {
				ClientMonitor.logger.Error(LogTag.PresentationClient, "Could not find hit sound effect name by physic material: \"" + materialName + "\"");
			}
		}

		/// <summary>
		/// Only the first clip of the chosen container is returned; the null check on leftStep also
		/// guards the rightStep pick.
		/// </summary>
		public AudioClip GetSurfaceStepAudioClip(string physicMaterialName, bool left) {
            SurfaceInfo surface;
			if (SurfaceSoundEffects.TryGetValue(physicMaterialName, out surface)) {
				if (surface.leftStep != null) {
					AudioClipContainer container = left ? surface.leftStep : surface.rightStep;
					return container.audioClips[0];
				}
			} else {
				ClientMonitor.logger.Error(LogTag.PresentationClient, "Could not find step sound effect name by physic material: \"" + physicMaterialName + "\"");
			}

			return null;
		}

		/// <summary>
		/// Reads every surface's three containers without null checks, so each SurfaceInfo needs
		/// all three set.
		/// </summary>
		public void Load() {
			richochete.Load();
            foreach (var kvp in SurfaceSoundEffects) {
				SurfaceInfo surface = kvp.Value;

                surface.impact.Load();
                surface.leftStep.Load();
                surface.rightStep.Load();
            }
		}

        /// <summary>
        /// A reference type, so the entry read in Load is the same object stored in the dictionary.
        /// </summary>
        private class SurfaceInfo
        {
            public AudioClipContainer leftStep;
            public AudioClipContainer rightStep;
            public AudioClipContainer impact;
        }
    }
}
