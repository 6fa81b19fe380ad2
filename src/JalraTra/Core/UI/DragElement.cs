/*
 * Spawns a copy of SpawnObject under SpawnLocation when a pointer drag passes the range and
 * direction checks. The copy follows that pointer and is destroyed when the drag ends, and begin,
 * move and end events pass a shared Metadata. Copies are stored by pointer id, so the begin, drag
 * and end callbacks for one pointer find the same copy. When a drag fails the checks and
 * AllowScrollRect is set, the callbacks go to the nearest parent ScrollRect instead, so the
 * content under the element can still scroll. DropElement reads Metadata and calls TestValidClick
 * and ContainsObject on the dragged element.
 */
namespace JalraTra.Core.UI
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;
	
	[RequireComponent(typeof(Transform))]
	public class DragElement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		//=-----------------------------------------------------------------------------
		// Delegates
		//=-----------------------------------------------------------------------------
		public delegate void DragElementData(Metadata metaData, PointerEventData eventData);
		
		//=-----------------------------------------------------------------------------
		// Inner Classes
		//=-----------------------------------------------------------------------------
		public class Metadata
		{
			/// <summary>
			/// One instance is shared by every pointer of this element; OnBeginDrag resets
			/// WasDropped, and DropElement sets it true when the copy lands on a target.
			/// </summary>
			public GameObject SpawnedObject { get; set; }
			public bool WasDropped { get; set; }
			public Metadata() {}
		}
		
		//=-----------------------------------------------------------------------------
		// Members
		//=-----------------------------------------------------------------------------
		public Transform SpawnLocation;
		public GameObject SpawnObject;
		public bool AllowScrollRect;
		public Vector2 MinRange = Vector2.zero;
		public Vector2 MaxRange = Vector2.zero;
		public Vector2 AllowedDirections = Vector2.zero;
		public Vector2 SpawnScale = Vector2.one;
		/// <summary>
		/// Copies being dragged, keyed by PointerEventData.pointerId; an entry exists from
		/// CreateObject until OnEndDrag for that pointer.
		/// </summary>
		private Dictionary<int, Transform> _DraggingObjects = new Dictionary<int, Transform>();
		/// <summary>
		/// Parent each pointer's copy was spawned under, used as the plane when converting the
		/// pointer's screen position to world space.
		/// </summary>
		private Dictionary<int, Transform> _DraggingPlanes = new Dictionary<int, Transform>();
		/// <summary>
		/// Screen-space centre of this element when the drag began, in pixels like
		/// eventData.position; the origin for the range and direction checks.
		/// </summary>
		private Vector3 _DragBeganPosition = Vector3.zero;
		private bool _CanDrag = true;
		/// <summary>
		/// Latched once the pointer exceeds MaxRange, so the drag stays rejected until the next
		/// OnBeginDrag even if the pointer moves back.
		/// </summary>
		private bool _PassedMaxRange;
		private ScrollRect _CachedParentScrollRect;
		private CanvasGroup _AddedCanvasGroup;
		
		private Metadata _Metadata = new Metadata();

		//=-----------------------------------------------------------------------------
		// Getters/Setters
		//=-----------------------------------------------------------------------------
		public Metadata Meta
		{
			get { return _Metadata; }
			set { _Metadata = value; }
		}
		
		public bool CanDrag
		{
			get { return _CanDrag; }
			set { _CanDrag = value; }
		}

		public Transform DraggingObject
		{
			get
  			{
				// Returns the first copy the dictionary enumerates, or null when nothing is being
				// dragged; with several pointers, dictionary order decides which one comes back.
				if (_DraggingObjects.Count > 0)
				{
					foreach (var pair in _DraggingObjects)
						return pair.Value;
				}
				return null;
			}
		}
		
		//=-----------------------------------------------------------------------------
		// Events
		//=-----------------------------------------------------------------------------
		public event DragElementData OnDragBegin;
		public event DragElementData OnDragMove;
		public event DragElementData OnDragEnd;

		//=-----------------------------------------------------------------------------
		// Methods
		//=-----------------------------------------------------------------------------
		
		// Called by Unity when this game object starts.
		private void Start ()
		{
			// GetComponentInParent also checks this object itself, so a ScrollRect here is found
			// before one on a parent.
			_CachedParentScrollRect = GetComponentInParent<ScrollRect>();
		}

		public void OnBeginDrag (PointerEventData eventData) 
		{
			_PassedMaxRange = false;
			// The start point is only recorded for RectTransforms; otherwise the previous value
			// stays.
			RectTransform rt = transform as RectTransform;
			if (rt != null)
				_DragBeganPosition = RectTransformUtility.WorldToScreenPoint(eventData.pressEventCamera, transform.TransformPoint(rt.rect.center));
			
			// With a nonzero MinRange this usually fails at first because the pointer has barely
			// moved; the copy is then spawned later from OnDrag.
			if (CanDrag && TestValidClick(eventData))
			{
				Meta.WasDropped = false;
				Meta.SpawnedObject = CreateObject(eventData);
				SetDraggedPosition(eventData);
				if (OnDragBegin != null)
					OnDragBegin(Meta, eventData);
			}
			else if (AllowScrollRect && _CachedParentScrollRect)
			{
				_CachedParentScrollRect.SendMessage("OnBeginDrag", eventData);
				// Stops this element from blocking raycasts while the scroll rect owns the drag;
				// OnEndDrag destroys it.
				_AddedCanvasGroup = gameObject.AddComponent<CanvasGroup>();
				_AddedCanvasGroup.blocksRaycasts = false;
			}
		}

		public void OnDrag (PointerEventData eventData)
		{
			if (CanDrag && TestValidClick(eventData))
			{
				// Covers drags that pass the range checks only after moving, raising OnDragBegin
				// at that point.
				if (! IsObjectSpawned(eventData))
                {
					Meta.SpawnedObject = CreateObject(eventData);
					if (OnDragBegin != null)
						OnDragBegin(Meta, eventData);
				}
				
				SetDraggedPosition(eventData);
				
				if (OnDragMove != null)
					OnDragMove(Meta, eventData);
			}
			else if (AllowScrollRect && _CachedParentScrollRect)
			{
				_CachedParentScrollRect.SendMessage("OnDrag", eventData);
			}
		}

		public void OnEndDrag (PointerEventData eventData)
		{
			if (_DraggingObjects.ContainsKey(eventData.pointerId))
			{
				// Raised before the copy is destroyed, so handlers can still read
				// Meta.SpawnedObject and WasDropped.
				if (OnDragEnd != null)
					OnDragEnd(Meta, eventData);
				Destroy(_DraggingObjects[eventData.pointerId].gameObject);
				_DraggingObjects.Remove(eventData.pointerId);
			}

			// Forwarded whenever scrolling is allowed, even for a drag that spawned a copy.
			if (AllowScrollRect && _CachedParentScrollRect)
			{
				_CachedParentScrollRect.SendMessage("OnEndDrag", eventData);
				Destroy(_AddedCanvasGroup);
			}
		}

		public bool ContainsObject (PointerEventData eventData)
		{
			return _DraggingObjects.ContainsKey(eventData.pointerId);
		}

		public bool TestValidClick (PointerEventData eventData)
		{
			// Both ranges zero turns off every check, AllowedDirections included.
			if (MinRange == Vector2.zero && MaxRange == Vector2.zero)
				return true;
			// Once this pointer has a copy, the limits no longer apply.
			if (ContainsObject(eventData))
				return true;
			if (_PassedMaxRange)
				return false;

			Vector3 dragDifference = (Vector3)eventData.position - _DragBeganPosition;
			// A positive or negative component of AllowedDirections only permits movement of that
			// sign on that axis, and zero allows both; e.g. (1, 0) rejects any leftward drag.
			if (AllowedDirections.x > 0 && dragDifference.x < 0)
				return false;
			if (AllowedDirections.x < 0 && dragDifference.x > 0)
				return false;
			if (AllowedDirections.y > 0 && dragDifference.y < 0)
				return false;
			if (AllowedDirections.y < 0 && dragDifference.y > 0)
				return false;
			
			float diffX = Mathf.Abs(dragDifference.x);
			float diffY = Mathf.Abs(dragDifference.y);
			// A zero component means no limit on that axis; e.g. MaxRange (0, 50) with a vertical
			// move of 60 latches _PassedMaxRange.
			if ((MaxRange.x > 0 && diffX > MaxRange.x) || (MaxRange.y > 0 && diffY > MaxRange.y))
			{
				_PassedMaxRange = true;
				return false;
			}

			// Falling short of MinRange rejects without latching, so a later, longer move passes;
			// e.g. MinRange (20, 0) rejects a 10-pixel horizontal move.
			if ((MinRange.x > 0 && diffX < MinRange.x) || (MinRange.y > 0 && diffY < MinRange.y))
				return false;

			return true;
		}

		/// <summary>
		/// Moves every current copy to the given world position, whatever pointer owns it.
		/// </summary>
		public void SetDraggedPosition (Vector3 newPosition)
		{
			foreach (var pair in _DraggingObjects)
				pair.Value.position = newPosition;
		}

		private void SetDraggedPosition(PointerEventData eventData)
		{
			if (_DraggingObjects.ContainsKey(eventData.pointerId))
			{
				var draggingObject = _DraggingObjects[eventData.pointerId];
				Transform draggingPlane = _DraggingPlanes[eventData.pointerId];

				RectTransform rt = draggingPlane as RectTransform;
				Vector3 globalMousePos;
				// Projects the pointer onto the SpawnLocation plane when it is a RectTransform; a
				// null camera means overlay-canvas screen space.
				if (rt != null && RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, eventData.position, null, out globalMousePos))
				{
					draggingObject.position = globalMousePos;
				}
				else
				{
					// Otherwise uses a camera, with a depth of minus its z; for an unrotated
					// camera at z = -10, depth 10 puts the point on world z = 0.
					var rectCamera = eventData.pressEventCamera == null ? Camera.main : eventData.pressEventCamera;
					globalMousePos = rectCamera.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, -rectCamera.transform.position.z));
					draggingObject.position = globalMousePos;
				}
			}
		}
		
		private GameObject CreateObject (PointerEventData eventData)
		{
			if (! IsObjectSpawned(eventData))
			{
				GameObject go = Instantiate(SpawnObject);
				go.name = "Drag Object";
				go.SetActive(true);
				// Parenting with worldPositionStays false keeps the prefab's local values, and the
				// last sibling draws above its siblings.
				go.transform.SetParent(SpawnLocation, false);
				go.transform.SetAsLastSibling();

				go.transform.localScale = new Vector3(SpawnScale.x, SpawnScale.y, 1.0f);
				
				// Lets raycasts pass through the copy, so DropElement targets under the pointer
				// still get enter and drop events.
				CanvasGroup cg = go.AddComponent<CanvasGroup>();
				cg.blocksRaycasts = false;

				_DraggingObjects[eventData.pointerId] = go.GetComponent<Transform>();
				_DraggingPlanes[eventData.pointerId] = SpawnLocation;
			}

			// Returns the existing copy when this pointer already has one.
			return _DraggingObjects[eventData.pointerId].gameObject;
		}

		private bool IsObjectSpawned (PointerEventData eventData)
		{
			return _DraggingObjects.ContainsKey(eventData.pointerId);
		}
	}
}
