// Tests of the tutorial job: the scenario's script from the boot, and small scripts run by the game's own VisualScriptingManager and StateMachine.
using System.Linq;
using JalraTra.Core.SceneManagement;
using JalraTra.Core.UI;
using JalraTra.Core.VisualScripting;
using LitJson;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialTests
{
	[Fact]
	public void TutorialRunsFromTheBootAndALaterRunResumesAtItsCheckpoint()
	{
		string save = Game.Boot();
		// First run: the welcome, then the buy prompt, with the wood tub's level view lifted onto
		// the tutorial canvas.
		string shown = Game.Do("screen", "tap DialogueBox", "wait 0.5", "screen", "tap DialogueBox", "wait 0.5", "screen");
		Assert.Contains("DialogueBox/Popup/Container/Text: Hi, I'm Roi! Welcome to my bath house.", shown);
		Assert.Contains("DialogueBox/Popup/Container/Text: Let's get a tub going. Tap here to buy your first tub!", shown);
		Assert.Contains("TutorialCanvas/LevelView(Clone)[LevelView_WoodTub]/ButtonBase/BuyPriceText", shown);
		// Buying the tub returns its level view to Generators at level 1, and the quit saves the
		// narrative checkpoint at 100.
		Assert.Contains("Generators/LevelView(Clone)[LevelView_WoodTub]/ButtonBase/LevelText: Level 1", Game.Do("tap LevelView_WoodTub", "wait 0.5", "screen", "quit"));
		Assert.Equal(1, Game.Scenario.GetGeneratorData("WoodTub").Owned);
		Assert.Equal(100, Checkpoint("NarrativeCheckpoint"));

		Game.Boot(save);
		// The second run skips the welcome: the fill dialogue, six seconds for the tub to fill, a
		// collect, then the gift dialogue before the quit.
		shown = Game.Do("screen", "tap DialogueBox", "wait 6", "tap CompletionBar_WoodTub", "wait 1", "screen", "tap DialogueBox", "wait 1", "quit");
		Assert.DoesNotContain("Welcome", shown);
		Assert.Contains("Container/Text: The tub fills with suds. Tap the bar to collect them!", shown);
		Assert.Contains("Container/Text: Great job! Here's a gift box to get you started.", shown);

		// Quit during Roi's last dialogue: the next run still prompts to rate, once.
		Game.Boot(save);
		// A third run opens the rate popup at once.
		Assert.Contains("active: RateUsController/_RatePopup", Game.Do("wait 0.5", "screen"));
		Game.Do("tap _NotNowButton", "wait 1", "quit");
		Assert.Equal(300, Checkpoint("NarrativeCheckpoint"));
		// Not now takes the narrative to 300, and the gift box is in the inventory.
		Assert.Equal(1, Game.Scenario.GetInventoryAmount("GachaBasicBox"));

		// Until the first box ranks the wood tub up, every box adds a 3-shard Wood Tub card.
		Game.Boot(save);
		// A fourth run opens with no popups.
		Assert.Contains("popups open: none", Game.Do("wait 0.5", "screen"));
		Game.Do("tap _StoreOpenButton", "wait 0.5", "tap Gacha_BasicBox", "tap GachaPreviewView/BuyButton");
		// The first basic box shows 3 reward slots.
		Assert.Equal(3, GachaTests.Cards.TotalRewardSlots);
		GachaTests.Reveal();
		Game.Do("tap SummaryCloseButton", "tap _StoreCloseButton", "wait 1");
		// Opening the cards gave the wood tub at least 3 shards and set the rank checkpoint to 60,
		// and the tutorial script has ended.
		Assert.True(Game.Scenario.GetGeneratorData("WoodTub").Shards >= 3);
		Assert.Equal(60, Checkpoint("RankCheckpoint"));
		Assert.False(VisualScriptingManager.Instance.IsActive());
		Game.Do("tap _StoreOpenButton", "wait 0.5", "tap Gacha_BasicBox", "tap GachaPreviewView/BuyButton");
		// The second box has one slot fewer, without the added card.
		Assert.Equal(2, GachaTests.Cards.TotalRewardSlots);
	}

	// The first transition whose conditions all hold wins; a condition on an unknown action, or on a result the action did not give, fails;
	// int results compare with int or long values, never with doubles; when no transition holds, or one names no state, the script ends; a script that did not load stops no other.
	[Fact]
	public void ResultsAndConditionsPickTheTransition()
	{
		BootWithoutTutorial();
		// FindCheckpoint in the script reads this value, 2.
		Game.Scenario.SetTutorialCheckpoint("Step", 2);
		// A script with no start, executed before T.
		Execute("""{"name": "NoStart"}""");
		// Traced: the 1st transition fails because the host is active; the 2nd names no action;
		// the 3rd fails on the missing object; the 4th compares with the double 2.0. The 5th
		// holds, as 2 ≥ 2, 2 < 3000000000 (past int range, so a long), 2 ≠ 1 and the host is
		// active. In right, the first transition must fail and the second names no state, so the
		// script ends with Result at 1.
		string log = Execute("""
			{"name": "T", "start": {"id": "s", "actions": [
				{"id": "cp", "type": "FindCheckpoint", "parameters": {"name": "Step"}},
				{"id": "host", "type": "IsGameObjectActive", "parameters": {"target": "Host_Button"}},
				{"id": "gone", "type": "IsGameObjectActive", "parameters": {"target": "NoSuchObject"}}],
			"transitions": [
				{"nextState": "wrong", "conditions": [{"action": "cp", "result": "value", "test": "EqualTo", "value": 2}, {"action": "host", "result": "active", "test": "EqualTo", "value": false}]},
				{"nextState": "wrong", "conditions": [{"action": "nobody", "result": "value", "test": "EqualTo", "value": 2}]},
				{"nextState": "wrong", "conditions": [{"action": "gone", "result": "active", "test": "EqualTo", "value": true}]},
				{"nextState": "wrong", "conditions": [{"action": "cp", "result": "value", "test": "EqualTo", "value": 2.0}]},
				{"nextState": "right", "conditions": [
					{"action": "cp", "result": "value", "test": "GreaterThanOrEqualTo", "value": 2}, {"action": "cp", "result": "value", "test": "LessThan", "value": 3000000000},
					{"action": "cp", "result": "value", "test": "NotEqualTo", "value": 1},
					{"action": "host", "result": "active", "test": "EqualTo", "value": true}]},
				{"nextState": "wrong"}]},
			"states": [
				{"id": "wrong", "actions": [{"id": "mark", "type": "SetCheckpoint", "parameters": {"name": "Result", "value": -1}}]},
				{"id": "right", "actions": [{"id": "mark", "type": "SetCheckpoint", "parameters": {"name": "Result", "value": 1}}],
					"transitions": [{"nextState": "wrong", "conditions": [{"action": "mark", "result": "value", "test": "EqualTo", "value": 0}, {"action": "cp", "result": "value", "test": "EqualTo", "value": 2}]}, {"nextState": "nowhere"}]}]}
			""");
		// The log must not report any part of T as malformed.
		Assert.DoesNotContain("Malformed", log);
		Assert.Equal(1, Checkpoint("Result"));
		Assert.False(VisualScriptingManager.Instance.IsActive("T"));
	}

	[Fact]
	public void SceneActionsApplyTheirParameters()
	{
		BootWithoutTutorial();
		GameObject host = Registered("Host_Button");
		// Adds a Collider for EnableCollider to switch off.
		Collider collider = host.AddComponent<Collider>();
		Transform bar = Registered("CompletionBar_WoodTub").transform;
		// The bar's parent before the script, kept so its return from the tutorial canvas can be
		// checked; the summary close button's parent is kept the same way.
		Transform generators = bar.parent;
		Camera camera = Object.FindObjectOfType<Camera>();
		Vector3 cameraStart = camera.transform.position;
		Transform summary = Registered("Gacha_SummaryClose").transform.parent;
		// Runs for only 0.05 s, so the script sits in the 0.1 s wait of state shown. The checks
		// below therefore see every start action in effect before hide runs.
		string log = Execute("""
			{"name": "T", "start": {"id": "s", "actions": [
				{"id": "a", "type": "ChangeGameObjectParent", "parameters": {"target": "HostTime_WoodTub", "parent": "Tub_WoodTub", "worldPositionStays": false}},
				{"id": "b", "type": "EnableButton", "parameters": {"target": "Host_Button", "enabled": false}},
				{"id": "c", "type": "EnableCollider", "parameters": {"target": "Host_Button", "enabled": false}},
				{"id": "d", "type": "SetAsFirstSibling", "parameters": {"target": "LevelView_CopperTub"}},
				{"id": "e", "type": "SetGameObjectPosition", "parameters": {"target": "Host_Button", "positionX": 1, "positionY": 2.5, "positionZ": 0, "positionType": "anchor"}},
				{"id": "f", "type": "SetGameObjectPosition", "parameters": {"target": "Hide_And_Seek", "positionX": 3, "positionY": 4, "positionZ": 5, "positionType": "local"}},
				{"id": "g", "type": "FocusOnTub", "parameters": {"tubID": "CopperTub"}},
				{"id": "h", "type": "GiftItems", "parameters": {"items": ["TimeWarp", "TimeWarp", 7]}},
				{"id": "i", "type": "MakeRoiDraggable", "parameters": {"enable": false}},
				{"id": "j", "type": "EnableFlybys", "parameters": {"enable": false}},
				{"id": "k", "type": "EnableBlitz", "parameters": {"enable": false}},
				{"id": "l", "type": "EnableBubbleBurst", "parameters": {"enable": false, "usedelay": true, "delay": 0.5}},
				{"id": "m", "type": "SetWorldCameraScroll", "parameters": {"distance": 0.5}},
				{"id": "n", "type": "LogEvent", "parameters": {"eventName": "TutorialStep", "parameters": {"step": 3, "name": "buy", "skipped": false}}},
				{"id": "o", "type": "Log", "parameters": {"message": "step three"}},
				{"id": "p", "type": "PlaySoundEffect", "parameters": {"sound": "CollectBubbles"}},
				{"id": "x", "type": "MoveGameObjectToTutorialCanvas", "parameters": {"target": "Gacha_SummaryClose"}},
				{"id": "q", "type": "MoveGameObjectToTutorialCanvas", "parameters": {"target": "CompletionBar_WoodTub", "showVisibleBlock": true}},
				{"id": "r", "type": "ShowPointerAtObject", "parameters": {"target": "Tub_WoodTub", "offsetY": 50, "lockRotation": true, "rotationToLock": 90}},
				{"id": "t", "type": "ShowClickerAtObject", "parameters": {"target": "Host_Button", "speed": 2}},
				{"id": "u", "type": "ShowDraggerAtObject", "parameters": {"target": "Host_Button", "dragToOffsetX": 100, "dragToOffsetY": 0, "duration": 0.5}},
				{"id": "v", "type": "ShowPincherInAtPosition", "parameters": {"positionX": 10, "positionY": 20}}],
			"transitions": [{"nextState": "shown"}]},
			"states": [{"id": "shown", "actions": [{"id": "wait", "type": "WaitForSeconds", "parameters": {"time": 0.1}}], "transitions": [{"nextState": "hide"}]},
				{"id": "hide", "actions": [{"id": "a", "type": "ReturnAllFromTutorialCanvas"}, {"id": "b", "type": "HidePointer"}, {"id": "c", "type": "HideClicker"},
					{"id": "d", "type": "HideDragger"}, {"id": "e", "type": "HidePincher"}, {"id": "f", "type": "ShowDraggerAtPosition", "parameters": {"positionX": 1, "positionY": 1, "dragToOffsetX": 5, "dragToOffsetY": 5, "duration": 0.5}},
					{"id": "g", "type": "ShowPincherOutAtPosition", "parameters": {"positionX": 1, "positionY": 1}}]}]}
			""", 0.05f);
		Assert.Same(Registered("Tub_WoodTub").transform, Registered("HostTime_WoodTub").transform.parent);
		Assert.False(host.GetComponent<Button>().interactable);
		Assert.False(collider.enabled);
		Assert.Equal(0, Registered("LevelView_CopperTub").transform.GetSiblingIndex());
		Assert.Equal(new Vector3(1, 2.5f, 0), ((RectTransform)host.transform).anchoredPosition3D);
		Assert.Equal(new Vector3(3, 4, 5), Registered("Hide_And_Seek").transform.localPosition);
		Assert.True(Object.FindObjectOfType<ScenarioView>().GeneratorFocused);
		// GiftItems gives two time warps; the 7 in its list adds none.
		Assert.Equal(2, Game.Scenario.GetInventoryAmount("TimeWarp"));
		Assert.False(host.GetComponent<DragElement>().enabled);
		Assert.False(Game.Scenario.FlybysEnabled);
		Assert.False(Game.Scenario.BlitzEnabled);
		// Bubble burst is still on here, because its disable waits for the 0.5 s delay.
		Assert.True(Object.FindObjectOfType<FlyByView>().BubbleBurstEnabled);
		Assert.NotEqual(cameraStart, camera.transform.position);
		Assert.Contains("[Analytics] TutorialStep {step: 3, name: buy, skipped: False}", log);
		Assert.Contains("step three", log);
		Assert.Contains("CollectBubbles", SFXController.Instance.GetComponent<AudioSource>().Played.Last().name);
		Assert.Same(TutorialCanvas.Instance.transform, bar.parent);
		Assert.Same(TutorialCanvas.Instance.transform, Registered("Gacha_SummaryClose").transform.parent);
		// showVisibleBlock turned on the canvas's visible input block.
		Assert.True(Part(TutorialCanvas.Instance, "_VisibleInputBlock").activeSelf);
		Assert.True(Part(TutorialPointer.Instance, "_Container").activeSelf);
		Assert.True(Part(TutorialClicker.Instance, "_Down").activeSelf);
		Assert.True(Part(TutorialDragger.Instance, "_Up").activeSelf);
		Assert.True(Part(TutorialPincher.Instance, "_Out").activeSelf);
		Assert.Contains("tapped Host_Button: ", Game.Do("tap Host_Button"));
		Assert.Equal(10, (double)Game.Scenario.Currency);

		// A second passes: shown ends, and hide returns every moved object and hides the helpers,
		// then shows the dragger and pincher again at positions.
		Game.Do("wait 1");
		Assert.False(Object.FindObjectOfType<FlyByView>().BubbleBurstEnabled);
		Assert.Same(generators, bar.parent);
		Assert.Same(summary, Registered("Gacha_SummaryClose").transform.parent);
		Assert.False(Part(TutorialCanvas.Instance, "_VisibleInputBlock").activeSelf);
		Assert.False(Part(TutorialCanvas.Instance, "_InvisibleInputBlock").activeSelf);
		Assert.False(Part(TutorialPointer.Instance, "_Container").activeSelf);
		Assert.False(Part(TutorialClicker.Instance, "_Down").activeSelf || Part(TutorialClicker.Instance, "_Up").activeSelf);
		// Shown again by hide's last actions, with either half active.
		Assert.True(Part(TutorialDragger.Instance, "_Up").activeSelf || Part(TutorialDragger.Instance, "_Down").activeSelf);
		Assert.True(Part(TutorialPincher.Instance, "_Out").activeSelf || Part(TutorialPincher.Instance, "_In").activeSelf);
		Assert.False(VisualScriptingManager.Instance.IsActive("T"));
	}

	// Each wait holds its state until its event: frames and seconds, a button (its own listeners off while waited on), an input field, a collected tub,
	// ghosts, dialogues closed by tap after a delay or by their button, the notification prompt answered.
	[Fact]
	public void WaitsHoldTheScriptUntilTheirEvent()
	{
		BootWithoutTutorial();
		// A new input field registered as Code_Field for WaitForInputFieldEndEdit to watch.
		GameObject field = new GameObject("CodeField");
		field.AddComponent<TMP_InputField>();
		VisualScriptingManager.Instance.RegisterForVisualScripting("Code_Field", field);
		// 0.4 s covers the three frames but not the 0.5 s wait, so Step is still 0 afterwards; 0.2
		// s more passes it.
		Execute("""
			{"name": "T", "start": {"id": "s", "actions": [{"id": "a", "type": "WaitForFrames", "parameters": {"frames": 3}}, {"id": "b", "type": "WaitForSeconds", "parameters": {"time": 0.5}}], "transitions": [{"nextState": "buy"}]},
			"states": [
				{"id": "buy", "actions": [{"id": "a", "type": "SetCheckpoint", "parameters": {"name": "Step", "value": 1}}, {"id": "b", "type": "WaitForButtonClick", "parameters": {"target": "LevelView_WoodTub", "override": true}}], "transitions": [{"nextState": "field"}]},
				{"id": "field", "actions": [{"id": "a", "type": "SetCheckpoint", "parameters": {"name": "Step", "value": 2}}, {"id": "b", "type": "WaitForInputFieldEndEdit", "parameters": {"target": "Code_Field"}}], "transitions": [{"nextState": "collect"}]},
				{"id": "collect", "actions": [{"id": "a", "type": "SetCheckpoint", "parameters": {"name": "Step", "value": 3}}, {"id": "b", "type": "WaitForCollectSuds", "parameters": {"tubID": "WoodTub"}}], "transitions": [{"nextState": "ghosts"}]},
				{"id": "ghosts", "actions": [{"id": "a", "type": "SetCheckpoint", "parameters": {"name": "Step", "value": 4}}, {"id": "b", "type": "WaitForGhosts"}], "transitions": [{"nextState": "delay"}]},
				{"id": "delay", "actions": [{"id": "a", "type": "SetCheckpoint", "parameters": {"name": "Step", "value": 5}},
					{"id": "b", "type": "OpenDialogue", "parameters": {"dialogue": ["string_Tutorial_Gift"], "closeType": "Delay", "delayTime": 1, "location": "Top", "name": "Roi", "emotion": "Happy"}}], "transitions": [{"nextState": "button"}]},
				{"id": "button", "actions": [{"id": "a", "type": "SetCheckpoint", "parameters": {"name": "Step", "value": 6}},
					{"id": "b", "type": "OpenDialogue", "parameters": {"dialogue": ["string_Tutorial_Done"], "closeType": "Button", "button": "OK", "location": "Middle", "name": "Roi", "emotion": "Happy"}}], "transitions": [{"nextState": "notify"}]},
				{"id": "notify", "actions": [{"id": "a", "type": "SetCheckpoint", "parameters": {"name": "Step", "value": 7}}, {"id": "b", "type": "PromptForAdNotification"}], "transitions": [{"nextState": "end"}]},
				{"id": "end", "actions": [{"id": "a", "type": "SetCheckpoint", "parameters": {"name": "Step", "value": 8}}]}]}
			""", 0.4f);
		Assert.Equal(0, Checkpoint("Step"));
		Game.Do("wait 0.2");
		Assert.Equal(1, Checkpoint("Step"));

		// The first tap only ends the wait, as override keeps the button's own purchase off, so
		// nothing is owned. The second tap, after the wait, buys the tub.
		Game.Do("tap LevelView_WoodTub", "wait 0.2");
		Assert.Equal(2, Checkpoint("Step"));
		Assert.Equal(0, Game.Scenario.GetGeneratorData("WoodTub").Owned);
		Game.Do("tap LevelView_WoodTub", "wait 0.2");
		Assert.Equal(1, Game.Scenario.GetGeneratorData("WoodTub").Owned);

		// End edit is raised by hand; then the tub fills for 3 s and its bar is collected, which
		// reaches the ghosts state.
		field.GetComponent<TMP_InputField>().onEndEdit.Invoke("CODE");
		Game.Do("wait 3", "tap CompletionBar_WoodTub", "wait 1");
		Assert.Equal(4, Checkpoint("Step"));

		// With the ghost minigame flagged, opening and closing the store lets WaitForGhosts
		// finish.
		Game.Scenario.ShouldPlayGhostMinigame = true;
		Game.Do("tap _StoreOpenButton", "wait 0.5", "tap _StoreCloseButton", "wait 0.2");
		Assert.Equal(5, Checkpoint("Step"));

		// A tap before the 1 s delay leaves the gift dialogue open; after 0.6 s more, a tap closes
		// it.
		Assert.Contains("Container/Text: Great job!", Game.Do("tap DialogueBox", "wait 0.5", "screen"));
		Game.Do("wait 0.6", "tap DialogueBox", "wait 0.2");
		Assert.Equal(6, Checkpoint("Step"));
		// Taps on the box leave the button dialogue open; only its OK button in ButtonContainer
		// closes it.
		Assert.Contains("Container/ButtonText: OK", Game.Do("tap DialogueBox", "wait 0.2", "screen"));
		Game.Do("tap ButtonContainer", "wait 0.2");
		Assert.Equal(7, Checkpoint("Step"));
		Assert.True(NotificationsController.Instance.IsPopupOpen());
		// Answering the notification prompt ends the script at Step 8.
		Game.Do("tap BasicAnswerPopup/RightButton", "wait 0.2");
		Assert.Equal(8, Checkpoint("Step"));
		Assert.False(VisualScriptingManager.Instance.IsActive());
	}

	// Loading a scene with parameters and waiting for it (a load held until the script releases it); there, running the tutorial from the resources,
	// stopping it by name and closing its dialogue; prompting to rate and closing a registered popup.
	[Fact]
	public void ScriptsLoadScenesRunOtherScriptsAndClosePopups()
	{
		BootWithoutTutorial();
		// Adds a hold on the Activating stage, so the scene load waits there until the script's
		// RemoveFromLoading.
		SceneLoader.Instance.AddToLoading(SceneLoader.State.Activating);
		// Zero seconds means the script is only started; Until steps the frames from here.
		Execute("""
			{"name": "T", "start": {"id": "s", "actions": [{"id": "a", "type": "LoadScene", "parameters": {"scene": "ScenarioSelect", "showLoadingScreen": false, "loadParameters": {"from": "tutorial"}}},
				{"id": "b", "type": "WaitForScene", "parameters": {"name": "ScenarioSelect", "state": "Activating"}}], "transitions": [{"nextState": "release"}]},
			"states": [
				{"id": "release", "actions": [{"id": "a", "type": "RemoveFromLoading", "parameters": {"state": "Activating"}}, {"id": "b", "type": "WaitForScene", "parameters": {"state": "Complete"}}], "transitions": [{"nextState": "loaded"}]},
				{"id": "loaded", "actions": [{"id": "a", "type": "SetCheckpoint", "parameters": {"name": "Step", "value": 1}}, {"id": "b", "type": "WaitForSeconds", "parameters": {"time": 0.5}}], "transitions": [{"nextState": "run"}]},
				{"id": "run", "actions": [{"id": "a", "type": "ExecuteScriptFromAssetBundle", "parameters": {"assetBundleName": "TutorialScripts", "assetName": "StandardTutorial"}}, {"id": "b", "type": "WaitForFrames", "parameters": {"frames": 2}}], "transitions": [{"nextState": "stop"}]},
				{"id": "stop", "actions": [{"id": "a", "type": "SetCheckpoint", "parameters": {"name": "Step", "value": 2}}, {"id": "b", "type": "WaitForSeconds", "parameters": {"time": 0.5}}], "transitions": [{"nextState": "close"}]},
				{"id": "close", "actions": [{"id": "a", "type": "StopExecution", "parameters": {"name": "StandardTutorial"}}, {"id": "b", "type": "CloseDialogue"}, {"id": "c", "type": "PromptToRate"}]}]}
			""", 0f);
		Until(() => Checkpoint("Step") == 1);
		// The load reached ScenarioSelect with the from parameter passed along.
		Assert.Equal("ScenarioSelect", SceneLoader.Instance.CurrentScene.SceneName);
		Assert.NotNull(Object.FindObjectOfType<ScenarioSelectView>());
		Assert.Equal("tutorial", SceneLoader.Instance.FindLoadParameter("from"));

		Until(() => Checkpoint("Step") == 2);
		// StandardTutorial, started from the resources, runs beside T and shows its welcome.
		Assert.True(VisualScriptingManager.Instance.IsActive("StandardTutorial"));
		Assert.Contains("Container/Text: Hi, I'm Roi!", Game.Do("screen"));
		// After stopping that script, closing its dialogue and prompting to rate, T ends in the
		// same scene with the rate popup open.
		Until(() => !VisualScriptingManager.Instance.IsActive());
		Assert.Equal("ScenarioSelect", SceneLoader.Instance.CurrentScene.SceneName);
		Assert.False(DialogueBox.Instance.Popup.IsOpen);
		Assert.True(RateUsPopup().IsOpen);

		// Registered so that ClosePopup can find the rate popup by its ID.
		VisualScriptingManager.Instance.RegisterForVisualScripting("Rate_Popup", RateUsPopup().gameObject);
		Execute("""{"name": "T2", "start": {"id": "s", "actions": [{"id": "a", "type": "ClosePopup", "parameters": {"target": "Rate_Popup"}}]}}""");
		Assert.False(RateUsPopup().IsOpen);
	}

	/// <summary>
	/// Boots, then stops the tutorial the boot started and closes its dialogue, leaving the scene
	/// to the test's own script.
	/// </summary>
	private static void BootWithoutTutorial()
	{
		Game.Boot();
		VisualScriptingManager.Instance.StopAllExecutions();
		DialogueBox.Instance.CloseDialogue();
	}

	// Runs a script from its JSON for the given game time and returns what the game logged meanwhile.
	private static string Execute(string json, float seconds = 0.5f)
	{
		// Console output is captured for the run, and finally restores it even when the script
		// throws.
		System.IO.TextWriter console = System.Console.Out;
		System.IO.StringWriter log = new System.IO.StringWriter();
		System.Console.SetOut(log);
		try
		{
			// LitJson parses the text, and the manager starts the script.
			VisualScriptingManager.Instance.ExecuteFromJsonData(JsonMapper.ToObject(json));
			// Advances game time so the script runs its frames.
			EngineHost.Run(seconds);
		}
		finally
		{
			System.Console.SetOut(console);
		}
		return log.ToString();
	}

	/// <summary>
	/// Steps one frame at a time until done holds, for at most 300 frames, then asserts so that a
	/// condition never met fails the test.
	/// </summary>
	private static void Until(System.Func<bool> done)
	{
		for (int frame = 0; frame < 10 * 30 && !done(); frame++)
		{
			EngineHost.Step();
		}
		Assert.True(done());
	}

	private static float Checkpoint(string name) => Game.Scenario.GetTutorialCheckpoint(name);

	private static GameObject Registered(string id) => VisualScriptingManager.Instance.FindRegisteredGameObject(id);

	// The scene object a tutorial helper's serialized field names (the builder makes it a child named after the field).
	private static GameObject Part(Component owner, string field) => owner.GetComponentsInChildren<Transform>(true).First(t => t.name == field).gameObject;

	/// <summary>
	/// The first Popup under RateUsController, found even while it is inactive.
	/// </summary>
	private static Popup RateUsPopup() => RateUsController.Instance.GetComponentsInChildren<Popup>(true).First();
}
