// Stand-in for Unity (UnityEngine.UI): graphics, buttons, scroll views and layout components. No layout or rendering: values are kept as set. Not the engine.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		public void Clear()
		{
		}
	}

	public abstract class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		public Material material { get; set; }
		public RectTransform rectTransform => transform as RectTransform;

		/// <summary>
		/// Both dirty calls do nothing here, unlike Unity, which queues the graphic for a material
		/// or mesh rebuild.
		/// </summary>
		public virtual void SetMaterialDirty()
		{
		}

		public virtual void SetVerticesDirty()
		{
		}

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		private float _FillAmount = 1f;

		public Sprite sprite { get; set; }

		public float fillAmount
		{
			get { return _FillAmount; }
			set { _FillAmount = Math.Clamp(value, 0f, 1f); }
		}
	}

	public class Text : MaskableGraphic
	{
	}

	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color disabledColor;
		public float fadeDuration;

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = Color.white,
					highlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f),
					pressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f),
					disabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f),
					fadeDuration = 0.1f
				};
			}
		}
	}

	// Tracks the pointer to pick its state, and calls DoStateTransition when the state may have changed.
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>
		/// Only ColorTint exists, and as value 0; Unity also has None, SpriteSwap and Animation,
		/// where ColorTint is 1.
		/// </summary>
		public enum Transition
		{
			ColorTint
		}

		protected enum SelectionState
		{
			Normal,
			Highlighted,
			Pressed,
			Disabled
		}

		private bool _Interactable = true;
		private bool _PointerDown;
		private bool _PointerInside;

		public Transition transition { get; set; } = Transition.ColorTint;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

		public bool interactable
		{
			get { return _Interactable; }
			set
			{
				if (_Interactable != value)
				{
					_Interactable = value;
					DoStateTransition(currentSelectionState, false);
				}
			}
		}

		/// <summary>
		/// Only the interactable flag counts here; Unity also gives false when a parent CanvasGroup
		/// disallows interaction.
		/// </summary>
		public virtual bool IsInteractable()
		{
			return _Interactable;
		}

		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable())
				{
					return SelectionState.Disabled;
				}
				if (_PointerDown)
				{
					return SelectionState.Pressed;
				}
				return _PointerInside ? SelectionState.Highlighted : SelectionState.Normal;
			}
		}

		protected virtual void OnEnable()
		{
			DoStateTransition(currentSelectionState, true);
		}

		protected virtual void OnDisable()
		{
			_PointerDown = false;
			_PointerInside = false;
			DoStateTransition(currentSelectionState, true);
		}

		/// <summary>
		/// An empty body, unlike Unity, which tints the target graphic with the ColorBlock colour
		/// for the state.
		/// </summary>
		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			_PointerDown = true;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			_PointerDown = false;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			_PointerInside = true;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			_PointerInside = false;
			DoStateTransition(currentSelectionState, false);
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
			{
				onClick.Invoke();
			}
		}
	}

	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[SerializeField]
		private RectTransform _Content;

		public RectTransform content
		{
			get { return _Content; }
			set { _Content = value; }
		}

		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public float verticalNormalizedPosition { get; set; }

		public void StopMovement()
		{
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
		}

		// The content follows the finger on the axes that scroll; no inertia or elastic bounds.
		public virtual void OnDrag(PointerEventData eventData)
		{
			if (content == null)
			{
				return;
			}
			Vector2 position = content.anchoredPosition;
			if (horizontal)
			{
				position.x += eventData.delta.x;
			}
			if (vertical)
			{
				position.y += eventData.delta.y;
			}
			content.anchoredPosition = position;
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
		}
	}

	public class Mask : UIBehaviour
	{
		public bool showMaskGraphic { get; set; } = true;
	}

	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
	}

	public class CanvasScaler : UIBehaviour
	{
		public float referencePixelsPerUnit { get; set; } = 100f;
	}
}
