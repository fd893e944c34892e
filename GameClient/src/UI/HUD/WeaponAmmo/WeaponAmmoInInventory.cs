/*
 * Shows the local avatar's ammo in inventory and animates the label whenever that count rises. The
 * text grows to maxScale and fades to white over expandTime, holds for keepExpandedTime, then
 * shrinks back to its original color over shrinkTime. During the animation the shown number is set
 * only once, to the increased value, at the end of the expand phase; in Idle it follows the
 * current count every frame.
 */
namespace GameClient.UI.HUD.WeaponAmmo
{
	using Managers;
	using Player;

	using UnityEngine;
	using UnityEngine.UI;

	public class WeaponAmmoInInventory : MonoBehaviour
	{
		public float expandTime = 0.25f;
		public float keepExpandedTime = 0.50f;
		public float shrinkTime = 0.25f;
		public float maxScale = 1.4f;


		private enum AnimationState
		{
			Idle,
			Expand,
			Wait,
			Shrink
		}

		private Text text;

		private AvatarDescription avatarDescription;

		private Color ammoColor;

		private float actionTime;
		private AnimationState animationState = AnimationState.Idle;

		private int increasedAmmoInInventory = 0;
		private int currentAmmoInInventory = 0;

		void Awake()
		{
			text = GetComponent<Text>();

			// The original color is kept so that Shrink and the return to Idle can restore it.
			ammoColor = text.color;
		}

		void Update()
		{
			if (GameMatch.instance.localAvatarID == 0)
				return;

			if (avatarDescription == null)
			{
				avatarDescription = GameMatch.instance.GetAvatarManager().LocalAvatarDescription;
			}

			// Any rise, even mid-animation, restarts Expand from zero; a drop never starts an
			// animation.
			if (currentAmmoInInventory < avatarDescription.weaponAmmoInInventory)
			{
				animationState = AnimationState.Expand;
				actionTime = 0;

				increasedAmmoInInventory = (int)avatarDescription.weaponAmmoInInventory;
			}

			currentAmmoInInventory = (int)avatarDescription.weaponAmmoInInventory;

			if (animationState == AnimationState.Idle)
			{
				// The count is used as an index into GuiManager.cachedText.
				text.text = GuiManager.cachedText[currentAmmoInInventory];
			}

			Animate();
		}

		private void Animate()
		{
			actionTime += Time.deltaTime;

			switch (animationState)
			{
				case AnimationState.Expand:
					if (actionTime >= expandTime)
					{
						actionTime = 0;
						animationState = AnimationState.Wait;

						transform.localScale = new Vector3(maxScale, maxScale, 1);
						text.color = new Color(1, 1, 1);
						text.text = increasedAmmoInInventory.ToString();
					}
					else
					{
						// Example: halfway through the expand phase with maxScale 1.4, scale is 1
						// + 0.5 * 0.4 = 1.2.
						float normalizedTime = actionTime / expandTime;
						float scale = 1 + normalizedTime * (maxScale - 1);

						transform.localScale = new Vector3(scale, scale, 1);
						text.color = Color.Lerp(ammoColor, new Color(1, 1, 1), normalizedTime);
					}
					break;
				case AnimationState.Wait:
					if (actionTime >= keepExpandedTime)
					{
						actionTime = 0;
						animationState = AnimationState.Shrink;
					}
					break;
				case AnimationState.Shrink:
					if (actionTime >= shrinkTime)
					{
						actionTime = 0;
						animationState = AnimationState.Idle;

						transform.localScale = new Vector3(1, 1, 1);
						text.color = ammoColor;
					}
					else
					{
						float normalizedTime = actionTime / shrinkTime;
						float scale = Mathf.Lerp(maxScale, 1, normalizedTime);

						transform.localScale = new Vector3(scale, scale, 1);
						text.color = Color.Lerp(new Color(1, 1, 1), ammoColor, normalizedTime);
					}
					break;
			}
		}
	}
}
