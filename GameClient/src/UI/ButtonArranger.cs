/*
 * Lets the player rearrange the touch buttons. CreateWindow instantiates the window prefab on the
 * main canvas. Awake makes seven named buttons draggable and places them at their stored
 * preference coordinates. The three bottom buttons store, reset or close. The static isAlive flag
 * keeps at most one window open; OnDestroy clears it, so Accept and Cancel both free it through
 * CloseWindow.
 */
using GameClient.Managers;
using GameClient.Storage;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameClient.UI
{
	/// <summary>
	/// Window where the player drags the HUD's touch buttons. Accept stores their places in the preferences and
	/// moves the HUD's buttons there; Default puts the default places back; Cancel closes without storing.
	/// </summary>
	public class ButtonArranger : MonoBehaviour
	{
		private static bool isAlive;

		private RectTransform knifeButton;
		private RectTransform shootButton;
		private RectTransform aimButton;
		private RectTransform grenadeButton;
		private RectTransform sprintButton;
		private RectTransform crouchButton;
		private RectTransform reloadButton;

		public static void CreateWindow()
		{
			// Requests made while a window exists are ignored.
			if (isAlive)
				return;

			var windowPrefab = UnityEngine.Resources.Load<GameObject>("Prefabs/UI/Settings/ButtonArranger");
			var windowGameObject = Instantiate(windowPrefab);
			windowGameObject.transform.SetParent(MainCanvas.Canvas.transform, false);

			isAlive = true;
		}

		private void Awake()
		{
			// Also set here so a window created other than through CreateWindow still blocks a
			// second one.
			isAlive = true;
			// The buttons carry the names of the HUD's buttons.
			knifeButton = BindButton("KnifeButton");
			shootButton = BindButton("ShootButton");
			aimButton = BindButton("AimButton");
			grenadeButton = BindButton("GrenadeButton");
			sprintButton = BindButton("SprintButton");
			crouchButton = BindButton("CrouchButton");
			reloadButton = BindButton("WeaponReloadButton");

			transform.FindChildComponent<Button>("Window/Bottom/AcceptButton").onClick.AddListener(Accept);
			transform.FindChildComponent<Button>("Window/Bottom/DefaultButton").onClick.AddListener(FillDefaultCoords);
			transform.FindChildComponent<Button>("Window/Bottom/CancelButton").onClick.AddListener(CloseWindow);
			FillCoords();
		}

		private void OnDestroy()
		{
			isAlive = false;
		}

		/// <summary>
		/// The added DraggableButton is what lets the player move the button. FillCoords and Accept
		/// read and write the returned RectTransform.
		/// </summary>
		private RectTransform BindButton(string name)
		{
			var button = transform.FindChildRecursively(name).GetComponent<RectTransform>();
			button.gameObject.AddComponent<DraggableButton>();
			return button;
		}

		private void FillCoords()
		{
			knifeButton.anchoredPosition = PlayerPreferences.KnifeButtonCoord;
			shootButton.anchoredPosition = PlayerPreferences.ShootButtonCoord;
			aimButton.anchoredPosition = PlayerPreferences.AimButtonCoord;
			grenadeButton.anchoredPosition = PlayerPreferences.GrenadeButtonCoord;
			// The sprint button's place is kept in the preference named StrafeButtonCoord, both
			// here and in Accept.
			sprintButton.anchoredPosition = PlayerPreferences.StrafeButtonCoord;
			crouchButton.anchoredPosition = PlayerPreferences.CrouchButtonCoord;
			reloadButton.anchoredPosition = PlayerPreferences.ReloadButtonCoord;
		}

		private void FillDefaultCoords()
		{
			// FillCoords then reads the preference values, so the window shows whatever this call
			// leaves in them.
			PlayerPreferences.FillDefaultCoords();
			FillCoords();
		}

		private void Accept()
		{
			PlayerPreferences.KnifeButtonCoord = knifeButton.anchoredPosition;
			PlayerPreferences.ShootButtonCoord = shootButton.anchoredPosition;
			PlayerPreferences.AimButtonCoord = aimButton.anchoredPosition;
			PlayerPreferences.GrenadeButtonCoord = grenadeButton.anchoredPosition;
			PlayerPreferences.StrafeButtonCoord = sprintButton.anchoredPosition;
			PlayerPreferences.CrouchButtonCoord = crouchButton.anchoredPosition;
			PlayerPreferences.ReloadButtonCoord = reloadButton.anchoredPosition;
			// Outside a match there is no HUD to move.
			if (GuiManager.Instance != null)
			{
				GuiManager.Instance.SetupButtonCoords();
			}
			CloseWindow();
		}

		private void CloseWindow()
		{
			Destroy(gameObject);
		}

		/// <summary>Moves its button with the pointer.</summary>
		private class DraggableButton : MonoBehaviour, IDragHandler
		{
			public void OnDrag(PointerEventData eventData)
			{
				// Each drag event adds the pointer's movement since the previous event, so the
				// button follows the pointer from wherever it was grabbed.
				GetComponent<RectTransform>().anchoredPosition += eventData.delta;
			}
		}
	}
}
