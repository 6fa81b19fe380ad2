/*
 * Waits until the player collects from the generator whose id is the required "tubID". It
 * subscribes to that generator's collect event and polls a flag each frame until the handler sets
 * it. If the scenario view or the generator is not found, it finishes without waiting.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using JalraTra.Core.VisualScripting;
using JalraTra.Core.Common;

public class WaitForCollectSudsAction : Action
{
	private GeneratorView _Generator;

	private bool _TubCollected;

	public override IEnumerator Execute()
	{
		GameObject scenarioViewContent = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject("Scenario_View");
		if (scenarioViewContent != null)
		{
			ScenarioView scenarioView = scenarioViewContent.GetComponent<ScenarioView>();
			if (scenarioView != null)
			{
				_Generator = scenarioView.GetGenerator(FindStringParameter("tubID"));
			}
		}
		
		if (_Generator != null)
		{
			_Generator.OnCollectClicked += HandleSudsCollected;
			while (!_TubCollected)
			{
				yield return null;
			}
		}
		
		Finish();

		yield break;
	}

	public override bool LoadFromJSON(JsonData jsonData)
	{
		string[] requiredParameters = new string[]
		{
			"tubID",
		};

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

    /// <summary>
    /// Unsubscribes from the stored generator rather than the argument, so the wait ends on the
    /// first collect click.
    /// </summary>
    private void HandleSudsCollected(GeneratorView generator)
    {
        _Generator.OnCollectClicked -= HandleSudsCollected;
        _TubCollected = true; 
    }
}
