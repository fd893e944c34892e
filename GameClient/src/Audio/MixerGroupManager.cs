/*
 * Loads the game's audio mixers from Resources and fills a static list of first- and third-person
 * mixer groups, read back by the integer value of the Group enum. The constructor registers with
 * SingletonManager; Initialize adds the 19 entries and then calls PlayerPreferences.PrepareMixers.
 * The order of the Add calls must match the enum order exactly, or lookups return the wrong group.
 */
using Common.Debug;
using GameClient.Storage;
using GameClient.UI;
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

namespace GameClient.Audio
{
    /* Class: MixerGroupManager
     * Use this class to access mixer groups.
     */
    public class MixerGroupManager : IInitializator
    {
        /// <summary>
        /// Set by the constructor; the group accessors are static and do not use it.
        /// </summary>
        public static MixerGroupManager Instance;

        public MixerGroupManager()
        {
            Instance = this;
            SingletonManager.AddInitializator(this);
        }

        public void Initialize()
        {
            AudioMixer mixMixer = UnityEngine.Resources.Load<AudioMixer>("Audio/Main");
            AudioMixer soundEffectsMixer = UnityEngine.Resources.Load<AudioMixer>("Audio/SoundEffects");
			AudioMixer weaponMixer = UnityEngine.Resources.Load<AudioMixer>("Audio/WeaponMixer");
			AudioMixer movementMixer = UnityEngine.Resources.Load<AudioMixer>("Audio/MovementsMixer");
			AudioMixer hudMixer = UnityEngine.Resources.Load<AudioMixer>("Audio/HUDMixer");
			AudioMixer zombieMixer = UnityEngine.Resources.Load<AudioMixer>("Audio/ZombieMixer");
			AudioMixer playerMixer = UnityEngine.Resources.Load<AudioMixer>("Audio/PlayerMixer");

            // Entry n matches enum value n; e.g. Group.ZombieDeath is 10 and reads the eleventh
            // entry, the zombie mixer's "Death" group.
            groups.Add(new GroupInfo(weaponMixer, "Shooting"));
            groups.Add(new GroupInfo(weaponMixer, "Reloading", false));
            groups.Add(new GroupInfo(weaponMixer, "BulletImpact", false));
            groups.Add(new GroupInfo(weaponMixer, "Ricochete", false));
            groups.Add(new GroupInfo(weaponMixer, "GrenadeExplosion", false));

            groups.Add(new GroupInfo(movementMixer, "Jump"));
            groups.Add(new GroupInfo(movementMixer, "Steps"));
            groups.Add(new GroupInfo(movementMixer, "StepsAftersound"));

            groups.Add(new GroupInfo(hudMixer, "HitIndicator", false));
            groups.Add(new GroupInfo(hudMixer, "ReceiveDamage", false));

            groups.Add(new GroupInfo(zombieMixer, "Death", false));
            groups.Add(new GroupInfo(zombieMixer, "ReceiveDamage", false));
            groups.Add(new GroupInfo(zombieMixer, "Qte", false));

            groups.Add(new GroupInfo(playerMixer, "Death"));
            groups.Add(new GroupInfo(playerMixer, "Pickups"));

			groups.Add(new GroupInfo(soundEffectsMixer, "UI", false));

			groups.Add(new GroupInfo(mixMixer, "SoundEffects", false));
			groups.Add(new GroupInfo(mixMixer, "Music", false));
			groups.Add(new GroupInfo(mixMixer, "Master", false));

			// Runs only after all 19 groups are in the list.
			PlayerPreferences.PrepareMixers();
			MainCanvas.AddProgress(0.01f);
        }
				

        /// <summary>
        /// The 19 members, values 0 to 18, index the groups list and pair one-to-one with the Add
        /// calls in Initialize.
        /// </summary>
        public enum Group : int {
			Shooting, 
			Reloading, 
			BulletImpact, 
			Richochete, 
			GrenadeExplosion,
			Jump, 
			Steps, 
			StepsAftersound,
			HitIndicator, 
			ReceiveDamage, 
			ZombieDeath, 
			ZombieReceiveDamage, 
			ZombieQte, 
			PlayerDeath, 
			PlayerPickups, 
			UI, 
			SoundEffects, 
			Music, 
			Master
        }

        /// <summary>
        /// With hasThirdPerson it looks up "prefix/FirstPerson" and "prefix/ThirdPerson"; otherwise
        /// it matches the prefix alone and leaves ThirdPerson null. Indexing [0] throws if the
        /// mixer has no matching group, and uses the first if there are several.
        /// </summary>
        private struct GroupInfo {
			public AudioMixerGroup FirstPerson;
			public AudioMixerGroup ThirdPerson;

			public GroupInfo(AudioMixer mixer, string prefix, bool hasThirdPerson = true) {
				if (hasThirdPerson) {
					FirstPerson = mixer.FindMatchingGroups(prefix + "/FirstPerson")[0];
					ThirdPerson = mixer.FindMatchingGroups(prefix + "/ThirdPerson")[0];
				} else {
					FirstPerson = mixer.FindMatchingGroups(prefix)[0];
					ThirdPerson = null;
				}
			}
		}

        /// <summary>
        /// Initialize only appends, so calling the accessors before it runs throws an out-of-range
        /// exception.
        /// </summary>
        private static List<GroupInfo> groups = new List<GroupInfo>();

        /*
         * End of internal stuff
         * 
         */

		public static AudioMixerGroup GetFirstPersonGroup(Group group) {
			return groups[(int)group].FirstPerson;
		}


		/// <summary>
		/// Returns null for groups built with hasThirdPerson false, such as Reloading or UI.
		/// </summary>
		public static AudioMixerGroup GetThirdPersonGroup(Group group) {
			return groups[(int)group].ThirdPerson;
		}


		/// <summary>
		/// Same result as GetFirstPersonGroup, which for single groups is their only group.
		/// </summary>
		public static AudioMixerGroup GetGroup(Group group) {
			return groups[(int)group].FirstPerson;
		}
    }
}
