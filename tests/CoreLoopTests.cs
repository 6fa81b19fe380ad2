// Tests for the core loop (issue 6): tap Roi, buy tub levels (x1 and Max), collect by hand and automatic production, earnings while away.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Quadruple;
using UnityEngine;
using Xunit;

public class CoreLoopTests
{
	[Fact]
	public void TappingRoiPaysTheTapAmountAndFillsTheTapTimeMeter()
	{
		Game.Boot();
		Game.Do(Enumerable.Repeat("tap Host_Button", 5).Append("wait 3").ToArray());

		// The game boots with 10 suds (BootTests reads the same start on screen), so five taps
		// paying one suds each give 15, and each tap adds a fiftieth to the tap-time meter: 5/50 =
		// 0.1.
		Assert.Equal(15, (double)Game.Scenario.Currency);
		Assert.Equal(5f / 50f, Game.Scenario.TapTimeMeterFillAmount, 5);
		Assert.Contains("SudsView/_MoneyText: 15", Game.Do("screen"));
	}

	[Fact]
	public void TubLevelsAreBoughtOneAtATimeOrAsManyAsPayUpToTheNextPerkAndNeverUnpaid()
	{
		string save = Game.Boot();
		// The starting 10 suds pay for exactly two wood tubs, so the copper tap and the last wood
		// tap must be refused quietly: no "error" in the output, no copper tub and no debt.
		string bought = Game.Do("tap LevelView_WoodTub", "tap LevelView_WoodTub", "wait 0.1", "tap LevelView_CopperTub", "tap LevelView_WoodTub");
		Assert.DoesNotContain("error", bought);
		Assert.Equal(0, Game.Scenario.GetNumGenerators("CopperTub"));
		Assert.Equal(2, Game.Scenario.GetNumGenerators("WoodTub"));
		Assert.Equal(0, (double)Game.Scenario.Currency);

		// After two upgrades and 30 more suds, tapping BuyModeView switches to Max, which quotes
		// four more wood tubs for 25; buying them leaves 30 − 25 = 5.
		Game.Scenario.PurchasedUpgrade("host_Tap1", 1);
		Game.Scenario.PurchasedUpgrade("WoodTub_Auto", 1);
		Game.Scenario.ChangeCurrency(30);
		string screen = Game.Do("tap BuyModeView", "wait 0.2", "screen");
		Assert.Contains("BuyModeView/_Text: Max", screen);
		Assert.Contains("[LevelView_WoodTub]/ButtonBase/BuyCountText: x4", screen);
		Assert.Contains("[LevelView_WoodTub]/ButtonBase/BuyPriceText: <sprite name=\"Suds\"> 25", screen);
		Game.Do("tap LevelView_WoodTub");
		Assert.Equal(6, Game.Scenario.GetNumGenerators("WoodTub"));
		Assert.Equal(5, (double)Game.Scenario.Currency);

		// 995 more makes 1000; one Max tap buys four more tubs, stopping at 10, for 33, which
		// leaves 967.
		Game.Scenario.ChangeCurrency(995);
		Game.Do("tap LevelView_WoodTub", "wait 1", "quit");
		Assert.Equal(10, Game.Scenario.GetNumGenerators("WoodTub"));
		Assert.Equal(1000 - 33, (double)Game.Scenario.Currency);
		Assert.Equal(600 + 2 + 4 + 4, Game.Scenario.DuckyBankReward);

		// The scenario file is read after quit, so it holds what the game wrote then: the currency
		// as text, the owned count per generator and the buy mode.
		JsonNode saved = ReadSave(save);
		Assert.Equal("967", (string)saved["Currency"]);
		Assert.Equal(10, (int)saved["Generators"]["WoodTub"]["Owned"]);
		Assert.Equal("Max", (string)saved["BuyMode"]);
	}

	[Fact]
	public void FullTubsPayWhenCollectedByHandAndAutomaticTubsPayOnTheirOwn()
	{
		Game.Boot();
		Game.Scenario.IncreaseOwnedGenerators("CopperTub", 1);
		// Two taps 4.1 s apart on the copper bar, then time for the paid suds to arrive, must add
		// exactly 12 to the starting 10.
		Game.Do("wait 0.1", "tap CompletionBar_CopperTub", "wait 4.1", "tap CompletionBar_CopperTub", "wait 2.5");
		Assert.Equal(10 + 12, (double)Game.Scenario.Currency);

		Game.Scenario.IncreaseOwnedGenerators("WoodTub", 5);
		Game.Scenario.PurchasedUpgrade("WoodTub_Auto", 1);
		GeneratorInstance wood = Game.Scenario.GetGeneratorData("WoodTub");
		double start = wood.LastCompletionTime;
		Game.Do("wait 5");
		// An automatic wood tub moves LastCompletionTime on by 2 s per fill, so 5 s gives two
		// fills. Each fill pays 5, but coins still flying to the counter are not in Currency yet;
		// with one in flight the check is 22 + 5 × (2 − 1) = 27.
		int completions = (int)Math.Round((wood.LastCompletionTime - start) / 2);
		int flying = EngineHost.AllGameObjects.Count(go => go.name == "EarnedCurrency(Clone)");
		Assert.Equal(2, completions);
		Assert.Equal(22 + 5 * (completions - flying), (double)Game.Scenario.Currency);
	}

