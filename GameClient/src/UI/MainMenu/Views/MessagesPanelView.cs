/*
 * Modal message panel: it shows a header and text, fades a CanvasGroup in and out with coroutines,
 * and offers either a whole-panel click callback or a row of pooled buttons. Awake binds child
 * objects, builds the button pool from the template at child 0 and its existing siblings, then
 * hooks the panel click. Each ShowMessage returns all buttons to the pool before setting the
 * labels and restarting the fade, so only the latest message's buttons stay visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace GameClient.UI.MainMenu.Views
{
#pragma warning disable 1591

    public sealed class MessagesPanelView : MonoBehaviour, IReferencingObject
    {
        /// <summary>
        /// Pooled message button; OnPrefabHide clears its click listeners so a reused button
        /// carries no earlier action.
        /// </summary>
        private class MyButton : IPrefabButton
        {
            public MyButton(Transform buttonTransform)
            {
                Transform = buttonTransform;
                Button = buttonTransform.GetComponent<Button>();
                Label = buttonTransform.FindChildComponent<Text>("Text");
            }

            public Transform Transform { get; private set; }

            public Button Button { get; private set; }

            public Text Label { get; private set; }

            public void OnPrefabHide()
            {
                Button.onClick.RemoveAllListeners();
            }
        }

        /// <summary>
        /// One button request: text is the label and action runs on click, e.g.
        /// ShowPremiumActivated passes a button that plays a sound and hides the message.
        /// </summary>
        public struct ButtonParams
        {
            public string text;
            public Action action;
        }

        /// <summary>
        /// Seconds a full fade takes; as a public MonoBehaviour field Unity serializes it, so the
        /// inspector can change it.
        /// </summary>
        public float fadeTime = 0.2f;

        private Text messageLabel;
        private Text messageHeaderLabel;
        private CanvasGroup canvasGroup;
        private Button malevichButton;
        /// <summary>
        /// One-shot callback for a click on the panel itself; it is cleared after it runs once.
        /// </summary>
        private Action onMalevichButtonClick;
        private PrefabButtonsManager<MyButton> prefabsManager;
        private Transform prefabsPool;
        private Transform buttonsContainer;

        public void InitReferences()
        {
        }

        /// <summary>
        /// Order matters: the pool must exist before FillPrefabsManager adds to it, and the panel
        /// click is hooked last.
        /// </summary>
        public void Awake()
        {
            BindGameObjects();
            InitPrefabsManager();
            FillPrefabsManager();
            BindInteractiveComponenets();
        }

        private void BindGameObjects()
        {
            messageLabel = transform.FindChildComponent<Text>("MessageBackImage*/Text*");
            messageHeaderLabel = transform.FindChildComponent<Text>("MessageBackImage*/HeaderText*");
            canvasGroup = GetComponent<CanvasGroup>();
            malevichButton = GetComponent<Button>();
            prefabsPool = transform.Find("ButtonsPool*");
            // Deactivating the pool keeps the template and spare buttons invisible while they sit
            // there.
            prefabsPool.gameObject.SetActive(false);
            buttonsContainer = transform.Find("MessageBackImage*/ButtonsContainer*");
        }

        /// <summary>
        /// Adds a listener each time it runs; HideMessage runs it again to restore the panel click,
        /// which the button overload of ShowMessage removes.
        /// </summary>
        private void BindInteractiveComponenets()
        {
            // A panel click stops any running fade, fades out, then runs and clears the stored
            // callback.
            malevichButton.onClick.AddListener(() =>
                {
                    StopAllCoroutines();
                    StartCoroutine(Hide());
                    if (onMalevichButtonClick != null)
                    {
                        onMalevichButtonClick();
                        onMalevichButtonClick = null;
                    }
                });
        }

        private void InitPrefabsManager()
        {
            GameObject prefab = prefabsPool.GetChild(0).gameObject;
            // The factory clones child 0 when the pool has no spare button.
            Func<MyButton> factory = () =>
            {
                var bankProduct = new MyButton(Instantiate(prefab).transform);
                return bankProduct;
            };

            prefabsManager = new PrefabButtonsManager<MyButton>(prefabsPool, factory);
        }

        public void FillPrefabsManager()
        {
            // We start from 1 because in the prefabsPool there is already pre-created (0) button
            for (int i = 1; i < prefabsPool.childCount; ++i)
            {
                prefabsManager.AddItemIntoPool(new MyButton(prefabsPool.GetChild(i)));
            }
        }

        /// <summary>
        /// Leaves onMalevichButtonClick untouched, so a callback set earlier still fires on the
        /// next panel click.
        /// </summary>
        public void ShowMessage(string header, string message)
        {
            // Any buttons of a previous message go back to the pool before the new text is shown.
            prefabsManager.HideAll();
            messageHeaderLabel.text = header;
            messageLabel.text = message;

            StopAllCoroutines();
            StartCoroutine(Show());
        }

        public void ShowMessage(string header, string message, Action onMessageClick)
        {
            onMalevichButtonClick = onMessageClick;
            ShowMessage(header, message);
        }

        /// <summary>
        /// With buttons, clicking the panel does nothing: the stored callback is cleared and the
        /// panel listeners are removed until HideMessage re-adds them.
        /// </summary>
        public void ShowMessage(string header, string message, params ButtonParams[] buttonsParams)
        {
            onMalevichButtonClick = null;
            malevichButton.onClick.RemoveAllListeners();

            ShowMessage(header, message);
            foreach (ButtonParams param in buttonsParams)
            {
                MyButton button = prefabsManager.Take();
                // Removing listeners before adding one keeps a reused button from running an
                // earlier message's action too.
                button.Button.onClick.RemoveAllListeners();
                button.Button.onClick.AddListener(() =>
                    {
                        param.action();
                    });

                button.Label.text = param.text;
                button.Transform.SetParent(buttonsContainer,false);
            }
        }

        /// <summary>
        /// Fades out, runs and clears any panel-click callback, then re-attaches the panel listener
        /// for later messages.
        /// </summary>
        public void HideMessage()
        {
            StopAllCoroutines();
            StartCoroutine(Hide());
            if (onMalevichButtonClick != null)
            {
                onMalevichButtonClick();
                onMalevichButtonClick = null;
            }

            BindInteractiveComponenets();
        }

        /// <summary>
        /// Fades in at a constant rate that reaches 1 in fadeTime. Example: alpha 0 and fadeTime
        /// 0.2 give speed 5 per second, about 0.083 per frame at 60 fps.
        /// </summary>
        IEnumerator Show()
        {
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
            // Speed scales with the remaining distance, so starting half-visible still takes
            // fadeTime; at alpha 1 the speed is 0 and the loop ends at once.
            float speed = (1f - canvasGroup.alpha) / fadeTime;
            float value = 0f;
            // The loop stops before a step would reach 1, and alpha is then set to exactly 1.
            while (canvasGroup.alpha + (value = Time.deltaTime * speed) < 1f)
            {
                canvasGroup.alpha += value;
                yield return null;
            }

            canvasGroup.alpha = 1f;
        }

        /// <summary>
        /// Fades out over fadeTime; clicks stop passing to the panel at once, but interactable
        /// turns false only when alpha reaches 0.
        /// </summary>
        IEnumerator Hide()
        {
            canvasGroup.blocksRaycasts = false;
            float speed = canvasGroup.alpha / fadeTime;
            float value = 0f;
            // The loop stops before a step would go below 0, and alpha is then set to exactly 0;
            // at alpha 0 the speed is 0 and the loop ends at once.
            while (canvasGroup.alpha - (value = Time.deltaTime * speed) > 0f)
            {
                canvasGroup.alpha -= value;
                yield return null;
            }

            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
        }
    }

#pragma warning restore 1591
}
