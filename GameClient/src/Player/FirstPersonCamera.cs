using GameClient.Inventory.Loaders;
using GameClient.Inventory.Weapons;
using GameClient.Managers.Game;
using UnityEngine;

namespace GameClient.Player
{
    /// <summary>
    /// A first-person camera rig: a camera root at eye height and the world camera, which sits on
    /// its root while attached and can be detached to be moved on its own.
    /// </summary>
    public class FirstPersonCamera : MonoBehaviour
    {
        public float avatarHeight = 1.54f;

        public GameObject CameraRootObject { get; private set; }
        public Transform CameraRootTransform { get { return CameraRootObject.transform; } }
        public Transform WorldCameraRoot { get; private set; }
        public GameObject WorldCameraObject { get; private set; }
        public Camera WorldCamera { get; private set; }

        protected virtual void Awake()
        {
            CameraRootObject = new GameObject("Camera Root");
            CameraRootObject.transform.SetParent(transform, false);
            CameraRootObject.transform.localPosition = new Vector3(0, avatarHeight, 0);
            WorldCameraRoot = new GameObject("World Camera Root").transform;
            WorldCameraRoot.SetParent(CameraRootObject.transform, false);
            WorldCameraObject = new GameObject("World Camera");
            WorldCamera = WorldCameraObject.AddComponent<Camera>();
            AttachCamera();
        }

        protected virtual void OnDestroy()
        {
            // The world camera may be detached from this object's hierarchy.
            if (WorldCameraObject != null)
            {
                Destroy(WorldCameraObject);
            }
        }

        public void AttachCamera()
        {
            WorldCameraObject.transform.SetParent(WorldCameraRoot, false);
            WorldCameraObject.transform.localPosition = Vector3.zero;
            WorldCameraObject.transform.localRotation = Quaternion.identity;
        }

        public void DetachCamera()
        {
            WorldCameraObject.transform.SetParent(null, true);
        }
    }

    /// <summary>
    /// The local player's camera: turns with the local input, rises and sinks with the match's
    /// camera offset, and carries the first-person weapon under the world camera.
    /// </summary>
    public class FirstPersonCameraWithWeaponCamera : FirstPersonCamera
    {
        public GameObject WeaponMainRootObject { get; private set; }
        public GameObject WeaponSwayObject { get; private set; }
        public WeaponSway WeaponSway { get; private set; }
        public CameraSway CameraSway { get; private set; }
        public Animator CameraAnimator { get; private set; }
        public Animator CameraWithWeaponAnimator { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            WeaponMainRootObject = new GameObject("Weapon Main Root");
            WeaponMainRootObject.transform.SetParent(WorldCameraObject.transform, false);
            WeaponSwayObject = new GameObject("Weapon Sway");
            WeaponSwayObject.transform.SetParent(WeaponMainRootObject.transform, false);
            WeaponSway = WeaponSwayObject.AddComponent<WeaponSway>();
            CameraSway = CameraRootObject.AddComponent<CameraSway>();
            // The camera clips move the world camera; the weapon clips move the weapon with it.
            CameraAnimator = WorldCameraRoot.gameObject.AddComponent<Animator>();
            CameraWithWeaponAnimator = WeaponMainRootObject.AddComponent<Animator>();
        }

        private void LateUpdate()
        {
            var gameMatch = GameMatch.instance;
            if (gameMatch == null || gameMatch.localInput == null)
            {
                return;
            }

            CameraRootTransform.localPosition = new Vector3(0, avatarHeight + gameMatch.cameraYOffset, 0);
            CameraRootTransform.rotation = Quaternion.Euler(gameMatch.localInput.pitch, gameMatch.localInput.yaw, 0);
        }
    }

    /// <summary>
    /// Sway and recoil of the held weapon: the sway object bobs by the current sway settings while
    /// the local player moves, sits at the sight's aim offsets, and each shot kicks it back.
    /// </summary>
    public class WeaponSway : MonoBehaviour
    {
        private const float RecoilDistance = 0.03f;
        private const float RecoilRecoverySpeed = 0.3f;

        private WeaponModelDescription.SwaySettings settings = new WeaponModelDescription.SwaySettings();
        private Vector3 positionOffset;
        private Vector3 rotationOffset;
        private float recoil;
        private float phase;

        public void SetSwaySettings(WeaponModelDescription.SwaySettings settings, Vector3 aimPositionOffset, Vector3 aimRotationOffset)
        {
            this.settings = settings;
            positionOffset = aimPositionOffset;
            rotationOffset = aimRotationOffset;
        }

        public void ApplyRecoil()
        {
            recoil = RecoilDistance;
        }

        private void LateUpdate()
        {
            var gameMatch = GameMatch.instance;
            bool moving = gameMatch != null && gameMatch.localInput != null && (gameMatch.localInput.buttons & MoveButtons) != 0;
            if (moving)
            {
                phase += Time.deltaTime * settings.frequency * 2f * Mathf.PI;
            }
            recoil = Mathf.Max(0, recoil - RecoilRecoverySpeed * Time.deltaTime);
            float wave = moving ? Mathf.Sin(phase) : 0;
            transform.localPosition = positionOffset + settings.positionAmplitude * wave + new Vector3(0, 0, -recoil);
            var rotation = rotationOffset + settings.rotationAmplitude * wave;
            transform.localRotation = Quaternion.Euler(rotation.x, rotation.y, rotation.z);
        }

