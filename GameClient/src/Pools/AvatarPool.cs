/*
 * Keeps a stock of ready-made, inactive avatar GameObjects so that match avatars need not be
 * assembled at spawn time. The constructor builds the requested number, and each one gets a skin,
 * hands, clothes, an optional hat, weapons, HUD overlays and a step sound source, all from the
 * pool's single loadout. Get and Put both work on the front of one linked list, so the most
 * recently returned avatar is handed out first. Put puts an avatar into a parked state, and Get
 * undoes the animation and particle parts of that state. Put depends on the animation manager,
 * which the constructor fetches before building any avatar.
 */
using System.Collections.Generic;
using GameClient.Inventory.Controllers;
using GameClient.Inventory.Loaders;
using GameClient.Managers;
using GameClient.Managers.Game;
using GameClient.Player;
using GameClient.Storage;
using GameClient.UI.HUD;
using UnityEngine;

namespace GameClient.Pools
{
    public class AvatarPool
    {
        /// <summary>
        /// Holds references to the components of one pooled avatar so that callers and the pool can
        /// reach them without searching; pool points back to the pool that made it.
        /// </summary>
        public class AvatarItem
        {
            public AvatarPool pool;
            public GameObject avatarGameObject;
            public AvatarSkinAnimationLoader skinAnimationLoader;
            public HandsItemModelLoader itemLoader;
            public CharacterAnimationController characterAnimationController;
            public PlayerSoundController playerSoundController;
            public AvatarDescription avatarDescription;
            public ThirdPersonClothesLoader[] clothesLoaders;
            public ThirdPersonWeaponLoader[] weaponLoaders;
            public WeaponModLoader[] weaponModLoaders;
            public ThirdPersonHatLoader hatLoader;
            public BurningStateParticleController burningParticleController;
        }

        private const string NickAbovePath = "Prefabs/UI/HUD/NickAbove";
        private const string DeathMarkerPath = "Prefabs/UI/HUD/DeathMarker";
        /// <summary>
        /// Unity layer index given to every pooled avatar object.
        /// </summary>
        private const int CharacterLayer = 11;

        /// <summary>
        /// Loadout shared by every avatar in this pool: each avatar gets the same clothes, hat and
        /// weapons.
        /// </summary>
        private readonly string[] clothes;
        private readonly string hat;
        /// <summary>
        /// Key is the weapon id stored in WeaponDescription.id; value is the item name given to the
        /// third-person weapon loader.
        /// </summary>
        private readonly KeyValuePair<ulong, string>[] weapons;
        private readonly bool loadWeaponMods;
        private readonly bool isDefaultAvatar;

        /// <summary>
        /// Free avatars; both Put and Get use the front, so the list behaves as a stack.
        /// </summary>
        private readonly LinkedList<AvatarItem> items = new LinkedList<AvatarItem>();

