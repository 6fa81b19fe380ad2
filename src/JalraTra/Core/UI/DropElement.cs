/*
 * Makes this object a drop target for DragElement copies. Entering with a valid drag arms it and
 * leaving disarms it. A drop or pointer-up while armed sets the drag's Meta.WasDropped and raises
 * OnElementDrop. OnElementEnter and OnElementExit report the pointer arriving and leaving.
 */
namespace JalraTra.Core.UI
{
	using UnityEngine;
	using UnityEngine.EventSystems;

	public class DropElement : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
	{
		//=-----------------------------------------------------------------------------
		// Delegates
		//=-----------------------------------------------------------------------------
		public delegate void DropElementDelegate(DropElement dropElement);
		public delegate void DropElementDragDelegate(DropElement dropElement, DragElement.Metadata metaData);
		
		//=-----------------------------------------------------------------------------
		// Members
		//=-----------------------------------------------------------------------------
		private bool _CanDrop;
		
		//=-----------------------------------------------------------------------------
		// Events
		//=-----------------------------------------------------------------------------
		public event DropElementDragDelegate OnElementDrop;
		public event DropElementDragDelegate OnElementEnter;
		public event DropElementDelegate OnElementExit;

		//=-----------------------------------------------------------------------------
		// Methods
		//=-----------------------------------------------------------------------------
		
		// Called by Unity when the cursor ends a drag.
		public void OnDrop (PointerEventData eventData)
		{
			// The flag is cleared first, so when both OnPointerUp and OnDrop reach this method the
			// drop is handled at most once per enter.
			if (_CanDrop)
			{
				_CanDrop = false;

				var dragGameObject = eventData.pointerDrag;
				if (dragGameObject)
				{
					var dragElement = dragGameObject.GetComponent<DragElement>();
					// ContainsObject requires this pointer to have spawned a copy; with no drop
					// listener, nothing is marked as dropped.
					if (OnElementDrop != null && dragElement != null && dragElement.ContainsObject(eventData) && dragElement.TestValidClick(eventData))
					{
						// Set before raising, so listeners, and DragElement's OnDragEnd handlers
						// after them, can tell the copy landed on a target.
						dragElement.Meta.WasDropped = true;
						if (OnElementDrop != null)
							OnElementDrop(this, dragElement.Meta);
					}
				}
			}
		}

		public void OnPointerEnter (PointerEventData eventData)
		{
			var dragGameObject = eventData.pointerDrag;
			if (dragGameObject)
			{
				var dragElement = dragGameObject.GetComponent<DragElement>();
				// Only drags that are enabled and already past the range checks arm the target.
				if (dragElement != null && dragElement.CanDrag && dragElement.TestValidClick(eventData))
				{
					_CanDrop = true;
					if (OnElementEnter != null)
						OnElementEnter(this, dragElement.Meta);
				}
			}
		}

		public void OnPointerExit (PointerEventData eventData)
		{
			// Raised on every exit, whether or not a drag was over the target.
			_CanDrop = false;
			if (OnElementExit != null)
				OnElementExit(this);
		}
		
		//=-----------------------------------------------------------------------------
		// Handlers
		//=-----------------------------------------------------------------------------
		public void OnPointerUp (PointerEventData eventData)
		{
			OnDrop(eventData);
		}
	}
}
