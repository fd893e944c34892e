/*
 * Displays the local avatar's current weapon name, icon and clip-ammo widget during a live match.
 * Awake caches the children and a CanvasGroup and publishes the panel as Instance until it is
 * destroyed. Update hides the panel in replays, after the match ends or without a local avatar;
 * otherwise it shows the panel, reloads the icon and localized name only when the avatar's weapon
 * differs from currentWeapon, and toggles the clip widget each frame.
 */
namespace GameClient.UI.HUD
{
	using Common;

	using Player;

	using Resources;

    using HUD.WeaponAmmo;
    using Managers;
    using MainMenu;

    using Storage;

    using UnityEngine;
	using UnityEngine.UI;

	[RequireComponent(typeof(CanvasGroup))]
	public sealed class WeaponInfoPanel : MonoBehaviour
	{
		public static WeaponInfoPanel Instance { get; private set; }

		private Text weaponNameLabel;
		private DownloadableIcon WeaponImage;

		private CanvasGroup canvasGroup;

		private bool isVisible;

		private AvatarDescription avatarDescription;

	    private GameObject ammoInClip;

        public ulong currentWeapon { get; set; }

        /// <summary>
        /// Visibility goes through the CanvasGroup: hidden means fully transparent and not blocking
        /// raycasts.
        /// </summary>
        public bool IsVisible
        {
			get { return isVisible; }
			set
            {
				isVisible = value;
				canvasGroup.blocksRaycasts = value;
				canvasGroup.alpha = value ? 1 : 0;
			}
		}

		private void Awake()
        {
		    // Instance refers to the most recently awakened panel; OnDestroy resets it to null.
		    Instance = this;

		    if ((weaponNameLabel = transform.Find("WeaponName").GetComponent<Text>()) == null)
		    {
		        throw new System.NullReferenceException(
		            string.Format("{0} can't found child component \"Text\" on \"WeaponName\"", name));
		    }

		    if ((WeaponImage = transform.Find("WeaponIconFillZone/WeaponImage").GetComponent<DownloadableIcon>()) == null)
		    {
		        throw new System.NullReferenceException(
		            string.Format("{0} can't found child component \"DownloadableIcon\" on \"WeaponIconFillZone/WeaponImage\"", name));
		    }

            if ((canvasGroup = GetComponent<CanvasGroup>()) == null)
            {
				canvasGroup = gameObject.AddComponent<CanvasGroup>();
			}

		    ammoInClip = transform.Find("AmmoInClip*").gameObject;

            canvasGroup.interactable = true;

			// The panel starts hidden; Update shows it once a local avatar exists.
			IsVisible = false;
		}

        private void OnDestroy()
        {
            Instance = null;
        }

		private void Update()
        {
            // Hides the panel and returns, so the checks below do not run.
            if (GameMatch.instance.IsFinished() ||
                GameMatch.instance.replayMode ||
                GameMatch.instance.localAvatarID == 0)
            {
                if (isVisible)
                {
			        IsVisible = false;
                }

                return;
            }

            if (GameMatch.instance.localAvatarID == 0)
                return;

            if(avatarDescription == null)
            {
                avatarDescription = GameMatch.instance.GetAvatarManager().LocalAvatarDescription;
            }

            if (IsVisible == false)
            {
                IsVisible = true;
            }

            // currentWeapon acts as a cache, so the item lookup and icon download run only when
            // the weapon changes; because it is public, setting it from outside to a different
            // value triggers a reload on the next frame.
            if (avatarDescription.currentWeapon != currentWeapon)
            {
                Item weapon = new Common.Item();
                GameMatch.instance.gamestate.items.item.TryGetCopy(avatarDescription.currentWeaponItemId, out weapon);
                WeaponImage.DownloadIcon(weapon.name, ResourceType.Weapon);
                weaponNameLabel.text = LocalizationManager.instance.GetLocalizedValue(weapon.name);
                currentWeapon = avatarDescription.currentWeapon;
            }

            // The clip ammo widget is hidden for continuous weapons.
            ammoInClip.SetActive(!avatarDescription.isContinuous);
        }
		}
}