        /// <summary>
        /// Set once in the constructor and used by Put to unregister animation controllers.
        /// </summary>
        private CharacterAnimationManager characterAnimationManager;

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Checks only the first free avatar. It is false when the pool is empty and true only when
        /// every clothes loader has Clothes, every weapon loader has Weapon and every mod loader is
        /// both Loaded and Applied. The hat loader is not checked, and empty loader arrays count as
        /// ready.
        /// </summary>
        public bool Ready
        {
            get
            {
                if (Count == 0)
                    return false;

                var item = items.First.Value;
                foreach (var loader in item.clothesLoaders)
                {
                    if (loader.Clothes == null)
                        return false;
                }

                foreach (var loader in item.weaponLoaders)
                {
                    if (loader.Weapon == null)
                        return false;
                }

                foreach (var loader in item.weaponModLoaders)
                {
                    if (!loader.Loaded || !loader.Applied)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// clothes and weapons are read for their Length in Instantiate, so they must be non-null;
        /// hat may be null. The manager is fetched before the loop because each Instantiate ends in
        /// Put, which calls it. If initialSize is zero or negative, no avatars are built, and Get
        /// creates them on demand.
        /// </summary>
        public AvatarPool(int initialSize, string[] clothes, string hat, KeyValuePair<ulong, string>[] weapons, bool loadWeaponMods, bool isDefaultAvatar)
        {
            this.clothes = clothes;
            this.hat = hat;
            this.weapons = weapons;
            this.loadWeaponMods = loadWeaponMods;
            this.isDefaultAvatar = isDefaultAvatar;
            characterAnimationManager = GameMatch.instance.GetManager<CharacterAnimationManager>();
            for (int i = 0; i < initialSize; ++i)
            {
                Instantiate();
            }
        }

        /// <summary>
        /// Assembles one avatar as components on a single new GameObject, wires the descriptions to
        /// their loaders, and then parks the avatar through Put.
        /// </summary>
        private void Instantiate()
        {
            var avatarGameObject = new GameObject("AvatarPoolObject");

            var avatarPoolInfo = avatarGameObject.AddComponent<AvatarPoolInfo>();

            var skinAnimationLoader = avatarGameObject.AddComponent<AvatarSkinAnimationLoader>();
            skinAnimationLoader.ItemName = "default";

            var handsLoader = avatarGameObject.AddComponent<HandsItemModelLoader>();
            handsLoader.ItemRoot = Utility.FindChildRecursively(avatarGameObject.transform, Config.ItemDummyObjectName);
            handsLoader.ItemName = "item_knife_default";

            var clothesLoaders = new List<ThirdPersonClothesLoader>(clothes.Length);
            foreach (var clothesName in clothes)
            {
                var clothesLoader = avatarGameObject.AddComponent<ThirdPersonClothesLoader>();
                clothesLoader.ItemName = clothesName;

                clothesLoaders.Add(clothesLoader);
            }

            // A hat loader is added only when the pool has a hat; otherwise AvatarItem.hatLoader
            // stays null.
            ThirdPersonHatLoader hatLoader = null;
            if (hat != null)
            {
                var _hatLoader = avatarGameObject.AddComponent<ThirdPersonHatLoader>();
                // Hat loading is delayed for every avatar except the default one.
                _hatLoader.delayed = !isDefaultAvatar;
                _hatLoader.ItemName = hat;
                hatLoader = _hatLoader;
            }


            var burningParticleController = avatarGameObject.AddComponent<BurningStateParticleController>();
            burningParticleController.Init(BurningStateParticleController.CharacterType.Avatar);

            var avatarDescription = avatarGameObject.AddComponent<AvatarDescription>();
            // Each avatar gets its own nick and death marker instances, created on the game
            // overlay rather than under the avatar.
            avatarDescription.nickAbove = AddNickAbove();
            avatarDescription.deathMarker = AddDeathMarker();
            avatarDescription.burningStateController = burningParticleController;


            // For each weapon pair, a WeaponDescription and its loader are added to the same
            // object. The description is registered in avatarDescription.weaponDescriptions so
            // that Put can disable all of them later.
            var weaponLoaders = new List<ThirdPersonWeaponLoader>(weapons.Length);
            foreach (var pair in weapons)
            {
                var weaponData = avatarGameObject.AddComponent<WeaponDescription>();
                weaponData.id = pair.Key;
                avatarDescription.weaponDescriptions.Add(weaponData);

                var weaponLoader = avatarGameObject.AddComponent<ThirdPersonWeaponLoader>();
                weaponData.weaponLoader = weaponLoader;
                weaponLoader.ItemName = pair.Value;
                weaponLoaders.Add(weaponLoader);

                if (loadWeaponMods)
                {
                    // Mods are requested with 0 as the second argument; whatever WeaponModLoader
                    // components exist on the object are later collected by GetComponents when the
                    // item is built.
                    GameMatch.instance.GetAvatarManager().LoadWeaponMods(weaponData, 0);
                }

                // Weapons start hidden until the avatar is used.
                weaponData.WeaponEnabled = false;
            }

            var characterAnimationController = avatarGameObject.AddComponent<CharacterAnimationController>();
            // The animation and sound controllers stay disabled while pooled; neither Get nor Put
            // enables them.
            characterAnimationController.enabled = false;

            var playerSoundController = avatarGameObject.AddComponent<PlayerSoundController>();
            playerSoundController.enabled = false;

            avatarGameObject.layer = CharacterLayer;
            avatarDescription.isAlive = false;
            avatarDescription.HeadBone = Utility.FindChildRecursively(avatarGameObject.transform, GameClient.Managers.Game.AvatarManager.AvatarHeadBonePath);

            avatarDescription.isDefault = isDefaultAvatar;
            var stepSource = Audio.AudioSourcePool.Instance.CreateAudioSourceItem();
            stepSource.source.outputAudioMixerGroup = Audio.MixerGroupManager.GetThirdPersonGroup(Audio.MixerGroupManager.Group.Steps);
            // The step source is attached with worldPositionStays false and placed at the local
            // origin, so step sounds come from the avatar's position.
            stepSource.transform.SetParent(avatarGameObject.transform, false);
            stepSource.transform.localPosition = Vector3.zero;
            avatarDescription.stepSource = stepSource;
            var item = new AvatarItem
                       {
                           pool = this,
                           avatarGameObject = avatarGameObject,
                           skinAnimationLoader = skinAnimationLoader,
                           avatarDescription = avatarDescription,
                           characterAnimationController = characterAnimationController,
                           playerSoundController = playerSoundController,
                           clothesLoaders = clothesLoaders.ToArray(),
                           weaponLoaders = weaponLoaders.ToArray(),
                           weaponModLoaders = avatarGameObject.GetComponents<WeaponModLoader>(),
                           hatLoader = hatLoader,
                           burningParticleController = burningParticleController
                       };
            // This back-reference lets code that holds only the GameObject find its pool item.
            avatarPoolInfo.avatarPoolItem = item;

            // Putting the new avatar through Put gives it the same parked state as a returned one.
            Put(item);
        }

        /// <summary>
        /// Loads the prefab from Resources on every call, instantiates it under the game overlay
        /// with a reset local transform, and leaves it inactive. If the prefab is missing, it logs
        /// a fatal message and returns null.
        /// </summary>
        public NickAbove AddNickAbove()
        {
            var nickAboveAsset = UnityEngine.Resources.Load<NickAbove>(NickAbovePath);

            if (nickAboveAsset != null)
            {
                NickAbove newNick = Object.Instantiate(nickAboveAsset, Vector3.zero, Quaternion.identity) as NickAbove;

                RectTransform newNickRectTransform = newNick.GetComponent<RectTransform>();
                newNickRectTransform.SetParent(GuiManager.GameOverlayParent);
                newNickRectTransform.localPosition = Vector3.zero;
                newNickRectTransform.localRotation = Quaternion.identity;
                newNickRectTransform.localScale = Vector3.one;

                newNick.gameObject.SetActive(false);

                return newNick;
            }
            else
            {
                string msg = string.Format("Cannot load NickAbove prefab! Resource path: '{0}' ", NickAbovePath);
                GameMatch.Log.Fatal(Common.Debug.LogTag.GAME, msg);
            }

            return null;
        }

        /// <summary>
        /// Works the same way as AddNickAbove, but returns null without logging when the prefab is
        /// missing.
        /// </summary>
        public DeathMarker AddDeathMarker()
        {
            var deathMarkerAsset = UnityEngine.Resources.Load<DeathMarker>(DeathMarkerPath);

            if (deathMarkerAsset != null)
            {
                DeathMarker deathMarker = Object.Instantiate(deathMarkerAsset, Vector3.zero, Quaternion.identity) as DeathMarker;

                RectTransform newNickRectTransform = deathMarker.GetComponent<RectTransform>();
                newNickRectTransform.SetParent(GuiManager.GameOverlayParent);
                newNickRectTransform.localPosition = Vector3.zero;
                newNickRectTransform.localRotation = Quaternion.identity;
                newNickRectTransform.localScale = Vector3.one;

                deathMarker.gameObject.SetActive(false);

                return deathMarker;
            }

            return null;
        }

        /// <summary>
        /// Never fails on an empty pool: it logs an error and builds one avatar first. It then
        /// takes the front item and turns off ragdoll and both burning effects. It re-enables the
        /// animator and resets it, but leaves the animation and sound controllers disabled.
        /// </summary>
        public AvatarItem Get()
        {
            if (items.Count == 0)
            {
                Debug.LogError("Avatar pool is empty! Instantiate new object!");
                Instantiate();
            }

            var node = items.First;
            items.RemoveFirst();

            var item = node.Value;
            item.avatarGameObject.hideFlags = HideFlags.None;
            item.skinAnimationLoader.RagdollEnabled = false;
            item.skinAnimationLoader.Animator.enabled = true;
            item.skinAnimationLoader.ResetAnimator();
            item.burningParticleController.SetParticleEnabled(false);
            item.burningParticleController.SetParticleDeadEnabled(false);
            return item;
        }

        /// <summary>
        /// Parks an avatar: it hides weapons and the nick, disables sound and the description,
        /// unregisters animation and detaches the object from its parent. This happens before the
        /// avatar is stored.
        /// </summary>
        public void Put(AvatarItem item)
        {
            foreach (var weaponData in item.avatarDescription.weaponDescriptions)
            {
                weaponData.WeaponEnabled = false;
            }
            item.playerSoundController.enabled = false;
            characterAnimationManager.UnregisterCharacter(item.characterAnimationController);
            item.avatarDescription.nickAbove.HideNick();
            item.avatarDescription.enabled = false;
            item.avatarGameObject.transform.parent = null;
            item.skinAnimationLoader.RagdollEnabled = false;
            item.skinAnimationLoader.Animator.enabled = true;
            // Enabling the animator, evaluating it with a zero time step and disabling it again
            // applies a pose once before the animator is switched off.
            item.skinAnimationLoader.Animator.Update(0);
            item.skinAnimationLoader.Animator.enabled = false;
            // Parks the avatar at a fixed point 136 units below the world origin.
            item.avatarGameObject.transform.position = new Vector3(0, -136, 0);
            items.AddFirst(item);
        }
    }
}
