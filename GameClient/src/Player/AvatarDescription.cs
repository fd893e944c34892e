using System.Collections.Generic;
using Common;
using Common.Game;
using GameClient.Audio;
using GameClient.Inventory.Loaders;
using GameClient.UI.HUD;
using UnityEngine;

namespace GameClient.Player
{
    /// <summary>
    /// The view side of an avatar: what the managers copy from the game-state rows each frame. The
    /// avatar object follows its game-state position (and, for other players, rotation).
    /// </summary>
    public class AvatarDescription : MonoBehaviour
    {
        public ulong id;
        public ulong clientID;
        public ulong team;
        public bool isLocalAvatar;
        public bool isEnemy;
        public bool isAlive;
        public bool isDefault;
        public bool isVisible;
        public bool isVictim;
        public float raycastDot;

        public Transform HeadBone;
        public NickAbove nickAbove;
        public DeathMarker deathMarker;
        public BurningStateParticleController burningStateController;
        public AudioSourcePoolItem stepSource;
        public readonly List<WeaponDescription> weaponDescriptions = new List<WeaponDescription>();

        public Vector3 gsPosition;
        public Quaternion gsRotation;
        public Quaternion look;
        public Vector3 velocity;

        public Health health;
        public CharacterState characterState;
        public bool burningState;
        public KnifeState.State knifeState;
        public GrenadeState.State grenadeState;
        public ChangingWeapon.State changingWeaponState;
        public Reloading.State reloadingState;
        public int reloadingEndTime;
        public bool isContinuous;
        public bool qteFight;
        public bool qteResult;

        public ulong currentWeapon;
        public ulong currentWeaponItemId;
        public int weaponType;
        public uint weaponAmmo;
        public uint weaponAmmoInInventory;
        public int lastShotTime;
        public int lastRegisteredShotTick;
        public int tick;
        public int nextTracerTick;

        private void Update()
        {
            if (id == 0)
            {
                return;
            }

            transform.position = gsPosition;
            // A zero quaternion means no rotation was received yet; the local avatar turns with its camera.
            if (!isLocalAvatar && (gsRotation.x != 0 || gsRotation.y != 0 || gsRotation.z != 0 || gsRotation.w != 0))
            {
                transform.rotation = gsRotation;
            }
        }
    }

    /// <summary>
    /// One weapon an avatar carries: its item id, loader and mods; WeaponEnabled shows or hides its model.
    /// </summary>
    public class WeaponDescription : MonoBehaviour
    {
        public ulong id;
        public WeaponLoader weaponLoader;
        public WeaponModLoader[] weaponModLoaders;
        public WeaponModSlotList weaponModSlotList;
        public WeaponModApplier weaponModApplier;

        private bool weaponEnabled;

        public bool WeaponEnabled
        {
            get { return weaponEnabled; }
            set
            {
                weaponEnabled = value;
                ApplyWeaponEnabled();
            }
        }

        private void Update()
        {
            // The model may be built after WeaponEnabled was set.
            ApplyWeaponEnabled();
        }

        private void ApplyWeaponEnabled()
        {
            if (weaponLoader != null && weaponLoader.Weapon != null && weaponLoader.Weapon.activeSelf != weaponEnabled)
            {
                weaponLoader.Weapon.SetActive(weaponEnabled);
            }
        }
    }
}