	[Fact]
	public void EarningsWhileAwayAreAskedAboutAndPaidPlainWhenTheAnswerIsNo()
	{
		// Five automatic wood tubs pay 5 every 2 s, so 300 s away is 150 fills, or 750 suds; the
		// range allows for a little more than that.
		string save = AwaySave(300);
		Game.Boot(save);
		Quad earnings = Game.Scenario.StartupEarnings;
		Assert.InRange((double)earnings, 750, 800);
		string screen = Game.Do("screen");
		// The popup must show the same number as StartupEarnings.
		Assert.Contains("BasicAnswerPopup/_PopupView/_DescriptionText: Your tubs made " + (double)earnings + " while you were away.", screen);
		// Worth is taken before answering so that the difference afterwards is the payout alone.
		// LeftButton is the No answer, and it must pay exactly the earnings, to three decimals.
		double worth = Worth();

		Game.Do("tap BasicAnswerPopup/LeftButton", "wait 0.2");
		Assert.Equal(worth + (double)earnings, Worth(), 3);
		// The game's event checks (tub ranks, the UFO reveal, sale popups) go on once the answer is given.
		Game.Do("wait 1.5");
		Assert.False(UnityEngine.Object.FindObjectOfType<ScenarioView>().CheckingEvents);

		Game.Do("wait 1", "quit");
		// The saved currency string must match the game's own ToString of Currency.
		Assert.Equal(Game.Scenario.Currency.ToString(), (string)ReadSave(save)["Currency"]);
	}

	[Fact]
	public void AShortAbsencePaysStraightAwayWithoutAsking()
	{
		string save = AwaySave(60);
		Game.Boot(save);

		// 60 s away is 30 fills of 5, or 150 suds. That is too little to ask about doubling, so it
		// is added at boot to the starting 10 and no popup appears.
		Assert.False(Game.Scenario.ShouldPromptForDoubleEarnings);
		Assert.InRange((double)Game.Scenario.Currency, 10 + 150, 10 + 160);
		Assert.Equal((double)(10 + Game.Scenario.StartupEarnings), (double)Game.Scenario.Currency);
		Assert.DoesNotContain("BasicAnswerPopup", Game.Do("wait 1", "screen"));
	}

	// A save whose WoodTub (five, automatic) last paid and was saved the given seconds ago, as a player who stepped away.
	internal static string AwaySave(double seconds)
	{
		string save = Game.Boot();
		Game.Scenario.IncreaseOwnedGenerators("WoodTub", 5);
		Game.Scenario.PurchasedUpgrade("WoodTub_Auto", 1);
		Game.Do("wait 1", "quit");
		JsonNode saved = ReadSave(save);
		// Seconds since 1970 from DateTime.Now, rounded to whole milliseconds. The save time and
		// the tub's last fill are moved back by the same amount, so the game sees an absence in
		// which the tub kept running.
		double now = Math.Round((DateTime.Now - new DateTime(1970, 1, 1)).TotalMilliseconds) / 1000.0;
		saved["LastSaveTime"] = now - seconds;
		saved["Generators"]["WoodTub"]["LastCompletionTime"] = now - seconds;
		// Only the scenario file is rewritten; the folder is then ready for Game.Boot(save).
		File.WriteAllText(Path.Combine(save, "StandardScenario.json"), saved.ToJsonString());
		return save;
	}

	// The suds of an away save's game, less what its automatic wood tub made since: those still flying to the counter count as paid.
	internal static double Worth()
	{
		int flying = EngineHost.AllGameObjects.Count(go => go.name == "EarnedCurrency(Clone)");
		// LastCompletionTime is an absolute time, so only differences between two Worth calls mean
		// anything. If the tub fills twice between them, LastCompletionTime rises by 4 and 10 is
		// subtracted, which cancels the 10 suds those fills paid or still have in flight.
		return (double)Game.Scenario.Currency + 5 * flying - 5 * Game.Scenario.GetGeneratorData("WoodTub").LastCompletionTime / 2;
	}

	internal static JsonNode ReadSave(string save)
	{
		return JsonNode.Parse(File.ReadAllText(Path.Combine(save, "StandardScenario.json")));
	}
}
