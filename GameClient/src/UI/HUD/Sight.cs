/*
 * Draws a crosshair of four arms that spread out with the local avatar's current spread and are
 * colored by what the raycast hits. It also shows an out-of-range indicator with how many whole
 * units an enemy or zombie target lies beyond the weapon's maximum distance. Instance is set in
 * Awake and cleared in OnDestroy, and the avatar and raycast managers are fetched from GameMatch
 * on each frame until found. The crosshair updates only while a local avatar exists, but the
 * indicator fades every frame.
 */
using GameClient.Managers.Game;
using UnityEngine;
using Common;
using Common.Game;
using GameClient.Player;
using UnityEngine.UI;
using CharacterType = GameClient.Managers.Game.RaycastManager.CharacterType;

namespace GameClient.UI.HUD
{
    public class Sight : MonoBehaviour
    {
        /// <summary>
        /// Holds the last instance to run Awake, and is null after that instance is destroyed.
        /// </summary>
        public static Sight Instance;

        private const float HideSpeed = 2.5f;

        /// <summary>
        /// Scales spread into local position. A spread of 2 puts each arm 28 units from the centre.
        /// </summary>
        private float multiplier;

        private Color color = Color.black;

        private CanvasGroup canvasGroup;

        private GameObject up, down, left, right;

        private Image upImage, downImage, leftImage, rightImage;

        private Image upCircleImage, downCircleImage, leftCircleImage, rightCircleImage;

        //For out of range indicator
        private const float OutOfRangeHideSpeed = 2f;
        
        private CanvasRenderer outOfRangeIndicator;
        private CanvasRenderer outOfRangeIndicatorTextRenderer;
        private Text outOfRangeIndicatorText;
        /// <summary>
        /// Reset to zero every Update. A positive value means the target is beyond the weapon's
        /// range by that distance.
        /// </summary>
        private float isOutOfRangeDist;
        
        private AvatarManager avatarManager = null;
        private RaycastManager raycastManager = null;

        /// <summary>
        /// Recolors only the plain arm images, and skips the work when the color is unchanged. The
        /// field starts black, so the white set in Awake is applied.
        /// </summary>
        private void SetColor(Color c)
        {
            if (color != c)
            {
                color = c;
                upImage.color = c;
                downImage.color = c;
                leftImage.color = c;
                rightImage.color = c;
            }
        }

