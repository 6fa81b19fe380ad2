/*
 * Extends the UI Button to report each selection state change through two events. One carries the
 * state's tint color and the other its own state enum. Both carry the fade time, or zero when the
 * transition is instant.
 */
using UnityEngine;
using UnityEngine.UI;

public class StateButton : Button
{
	///////////////////////////////////////
	// Classes
	///////////////////////////////////////
	public enum StateButtonStates
	{
		Normal = 0,
		Highlighted = 1,
		Pressed = 2,
		Disabled = 3
	}

	public delegate void OnColorStateChangeDelegate(Color color, float time);
	public delegate void OnStateChangeDelegate(StateButtonStates state, float time);

	///////////////////////////////////////
	// Events
	///////////////////////////////////////
	public event OnColorStateChangeDelegate OnColorStateChange;
	public event OnStateChangeDelegate OnStateChange;

	///////////////////////////////////////
	// Overriden methods
	///////////////////////////////////////
	protected override void DoStateTransition(SelectionState state, bool instant)
	{
		base.DoStateTransition(state, instant);
		Color desiredColor;
		// States outside the four handled cases fall to the default and report Normal with black.
		var buttonState = StateButtonStates.Normal;
		switch (state)
		{
			case SelectionState.Normal:
				desiredColor = base.colors.normalColor;
				buttonState = StateButtonStates.Normal;
				break;
			case SelectionState.Highlighted:
				desiredColor = base.colors.highlightedColor;
				buttonState = StateButtonStates.Highlighted;
				break;
			case SelectionState.Pressed:
				desiredColor = base.colors.pressedColor;
				buttonState = StateButtonStates.Pressed;
				break;
			case SelectionState.Disabled:
				desiredColor = base.colors.disabledColor;
				buttonState = StateButtonStates.Disabled;
				break;
			default:
				desiredColor = Color.black;
				break;
		}
		// The color event fires only when the button uses color tint transitions, while the state
		// event fires for any transition type.
		if (base.transition == Selectable.Transition.ColorTint && OnColorStateChange != null)
		{
			// For a non-instant change to Pressed with fadeDuration 0.1, listeners get
			// pressedColor and 0.1.
			OnColorStateChange(desiredColor, (!instant) ? colors.fadeDuration : 0f);
		}

		if (OnStateChange != null)
		{
			OnStateChange(buttonState, (!instant) ? colors.fadeDuration : 0f);
		}
	}
}
