/*
 * Turns the assigned transform around its Y axis by the negative horizontal drag delta. Drags do
 * nothing until SetPlayer supplies a live transform.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameClient.UI.MainMenu
{
	public class Rotator : MonoBehaviour, IDragHandler
	{
		private Transform player;

		public void SetPlayer(Transform player)
		{
			this.player = player;
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (player)
				player.Rotate(0f, -eventData.delta.x, 0f);
		}
	}
}
