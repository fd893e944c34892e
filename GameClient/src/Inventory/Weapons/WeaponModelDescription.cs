using System;
using UnityEngine;

namespace GameClient.Inventory.Weapons
{
    /// <summary>
    /// How a weapon model is built and held, read from its XML description: model names, the
    /// third-person pose in game and in the menu, hand IK anchors, muzzle and shell effects, sway.
    /// </summary>
    public class WeaponModelDescription
    {
        public static readonly Type[] ExtraTypes =
        {
            typeof(Vector3), typeof(Quaternion), typeof(WeaponShotEffect), typeof(SwaySettings)
        };

        public string firstPersonWeaponModelResourceName;
        public string firstPersonWeaponAnimationResourceName;
        public string thirdPersonWeaponModelResourceName;
        public int weaponType;
        public bool isAkimbo;
        public bool trace;

        public string thirdPersonWeaponTransformPath;
        public Vector3 thirdPersonDefaultWeaponPos = Vector3.zero;
        public Quaternion thirdPersonDefaultWeaponRot = Quaternion.identity;
        public string thirdPersonWeaponTransformPathMenu;
        public Vector3 thirdPersonWeaponPosMenu = Vector3.zero;
        public Quaternion thirdPersonWeaponRotMenu = Quaternion.identity;

        public bool enableLeftHandIk;
        public bool enableRightHandIk;
        public bool enableLeftHandIkMenu;
        public bool enableRightHandIkMenu;
        public string leftHandTransformPath;
        public string rightHandTransformPath;
        public string rightHandTransformPathMenu;
        public Vector3 leftHandPos = Vector3.zero;
        public Quaternion leftHandRot = Quaternion.identity;
        public Vector3 rightHandPos = Vector3.zero;
        public Quaternion rightHandRot = Quaternion.identity;
        public Vector3 leftHandPosMenu = Vector3.zero;
        public Quaternion leftHandRotMenu = Quaternion.identity;
        public Vector3 rightHandPosMenu = Vector3.zero;
        public Quaternion rightHandRotMenu = Quaternion.identity;

        public WeaponShotEffect firstPersonShotEffect = new WeaponShotEffect();
        public WeaponShotEffect firstPersonShotEffect2 = new WeaponShotEffect();
        public WeaponShotEffect thirdPersonShotEffect = new WeaponShotEffect();
        public WeaponShotEffect thirdPersonShotEffect2 = new WeaponShotEffect();
        public WeaponShotEffect firstPersonShell = new WeaponShotEffect();
        public WeaponShotEffect firstPersonShell2 = new WeaponShotEffect();
        public WeaponShotEffect thirdPersonShell = new WeaponShotEffect();
        public WeaponShotEffect thirdPersonShell2 = new WeaponShotEffect();
        public string firstPersonInAimShotEffect;
        public string weaponShowSoundEffect;
        public string weaponHideSoundEffect;

        public SwaySettings walkSway = new SwaySettings();
        public SwaySettings strafeSway = new SwaySettings();
        public SwaySettings aimSway = new SwaySettings();

        /// <summary>
        /// An effect resource placed at a path in the weapon model with a local offset.
        /// </summary>
        public class WeaponShotEffect
        {
            public string resourceName = string.Empty;
            public string transformPath = string.Empty;
            public Vector3 position = Vector3.zero;
            public Quaternion rotation = Quaternion.identity;
        }

        /// <summary>
        /// How the held weapon sways while the player moves: bobs per second and the largest
        /// offset of its position and rotation (degrees).
        /// </summary>
        public class SwaySettings
        {
            public float frequency = 1f;
            public Vector3 positionAmplitude = Vector3.zero;
            public Vector3 rotationAmplitude = Vector3.zero;
        }
    }

    public static class WeaponUtility
    {
        /// <summary>
        /// The model description of a weapon item is stored under the item's name.
        /// </summary>
        public static string GetWeaponModelDescriptionName(string weaponName)
        {
            return weaponName;
        }

        /// <summary>
        /// The arsenal display position of a weapon is stored under the item's name with this suffix.
        /// </summary>
        public static string GetWeaponArsenalPositionFileNameExtension(string weaponName)
        {
            return weaponName + "_arsenal_position";
        }

        /// <summary>
        /// Where the arsenal shows a weapon's mod slots is stored under the item's name with this suffix.
        /// </summary>
        public static string GetWeaponArsenalModsDescriptionFileNameExtension(string weaponName)
        {
            return weaponName + "_arsenal_mods";
        }

        /// <summary>
        /// A weapon model shown on its own (not in hands) gets an animator that keeps animating off screen, since it
        /// is drawn into a texture.
        /// </summary>
        public static void InitializeWeaponAnimator(GameObject weaponModel)
        {
            var animator = weaponModel.GetComponent<Animator>() ?? weaponModel.AddComponent<Animator>();
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }
    }
}
