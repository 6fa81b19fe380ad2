// Tests for the ghost minigame after an absence and the tap-time bath-bomb frenzy (issue 11).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using JalraTra.Core.VisualScripting;
using Quadruple;
using UnityEngine;
using Xunit;

public class GhostTapTimeTests
{
	[Fact]
	public void AfterAnAbsenceTheGhostsFillTheCounterWhichPaysDoubledByTheAdAndTheReminderIsSetAgain()
	{
		// BootAfterAbsence(3600) puts the save an hour back with one auto-completing wood tub. The
		// startup earnings are checked against a window around 300 suds rather than an exact
		// figure.
		string save = BootAfterAbsence(3600);
		Assert.InRange((double)Game.Scenario.StartupEarnings, 295, 305);
		Quad before = Game.Scenario.Currency;

		// The tap on the smoke screen is what brings the ghosts out.
		Game.Do("tap _SmokeScreen");
		// The loop is capped at 60 taps, so a ghost that never goes away ends it instead of
		// hanging the run. The Assert.Empty below then fails.
		for (int taps = 0; taps < 60 && Ghosts().Any(); taps++)
		{
			TapGhost("wait 0.7");
		}
		// The wait gives the counter time to finish counting up before its total is read.
		Game.Do("wait 4");
		Assert.Empty(Ghosts());
		Quad counted = Counter<GhostMinigameController>().TotalAmount;
		// All the ghosts together pay exactly what was earned while away, to six decimals.
		Assert.Equal((double)Game.Scenario.StartupEarnings, counted, 6);
		Assert.Contains("popups open: GhostMinigameController/_AboveView/_Popup", Game.Do("screen"));

		// YesButton takes the ad. The currency must then rise by twice the counted amount. The
		// 0–20 window in the next line leaves room for suds the auto tub adds during the waits.
		Game.Do("tap _AboveView/YesButton", "wait 4");
		Assert.InRange((double)(Game.Scenario.Currency - before - counted * 2), 0, 20);
		// The notice that the ghosts reminder was scheduled shows up in the printed output of the
		// popup that follows.
		Assert.Contains("Scheduling notification [GhostsReady]", Game.Do("tap BasicAnswerPopup/RightButton", "wait 1.5"));
		Assert.True(PrideRixSave.Instance.CheckedNotificationsForGhostsMinigame);

		Quad suds = Game.Scenario.Currency;
		// Quitting writes both save files. The currency in StandardScenario.json and the
		// GhostsNotification flag in save.json are then read straight from disk.
		Game.Do("quit");
		Assert.Equal((double)suds, (double)Quad.Parse((string)Json(save)["Currency"]), 6);
		Assert.True((bool)JsonNode.Parse(File.ReadAllText(Path.Combine(save, "save.json")))["GhostsNotification"]);
	}

	[Fact]
	public void TheBigGhostSplitsByItsTiersIntoSixSmallOnesThatPayTheStartupEarningsAndNoneCarriesOver()
	{
		BootAfterAbsence(3600);
		Quad earnings = Game.Scenario.StartupEarnings;
		Game.Do("tap _SmokeScreen", "wait 0.1");
		// One strength-2 ghost at the start. Three taps leave it at strength 2 until the third,
		// which splits it into two strength-1 ghosts.
		Assert.Equal(new[] { 2 }, Ghosts());
		TapGhost();
		TapGhost("wait 2.1");
		Assert.Equal(new[] { 2 }, Ghosts());
		TapGhost("wait 2.1");
		Assert.Equal(new[] { 1, 1 }, Ghosts());
		TapGhost();
		TapGhost("wait 2.1");
		// Two more taps split a strength-1 ghost into three strength-0 ghosts. After the second
		// strength-1 ghost does the same, six small ones remain.
		Assert.Equal(new[] { 0, 0, 0, 1 }, Ghosts());
		TapGhost();
		TapGhost("wait 2.1");
		Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, Ghosts());
		// Each strength-0 ghost goes with a single tap.
		for (int i = 0; i < 6; i++)
		{
			TapGhost("wait 2.1");
		}
		Assert.Empty(Ghosts());

