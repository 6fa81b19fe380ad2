/*
 * Holds one test that a transition applies to a named result of an action in the same state. The
 * test is loaded from JSON as an action ID, a result key, a test name and a literal value.
 * Evaluate compares a runtime result against that literal. Equality checks need the same boxed
 * type, and ordering checks convert both sides to double. An int and a long are widened to long
 * first, so they can be compared.
 */
using JalraTra.Core.Common;
using System;

namespace JalraTra.Core.VisualScripting
{
    public class Condition : JsonSerializable
    {
        /// <summary>
        /// None is a valid parsed value, but Evaluate treats it as a test that always fails.
        /// </summary>
        public enum Test
        {
            None,
            EqualTo,
            NotEqualTo,
            GreaterThan,
            LessThan,
            GreaterThanOrEqualTo,
            LessThanOrEqualTo
        }

        public Condition()
        {
        }

        /// <summary>
        /// ID of the action, within the current state, whose Results dictionary the condition
        /// reads.
        /// </summary>
        public string Action { get; private set; }

        /// <summary>
        /// Key looked up in the referred action's Results; if the key is missing, the transition is
        /// rejected before Evaluate is called.
        /// </summary>
        public string Result { get; private set; }

        public Test TestType { get; private set; }

        public object Value { get; private set; }

        #region Serialization Methods

        /// <summary>
        /// All four keys must be present, or nothing is assigned and false is returned. Enum.Parse
        /// is case-sensitive and throws on a name that is not a Test member, so a bad "test" string
        /// is not turned into a false return.
        /// </summary>
        public override bool LoadFromJSON(LitJson.JsonData jsonData)
        {
            string action = null;
            string result = null;
            string test = null;
            LitJson.JsonData value = null;
            if (Utils.ParseJson(jsonData, "action", out action) && Utils.ParseJson(jsonData, "result", out result) && Utils.ParseJson(jsonData, "test", out test) && Utils.GetJsonData(jsonData, "value", out value))
            {
                Action = action;
                Result = result;
                TestType = (Test) Enum.Parse(typeof(Test), test);
                // The JSON kind decides the boxed CLR type of Value, and Evaluate later requires
                // the runtime result to have a matching type. An array, object or null value
                // matches none of these branches and leaves Value unassigned.
                if (value.IsBoolean)
                {
                    Value = (bool) value;
                }
                else if (value.IsDouble)
                {
                    Value = (double) value;
                }
                else if (value.IsInt)
                {
                    Value = (int) value;
                }
                else if (value.IsLong)
                {
                    Value = (long) value;
                }
                else if (value.IsString)
                {
                    Value = (string) value;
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

        /// <summary>
        /// Returns false and logs a warning when the two types differ after int/long widening. For
        /// example, an int result 5 against a double Value 5.0 fails as a type mismatch instead of
        /// comparing equal.
        /// </summary>
        public bool Evaluate(object result)
        {
            Type resultType = result.GetType();
            Type valueType = Value.GetType();
            // Widens the int side to long so that JSON integers and long results can be compared.
            if (resultType == typeof(long) && valueType == typeof(int))
            {
                valueType = resultType;
                // Value is overwritten with the long, so later evaluations see a long and skip
                // this branch.
                Value = (long) ((int) Value);
            }
            else if (resultType == typeof(int) && valueType == typeof(long))
            {
                resultType = valueType;
                result = (long) ((int) result);
            }

            if (resultType == valueType)
            {
                switch (TestType)
                {
                    // Equals on boxed values compares both type and value, which is why the types
                    // are made equal first.
                    case Test.EqualTo: return result.Equals(Value);
                    case Test.NotEqualTo: return !result.Equals(Value);
                    case Test.GreaterThan:
                    case Test.LessThan:
                    case Test.GreaterThanOrEqualTo:
                    case Test.LessThanOrEqualTo:
                        double convertedResult = 0.0;
                        double convertedValue = 0.0;
                        // Bool and string values fail conversion here, so ordering tests on them
                        // log an error and return false.
                        if (ConvertToDouble(result, out convertedResult) && ConvertToDouble(Value, out convertedValue))
                        {
                            switch (TestType)
                            {
                                case Test.GreaterThan: return convertedResult > convertedValue;
                                case Test.LessThan: return convertedResult < convertedValue;
                                case Test.GreaterThanOrEqualTo: return convertedResult >= convertedValue;
                                case Test.LessThanOrEqualTo: return convertedResult <= convertedValue;
                            }
                        }
                        else
                        {
                            Logging.Log(Logging.Level.Error, this, "Attempting numeric test on non-numeric types [" + resultType + ", " + valueType + "].");
                        }

                        return false;

                    default: return false;
                }
            }
            else
            {
                Logging.Log(Logging.Level.Warning, this, "Evaluation failed due to type mismatch [" + resultType + "/" + valueType + "].");
            }

            return false;
        }

        /// <summary>
        /// Accepts only exact long, int and double types. A long above 2^53 loses precision when
        /// converted to double.
        /// </summary>
        private bool ConvertToDouble(object objectValue, out double doubleValue)
        {
            if (objectValue.GetType() == typeof(long))
            {
                long oldValue = (long) objectValue;
                doubleValue = oldValue;
                return true;
            }
            else if (objectValue.GetType() == typeof(int))
            {
                int oldValue = (int) objectValue;
                doubleValue = oldValue;
                return true;
            }
            else if (objectValue.GetType() == typeof(double))
            {
                doubleValue = (double) objectValue;
                return true;
            }

            doubleValue = 0.0;
            return false;
        }

        #endregion
    }
}
