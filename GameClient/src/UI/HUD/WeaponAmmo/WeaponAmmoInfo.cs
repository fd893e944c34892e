/*
 * Shows a value as text on this GameObject's Text component, which Awake caches, so updates need
 * Awake to have run first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.HUD.WeaponAmmo
{
    public abstract class WeaponAmmoInfo : MonoBehaviour
    {
        private Text text;
        
        private void Awake()
        {
            text = GetComponent<Text>();
        }

        public virtual void UpdateAmmoText(object textObject)
        {
            // A null argument throws here.
            this.text.text = textObject.ToString();
        }
    }
}
