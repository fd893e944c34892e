using System.Collections.Generic;
using Common.Game.Input;
using GameClient.Managers.Game;
using GameClient.Storage;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace GameClient
{
    /// <summary>
    /// Turns the player's input into the match's local input each frame: look axes into yaw and
    /// pitch (with the sensitivity and inversion settings), move axes into the move buttons, a
    /// full forward push into running when joystick sprint is on, the HUD's held buttons into
    /// their buttons; with auto-aim and auto-shoot on it turns to enemies and fires at what is
    /// under the crosshair. A running close-combat prompt takes over the input.
    /// </summary>
    public class InputController : MonoBehaviour
    {
        public static InputController instance;
        public static float sensitivityX = 1f;
        public static float sensitivityY = 1f;
        public static bool invertMouse;
        public static bool joySprint;

        private const float MaxPitch = 89f;

        private void Awake()
        {
            instance = this;
        }

        private void Update()
        {
            var gameMatch = GameMatch.instance;
            if (gameMatch == null || gameMatch.localInput == null)
            {
                return;
            }

            var input = gameMatch.localInput;
            var qteController = gameMatch.GetAvatarManager().LocalQteController;
            if (qteController != null && qteController.UpdateQteInput(input))
            {
                return;
            }

            input.yaw = Common.Utility.TruncateAngle(input.yaw + Input.GetAxis("Mouse X") * sensitivityX);
            input.pitch = Mathf.Clamp(input.pitch + Input.GetAxis("Mouse Y") * sensitivityY * (invertMouse ? 1f : -1f), -MaxPitch, MaxPitch);

            var horizontal = Input.GetAxis("Horizontal");
            var vertical = Input.GetAxis("Vertical");
            var buttons = Buttons.Zero;
            if (vertical > 0) buttons |= Buttons.Forward;
            if (vertical < 0) buttons |= Buttons.Backward;
            if (horizontal < 0) buttons |= Buttons.Left;
            if (horizontal > 0) buttons |= Buttons.Right;
            if (joySprint && vertical >= 1f) buttons |= Buttons.Run;
            foreach (var button in HudButtons)
            {
                if (CrossPlatformInputManager.GetButton(button.Key))
                {
                    buttons |= button.Value;
                }
            }
            if (PlayerPreferences.AutoAim)
            {
                AimAtNearestEnemy(gameMatch, input);
            }
            var raycast = gameMatch.GetManager<RaycastManager>();
            if (PlayerPreferences.AutoShoot && raycast != null
                && (raycast.characterType == RaycastManager.CharacterType.Enemy || raycast.characterType == RaycastManager.CharacterType.Zombie))
            {
                buttons |= Buttons.Shoot;
            }
            input.buttons = buttons;
            // A tap while dead asks for the respawn; the worker sends it once and clears it.
            if (gameMatch.localAvatarID == 0 && gameMatch.GetRespawnTime() == 0 && (Input.GetMouseButtonDown(0) || (buttons & Buttons.Shoot) != 0))
            {
                input.respawn = true;
            }
        }

        /// <summary>
        /// Turns the view, level, to the visible enemy nearest the crosshair, within about 30 degrees
        /// of it: a level view from the player's eyes meets the enemy's head.
        /// </summary>
        private static void AimAtNearestEnemy(GameMatch gameMatch, Common.Game.GameMatchBase.LocalInput input)
        {
            var avatarManager = gameMatch.GetAvatarManager();
            var camera = avatarManager.LocalAvatarCamera;
            if (camera == null)
            {
                return;
            }
            Player.AvatarDescription target = null;
            var avatars = avatarManager.handles.avatarTable;
            for (int i = 0; i < avatars.count; i++)
            {
                var avatar = avatars.data[i].avatarDescription;
                if (avatar.isEnemy && avatar.isAlive && avatar.isVisible && avatar.raycastDot > AutoAimDot && (target == null || avatar.raycastDot > target.raycastDot))
                {
                    target = avatar;
                }
            }
            if (target == null)
            {
                return;
            }
            var direction = target.transform.position - camera.transform.position;
            input.yaw = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
            input.pitch = 0;
        }

        private const float AutoAimDot = 0.85f;

        /// <summary>
        /// The HUD's touch buttons by the virtual button names their handlers press.
        /// </summary>
        private static readonly KeyValuePair<string, Buttons>[] HudButtons =
        {
            new KeyValuePair<string, Buttons>("Shoot", Buttons.Shoot),
            new KeyValuePair<string, Buttons>("Aim", Buttons.Aim),
            new KeyValuePair<string, Buttons>("Reload", Buttons.Reload),
            new KeyValuePair<string, Buttons>("Grenade", Buttons.Consume0),
            new KeyValuePair<string, Buttons>("Knife", Buttons.Knife),
            new KeyValuePair<string, Buttons>("Sprint", Buttons.Run),
            new KeyValuePair<string, Buttons>("Crouch", Buttons.Crouch),
            new KeyValuePair<string, Buttons>("FirstAidKit", Buttons.Pickup),
        };
    }
}
