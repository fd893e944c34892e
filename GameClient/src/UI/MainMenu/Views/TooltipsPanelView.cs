/*
 * Shows one of two tooltips, for stats or text, near the mouse cursor. Each Show call instantly
 * hides the other tooltip, cancels any running fade, fades the chosen one in over FadeTime and
 * starts a countdown that keeps it placed beside the cursor every frame for showTime seconds. When
 * the countdown ends, or HideTooltips is called, both tooltips fade out and are deactivated.
 */
using GameClient.Inventory;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace GameClient.UI.MainMenu.Views
{
    public class TooltipsPanelView : MonoBehaviour, IReferencingObject
    {
        public float showTime = 5f;
        public float FadeTime;
        public Transform CanvasGoTransform;

        GameObject statsTooltip;
        GameObject textTooltip;
        RectTransform statsTooltipTransform;
        RectTransform textTooltipTransform;
        RectTransform visibleTooltipTransform;
        CanvasGroup statsTooltipCanvasGroup;
        CanvasGroup textTooltipCanvasGroup;
        Text textTooltipMessageLabel;

        /// <summary>
        /// Color restored on every plain text tooltip, so a custom color from the two-argument
        /// overload lasts only for that call.
        /// </summary>
        Color32 defaultTextColor = new Color32(153, 159, 164, 255);
        /// <summary>
        /// Vertical gap, in screen pixels, between the cursor and the tooltip placed below it.
        /// </summary>
        const float offsetY = 20;

        Coroutine countdownToHideCoroutine;


        public void InitReferences()
        {
        }

        void Awake()
        {
            // A FadeTime left at 0 in the inspector would make the fade steps divide by zero, so
            // it defaults to half a second.
            if (FadeTime == 0)
            {
                FadeTime = 0.5f;
            }

            statsTooltip = transform.Find("StatsTooltip*").gameObject;
            statsTooltipTransform = statsTooltip.GetComponent<RectTransform>();
            statsTooltipCanvasGroup = UiExtensions.FindChildComponent<CanvasGroup>(transform, "StatsTooltip*");

            textTooltip = transform.Find("TextTooltipBack*").gameObject;
            textTooltipTransform = textTooltip.GetComponent<RectTransform>();
            textTooltipCanvasGroup = textTooltip.GetComponent<CanvasGroup>();
            textTooltipMessageLabel = UiExtensions.FindChildComponent<Text>(textTooltip.transform, "Text*");
        }

        void Start ()
        {
            // Falls back to the main menu application's transform for the scale used in
            // positioning when none is assigned.
            if(CanvasGoTransform == null && MainMenuApplication.Instance != null)
            {
                CanvasGoTransform = MainMenuApplication.Instance.transform;
            }
        }

        /// <summary>
        /// Hides the text tooltip instantly and makes the stats panel the one the countdown
        /// positions.
        /// </summary>
        public void ShowStatsTooltip(EquipItemStats stats1, EquipItemStats stats2)
        {
            if (textTooltipCanvasGroup.alpha !=0)
                textTooltipCanvasGroup.alpha = 0;

            StopAllCoroutines();

            visibleTooltipTransform = statsTooltipTransform;
            
            ShowTooltip(statsTooltipCanvasGroup);
        }

        public void ShowTextTooltip(string text)
        {
            if (statsTooltipCanvasGroup.alpha != 0)
                statsTooltipCanvasGroup.alpha = 0;

            textTooltipMessageLabel.color = defaultTextColor;
            textTooltipMessageLabel.text = text;

            StopAllCoroutines();

            visibleTooltipTransform = textTooltipTransform;

            ShowTooltip(textTooltipCanvasGroup);
        }

        /// <summary>
        /// Shows with the default color first, then overrides it, so the custom color wins.
        /// </summary>
        public void ShowTextTooltip(string text, Color textColor)
        {
            ShowTextTooltip(text);
            this.textTooltipMessageLabel.color = textColor;
        }

        /// <summary>
        /// Fading both groups is harmless for one already at zero alpha: its loop ends at once and
        /// it is just deactivated.
        /// </summary>
        public void HideTooltips()
        {
            StopAllCoroutines();

            StartCoroutine(HideTooltipSmootly(statsTooltipCanvasGroup));
            StartCoroutine(HideTooltipSmootly(textTooltipCanvasGroup));
        }

        /// <summary>
        /// Rect sizes are multiplied by the canvas scale to get screen pixels. The tooltip flips
        /// left of the cursor if it would pass the right screen edge, and goes below the cursor
        /// with the offset gap unless that would cross the bottom, where it stays at cursor height;
        /// e.g. cursor y 100, height 300 at scale 0.5: 100 - 150 - 20 is negative, so y stays 100.
        /// </summary>
        void SetTooltipPosition(RectTransform tooltipTransform)
        {
            float scale = CanvasGoTransform.localScale.x;
            float xPosition = ((Input.mousePosition.x + tooltipTransform.rect.width * scale) > Screen.width) ? (Input.mousePosition.x - tooltipTransform.rect.width * scale) : Input.mousePosition.x;
            float yPosition = (Input.mousePosition.y - tooltipTransform.rect.height * scale - offsetY > 0) ? (Input.mousePosition.y - tooltipTransform.rect.height * scale - offsetY) : Input.mousePosition.y;


            tooltipTransform.position = new Vector3(xPosition, yPosition, 0);
        }

        IEnumerator HideTooltipSmootly(CanvasGroup group)
        {
            while (group.alpha > 0)
            {
                group.alpha -= Time.deltaTime / FadeTime;
                yield return null;
            }
            countdownToHideCoroutine = null;
            group.gameObject.SetActive(false);
        }

        void ShowTooltip(CanvasGroup group)
        {
            StartCoroutine(ShowTooltipSmootly(group));
            countdownToHideCoroutine = StartCoroutine(CountdownForTooltipHide());
        }

        /// <summary>
        /// Starts from zero alpha on each show, so with a FadeTime of 0.5 the group reaches full
        /// opacity in about half a second.
        /// </summary>
        IEnumerator ShowTooltipSmootly(CanvasGroup group)
        {
            group.alpha = 0;
            group.gameObject.SetActive(true);
            while (group.alpha < 1)
            {
                group.alpha += Time.deltaTime / FadeTime;
                yield return null;
            }
        }

        /// <summary>
        /// Time accumulates per frame and the tooltip follows the cursor until showTime passes;
        /// HideTooltips then stops all coroutines, this one included, and starts the fade-outs.
        /// </summary>
        IEnumerator CountdownForTooltipHide()
        {
            float time = 0;
            while ((time += Time.deltaTime) < showTime)
            {
                SetTooltipPosition(visibleTooltipTransform);
                yield return null;
            }
            HideTooltips();
        }

    }
}
