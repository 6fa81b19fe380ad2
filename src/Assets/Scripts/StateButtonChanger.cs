using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(StateButton))]
public class StateButtonChanger : MonoBehaviour
{
	///////////////////////////////////////
	// Structs
	///////////////////////////////////////
	[System.Serializable]
	public struct ButtonColorElement
	{
		public Image image;
		public Color NormalColor;
		public Color DisabledColor;
	}

	[System.Serializable]
	public struct ButtonSpriteElement
	{
		public Image image;
		public Sprite NormalSprite;
		public Sprite DisabledSprite;
	}

	///////////////////////////////////////
	// Inspector
	///////////////////////////////////////
	[SerializeField]
	private ButtonColorElement[] _ColorButtonElements = null;
	[SerializeField]
	private ButtonSpriteElement[] _SpriteButtonElements = null;

	///////////////////////////////////////
	// Functions
	///////////////////////////////////////
	private void Awake()
	{
		StateButton tmp = gameObject.GetComponent<StateButton>();
		if (tmp != null)
		{
			tmp.OnStateChange += ButtonStateChanged;
		}
	}

	private void ButtonStateChanged(StateButton.StateButtonStates state, float time)
	{
		if (state == StateButton.StateButtonStates.Disabled)
		{
			foreach (ButtonColorElement tmp in _ColorButtonElements)
			{
				tmp.image.color = tmp.DisabledColor;
			}
			foreach (ButtonSpriteElement tmp in _SpriteButtonElements)
			{
				tmp.image.sprite = tmp.DisabledSprite;
			}
		}
		else
		{
			foreach (ButtonColorElement tmp in _ColorButtonElements)
			{
				tmp.image.color = tmp.NormalColor;
			}
			foreach (ButtonSpriteElement tmp in _SpriteButtonElements)
			{
				tmp.image.sprite = tmp.NormalSprite;
			}
		}
	}
}
