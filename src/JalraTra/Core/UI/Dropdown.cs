/*
 * Builds a dropdown from copies of Template placed in Grid, one per option, with values starting
 * at 1. The Active item shows the current selection. Clicking it opens or closes the list, and
 * clicking any other item selects it. Selecting copies the item's text into Active, re-tints the
 * rest, closes the list and raises OnItemSelected.
 */
namespace JalraTra.Core.UI
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;
	using TMPro;
	
	public class Dropdown : MonoBehaviour
	{
		//=-----------------------------------------------------------------------------
		// Delegates
		//=-----------------------------------------------------------------------------
		public delegate void DropdownSelectedDelegate(int selectedValue);

		//=-----------------------------------------------------------------------------
		// Members
		//=-----------------------------------------------------------------------------
		[Header("Components")]
		public DropdownItem Active;
		public Image Arrow;
		public DropdownItem Template;
		public GridLayoutGroup Grid;
		private bool _DropdownActive;
		
		[Header("Values")]
		[Tooltip("The first color (used to alternate colors).")]
		public Color FirstColor = Color.white;

		[Tooltip("The second color (used to alternate colors).")]
		public Color SecondColor = Color.white;

		[Tooltip("The selected value of the dropdown.")]
		public int SelectedValue = 1;
		
		[SerializeField]
		private List<string> _Options = new List<string>();
		private List<DropdownItem> _DropdownItems = new List<DropdownItem>();

		/// <summary>
		/// Size of the arrow's y scale, negated to flip the arrow while the list is open; using the
		/// cached size keeps repeated toggles from compounding.
		/// </summary>
		private float _CachedArrowScaleY = 1;

		//=-----------------------------------------------------------------------------
		// Events
		//=-----------------------------------------------------------------------------
		public event DropdownSelectedDelegate OnItemSelected = delegate(int selectedValue) {};

		//=-----------------------------------------------------------------------------
		// Methods
		//=-----------------------------------------------------------------------------
		
		// Called by Unity when this game object starts.
		private void Start ()
		{
			for (int i = 0; i < _Options.Count; i++)
				SpawnItem(i + 1, _Options[i]);
			// Cached before SelectValue, because its ActivateDropdown call sets the arrow scale
			// from this value.
			_CachedArrowScaleY = Arrow.transform.localScale.y;

			// This also raises OnItemSelected once at startup.
			SelectValue(SelectedValue);
			
			Active.OnClick += HandleDropdownItemClick;
		}
		
		// Called by Unity when this game object is destroyed.
		private void OnDestroy ()
		{
			for (int i = 0; i < _DropdownItems.Count; i++)
				_DropdownItems[i].OnClick -= HandleDropdownItemClick;
			Active.OnClick -= HandleDropdownItemClick;
		}

		public void AddOption (string text)
		{
			// The new item is not tinted, shown or hidden until the next SelectValue or
			// ActivateDropdown call.
			SpawnItem(_DropdownItems.Count + 1, text);
		}

		public void SelectValue (int newValue)
		{
			// Out-of-range values are clamped; e.g. 5 with three items becomes 3.
			newValue = Mathf.Clamp(newValue, 1, _DropdownItems.Count);
			int alternatingIndex = 0;
			for (int i = 0; i < _DropdownItems.Count; i++)
			{
				DropdownItem di = _DropdownItems[i];
				if (di.Value == newValue)
				{
					Active.Value = newValue;
					Active.Text = _DropdownItems[i].Text;
				}
				else
				{
					// Only unselected items count toward the alternation, so the visible list
					// alternates; e.g. four items with 2 selected tints items 1, 3 and 4 First,
					// Second, First.
					di.Tint = alternatingIndex % 2 != 0 ? SecondColor : FirstColor;
					alternatingIndex++;
				}
			}

			SelectedValue = newValue;
			ActivateDropdown(false);

			// Raised even when the value did not change.
			OnItemSelected(SelectedValue);
		}

		private void SpawnItem (int value, string text)
		{
			GameObject newDropdownItemObject = Instantiate(Template.gameObject);
			newDropdownItemObject.transform.SetParent(Grid.transform, false);
			newDropdownItemObject.transform.localScale = Vector3.one;

			DropdownItem newDropdownItem = newDropdownItemObject.GetComponent<DropdownItem>();
			newDropdownItem.Value = value;
			newDropdownItem.Text = text;
			newDropdownItem.OnClick += HandleDropdownItemClick;
			_DropdownItems.Add(newDropdownItem);
		}

		private void ActivateDropdown (bool active)
		{
			_DropdownActive = active;
			for (int i = 0; i < _DropdownItems.Count; i++)
			{
				DropdownItem di = _DropdownItems[i];
				// The selected item is always hidden because Active already shows it.
				if (di.Value != SelectedValue)
					di.gameObject.SetActive(active);
				else
					di.gameObject.SetActive(false);
			}

			float y = ! _DropdownActive ? _CachedArrowScaleY : -_CachedArrowScaleY;
			Arrow.transform.localScale = new Vector3(Arrow.transform.localScale.x, y, Arrow.transform.localScale.z);
		}

		//=-----------------------------------------------------------------------------
		// Events
		//=-----------------------------------------------------------------------------
		private void HandleDropdownItemClick (DropdownItem dropdownItem)
		{
			// Active carries SelectedValue, so clicking it opens or closes the list; clicking any
			// other item selects it, which also closes the list.
			if (dropdownItem.Value != SelectedValue)
				SelectValue(dropdownItem.Value);
			else
				ActivateDropdown(! _DropdownActive);
		}
	}
}
