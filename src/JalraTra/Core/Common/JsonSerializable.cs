/*
 * Base for types that read and write themselves as JSON through LitJson.
 */
using LitJson;

namespace JalraTra.Core.Common
{
	public abstract class JsonSerializable
	{
		public abstract bool LoadFromJSON(JsonData jsonData);

		public abstract bool SaveToJSON(JsonWriter jsonWriter);
	}
}
