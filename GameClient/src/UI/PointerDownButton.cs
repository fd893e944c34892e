/*
 * Button that fires onClick as soon as the pointer goes down; the empty click override stops a
 * second call on release.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameClient.UI
{
	public class PointerDownButton : Button, IPointerDownHandler
	{
		public override void OnPointerClick(PointerEventData eventData)
		{
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			if (interactable)
			{
				onClick.Invoke();
			}
		}
	}
}