        private void Awake()
        {
            Instance = this;
            canvasGroup = GetComponent<CanvasGroup>();
            up = transform.Find("Up").gameObject;
            down = transform.Find("Down").gameObject;
            left = transform.Find("Left").gameObject;
            right = transform.Find("Right").gameObject;
            upImage = up.transform.Find("Image").GetComponent<Image>();
            downImage = down.transform.Find("Image").GetComponent<Image>();
            leftImage = left.transform.Find("Image").GetComponent<Image>();
            rightImage = right.transform.Find("Image").GetComponent<Image>();

            upCircleImage = up.transform.Find("ImageCircle").GetComponent<Image>();
            downCircleImage = down.transform.Find("ImageCircle").GetComponent<Image>();
            leftCircleImage = left.transform.Find("ImageCircle").GetComponent<Image>();
            rightCircleImage = right.transform.Find("ImageCircle").GetComponent<Image>();

            // The indicator is looked up as a sibling under this object's parent, not as a child.
            Transform oorIndicator = transform.parent.Find("OutOfRangeIndicator");
            outOfRangeIndicator = oorIndicator.GetComponent<CanvasRenderer>();
            outOfRangeIndicatorTextRenderer = oorIndicator
                .transform.Find("OutOfRangeIndicatorText").GetComponent<CanvasRenderer>();
            outOfRangeIndicatorText = outOfRangeIndicator
                .transform.Find("OutOfRangeIndicatorText").GetComponent<Text>();
            
            outOfRangeIndicator.SetAlpha(0);
            outOfRangeIndicatorTextRenderer.SetAlpha(0);
                      
            upImage.enabled = false;
            downImage.enabled = false;
            leftImage.enabled = false;
            rightImage.enabled = false;
            upCircleImage.enabled = false;
            downCircleImage.enabled = false;
            leftCircleImage.enabled = false;
            rightCircleImage.enabled = false;

            SetColor(Color.white);


            multiplier = 14f;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        private void Update()
        {
            // Resetting here makes the indicator fade out whenever there is no local avatar or no
            // enemy or zombie target.
            isOutOfRangeDist = 0;

            if (avatarManager == null)
            {
                avatarManager = GameMatch.instance.GetAvatarManager();
            }

            if (raycastManager == null)
            {
                raycastManager = GameMatch.instance.GetManager<RaycastManager>();
            }
            
            AvatarDescription description = avatarManager != null ? avatarManager.LocalAvatarDescription : null;
            if (description != null && GameMatch.instance.localAvatarID != 0)
            {
                CharacterSheetParams sheetParams = GameMatch.instance.localCharSheetParams;
                float maxDistance = sheetParams.weaponMaxDistance;

                // Ally targets turn the crosshair green, enemies red, zombies yellow, and anything
                // else white. Only enemies and zombies feed the range check.
                if (raycastManager.characterType == CharacterType.Ally)
                {
                    SetColor(Color.green);
                }
                else if (raycastManager.characterType == CharacterType.Enemy)
                {
                    // For example, a hit at 27.3 with a maximum of 25 gives 2.3.
                    isOutOfRangeDist = raycastManager.hitDist - maxDistance;                    
                    SetColor(Color.red);
                }
                else if (raycastManager.characterType == CharacterType.Zombie)
                {
                    isOutOfRangeDist = raycastManager.hitDist - maxDistance;
                    SetColor(Color.yellow);
                }
                else
                {
                    SetColor(Color.white);
                }

                var spreadState = new SpreadState();
                GameMatch.instance.gamestate.tables.spreadState
                    .TryGetCopy(GameMatch.instance.localAvatarID, out spreadState);
                // Weapons firing more than one bullet per shot show the circle images in place of
                // the plain arms.
                bool circles = sheetParams.bulletsPerShot > 1f;

                upCircleImage.enabled = circles;
                downCircleImage.enabled = circles;
                leftCircleImage.enabled = circles;
                rightCircleImage.enabled = circles;
                upImage.enabled = !upCircleImage.enabled;
                downImage.enabled = !downCircleImage.enabled;
                leftImage.enabled = !leftCircleImage.enabled;
                rightImage.enabled = !rightCircleImage.enabled;
                
                // The crosshair fades in when the avatar is not aiming and fades out while it
                // aims. At 2.5 per second, a full fade takes 0.4 seconds.
                canvasGroup.alpha = Mathf.Clamp01(canvasGroup.alpha + (description.characterState.aim == CharacterState.Aim.None ? 1 : -1) * HideSpeed * Time.deltaTime);
                up.transform.localPosition = new Vector3(0, spreadState.currentSpread * multiplier, 0);
                down.transform.localPosition = new Vector3(0, -spreadState.currentSpread * multiplier, 0);
                left.transform.localPosition = new Vector3(-spreadState.currentSpread * multiplier, 0, 0);
                right.transform.localPosition = new Vector3(spreadState.currentSpread * multiplier, 0, 0);
                
                
            }
            
            //Out of range indicator
            float alphaSpeed = -OutOfRangeHideSpeed;

            string textVal = string.Empty;
            
            if (isOutOfRangeDist > 0)
            {
                alphaSpeed = OutOfRangeHideSpeed;
                
                // Shows the distance truncated, plus one: 2.3 becomes "3", and 0.1 becomes "1".
                textVal = ((int)(isOutOfRangeDist)+1).ToString();
            }
            // The text is written only when it changes.
            if (textVal != outOfRangeIndicatorText.text)
            {
                outOfRangeIndicatorText.text = textVal;
            }
            
            // Both renderers share one alpha on unscaled time. At 2 per second, the indicator
            // fades fully in or out in 0.5 seconds.
            var currentAlpha = Mathf.Clamp01(outOfRangeIndicator.GetAlpha() + alphaSpeed * Time.unscaledDeltaTime);
            outOfRangeIndicator.SetAlpha(currentAlpha);
            outOfRangeIndicatorTextRenderer.SetAlpha(currentAlpha);            
        }        
    }
}
