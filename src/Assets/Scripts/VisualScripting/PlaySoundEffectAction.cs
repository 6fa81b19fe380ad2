/*
 * Plays a one-shot sound from the "Common" group, named by the required "sound" parameter, and
 * finishes in the same step.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using JalraTra.Core.VisualScripting;
using JalraTra.Core.Common;

public class PlaySoundEffectAction : Action
{
	public override IEnumerator Execute()
	{
		string soundName = FindStringParameter("sound");
		Singleton<SFXController>.Instance.PlayOneShot("Common", soundName);

		Finish();

		yield break;
	}

	public override bool LoadFromJSON(JsonData jsonData)
	{
		string[] requiredParameters = new string[]
		{
			"sound",
		};

		// Loading fails exactly when the required parameter list does not parse.
		if (ParseParameters(jsonData, requiredParameters))
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public override bool SaveToJSON(JsonWriter jsonWriter)
	{
		return true;
	}

}
