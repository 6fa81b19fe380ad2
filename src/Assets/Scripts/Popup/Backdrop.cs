/*
 * Shows or hides a backdrop image from a stack of states, so nested popups can each push their own
 * state and pop it when they close. The stack starts with one Hide state and gets a fresh one
 * whenever it empties. A click on the backdrop runs the top state's callback, if it has one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class Backdrop : MonoBehaviour
{
    public delegate void BackdropDelegate();

    public class State
    {
        public State(StateType stateType, BackdropDelegate onClick)
        {
            StateType = stateType;
            OnClick = onClick;
        }

        public StateType StateType { get; private set; }
        public BackdropDelegate OnClick { get; private set; }
    }

    public enum StateType
    {
        Show,
        Hide
    }

    private Stack<State> _States = new Stack<State>(new State[] { new State(StateType.Hide, null) });

    public void PushState(StateType stateType, BackdropDelegate onClick = null)
    {
        _States.Push(new State(stateType, onClick));
        // Applies the new state at once. PopState later restores the state beneath it.
        RefreshState(stateType);
    }

    public void PopState()
    {
        _States.Pop();

        if (_States.Count > 0)
        {
            RefreshState(_States.Peek().StateType);
        }
        else
        {
            // Popping the last state falls back to hidden instead of leaving the stack empty.
            _States.Push(new State(StateType.Hide, null));
            RefreshState(_States.Peek().StateType);
        }
    }

    public void HandleBackdropClick()
    {
        if (_States.Count > 0)
        {
            var topState = _States.Peek();
            if (topState.OnClick != null)
            {
                topState.OnClick();
            }
        }
    }

    private void RefreshState(StateType stateType)
    {
        switch (stateType)
        {
            case StateType.Show:
                gameObject.SetActive(true);
                break;

            case StateType.Hide:
                gameObject.SetActive(false);
                break;
        }
    }
}
