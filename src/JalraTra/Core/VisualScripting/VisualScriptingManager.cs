/*
 * Acts as the shared entry point for scripted state machines. It parses JSON, picks an idle
 * StateMachine component on its own GameObject or adds a new one, loads the script into it and
 * starts it. It also keeps a string-ID registry of GameObjects that RegisterForVisualScripting
 * components fill and actions can query. A script whose name is already executing is not started a
 * second time.
 */
using JalraTra.Core.Common;
using System.Collections.Generic;
using UnityEngine;

namespace JalraTra.Core.VisualScripting
{
    public class VisualScriptingManager : Singleton<VisualScriptingManager>
    {
        #region Fields

        /// <summary>
        /// The first GameObject registered under an ID is kept, and later registrations with the
        /// same ID are ignored.
        /// </summary>
        private Dictionary<string, GameObject> _RegisteredGameObjects = new Dictionary<string, GameObject>();

        /// <summary>
        /// Pool of components. Idle ones are reused by FindAvailableStateMachine, and only the Stop
        /// methods remove entries.
        /// </summary>
        private List<StateMachine> _StateMachines = new List<StateMachine>();

        #endregion

        #region Public Methods

        public void ExecuteFromTextAsset(TextAsset textAsset)
        {
            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(textAsset.text);
            ExecuteFromJsonData(jsonData);
        }

        public void ExecuteFromJsonData(LitJson.JsonData jsonData)
        {
            string name = null;
            // Returns silently when "name" is missing or a machine with that name is running.
            if (Utils.ParseJson(jsonData, "name", out name) && !IsActive(name))
            {
                StateMachine stateMachine = FindAvailableStateMachine();
                if (stateMachine.LoadFromJSON(jsonData))
                {
                    stateMachine.Execute();
                }
            }
        }

        public bool IsActive()
        {
            return _StateMachines.FindAll(x => x.IsExecuting).Count > 0;
        }

        public bool IsActive(string name)
        {
            // Matches the first pooled machine with this name. An idle machine that last ran this
            // script counts as inactive.
            StateMachine stateMachine = _StateMachines.Find(x => x.Name == name);
            if (stateMachine == null)
            {
                return false;
            }

            return stateMachine.IsExecuting;
        }

        public void StopExecution(string name)
        {
            StateMachine stateMachine = _StateMachines.Find(x => x.Name == name);
            // Uses Unity's Object truthiness, so a destroyed component also counts as absent.
            if (stateMachine)
            {
                stateMachine.Stop();
                // Destroy removes the component at the end of the frame, while the list entry is
                // removed at once.
                Destroy(stateMachine);
                _StateMachines.Remove(stateMachine);
            }
        }

        public void StopAllExecutions()
        {
            for (int stateMachineIndex = 0; stateMachineIndex < _StateMachines.Count; ++stateMachineIndex)
            {
                _StateMachines[stateMachineIndex].Stop();
                Destroy(_StateMachines[stateMachineIndex]);
            }

            _StateMachines.Clear();
        }

        public GameObject FindRegisteredGameObject(string id)
        {
            if (_RegisteredGameObjects.ContainsKey(id))
            {
                return _RegisteredGameObjects[id];
            }

            Logging.Log(Logging.Level.Warning, this, "Could not find registered GameObject with ID [" + id + "].");
            return null;
        }

        public void RegisterForVisualScripting(string id, GameObject gameObject)
        {
            if (!_RegisteredGameObjects.ContainsKey(id))
            {
                _RegisteredGameObjects.Add(id, gameObject);
            }
        }

        public void UnregisterForVisualScripting(string id)
        {
            if (_RegisteredGameObjects.ContainsKey(id))
            {
                _RegisteredGameObjects.Remove(id);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the first idle pooled machine, or adds a new component to the manager's
        /// GameObject when every machine is executing.
        /// </summary>
        private StateMachine FindAvailableStateMachine()
        {
            StateMachine stateMachine = null;
            for (int stateMachineIndex = 0; stateMachineIndex < _StateMachines.Count; ++stateMachineIndex)
            {
                stateMachine = _StateMachines[stateMachineIndex];
                if (!stateMachine.IsExecuting)
                {
                    return stateMachine;
                }
            }

            stateMachine = gameObject.AddComponent<StateMachine>();
            _StateMachines.Add(stateMachine);
            return stateMachine;
        }

        #endregion
    }
}
