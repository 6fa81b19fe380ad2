/*
 * Swaps image colors and sprites between normal and disabled sets whenever the StateButton on the
 * same object reports a state change. Highlighted and pressed use the normal set, so only
 * disabling changes the look.
 */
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
		/// <summary>
		/// The image that is recolored, with NormalColor and DisabledColor as its two looks.
		/// </summary>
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
		StateButton stateButton = gameObject.GetComponent<StateButton>();
		// Subscribes in Awake; RequireComponent keeps a StateButton present, and the null check
		// skips hooking otherwise.
		if (stateButton != null)
		{
			stateButton.OnStateChange += ButtonStateChanged;
		}
	}

	private void ButtonStateChanged(StateButton.StateButtonStates state, float time)
	{
		// The transition time is ignored, so the images switch at once.
		if (state == StateButton.StateButtonStates.Disabled)
		{
			foreach (ButtonColorElement colorElement in _ColorButtonElements)
			{
				colorElement.image.color = colorElement.DisabledColor;
			}
			foreach (ButtonSpriteElement spriteElement in _SpriteButtonElements)
			{
				spriteElement.image.sprite = spriteElement.DisabledSprite;
			}
		}
		else
		{
			foreach (ButtonColorElement colorElement in _ColorButtonElements)
			{
				colorElement.image.color = colorElement.NormalColor;
			}
			foreach (ButtonSpriteElement spriteElement in _SpriteButtonElements)
			{
				spriteElement.image.sprite = spriteElement.NormalSprite;
			}
		}
	}
}
