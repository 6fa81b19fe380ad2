/*
 * Provides helpers for actions that finish when a UnityEvent fires, for events with zero to four
 * arguments. Each helper adds a listener that removes itself, and the helper yields each frame
 * until that listener has run. When the "override" parameter is true, the event's persistent
 * listeners are switched off during the wait. After the event fires, they are switched to
 * RuntimeOnly. The event's arguments are ignored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace JalraTra.Core.VisualScripting
{
    public abstract class WaitForUnityEventAction : Action
    {
        protected WaitForUnityEventAction()
        {
        }

        #region Serialization Methods

        /// <summary>
        /// Returns true whether or not "override" is present.
        /// </summary>
        public override bool LoadFromJSON(LitJson.JsonData jsonData)
        {
            ParseParameter(jsonData, "override", false);
            return true;
        }

        public override bool SaveToJSON(LitJson.JsonWriter jsonWriter)
        {
            return true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only the first invocation after AddListener counts, because the listener unregisters
        /// itself.
        /// </summary>
        public IEnumerator WaitForUnityEvent(UnityEvent unityEvent)
        {
            PreWaitForUnityEvent(unityEvent);

            bool eventAction = false;
            UnityAction newAction = null;
            // The delegate is declared before it is assigned so that the lambda can capture
            // newAction and pass itself to RemoveListener.
            newAction = delegate
            {
                unityEvent.RemoveListener(newAction);
                PostWaitForUnityEvent(unityEvent);
                eventAction = true;
            };

            unityEvent.AddListener(newAction);

            // An invocation sets the flag, and the flag is seen on the coroutine's next frame, not
            // at the same moment.
            while (!eventAction)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Same flow as the parameterless version. The typed arguments only satisfy the UnityAction
        /// signature.
        /// </summary>
        public IEnumerator WaitForUnityEvent<T0>(UnityEvent<T0> unityEvent)
        {
            PreWaitForUnityEvent(unityEvent);

            bool eventAction = false;
            UnityAction<T0> newAction = null;
            newAction = delegate (T0 arg0)
            {
                unityEvent.RemoveListener(newAction);
                PostWaitForUnityEvent(unityEvent);
                eventAction = true;
            };

            unityEvent.AddListener(newAction);

            while (!eventAction)
            {
                yield return null;
            }
        }

        public IEnumerator WaitForUnityEvent<T0, T1>(UnityEvent<T0, T1> unityEvent)
        {
            PreWaitForUnityEvent(unityEvent);

            bool eventAction = false;
            UnityAction<T0, T1> newAction = null;
            newAction = delegate (T0 arg0, T1 arg1)
            {
                unityEvent.RemoveListener(newAction);
                PostWaitForUnityEvent(unityEvent);
                eventAction = true;
            };

            unityEvent.AddListener(newAction);

            while (!eventAction)
            {
                yield return null;
            }
        }

        public IEnumerator WaitForUnityEvent<T0, T1, T2>(UnityEvent<T0, T1, T2> unityEvent)
        {
            PreWaitForUnityEvent(unityEvent);

            bool eventAction = false;
            UnityAction<T0, T1, T2> newAction = null;
            newAction = delegate (T0 arg0, T1 arg1, T2 arg2)
            {
                unityEvent.RemoveListener(newAction);
                PostWaitForUnityEvent(unityEvent);
                eventAction = true;
            };

            unityEvent.AddListener(newAction);

            while (!eventAction)
            {
                yield return null;
            }
        }

        public IEnumerator WaitForUnityEvent<T0, T1, T2, T3>(UnityEvent<T0, T1, T2, T3> unityEvent)
        {
            PreWaitForUnityEvent(unityEvent);

            bool eventAction = false;
            UnityAction<T0, T1, T2, T3> newAction = null;
            newAction = delegate (T0 arg0, T1 arg1, T2 arg2, T3 arg3)
            {
                unityEvent.RemoveListener(newAction);
                PostWaitForUnityEvent(unityEvent);
                eventAction = true;
            };

            unityEvent.AddListener(newAction);

            while (!eventAction)
            {
                yield return null;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Muting the persistent listeners means that only the runtime listener added by the caller
        /// reacts while the wait is active.
        /// </summary>
        private void PreWaitForUnityEvent(UnityEventBase unityEventBase)
        {
            bool overridePersistent = FindBoolParameter("override");
            if (overridePersistent)
            {
                int eventCount = unityEventBase.GetPersistentEventCount();
                for (int i = 0; i < eventCount; ++i)
                {
                    unityEventBase.SetPersistentListenerState(i, UnityEventCallState.Off);
                }
            }
        }

        /// <summary>
        /// Sets every persistent listener to RuntimeOnly, so the listeners fire only in play mode.
        /// "override" is read again here, not reused from the Pre call.
        /// </summary>
        private void PostWaitForUnityEvent(UnityEventBase unityEventBase)
        {
            bool overridePersistent = FindBoolParameter("override");
            if (overridePersistent)
            {
                int eventCount = unityEventBase.GetPersistentEventCount();
                for (int i = 0; i < eventCount; ++i)
                {
                    unityEventBase.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
                }
            }
        }

        #endregion
    }
}
