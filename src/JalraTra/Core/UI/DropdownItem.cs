/*
 * Wraps a Button as one dropdown entry: a click is passed on as OnClick with the item itself, and
 * Text and Tint write through to the label and to every image in TintImages. Dropdown sets and
 * reads Value to tell entries apart.
 */
namespace JalraTra.Core.UI
{
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;
	
	[RequireComponent(typeof(Button))]
	public class DropdownItem : MonoBehaviour
	{
		//=-----------------------------------------------------------------------------
		// Delegates
		//=-----------------------------------------------------------------------------
		public delegate void DropdownItemDelegate(DropdownItem dropdownItem);

		//=-----------------------------------------------------------------------------
		// Members
		//=-----------------------------------------------------------------------------
		public TextMeshProUGUI LabelText;
		public Image[] TintImages;

		private Button _CachedButton;
		
		//=-----------------------------------------------------------------------------
		// Getters/Setters
		//=-----------------------------------------------------------------------------

		public int Value { get; set; }

		public string Text
		{
			get { return LabelText.text; }
			set { LabelText.text = value; }
		}

		/// <summary>
		/// Write-only; applies one color to every image in TintImages.
		/// </summary>
		public Color Tint
		{
			set
			{
				for (int i = 0; i < TintImages.Length; i++)
					TintImages[i].color = value;
			}
		}

		/// <summary>
		/// Looked up on first use; RequireComponent ensures this object has a Button.
		/// </summary>
		private Button CachedButton
		{
			get
			{
				if (_CachedButton == null)
					_CachedButton = GetComponent<Button>();
				return _CachedButton;
			}
		}
		
		//=-----------------------------------------------------------------------------
		// Events
		//=-----------------------------------------------------------------------------
		public event DropdownItemDelegate OnClick = delegate(DropdownItem dropdownItem) {};
		
		//=-----------------------------------------------------------------------------
		// Methods
		//=-----------------------------------------------------------------------------
		
		// Called by Unity when this game object starts.
		private void Start ()
		{
			// Paired with the removal in OnDestroy, so the button keeps no listener pointing at a
			// destroyed item.
			CachedButton.onClick.AddListener(HandleClick);
		}
		
		// Called by Unity when this game object is destroyed.
		private void OnDestroy ()
		{
			CachedButton.onClick.RemoveListener(HandleClick);
		}

		//=-----------------------------------------------------------------------------
		// Events
		//=-----------------------------------------------------------------------------
		private void HandleClick ()
		{
			// OnClick starts as an empty delegate, so it can be raised without a null check.
			OnClick(this);
		}
	}
}
