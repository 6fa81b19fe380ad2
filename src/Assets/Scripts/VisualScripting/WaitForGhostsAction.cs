/*
 * Waits for the scenario view's ghost-appear event by subscribing a handler that sets a flag,
 * polling that flag once per frame and finishing when it is set.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using JalraTra.Core.VisualScripting;
using JalraTra.Core.Common;

public class WaitForGhostsAction : Action
{
	private ScenarioView _ScenarioView;

	private bool _GhostAppeared;

	public override IEnumerator Execute()
	{
		GameObject scenarioViewContent = Singleton<VisualScriptingManager>.Instance.FindRegisteredGameObject("Scenario_View");
		if (scenarioViewContent != null)
		{
			_ScenarioView = scenarioViewContent.GetComponent<ScenarioView>();
			if (_ScenarioView != null)
			{
				_ScenarioView.OnGhostAppear += HandleGhostsAppear;
			}
		}

		while (!_GhostAppeared)
		{
			yield return null;
		}

		Finish();

		yield break;
	}

	public override bool LoadFromJSON(JsonData jsonData)
	{
		return true;
	}

	public override bool SaveToJSON(JsonWriter jsonWriter)
	{
		return true;
	}

	/// <summary>
	/// The handler removes itself on its first call, so only the first appearance after Execute
	/// ends the wait.
	/// </summary>
	private void HandleGhostsAppear()
	{
		_ScenarioView.OnGhostAppear -= HandleGhostsAppear;
		_GhostAppeared = true;
	}
}
