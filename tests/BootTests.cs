/*
 * Boots a fresh game and checks its scenario and the 10 suds on screen, buys a wood tub and quits,
 * then boots again from the same save folder and checks that the scenario, the currency and the
 * tub count come back.
 */
using System.IO;
using Quadruple;
using Xunit;

public class BootTests
{
	[Fact]
	public void BootShowsTheScenarioAndASecondRunLoadsItsSave()
	{
		string save = Game.Boot();
		Assert.Equal("StandardScenario", Game.Scenario.Data.ID);
		Assert.Contains("SudsView/_MoneyText: 10", Game.Do("screen"));

		Game.Do("tap LevelView_WoodTub", "wait 1", "quit");
		Quad suds = Game.Scenario.Currency;
		Assert.True(File.Exists(Path.Combine(save, "save.json")));
		Assert.True(File.Exists(Path.Combine(save, "StandardScenario.json")));

		Game.Boot(save);
		Assert.Equal("StandardScenario", PrideRixSave.Instance.CurrentScenarioID);
		Assert.Equal(suds, Game.Scenario.Currency);
		Assert.Equal(1, Game.Scenario.GetGeneratorData("WoodTub").Owned);
	}
}
