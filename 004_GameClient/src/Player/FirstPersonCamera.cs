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
    /// Sway and recoil of the held weapon (presentation only: nothing moves).
    /// </summary>
    public class WeaponSway : MonoBehaviour
    {
        public void SetSwaySettings(WeaponModelDescription.SwaySettings settings, Vector3 aimPositionOffset, Vector3 aimRotationOffset)
        {
        }

        public void ApplyRecoil()
        {
        }
    }

    /// <summary>
    /// Head bob of the camera while walking or strafing (presentation only).
    /// </summary>
    public class CameraSway : MonoBehaviour
    {
        public void SetWalkSettings()
        {
        }

        public void SetStrafeSettings()
        {
        }
    }

    /// <summary>
    /// Aim zoom of the local camera for the weapon in hand (presentation only).
    /// </summary>
    public class CameraAimController : MonoBehaviour
    {
        public WeaponLoader weaponLoader;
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
    /// Frame timing probe of the graphics (debug only; measures nothing in this build).
    /// </summary>
    public class GraphicsDebugTimer : MonoBehaviour
    {
    }

    /// <summary>
    /// Burning particles of an avatar or zombie, and the smoulder left on its corpse (presentation only).
    /// </summary>
    public class BurningStateParticleController : MonoBehaviour
    {
        public enum CharacterType
        {
            Avatar,
            Zombie
        }

        public void Init(CharacterType type)
        {
        }

        public void SetParticleEnabled(bool enabled)
        {
        }

        public void SetParticleDeadEnabled(bool enabled)
        {
        }
    }
}
