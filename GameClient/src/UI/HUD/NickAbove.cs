/*
 * Places a nameplate over one avatar's head on the main canvas each LateUpdate and decides what it
 * shows: the name, an ally marker and, for enemies, health and armor bars. The name's visibility
 * fades toward isVisible at showSpeed through nameCanvasGroup. The local avatar's plate is always
 * shown, allies follow avatarDescription.isVisible, and enemies show only while the manager
 * reports them under the crosshair. Manager, AvatarManager, avatarDescription and Name are set
 * from outside.
 */
using UnityEngine;
using GameClient.Managers.Game;
using GameClient.Player;
using UnityEngine.UI;

namespace GameClient.UI.HUD
{
    public class NickAbove : MonoBehaviour
    {
        public const int maxNickLength = 12;

        public readonly Color AlliedNickColor = new Color32(0x32, 0x93, 0xEA, 0xFF);
        public readonly Color EnemyNickColor = new Color32(0xBD, 0x33, 0x18, 0xFF);

        public const uint EnemyNickVisibiltyDistance = 20;
        public const float BaseShowSpeed = 10f;

        public PlayerNickManager Manager;

        public AvatarManager AvatarManager;

        public AvatarDescription avatarDescription;

        public ulong AvatarId { get; set; }

        public bool IsSelf;

        public string Name;

        public Vector3 NickPosition { get; private set; }

        private Text nickText;
        private GameObject nick;
        private RectTransform healthSlider, armorSlider;

        private RectTransform rectTransform;

        private CanvasGroup nameCanvasGroup;

        private Image markerImage;

        private bool isBehindCamera;

        private bool isVisible;

        private float showSpeed;

        private RectTransform canvasRectTransform;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // Awake depends on the child paths Nick/Name, Nick/Health/Fill, Nick/Armor/Fill,
            // AllyMarker and Nick. A missing child makes these lookups throw.
            nick = transform.Find("Nick/Name").gameObject;
            nickText = transform.Find("Nick/Name/Text").GetComponent<Text>();
            healthSlider = transform.Find("Nick/Health/Fill") as RectTransform;
            armorSlider = transform.Find("Nick/Armor/Fill") as RectTransform;

            markerImage = transform.Find("AllyMarker").GetComponent<Image>();

            nameCanvasGroup = transform.Find("Nick").GetComponent<CanvasGroup>();

            isVisible = false;
            isBehindCamera = true;
            showSpeed = BaseShowSpeed;

            NickPosition = new Vector3();

            markerImage.color = AlliedNickColor;

            canvasRectTransform = MainCanvas.Canvas.transform as RectTransform;
        }

        public void HideNick()
        {
            isVisible = false;
            nameCanvasGroup.alpha = 0;
        }

        private void AddAlpha(float deltaAlpha)
        {
            nameCanvasGroup.alpha = Mathf.Clamp(nameCanvasGroup.alpha + deltaAlpha, 0, 1);
        }

        private void LateUpdate()
        {
            // The fade runs first and uses last frame's isVisible. At speed 10, a full fade takes
            // 0.1 seconds.
            AddAlpha((isVisible ? 1 : -1) * showSpeed * Time.deltaTime);

            if (Manager == null)
            {
                GameMatch.Log.Error(Common.Debug.LogTag.Avatar, "Impossible happened!");
                return;
            }
            Camera camera = AvatarManager.LocalAvatarCamera;

            // With no avatar or no camera, the plate is hidden at once, without a fade.
            if (avatarDescription == null || camera == null)
            {
                nameCanvasGroup.alpha = 0f;
                markerImage.enabled = false;
                return;
            }

            NickPosition = avatarDescription.transform.position;

            if (avatarDescription.HeadBone == null)
            {
                GameMatch.Log.Error(Common.Debug.LogTag.Avatar, "Avatar head bone is not set");
                return;
            }
            // Anchors the plate 0.2 units against the head bone's right axis and 0.1 units above
            // the bone.
            Vector3 headPosition = avatarDescription.HeadBone.position 
                - avatarDescription.HeadBone.right * 0.2f + Vector3.up * 0.1f;

            isBehindCamera = avatarDescription.raycastDot < 0.259f;
            
            // The viewport point (0 to 1) is mapped to coordinates centred on the canvas. On a
            // 1920x1080 canvas, viewport (0.75, 0.5) becomes (480, 0).
            var position = (Vector2)camera.WorldToViewportPoint(headPosition);
            Vector2 rectPointVec = new Vector2(position.x * canvasRectTransform.sizeDelta.x - canvasRectTransform.sizeDelta.x * 0.5f,
                position.y * canvasRectTransform.sizeDelta.y - canvasRectTransform.sizeDelta.y * 0.5f);

            rectTransform.anchoredPosition = rectPointVec;


            // The name is hidden when the avatar is behind the camera or the name is empty. The
            // marker shows only for non-enemies in view.
            nick.SetActive(!isBehindCamera && Name.Length > 0);
            markerImage.enabled = !isBehindCamera && !avatarDescription.isEnemy;
            if (isBehindCamera)
            {
                nameCanvasGroup.alpha = 0;
                return;
            }
            
            if (nickText.text != Name)
            {
                nickText.text = Name;
            }
            var color = !avatarDescription.isEnemy ? AlliedNickColor : EnemyNickColor;
            if (nickText.color != color)
            {
                nickText.color = color;
            }

            // The local avatar is always made visible and skips the bar and crosshair logic below.
            if (IsSelf)
            {
                isVisible = true;
                return;
            }

            // Allies never show bars, and their visibility comes from the description.
            if (!avatarDescription.isEnemy)
            {
                if (armorSlider.parent.gameObject.activeSelf)
                {
                    armorSlider.parent.gameObject.SetActive(false);
                }
                if (healthSlider.parent.gameObject.activeSelf)
                {
                    healthSlider.parent.gameObject.SetActive(false);
                }
                isVisible = avatarDescription.isVisible;
                return;
            }
            
            var health = avatarDescription.health;

            // A bar is hidden when its value is zero.
            if (health.hp == 0)
            {
                if (healthSlider.parent.gameObject.activeSelf)
                {
                    healthSlider.parent.gameObject.SetActive(false);
                }
            }
            else
            {
                if (!healthSlider.parent.gameObject.activeSelf)
                {
                    healthSlider.parent.gameObject.SetActive(true);
                }

                // maxHp is floored at 1 so the division cannot be by zero. For example, hp 50 of
                // maxHp 100 gives an x scale of 0.5.
                healthSlider.localScale = new Vector3((float) health.hp / Mathf.Max(health.maxHp, 1), 1, 1);
            }

            if (health.ap == 0)
            {
                if (armorSlider.parent.gameObject.activeSelf)
                {
                    armorSlider.parent.gameObject.SetActive(false);
                }
            }
            else
            {
                if (!armorSlider.parent.gameObject.activeSelf)
                {
                    armorSlider.parent.gameObject.SetActive(true);
                }

                armorSlider.localScale = new Vector3((float)health.ap / Mathf.Max(health.maxAp, 1), 1, 1);
            }

            // An enemy's name fades in only while that avatar is under the crosshair.
            isVisible = Manager.AvatarUnderCrosshairId == AvatarId;
            showSpeed = BaseShowSpeed;
        }
    }
}
