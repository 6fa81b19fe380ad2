/*
 * Represents one node of a scripted state machine. It holds the actions that run together when the
 * state is entered and the transitions that are checked after they finish. Loading builds each
 * action by reflection from its "type" name and then hands it its "parameters" object. Entries
 * that cannot be built are skipped, so a state may end up with fewer actions or transitions than
 * its JSON lists.
 */
using JalraTra.Core.Common;
using System;
using System.Collections.Generic;

namespace JalraTra.Core.VisualScripting
{
    public class State : JsonSerializable
    {
        public State()
        {
        }

        public string ID { get; private set; }

        public List<Action> Actions { get; private set; }

        public List<Transition> Transitions { get; private set; }

        #region Serialization Methods

        /// <summary>
        /// Only "id" is required. Missing "actions" or "transitions" arrays leave the matching list
        /// empty, and the method still returns true.
        /// </summary>
        public override bool LoadFromJSON(LitJson.JsonData jsonData)
        {
            string id = null;
            if (Utils.ParseJson(jsonData, "id", out id))
            {
                ID = id;
                // Fresh lists are made on every load, so a reloaded state keeps nothing from its
                // previous contents.
                Actions = new List<Action>();
                Transitions = new List<Transition>();
                LitJson.JsonData actions = null;
                if (Utils.GetJsonData(jsonData, "actions", out actions) && actions.IsArray)
                {
                    for (int actionCount = 0; actionCount < actions.Count; ++actionCount)
                    {
                        LitJson.JsonData actionData = actions[actionCount];
                        string actionID = null;
                        string type = null;
                        // An action entry that lacks "id" or "type" is skipped without logging.
                        if (Utils.ParseJson(actionData, "id", out actionID) && Utils.ParseJson(actionData, "type", out type))
                        {
                            Action newAction = CreateAction(type);
                            if (newAction == null)
                            {
                                continue;
                            }

                            newAction.Initialize(actionID);
                            LitJson.JsonData parameters = null;
                            // Parameters are optional. If the action rejects them, an error is
                            // logged but the action is still added.
                            if (Utils.GetJsonData(actionData, "parameters", out parameters) && !newAction.LoadFromJSON(parameters))
                            {
                                Logging.Log(Logging.Level.Error, this, "Malformed parameters passed to action [" + parameters.ToJson() + "].");
                            }

                            Actions.Add(newAction);
                        }
                    }
                }

                LitJson.JsonData transitions = null;
                if (Utils.GetJsonData(jsonData, "transitions", out transitions) && transitions.IsArray)
                {
                    for (int transitionCount = 0; transitionCount < transitions.Count; ++transitionCount)
                    {
                        Transition newTransition = new Transition();
                        // Transitions that fail to load are dropped, and the rest keep their JSON
                        // order, which decides their priority.
                        if (newTransition.LoadFromJSON(transitions[transitionCount]))
                        {
                            Transitions.Add(newTransition);
                        }
                    }
                }

                return true;
            }
            else
            {
                Logging.Log(Logging.Level.Error, this, "Malformed JSON [" + jsonData.ToJson() + "].");
            }

            return false;
        }

        public override bool SaveToJSON(LitJson.JsonWriter jsonWriter)
        {
            return true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Appends "Action" to the name and first resolves it as given, then under the
        /// JalraTra.Core.VisualScripting namespace. For example, "Wait" is tried as "WaitAction"
        /// and then as "JalraTra.Core.VisualScripting.WaitAction". Type.GetType without an assembly
        /// name searches only the calling assembly and mscorlib. Activator.CreateInstance needs a
        /// public parameterless constructor.
        /// </summary>
        public static Action CreateAction(string typeOfAction)
        {
            Type createActionType = Type.GetType(typeOfAction + "Action");
            if (createActionType == null)
            {
                // Check JalraTra namespace.
                createActionType = Type.GetType("JalraTra.Core.VisualScripting." + typeOfAction + "Action");
                if (createActionType == null)
                {
                    Logging.Log(Logging.Level.Error, "State", "Could not find type with name [" + typeOfAction + "Action].");
                    return null;
                }
            }

            var action = Activator.CreateInstance(createActionType);
            if (action is Action)
            {
                return action as Action;
            }

            Logging.Log(Logging.Level.Error, "State", "Object created for [" + typeOfAction + "Action] was of an invalid type.");
            return null;
        }

        #endregion
    }
}
