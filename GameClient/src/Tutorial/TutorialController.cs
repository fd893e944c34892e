/*
 * Runs a scripted tutorial match on the client. Awake builds the tutorial HUD, copies scene
 * markers (door and obstacle capsules, zombie and bot path points, spawn pose) into physics-engine
 * values exposed through static accessors, and starts ShowLogos. ShowLogos waits for the match,
 * avatar manager and camera, hides the bots and plays the get-up animation. OnPlayerGetUp then
 * starts LocomotionTutorial, and the static hooks OnDoorOpen and OnCarParked move on to the zombie
 * section and the bot firefight. Update fakes bot gunfire and starts EndTutorial when one avatar
 * remains; every static accessor reads the single instance set in Awake.
 */
using Common.Game;
using GameClient.Inventory.Loaders;
using GameClient.Managers;
using GameClient.Managers.Game;
using GameClient.Player;
using GameClient.Storage;
using GameClient.UI;
using GameClient.UI.HUD;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.Tutorial
{
    public class TutorialController : MonoBehaviour
    {
        /// <summary>
        /// Set true in Awake and false in OnDestroy, so it is true exactly while a controller is
        /// alive.
        /// </summary>
        public static bool TutorialMatch
        {
            get;
            private set;
        }

        /// <summary>
        /// Becomes true only in OnPlayerGetUp, after the camera is handed back to the avatar;
        /// nothing here resets it to false.
        /// </summary>
        public static bool PlayerReady
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts true, but Awake sets it false until the weapon pickup in LocomotionTutorial.
        /// LateUpdate shows the sight only while it is true and the tutorial is not finished.
        /// </summary>
        public static bool WeaponReady = true;

        /// <summary>
        /// Set only at the very end of EndTutorial, after the rewards close. The private
        /// tutorialFinished is set earlier, when the last bot dies.
        /// </summary>
        public static bool TutorialFinished
        {
            set;
            get;
        }

        /// <summary>
        /// Reads through the static instance, so calling this before any Awake throws a
        /// NullReferenceException; the same holds for every instance-backed accessor below.
        /// </summary>
        public static bool DoorOpened
        {
            get {
                return instance.doorOpened;
            }
        }

        public static bool ZombieUnleashed
        {
            get
            {
                return instance.zombieUnleashed;
            }
        }

        public static bool CarParked
        {
            get
            {
                return instance.carParked;
            }
        }

        /// <summary>
        /// Pose the avatar camera is moved to in ShowLogos while the black screen still covers the
        /// scene.
        /// </summary>
        public Transform preloadingCameraTransform;

        /// <summary>
        /// Local pose and parent of the avatar camera, saved in ShowLogos and restored in
        /// OnPlayerGetUp after the get-up sequence borrowed the camera.
        /// </summary>
        private Vector3 oldCamPos;
        private Quaternion oldCamRot;
        private Transform oldCamParent;

        private Transform camTr;

        private CanvasGroup gameLogo;
        private CanvasGroup blackScreen;

        private Animation getupAnimation;
        private CanvasGroup radioMessage;
        private Text radioMessageText;
        private CanvasGroup lookMessage;
        private CanvasGroup moveMessage;
        private CanvasGroup shootMessage;
        private CanvasGroup qteMessage;
        private Animation questAnimation;
        private Text questText;

        public Transform pointer;
        public Transform radio;
        public Transform weapon;
        public Transform door;
        public Animation doorAnimation;
        public AudioSource doorSound;
        public Transform zombieTrigger;
        public Transform carTrigger;
        public Transform[] zombiePathTransforms0;
        public Transform[] zombiePathTransforms1;
        public Transform[] botPathTransforms0;
        public Transform[] botPathTransforms1;
        public Transform[] botPathTransforms2;
        public Transform[] botPathTransforms3;
        public CapsuleCollider doorCollider;
        public CapsuleCollider obstacle;
        public Animation carAnimation;
        public ParticleSystem carParticles;
        public AudioSource carSound;
        public GameObject worldAudio;
        public AudioSource actionMusic;
        public AudioSource victorySound;

        /// <summary>
        /// Physics-engine copies of marker positions, built once in Awake so other code can read
        /// them without touching Unity transforms.
        /// </summary>
        private BEPUutilities.Vector3[] zombiePathPoints0;
        private BEPUutilities.Vector3[] zombiePathPoints1;
        private BEPUutilities.Vector3[][] botPathPoints;

        private BEPUutilities.Vector3 playerSpawnPosition;
        private BEPUutilities.Quaternion playerSpawnRotation;

        /// <summary>
        /// Door capsule: only the center is transformed to world space; half height and radius come
        /// straight from the collider's own fields.
        /// </summary>
        private BEPUutilities.Vector3 doorPosition;
        private float doorHalfHeight;
        private float doorRadius;

        private BEPUutilities.Vector3 obstaclePosition;
        private float obstacleHalfHeight;
        private float obstacleRadius;

        public static BEPUutilities.Vector3 DoorPosition
        {
            get
            {
                return instance.doorPosition;
            }
        }

        public static float DoorHalfHeight
        {
            get
            {
                return instance.doorHalfHeight;
            }
        }

        public static float DoorRadius
        {
            get
            {
                return instance.doorRadius;
            }
        }

        public static BEPUutilities.Vector3 ObstaclePosition
        {
            get
            {
                return instance.obstaclePosition;
            }
        }

        public static float ObstacleHalfHeight
        {
            get
            {
                return instance.obstacleHalfHeight;
            }
        }

        public static float ObstacleRadius
        {
            get
            {
                return instance.obstacleRadius;
            }
        }

        public static BEPUutilities.Vector3 PlayerSpawnPosition
        {
            get
            {
                return instance.playerSpawnPosition;
            }
        }

        public static BEPUutilities.Quaternion PlayerSpawnRotation
        {
            get
            {
                return instance.playerSpawnRotation;
            }
        }

        /// <summary>
        /// Returns the live jagged array built in Awake, not a copy, so a caller that writes into
        /// it changes what later callers read.
        /// </summary>
        public static BEPUutilities.Vector3[][] GetBotPathPoints()
        {
            return instance.botPathPoints;
        }

        public static BEPUutilities.Vector3[] GetZombiePathPoints0()
        {
            return instance.zombiePathPoints0;
        }

        public static BEPUutilities.Vector3[] GetZombiePathPoints1()
        {
            return instance.zombiePathPoints1;
        }

        /// <summary>
        /// Assigned in Awake; every static property, getter and hook in this class dereferences it.
        /// </summary>
        private static TutorialController instance;

        /// <summary>
        /// Turns on auto aim and auto shoot for the zombie section and starts ZombieTutorial on the
        /// instance; each call starts another coroutine.
        /// </summary>
        public static void OnDoorOpen()
        {
            PlayerPreferences.AutoAim = true;
            PlayerPreferences.AutoShoot = true;
            instance.doorOpened = true;
            instance.StartCoroutine(instance.ZombieTutorial());
        }

        /// <summary>
        /// Sets carParked, which switches on the fake bot gunfire in Update, and shows the bot
        /// renderers hidden in ShowLogos. botRenderers must already be filled by ShowLogos, or the
        /// loop throws. Auto aim and auto shoot come back on after ZombieTutorial turned them off.
        /// </summary>
        public static void OnCarParked()
        {
            instance.carParked = true;
            for (int i = 0; i < instance.botRenderers.Length; i++)
            {
                instance.botRenderers[i].enabled = true;
            }
            PlayerPreferences.AutoAim = true;
            PlayerPreferences.AutoShoot = true;
        }

        private void Awake()
        {
            TutorialMatch = true;

            // The prefab's child names must match the Find calls below, or Find returns null and
            // GetComponent throws.
            hud = Instantiate(UnityEngine.Resources.Load<Transform>("Prefabs/UI/HUD/TutorialHUD"));
            hud.name = "Tutorial HUD";
            hud.SetParent(MainCanvas.Canvas.transform, false);

            gameLogo = hud.Find("Deathpool").GetComponent<CanvasGroup>();
            blackScreen = hud.Find("Background").GetComponent<CanvasGroup>();
            lookMessage = hud.Find("Look").GetComponent<CanvasGroup>();
            moveMessage = hud.Find("Walk").GetComponent<CanvasGroup>();
            shootMessage = hud.Find("Shoot").GetComponent<CanvasGroup>();
            qteMessage = hud.Find("QteFight").GetComponent<CanvasGroup>();

            radioMessage = hud.Find("RadioMessage").GetComponent<CanvasGroup>();
            radioMessageText = radioMessage.GetComponentInChildren<Text>();

            Transform questTransform = hud.Find("Quest");
            questAnimation = questTransform.GetComponent<Animation>();
            questText = questTransform.Find("Text").GetComponent<Text>();

            // Auto aim and shoot stay off for the walking part; OnDoorOpen turns them back on.
            PlayerPreferences.AutoAim = false;
            PlayerPreferences.AutoShoot = false;

            instance = this;

            getupAnimation = GetComponent<Animation>();

            // Hides the sight in LateUpdate until the weapon is picked up.
            TutorialController.WeaponReady = false;

            // TransformPoint turns the collider's local center into a world position; for example,
            // height 2 gives a half height of 1.
            doorPosition = doorCollider.transform.TransformPoint(doorCollider.center).ToBepu();
            doorHalfHeight = doorCollider.height * 0.5f;
            doorRadius = doorCollider.radius;

            obstaclePosition = obstacle.transform.TransformPoint(obstacle.center).ToBepu();
            obstacleHalfHeight = obstacle.height * 0.5f;
            obstacleRadius = obstacle.radius;

            // Each path array is copied index by index from its marker transforms, so path order
            // follows the inspector order.
            zombiePathPoints0 = new BEPUutilities.Vector3[zombiePathTransforms0.Length];

            for (int i = 0; i < zombiePathPoints0.Length; i++)
            {
                zombiePathPoints0[i] = zombiePathTransforms0[i].position.ToBepu();
            }

            zombiePathPoints1 = new BEPUutilities.Vector3[zombiePathTransforms1.Length];

            for (int i = 0; i < zombiePathPoints1.Length; i++)
            {
                zombiePathPoints1[i] = zombiePathTransforms1[i].position.ToBepu();
            }

            // Four bot paths, one per bot path transform array.
            botPathPoints = new BEPUutilities.Vector3[4][];

            botPathPoints[0] = new BEPUutilities.Vector3[botPathTransforms0.Length];

            for (int i = 0; i < botPathTransforms0.Length; i++)
            {
                botPathPoints[0][i] = botPathTransforms0[i].position.ToBepu();
            }

            botPathPoints[1] = new BEPUutilities.Vector3[botPathTransforms1.Length];

            for (int i = 0; i < botPathTransforms1.Length; i++)
            {
                botPathPoints[1][i] = botPathTransforms1[i].position.ToBepu();
            }

            botPathPoints[2] = new BEPUutilities.Vector3[botPathTransforms2.Length];

            for (int i = 0; i < botPathTransforms2.Length; i++)
            {
                botPathPoints[2][i] = botPathTransforms2[i].position.ToBepu();
            }

            botPathPoints[3] = new BEPUutilities.Vector3[botPathTransforms3.Length];

            for (int i = 0; i < botPathTransforms3.Length; i++)
            {
                botPathPoints[3][i] = botPathTransforms3[i].position.ToBepu();
            }

            // The spawn pose is taken from this object's parent, so the controller must sit under
            // a parent transform.
            playerSpawnPosition = transform.parent.position.ToBepu();
            playerSpawnRotation = transform.parent.rotation.ToBepu();

            // ShowLogos polls until the match is ready, so it is safe to start before the match
            // exists.
            StartCoroutine(ShowLogos());
        }

        /// <summary>
        /// Removes the HUD objects this controller instantiated and clears the TutorialMatch flag.
        /// </summary>
        private void OnDestroy()
        {
            if (hud)
            {
                Destroy(hud.gameObject);
            }

            if (rewardHud)
            {
                Destroy(rewardHud.gameObject);
            }

            TutorialMatch = false;
        }

        private void Update()
        {
            // Once the last bot has died, Update does nothing more; EndTutorial takes over.
            if (tutorialFinished)
            {
                return;
            }

            // MatchInfo is hidden every frame, so it stays hidden even if other code turns it back
            // on.
            if (MatchInfo.Instance && MatchInfo.Instance.gameObject.activeSelf)
            {
                MatchInfo.Instance.gameObject.SetActive(false);
            }

            if (carParked)
            {
                // Game-state time is in ticks, which is why every interval below goes through
                // ToTicks.
                int time = GameMatch.instance.gamestate.Time;

                // Every bot aims at the position stored in row 0 of the transformation table.
                Vector3 targetPosition = GameMatch.instance.gamestate.tables.transformation.data[0].position.ToUnity();

                // Starts at row 1 to skip row 0. enemyShootInfo is indexed by the current table
                // row, and it was sized in ShowLogos from the avatar count at that time.
                for (int i = 1; i < GameMatch.instance.gamestate.tables.avatar.Count; i++)
                {
                    ulong id = GameMatch.instance.gamestate.tables.avatar.ids[i];

                    // When a cycle ends, a new one starts that lasts shootInterval plus
                    // idleInterval. Example: shoot 0.5 s and idle 0.3 s give an end 0.8 s ahead.
                    if (enemyShootInfo[i].end <= time)
                    {
                        enemyShootInfo[i].end = time + enemyShootInfo[i].shootInterval + enemyShootInfo[i].idleInterval;
                    }

                    // Fires only while the remaining time exceeds the idle interval, which is the
                    // first shootInterval of each cycle, and at most once every 0.2 s.
                    if (enemyShootInfo[i].end - time > enemyShootInfo[i].idleInterval
                        && enemyShootInfo[i].lastShotTime < time - (0.2f).ToTicks())
                    {
                        enemyShootInfo[i].lastShotTime = time;

                        AvatarDescription avatarDescription = avatarManager.GetAvatarDescription(id);
                        // Prefers weapon slot 1 and falls back to slot 0 when slot 1 is disabled.
                        WeaponDescription weaponDescription = avatarDescription.weaponDescriptions[1];

                        if (!weaponDescription.WeaponEnabled)
                        {
                            weaponDescription = avatarDescription.weaponDescriptions[0];
                        }

                        WeaponLoader weaponLoader = weaponDescription.weaponLoader;
                        EffectManager.CreateWeaponShotEffect(effectManager, weaponLoader, false, 0.0f);
                        Vector3 origin = GameMatch.instance.gamestate.tables.transformation.data[i].position.ToUnity();
                        // A random 0.5-unit offset scatters the shots. This origin only sets the
                        // direction; the effect itself starts at the weapon loader's shell effect
                        // transform.
                        origin = origin + Random.onUnitSphere * 0.5f;
                        Vector3 forward = targetPosition - origin;
                        forward.Normalize();
                        EffectManager.TracerData tracerData = new EffectManager.TracerData();
                        tracerData.avatarDescription = avatarDescription;
                        tracerData.trace = weaponDescription.weaponLoader.Description.trace;

                        EffectManager.CreateHitEffect(
                            effectManager,
                            true,
                            id,
                            weaponLoader.WeaponShellEffectTransform1.position + forward * 0.5f,
                            forward,
                            weaponLoader.WeaponShellEffectTransform1.position,
                            tracerData);
                    }
                }

                // tutorialFinished is set before EndTutorial starts, so later frames return early
                // and the coroutine starts only once.
                if (GameMatch.instance.gamestate.tables.avatar.Count == 1)
                {
                    tutorialFinished = true;
                    StartCoroutine(EndTutorial());
                }
            }
        }

        /// <summary>
        /// Runs after the Update calls each frame and forces the regular HUD into the tutorial
        /// layout, overriding anything that turned those elements back on.
        /// </summary>
        private void LateUpdate()
        {
            if (WeaponInfoPanel.Instance)
            {
                WeaponInfoPanel.Instance.gameObject.SetActive(false);
            }

            if (DeathLog.Instance)
            {
                DeathLog.Instance.gameObject.SetActive(false);
            }

            if (Sight.Instance)
            {
                bool enableSight = WeaponReady && !tutorialFinished;

                if (Sight.Instance.gameObject.activeSelf != enableSight)
                {
                    Sight.Instance.gameObject.SetActive(enableSight);
                }
            }

            GuiManager.Instance.shootButton.SetActive(false);
            // The aim button appears only after the door opens and disappears when the tutorial
            // finishes.
            GuiManager.Instance.aimButton.SetActive(DoorOpened && !tutorialFinished);
            GuiManager.Instance.sprintButton.SetActive(false);
            GuiManager.Instance.crouchButton.SetActive(false);
            GuiManager.Instance.settingsButton.SetActive(false);
            MiniMapImage.SetDisabled();
        }

        /// <summary>
        /// Puts the camera back under its saved parent with its saved local pose, marks the player
        /// ready and starts the walking part.
        /// </summary>
        private void OnPlayerGetUp()
        {
            camTr.SetParent(oldCamParent, false);
            camTr.localPosition = oldCamPos;
            camTr.localRotation = oldCamRot;
            PlayerReady = true;
            StartCoroutine(LocomotionTutorial());
        }

        private bool doorOpened = false;
        private bool zombieUnleashed = false;
        private bool carParked = false;

        private AvatarManager avatarManager;
        private EffectManager effectManager;

        private bool tutorialFinished = false;

        private Transform hud;
        private Transform rewardHud;

        /// <summary>
        /// Per-row gunfire timing for the fake bot fire; all values are game ticks.
        /// </summary>
        private struct EnemyShootInfo
        {
            public int lastShotTime;
            public int end;
            public int shootInterval;
            public int idleInterval;
        }

        private EnemyShootInfo[] enemyShootInfo;

        /// <summary>
        /// Fades every AudioSource under worldAudio from its starting volume by 0.2 per second, so
        /// the fade takes about 5 seconds, then deactivates worldAudio.
        /// </summary>
        private IEnumerator AttenuateSound()
        {
            AudioSource[] audio = worldAudio.GetComponentsInChildren<AudioSource>();
            float[] initialVolume = new float[audio.Length];

            for (int i = 0; i < initialVolume.Length; i++)
            {
                initialVolume[i] = audio[i].volume;
            }

            float attenuation = 1.0f;

            while (attenuation >= 0.0f)
            {
                attenuation -= 0.2f * Time.deltaTime;

                for (int i = 0; i < audio.Length; i++)
                {
                    audio[i].volume = initialVolume[i] * attenuation;
                }

                yield return null;
            }

            worldAudio.SetActive(false);
        }

        /// <summary>
        /// Waits one second after the last kill, then starts the audio fade without waiting for it.
        /// It shows the final radio message and the reward HUD, and waits for
        /// RewardController.RewardsOpened. Last it records MainMenuTutorStep 1 and sets
        /// TutorialFinished.
        /// </summary>
        private IEnumerator EndTutorial()
        {
            yield return new WaitForSeconds(1.0f);

            StartCoroutine(AttenuateSound());

            radioMessageText.text = LocalizationManager.instance.GetLocalizedValue("we_take_you");
            yield return ShowImage(radioMessage, 2.0f);
            yield return new WaitForSeconds(1.0f);
            yield return HideImage(radioMessage, 2.0f);

            rewardHud = Instantiate(UnityEngine.Resources.Load<Transform>("Prefabs/UI/HUD/Reward"));
            rewardHud.name = "Reward HUD";
            rewardHud.SetParent(MainCanvas.Canvas.transform, false);

            yield return ShowImage(blackScreen, 1.0f);

            GuiManager.Instance.joystick.gameObject.SetActive(false);

            victorySound.Play();
            RewardController.Launch();

            while (!RewardController.RewardsOpened)
            {
                yield return null;
            }

            yield return new WaitForSeconds(2.0f);

            Destroy(rewardHud.gameObject);

            PlayerPreferences.MainMenuTutorStep = 1;
            TutorialFinished = true;
        }

        /// <summary>
        /// Polls each frame until the camera is within sqrt(2) units of the zombie trigger on the
        /// XZ plane. Example: dx 1 and dz 1 give 2, which is not greater than 2, so the wait ends.
        /// </summary>
        private IEnumerator ZombieTutorial()
        {
            Transform localAvatarTransform = avatarManager.LocalAvatarCamera.transform;
            Vector3 delta;

            do
            {
                yield return null;
                delta = localAvatarTransform.position - zombieTrigger.position;
            }
            while (delta.x * delta.x + delta.z * delta.z > 2f);

            zombieUnleashed = true;
            // The joystick is off while the shoot prompt shows, so the player stays in place for
            // the first zombie.
            GuiManager.Instance.joystick.gameObject.SetActive(false);

            yield return ShowImage(shootMessage, 2.0f);

            // Waits while two zombies remain, that is until the first one is gone.
            while (GameMatch.instance.gamestate.tables.zombie.count == 2)
            {
                yield return null;
            }

            GuiManager.Instance.joystick.gameObject.SetActive(true);
            yield return HideImage(shootMessage, 2.0f);

            radioMessageText.text = LocalizationManager.instance.GetLocalizedValue("are_you_all_right");
            yield return ShowImage(radioMessage, 2.0f);
            yield return new WaitForSeconds(2.5f);
            yield return HideImage(radioMessage, 2.0f);

            // Waits until a QTE fight starts or no zombies are left; the QTE prompt appears only
            // in the first case.
            while (GameMatch.instance.gamestate.tables.qteFight.count == 0 &&
                GameMatch.instance.gamestate.tables.zombie.count != 0)
            {
                yield return null;
            }

            if (GameMatch.instance.gamestate.tables.qteFight.count != 0)
            {
                yield return ShowImage(qteMessage, 2.0f);

                while (GameMatch.instance.gamestate.tables.qteFight.count != 0)
                {
                    yield return null;
                }

                yield return HideImage(qteMessage, 2.0f);
            }

            // Auto aim and shoot go off for the walk to the car; OnCarParked turns them on again.
            PlayerPreferences.AutoAim = false;
            PlayerPreferences.AutoShoot = false;

            // Waits while the camera's z is greater than the trigger's z, and ends once the camera
            // reaches or passes the trigger along z.
            while (carTrigger.position.z - localAvatarTransform.position.z < 0)
            {
                yield return null;
            }

            carAnimation.Play();
            carParticles.Play();
            carSound.Play();

            yield return new WaitForSeconds(1.3f);

            actionMusic.Play();
            radioMessageText.text = LocalizationManager.instance.GetLocalizedValue("kill_them_all");
            yield return ShowImage(radioMessage, 2.0f);
            yield return new WaitForSeconds(2.5f);
            yield return HideImage(radioMessage, 2.0f);

            // The coroutine finishes only when the kill quest shows 4 of 4.
            yield return Kill();
        }

        private IEnumerator LocomotionTutorial()
        {
            // Fades out the radio message that ShowLogos left on screen.
            yield return HideImage(radioMessage, 2.0f);

            yield return ShowLookAroundMessage();
            yield return new WaitForSeconds(1.0f);
            yield return ShowMoveAroundMessage();

            yield return Pickup(radio, "take_radio");

            radioMessageText.text = LocalizationManager.instance.GetLocalizedValue("find_weapon");
            yield return ShowImage(radioMessage, 2.0f);
            yield return new WaitForSeconds(1);
            yield return HideImage(radioMessage, 2.0f);

            yield return new WaitForSeconds(1.0f);

            yield return Pickup(weapon, "take_weapon");
            // Set after the pickup, so the sight appears only once the weapon is taken.
            TutorialController.WeaponReady = true;

            radioMessageText.text = LocalizationManager.instance.GetLocalizedValue("warning");
            yield return ShowImage(radioMessage, 2.0f);
            yield return new WaitForSeconds(1);
            yield return HideImage(radioMessage, 2.0f);

            yield return OpenDoor();
        }

        /// <summary>
        /// Done when the target is within 1 unit on the XZ plane and in front of the camera: the
        /// dot with forward must be at least 0.7 times the distance, about 46 degrees off center.
        /// Example: at distance 0.8 the dot must reach 0.56. If the check already holds, the quest
        /// text and pointer are skipped.
        /// </summary>
        private IEnumerator Pickup(Transform target, string text)
        {
            Transform avatarTransform = GameMatch.instance.GetAvatarManager().LocalAvatarCamera.transform;
            Vector3 delta = target.position - avatarTransform.position;
            delta.y = 0;
            float distance = Vector3.Magnitude(delta);

            if (distance > 1.0f || Vector3.Dot(delta, avatarTransform.forward) < (0.7f * distance))
            {
                questText.text = LocalizationManager.instance.GetLocalizedValue(text);
                questAnimation.PlayQueued("StartQuest");
                pointer.transform.position = target.position;
                pointer.gameObject.SetActive(true);

                delta = target.position - avatarTransform.position;
                delta.y = 0;
                distance = Vector3.Magnitude(delta);

                while (distance > 1.0f || Vector3.Dot(avatarTransform.forward, delta) < (0.7f * distance))
                {
                    yield return null;

                    delta = target.position - avatarTransform.position;
                    delta.y = 0;
                    distance = Vector3.Magnitude(delta);
                }

                questAnimation.PlayQueued("FinishQuest");
            }

            // The target object and the pointer are hidden whether or not the player had to walk
            // there.
            target.gameObject.SetActive(false);
            pointer.gameObject.SetActive(false);
        }

        /// <summary>
        /// Uses the same reach-and-face test as Pickup, without quest text. Then it plays the door
        /// animation with the sound 0.2 s later; doorOpened is set only by OnDoorOpen.
        /// </summary>
        private IEnumerator OpenDoor()
        {
            Transform avatarTransform = avatarManager.LocalAvatarCamera.transform;
            Vector3 delta = door.position - avatarTransform.position;
            delta.y = 0;
            float distance = Vector3.Magnitude(delta);

            if (distance > 1.0f || Vector3.Dot(delta, avatarTransform.forward) < (0.7f * distance))
            {
                pointer.transform.position = door.position;
                pointer.gameObject.SetActive(true);

                delta = door.position - avatarTransform.position;
                delta.y = 0;
                distance = Vector3.Magnitude(delta);

                while (distance > 1.0f || Vector3.Dot(avatarTransform.forward, delta) < (0.7f * distance))
                {
                    yield return null;

                    delta = door.position - avatarTransform.position;
                    delta.y = 0;
                    distance = Vector3.Magnitude(delta);
                }
            }

            pointer.gameObject.SetActive(false);
            doorAnimation.Play();
            yield return new WaitForSeconds(0.2f);
            doorSound.Play();
        }

        /// <summary>
        /// Kills are counted as 5 minus the avatar count. Example: the player and four bots give
        /// 0/4, and one avatar left gives 4/4.
        /// </summary>
        private IEnumerator Kill()
        {
            string killMessage = LocalizationManager.instance.GetLocalizedValue("kill_tutorial");
            int totalKills = 5 - GameMatch.instance.gamestate.tables.avatar.count;
            questText.text = killMessage + ": " + totalKills + "/4";
            questAnimation.PlayQueued("StartQuest");

            while (totalKills < 4)
            {
                yield return null;

                totalKills = 5 - GameMatch.instance.gamestate.tables.avatar.count;
                questText.text = killMessage + ": " + totalKills + "/4";
            }

            yield return new WaitForSeconds(1.0f);

            questAnimation.PlayQueued("FinishQuest");
        }

        /// <summary>
        /// Waits until the camera turns so that the dot with its starting direction drops to 0.9 or
        /// below, about 26 degrees. The joystick comes back only after this step.
        /// </summary>
        private IEnumerator ShowLookAroundMessage()
        {
            Camera avatarCamera = avatarManager.LocalAvatarCamera;
            yield return ShowImage(lookMessage, 2.0f);

            Vector3 initialDirection = avatarCamera.transform.forward;
            while (Vector3.Dot(initialDirection, avatarCamera.transform.forward) > 0.9f)
            {
                yield return null;
            }
            GuiManager.Instance.joystick.gameObject.SetActive(true);
            yield return HideImage(lookMessage, 2.0f);
        }

        /// <summary>
        /// The start position is taken before the fade-in, and the step ends after moving 1 unit
        /// from it (a squared length of 1 is a distance of 1).
        /// </summary>
        private IEnumerator ShowMoveAroundMessage()
        {
            Camera avatarCamera = avatarManager.LocalAvatarCamera;
            Vector3 initialPosition = avatarCamera.transform.position;
            yield return ShowImage(moveMessage, 2.0f);

            while ((initialPosition - avatarCamera.transform.position).sqrMagnitude < 1.0f)
            {
                yield return null;
            }

            yield return HideImage(moveMessage, 2.0f);
        }

        /// <summary>
        /// Polls once per frame for each of the match, the local avatar id, the avatar manager and
        /// its camera, in that order, because each depends on the one before.
        /// </summary>
        private IEnumerator ShowLogos()
        {
            Camera camera = null;

            while (GameMatch.instance == null)
            {
                yield return null;
            }

            while (GameMatch.instance.localAvatarID == 0)
            {
                yield return null;
            }

            while ((avatarManager = GameMatch.instance.GetAvatarManager()) == null)
            {
                yield return null;
            }

            while ((camera = avatarManager.LocalAvatarCamera) == null)
            {
                yield return null;
            }

            camTr = camera.transform;
            oldCamPos = camTr.localPosition;
            oldCamRot = camTr.localRotation;
            oldCamParent = camTr.parent;

            // The camera shows the preloading pose until it is handed to this object below.
            camTr.SetPositionAndRotation(preloadingCameraTransform.position, preloadingCameraTransform.rotation);

            // One timing entry per avatar row, row 0 included. An extra 0 to 2 s random delay
            // spreads the first shots so bots do not fire together.
            enemyShootInfo = new EnemyShootInfo[GameMatch.instance.gamestate.tables.avatar.Count];

            for (int i = 0; i < enemyShootInfo.Length; i++)
            {
                enemyShootInfo[i].shootInterval = (Random.Range(0.2f, 1.0f)).ToTicks();
                enemyShootInfo[i].idleInterval = (Random.Range(0.2f, 1.0f)).ToTicks();
                enemyShootInfo[i].end = GameMatch.instance.gamestate.Time + enemyShootInfo[i].shootInterval + enemyShootInfo[i].idleInterval + Random.Range(0.0f, 2.0f).ToTicks();
            }

            effectManager = GameMatch.instance.GetManager<EffectManager>();

            // Collects the renderers of every avatar except the local one and hides them until
            // OnCarParked.
            List<Renderer> botRendererList = new List<Renderer>();

            for (int i = 0; i < GameMatch.instance.gamestate.tables.avatar.count; i++)
            {
                if (GameMatch.instance.gamestate.tables.avatar.ids[i] != GameMatch.instance.localAvatarID)
                {
                    AvatarDescription avatar = avatarManager.GetAvatarDescription(GameMatch.instance.gamestate.tables.avatar.ids[i]);
                    botRendererList.AddRange(avatar.gameObject.GetComponentsInChildren<Renderer>());
                }
            }

            botRenderers = botRendererList.ToArray();

            for (int i = 0; i < botRenderers.Length; i++)
            {
                botRenderers[i].enabled = false;
            }

            // Waits one more frame before taking over the camera.
            yield return null;

            GuiManager.Instance.joystick.gameObject.SetActive(false);

            // Parents the camera to this object with a zero local pose, so the get-up animation on
            // this object drives the view.
            camTr.SetParent(transform, false);
            camTr.localPosition = Vector3.zero;
            camTr.localRotation = Quaternion.identity;

            radioMessageText.text = LocalizationManager.instance.GetLocalizedValue("is_there_anyone_alive");
            yield return ShowImage(radioMessage, 2.0f);
            yield return new WaitForSeconds(1.0f);
            // A speed of 0.25 lifts the black screen over about 4 seconds.
            yield return HideImage(blackScreen, 0.25f);

            getupAnimation.Play();
        }

        /// <summary>
        /// Fades in, holds for holdTime seconds, then fades out, each at its own speed.
        /// </summary>
        private IEnumerator ShowAndHideImage(CanvasGroup canvasGroup, float showSpeed, float hideSpeed, float holdTime)
        {
            yield return ShowImage(canvasGroup, showSpeed);
            yield return new WaitForSeconds(holdTime);
            yield return HideImage(canvasGroup, hideSpeed);
        }

        /// <summary>
        /// Always starts from alpha 0, whatever the current value, and rises by speed per second.
        /// Speed 2 takes about 0.5 s; alpha ends at exactly 1.
        /// </summary>
        private IEnumerator ShowImage(CanvasGroup canvasGroup, float speed)
        {
            float alpha = 0f;

            while (alpha < 1.0f)
            {
                canvasGroup.alpha = alpha;
                alpha += speed * Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            canvasGroup.alpha = 1f;
        }

        /// <summary>
        /// Starts from the current alpha, so a group already at 0 is only set to 0. Speed 2 from
        /// full takes about 0.5 s.
        /// </summary>
        private IEnumerator HideImage(CanvasGroup canvasGroup, float speed)
        {
            float alpha = canvasGroup.alpha;

            while (alpha > 0f)
            {
                canvasGroup.alpha = alpha;
                alpha -= speed * Time.deltaTime;
                yield return null;
            }

            canvasGroup.alpha = 0f;
        }

        /// <summary>
        /// Filled in ShowLogos and null until then, which OnCarParked relies on.
        /// </summary>
        private Renderer[] botRenderers;
    }
}
