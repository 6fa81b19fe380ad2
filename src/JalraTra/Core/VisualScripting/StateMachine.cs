/*
 * Runs one loaded script as a coroutine on its component. The machine enters the start state and
 * launches all of that state's actions at once, then waits until every action reports IsFinished.
 * It then takes the first transition whose conditions all pass against those actions' results.
 * Execution ends when no transition fires or when the chosen next state cannot be found. The
 * manager reuses these components, so each load replaces Name, Start and States.
 */
using JalraTra.Core.Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalraTra.Core.VisualScripting
{
    public class StateMachine : MonoBehaviour
    {
        public StateMachine()
        {
        }

        public string Name { get; private set; }

        /// <summary>
        /// Loaded from "start" separately. Transitions search only States, so this exact object is
        /// never re-entered through a transition.
        /// </summary>
        public State Start { get; private set; }

        public List<State> States { get; private set; }

        public State CurrentState { get; private set; }

        public bool IsExecuting { get; private set; }

        #region Serialization Methods

        /// <summary>
        /// Requires "name" and a "start" state that loads. If the start state fails, false is
        /// returned without a log here, because State logs its own error.
        /// </summary>
        public bool LoadFromJSON(LitJson.JsonData jsonData)
        {
            string name = null;
            LitJson.JsonData start = null;
            if (Utils.ParseJson(jsonData, "name", out name) && Utils.GetJsonData(jsonData, "start", out start))
            {
                Name = name;
                Start = new State();
                if (Start.LoadFromJSON(start))
                {
                    LitJson.JsonData states = null;
                    // Rebuilt on each load. A missing "states" array leaves only the start state,
                    // which runs once and then stops.
                    States = new List<State>();
                    if (Utils.GetJsonData(jsonData, "states", out states) && states.IsArray)
                    {
                        for (int stateCount = 0; stateCount < states.Count; ++stateCount)
                        {
                            State newState = new State();
                            if (newState.LoadFromJSON(states[stateCount]))
                            {
                                States.Add(newState);
                            }
                        }
                    }

                    return true;
                }
            }
            else
            {
                Logging.Log(Logging.Level.Error, this, "Malformed JSON [" + jsonData.ToJson() + "].");
            }

            return false;
        }

        public bool SaveToJSON(LitJson.JsonWriter jsonWriter)
        {
            return true;
        }

        #endregion

        #region Public Methods

        public void Execute()
        {
            StartCoroutine(ExecuteInternal());
        }

        /// <summary>
        /// Stops every coroutine on this component, including the action coroutines that
        /// ExecuteInternal started here.
        /// </summary>
        public void Stop()
        {
            StopAllCoroutines();
        }

        #endregion

        #region Private Methods

        private IEnumerator ExecuteInternal()
        {
            IsExecuting = true;
            CurrentState = Start;
            for (; ; )
            {
                // Every action is started before any is awaited, so the actions run concurrently.
                // Reset is called first, so state from a previous entry is cleared.
                for (int actionCount = 0; actionCount < CurrentState.Actions.Count; ++actionCount)
                {
                    Action action = CurrentState.Actions[actionCount];
                    action.Reset();
                    StartCoroutine(action.Execute());
                }

                // Waiting on each action in turn finishes once the slowest action finishes,
                // because all of them are already running.
                for (int actionCount = 0; actionCount < CurrentState.Actions.Count; ++actionCount)
                {
                    Action currentAction = CurrentState.Actions[actionCount];
                    while (!currentAction.IsFinished)
                    {
                        yield return null;
                    }
                }

                State beginningState = CurrentState;
                // The first transition whose conditions all pass wins. A transition with no
                // conditions always fires, which makes any transitions after it unreachable.
                for (int transitionCount = 0; transitionCount < CurrentState.Transitions.Count; ++transitionCount)
                {
                    Transition currentTransition = CurrentState.Transitions[transitionCount];
                    bool allConditionsMet = true;
                    for (int conditionCount = 0; conditionCount < currentTransition.Conditions.Count; ++conditionCount)
                    {
                        Condition currentCondition = currentTransition.Conditions[conditionCount];
                        // Conditions can refer only to actions of the state being left. If an ID
                        // is unknown, the transition is rejected.
                        Action referredAction = CurrentState.Actions.Find(x => x.ID.Equals(currentCondition.Action));
                        if (referredAction == null)
                        {
                            allConditionsMet = false;
                            Logging.Log(Logging.Level.Error, this, "Action could not be found for Condition evaluation with ID [" + currentCondition.Action + "].");
                            break;
                        }

                        if (referredAction.Results.ContainsKey(currentCondition.Result))
                        {
                            object result = referredAction.Results[currentCondition.Result];
                            if (!currentCondition.Evaluate(result))
                            {
                                allConditionsMet = false;
                                break;
                            }
                        }
                        else
                        {
                            allConditionsMet = false;
                            break;
                        }
                    }

                    if (allConditionsMet)
                    {
                        // Find returns the first state with that ID. A transition to the current
                        // state's own ID finds that same object, so the check below ends
                        // execution.
                        CurrentState = States.Find(x => x.ID.Equals(currentTransition.NextState));
                        if (CurrentState == null)
                        {
                            Logging.Log(Logging.Level.Error, this, "NextState could not be found [" + currentTransition.NextState + "].");
                            // Falling back to the state being left makes the check below end the
                            // machine.
                            CurrentState = beginningState;
                        }

                        break;
                    }
                }

                // Reached both when no transition fired and when the next state was missing. It is
                // also reached on a self-transition.
                if (CurrentState == beginningState)
                {
                    break;
                }
            }

            IsExecuting = false;
        }

        #endregion
    }
}
