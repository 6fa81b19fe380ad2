/*
 * Describes one outgoing edge of a state: the ID of the target state and the conditions that must
 * all hold for it to be taken. It is loaded from JSON, and conditions that fail to parse are
 * dropped.
 */
using JalraTra.Core.Common;
using System.Collections.Generic;

namespace JalraTra.Core.VisualScripting
{
    public class Transition : JsonSerializable
    {
        public Transition()
        {
        }

        public string NextState { get; private set; }

        public List<Condition> Conditions { get; private set; }

        #region Serialization Methods

        public override bool LoadFromJSON(LitJson.JsonData jsonData)
        {
            string nextstate = null;
            // "nextState" is required. It is matched against state IDs only when the machine runs,
            // not while loading.
            if (Utils.ParseJson(jsonData, "nextState", out nextstate))
            {
                NextState = nextstate;
                Conditions = new List<Condition>();
                LitJson.JsonData conditions = null;
                // "conditions" is optional. If it is absent, or every entry fails to load, the
                // list is empty and the transition always fires.
                if (Utils.GetJsonData(jsonData, "conditions", out conditions) && conditions.IsArray)
                {
                    for (int conditionCount = 0; conditionCount < conditions.Count; ++conditionCount)
                    {
                        Condition newCondition = new Condition();
                        if (newCondition.LoadFromJSON(conditions[conditionCount]))
                        {
                            Conditions.Add(newCondition);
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
    }
}