        internal const global::Common.Game.Input.Buttons MoveButtons = global::Common.Game.Input.Buttons.Forward | global::Common.Game.Input.Buttons.Backward
            | global::Common.Game.Input.Buttons.Left | global::Common.Game.Input.Buttons.Right;
    }

    /// <summary>
    /// Head bob of the camera while walking (up and down) or strafing (side to side): it moves the
    /// world camera root under the camera root while the local player moves.
    /// </summary>
    public class CameraSway : MonoBehaviour
    {
        private const float Amplitude = 0.02f;
        private const float Frequency = 2f;

        private Vector3 axis = Vector3.up;
        private float phase;

        public void SetWalkSettings()
        {
            axis = Vector3.up;
        }

        public void SetStrafeSettings()
        {
            axis = Vector3.right;
        }

        private void LateUpdate()
        {
            var gameMatch = GameMatch.instance;
            var camera = GetComponentInParent<FirstPersonCamera>();
            if (gameMatch == null || gameMatch.localInput == null || camera == null)
            {
                return;
            }
            bool moving = (gameMatch.localInput.buttons & WeaponSway.MoveButtons) != 0;
            phase = moving ? phase + Time.deltaTime * Frequency * 2f * Mathf.PI : 0;
            camera.WorldCameraRoot.localPosition = axis * (Amplitude * Mathf.Sin(phase));
        }
    }

    /// <summary>
    /// Aim zoom of the local camera for the weapon in hand: the world camera's field of view goes
    /// to the character sheet's aim value while the local avatar aims, back to the default when not.
    /// </summary>
    public class CameraAimController : MonoBehaviour
    {
        public WeaponLoader weaponLoader;

        private void LateUpdate()
        {
            var gameMatch = GameMatch.instance;
            var camera = GetComponent<FirstPersonCamera>();
            if (gameMatch == null || camera == null || weaponLoader == null || gameMatch.localAvatarID == 0)
            {
                return;
            }
            global::Common.CharacterState state;
            bool aiming = gameMatch.gamestate.tables.characterState.TryGetCopy(gameMatch.localAvatarID, out state) && state.aim == global::Common.CharacterState.Aim.Aim;
            var sheet = gameMatch.localCharSheetParams;
            float fov = aiming ? sheet.aimWorldCameraFov : sheet.defaultWorldCameraFov;
            if (fov > 0)
            {
                camera.WorldCamera.fieldOfView = Mathf.MoveTowards(camera.WorldCamera.fieldOfView, fov, Mathf.Max(sheet.aimingSpeed, 1f) * 60f * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Keeps the death camera where the local player died, turned towards the killer while the
    /// killer's avatar is known.
    /// </summary>
    public class DeathCameraAnimator : MonoBehaviour
    {
        public AvatarManager avatarManager;
        public ulong killerId;
        public Vector3 deathPosition;

        private void LateUpdate()
        {
            transform.position = deathPosition;
            var killer = killerId == 0 ? null : avatarManager.GetAvatarDescription(killerId);
            if (killer != null)
            {
                transform.LookAt(killer.HeadBone != null ? killer.HeadBone.position : killer.transform.position);
            }
        }
    }

    /// <summary>
    /// Frame timing probe of the graphics (debug only): the last frame's time and the slowest
    /// frame seen, in milliseconds.
    /// </summary>
    public class GraphicsDebugTimer : MonoBehaviour
    {
        public static float lastFrameMs;
        public static float slowestFrameMs;

        private void Update()
        {
            lastFrameMs = Time.unscaledDeltaTime * 1000f;
            slowestFrameMs = Mathf.Max(slowestFrameMs, lastFrameMs);
        }
    }

    /// <summary>
    /// Burning particles of an avatar or zombie, and the smoulder left on its corpse: two particle
    /// objects under the character, played while enabled.
    /// </summary>
    public class BurningStateParticleController : MonoBehaviour
    {
        public enum CharacterType
        {
            Avatar,
            Zombie
        }

        private ParticleSystem burning;
        private ParticleSystem smoulder;

        public void Init(CharacterType type)
        {
            burning = AddParticles(type + " Burning");
            smoulder = AddParticles(type + " Smoulder");
        }

        public void SetParticleEnabled(bool enabled)
        {
            SetPlaying(burning, enabled);
        }

        public void SetParticleDeadEnabled(bool enabled)
        {
            SetPlaying(smoulder, enabled);
        }

        private ParticleSystem AddParticles(string particlesName)
        {
            var particles = new GameObject(particlesName);
            particles.transform.SetParent(transform, false);
            return particles.AddComponent<ParticleSystem>();
        }

        private static void SetPlaying(ParticleSystem particles, bool enabled)
        {
            if (particles == null || particles.isPlaying == enabled)
            {
                return;
            }
            if (enabled)
            {
                particles.Play();
            }
            else
            {
                particles.Stop();
            }
        }
    }
}
