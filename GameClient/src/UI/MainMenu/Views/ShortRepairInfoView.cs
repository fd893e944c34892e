/*
 * Shows an item's health as a colored fill bar, and hides the bar when there is no item or, unless
 * hideIfFullHealth is turned off, when the item is undamaged. Health is treated as a percentage
 * from 0 to 100.
 */
using GameClient.UI.MainMenu.Models;
using Common.Debug;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views {
    public class ShortRepairInfoView : IRepairInfoView {
        protected Image stateImage;
        protected IObjectConcealer stateImageConcealer;

        public bool hideIfFullHealth = true;

        protected EquipItemPossession currentItem;

        /// <summary>
        /// The colors are set after binding and can be replaced through the properties before Show
        /// is called.
        /// </summary>
        public ShortRepairInfoView(Transform rootTransform) {
            BindGameObjects(rootTransform);

            notDamagedColor = Color.green;
            wornDamagedColor = Color.yellow;
            brokenColor = Color.red;
        }

        public Color32 notDamagedColor { get; set; }

        public Color32 wornDamagedColor { get; set; }

        public Color32 brokenColor { get; set; }

        public virtual void Show(EquipItemPossession item) {
            currentItem = item;

            if(item == null) {
                ClientMonitor.logger.Trace(LogTag.View, "Item == null! Repair view will be hidden.");
                Hide();
                return;
            }

            // Full health here means exactly 100.
            if(hideIfFullHealth && item.Health == 100) {
                ClientMonitor.logger.Trace(LogTag.View, "Item health == maxHealth. Repair view will be hidden");
                Hide();
                return;
            }

            SetStateImage(item.Health);

            Show();
        }

        public virtual void Hide() {
            stateImageConcealer.Hide();
        }

        protected virtual void Show() {
            stateImageConcealer.Show();
        }

        /// <summary>
        /// fillAmount is health as a fraction, and the color bands are 80 and up, 60 to 79, and
        /// below 60: health 65 gives a 0.65 fill in wornDamagedColor.
        /// </summary>
        protected virtual void SetStateImage(int health) {
            stateImage.fillAmount = health / 100f;

            if(health >= 80) {
                stateImage.color = notDamagedColor;
            } else if(health >= 60) {
                stateImage.color = wornDamagedColor;
            } else {
                stateImage.color = brokenColor;
            }
        }

        protected virtual void BindGameObjects(Transform rootTransform) {
            stateImage = rootTransform.FindChildComponent<Image>("StateObject/Fill");
            // Forced to Filled because fillAmount only affects images of that type.
            stateImage.type = Image.Type.Filled;
            stateImageConcealer = new SimpleObjectConcealer(rootTransform.Find("StateObject").gameObject);
        }
    }
}
