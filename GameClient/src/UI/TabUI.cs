/*
 * Tab switching for a panel. TabPanel collects the Tab components below it in Awake, links each
 * one back to itself and activates the first. Clicking a tab's button asks the panel to switch,
 * which disables every other tab and then enables the chosen one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI
{
    public class Tab : MonoBehaviour
    {
        public GameObject TabButton;

        private Button button;

        private Text text;
        private Image textGlowImage;
        private RectTransform textGlowRect;

        private GameObject tab;

        public TabPanel RootTabPanel { get; set; }

        void Awake()
        {
            tab = transform.Find("Container").gameObject;

            button = TabButton.GetComponent<Button>();

            text = TabButton.GetComponent<Text>();
            textGlowImage = TabButton.GetComponentInChildren<Image>();
            textGlowRect = textGlowImage.GetComponent<RectTransform>();

            button.onClick.AddListener(() => { RootTabPanel.SwitchTab(this); });
        }

        public void SetEnabled(bool enabled)
        {
            // Inactive tabs get grey text and hide their Container and glow.
            text.color = enabled ? Color.white : new Color(0.6313f, 0.6352f, 0.6509f);

            tab.SetActive(enabled);
            textGlowImage.enabled = enabled;
            if (enabled)
            {
                float textWidth = LayoutUtility.GetPreferredWidth(text.GetComponent<RectTransform>());
                var sizeDelta = textGlowRect.sizeDelta;
                // The glow spans the text plus 100 units, so a preferred width of 180 gives a glow
                // 280 wide.
                sizeDelta.x = textWidth + 100;
                textGlowRect.sizeDelta = sizeDelta;
            }
        }
    }

    public class TabPanel : MonoBehaviour
    {
        private List<Tab> tabs = new List<Tab>();
        private Tab activeTab;

        void Awake()
        {
            GetComponentsInChildren<Tab>(tabs);
            for (int i = 0; i < tabs.Count; i++)
            {
                tabs[i].RootTabPanel = this;
            }

            // This needs at least one Tab, and each tab's Awake must already have run, because
            // SetEnabled uses the fields it fills.
            SwitchTab(tabs[0]);
        }

        public void SwitchTab(Tab tab)
        {
            // Clicking the active tab does nothing.
            if (activeTab == tab)
                return;

            activeTab = tab;

            for (int i = 0; i < tabs.Count; i++)
            {
                if (tabs[i] != activeTab)
                {
                    tabs[i].SetEnabled(false);
                }
            }

            activeTab.SetEnabled(true);
        }
    }
}