		Quad before = Game.Scenario.Currency;
		Game.Do("wait 4");
		// However the ghosts split, their payments add up to exactly the startup earnings.
		Assert.Equal((double)earnings, (double)Counter<GhostMinigameController>().TotalAmount, 6);
		// NoButton declines the ad, so the currency rises by the earnings once, not doubled. The
		// 0–12 window allows for tub income during the wait.
		Game.Do("tap _AboveView/NoButton", "wait 4");
		Assert.InRange((double)(Game.Scenario.Currency - before - earnings), 0, 12);
		// No cloned ghost survives the minigame.
		Assert.DoesNotContain(EngineHost.AllGameObjects, go => go.GetComponent<GhostInstance>() != null && go.name.EndsWith("(Clone)"));
	}

	[Fact]
	public void FiftyTapsFillTheMeterThenTapTimeSetsOffBathBombsAndStopTapTimePaysTheCounterAndResetsTheMeter()
	{
		BootWithoutTutorial();
		// Forty-nine taps leave the meter short of full, and the fiftieth fills it.
		for (int i = 0; i < 49; i++)
		{
			Game.Do("tap Host_Button", "wait 0.1");
		}
		Assert.True(Game.Scenario.TapTimeMeterFillAmount < 1f);
		Game.Do("tap Host_Button", "wait 1.5");
		Assert.Equal(1f, Game.Scenario.TapTimeMeterFillAmount);
		// A tap on the full meter starts tap time. Host taps from here on throw bath bombs.
		Game.Do("tap Host_Button", "wait 3.5");
		Quad before = Game.Scenario.Currency;
		for (int i = 0; i < 20; i++)
		{
			Game.Do("tap Host_Button", "wait 0.2");
		}
		Assert.Matches(@"_ButtonEarnedContainer/BathBomb\(Clone\)(#\d+)?/_EarnedText", Game.Do("screen"));
		Game.Do("wait 3");
		// During tap time the bombs pay into the counter, not into the currency.
		Assert.Equal(before, Game.Scenario.Currency);
		MiniGameCurrencyCounter counter = Counter<HostBonusButtonView>();
		Quad counted = counter.TotalAmount;
		Assert.True(counted > 20);

		Game.Do("wait 3");
		// Once tap time ends the meter drops back to zero. After the counter's payout, the
		// currency is exactly the earlier amount plus the counted total, and the counter is
		// hidden.
		Assert.Equal(0f, Game.Scenario.TapTimeMeterFillAmount);
		Game.Do("wait 5");
		Assert.Equal((double)(before + counted), (double)Game.Scenario.Currency, 6);
		Assert.False(counter.gameObject.activeSelf);
	}

	[Fact]
	public void TheMultiplierClimbsThroughTheTapTimeSectionsWithTheTapRateAndEachBombPaysItIntoTheCounter()
	{
		BootWithoutTutorial();
		// Setting the meter directly skips the fifty filling taps.
		Game.Scenario.TapTimeMeterFillAmount = 1f;
		Game.Do("tap Host_Button", "wait 1.5", "tap Host_Button", "wait 3.5");
		Assert.Equal("x1", Multiplier());

		HashSet<BathBombView> bombs = new HashSet<BathBombView>();
		double paid = 0;
		// Each stage taps at a fixed pace: about 3, then 5, then 10 taps a second. The multiplier
		// shown must reach x2, x3 and then x5!.
		foreach ((float wait, int taps, string shown) in new[] { (0.333f, 9, "x2"), (0.2f, 15, "x3"), (0.1f, 30, "x5!") })
		{
			for (int i = 0; i < taps; i++)
			{
				Game.Do("tap Host_Button");
				// Single requires exactly one new active bomb per tap. Bombs already counted are
				// excluded through the set.
				BathBombView bomb = EngineHost.AllGameObjects.Select(go => go.GetComponent<BathBombView>()).Single(b => b != null && b.gameObject.activeInHierarchy && !bombs.Contains(b));
				bombs.Add(bomb);
				// The bomb's one text label is the amount it pays. The labels are summed so they
				// can be compared with the counter.
				paid += double.Parse(bomb.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Single().text);
				// Invariant culture keeps the decimal point a dot whatever the machine's locale,
				// so the wait command parses.
				Game.Do("wait " + wait.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
			Assert.Equal(shown, Multiplier());
		}
		Game.Do("wait 1.5");
		Assert.Equal(paid, (double)Counter<HostBonusButtonView>().TotalAmount, 6);
		// An average payment above 2 per bomb shows that the multiplier was applied.
		Assert.True(paid > 2 * bombs.Count);
	}

	/// <summary>
	/// Stops every visual-script run and closes the dialogue box the boot opened, so no tutorial
	/// step takes over the taps that follow.
	/// </summary>
	private static string BootWithoutTutorial()
	{
		string save = Game.Boot();
		VisualScriptingManager.Instance.StopAllExecutions();
		DialogueBox.Instance.CloseDialogue();
		return save;
	}

	// A run with the tutorial done and a wood tub filling on its own, then the next run after the save's times are moved back.
	private static string BootAfterAbsence(double seconds)
	{
		string save = BootWithoutTutorial();
		// Checkpoint 300 on NarrativeCheckpoint marks the tutorial as done for this run.
		Game.Scenario.SetTutorialCheckpoint("NarrativeCheckpoint", 300);
		Game.Scenario.IncreaseOwnedGenerators("WoodTub", 1);
		Game.Scenario.PurchasedUpgrade("WoodTub_Auto", 1);
		// The wait and quit make sure the save files exist before they are edited.
		Game.Do("wait 1", "quit");
		JsonObject json = Json(save);
		// The last save time and the wood tub's last completion are moved back by the same amount.
		// On the next boot, an absence of that many seconds is what the game reads from the save.
		json["LastSaveTime"] = (double)json["LastSaveTime"] - seconds;
		JsonNode wood = json["Generators"]["WoodTub"];
		wood["LastCompletionTime"] = (double)wood["LastCompletionTime"] - seconds;
		// The edited JSON must be written before the second boot, which loads it from this folder.
		File.WriteAllText(Path.Combine(save, "StandardScenario.json"), json.ToJsonString());
		Game.Boot(save);
		return save;
	}

	private static JsonObject Json(string save)
	{
		// The file is read fresh on each call, so it reflects the last quit.
		return JsonNode.Parse(File.ReadAllText(Path.Combine(save, "StandardScenario.json"))).AsObject();
	}

	// A finger taps the first ghost on screen.
	private static void TapGhost(params string[] then)
	{
		// Program.Label gives the name a tap command accepts. Any commands in then run right after
		// the tap, in the same call.
		Game.Do(then.Prepend("tap " + Program.Label(EngineHost.AllGameObjects.First(go => go.activeInHierarchy && go.GetComponent<GhostInstance>() != null))).ToArray());
	}

	// The strengths of the ghosts on screen.
	private static int[] Ghosts()
	{
		// The strengths are sorted, so assertions compare counts per strength whatever order the
		// objects are in.
		return EngineHost.AllGameObjects.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<GhostInstance>()).Where(g => g != null).Select(g => g.Strength).OrderBy(s => s).ToArray();
	}

	private static MiniGameCurrencyCounter Counter<T>() where T : Component
	{
		// Inactive children are included because the counter is looked up after it hides itself.
		return Object.FindObjectOfType<T>().GetComponentsInChildren<MiniGameCurrencyCounter>(true).Single();
	}

	private static string Multiplier()
	{
		// Reads the multiplier text from the screen dump; the result is an empty string when no
		// speedometer line is shown.
		return Regex.Match(Game.Do("screen"), @"_Speedometer/_NumberText: (\S+)").Groups[1].Value;
	}
}
