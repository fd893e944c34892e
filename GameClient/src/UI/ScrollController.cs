/*
 * Exposes drag state to polling code. IsPressed holds between the start and end of a drag. Delta
 * holds the latest pointer movement and is reset to zero every LateUpdate, so frames without a
 * drag event read zero.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameClient.UI
{
	public class ScrollController : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
	{
		public bool IsPressed { get; private set; }

		public Vector2 Delta { get; private set; }

		public void OnDrag(PointerEventData eventData)
		{
			Delta = eventData.delta;
		}

		void LateUpdate()
		{
			Delta = Vector2.zero;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			IsPressed = true;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			IsPressed = false;
		}
	}
}
