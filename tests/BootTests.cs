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

		Quad earned = 1.2345678901234567e40;
		Game.Scenario.ChangeCurrency(earned);
		Quad suds = Game.Scenario.Currency;
		Game.Do("wait 1", "quit");
		Assert.True(File.Exists(Path.Combine(save, "save.json")));
		Assert.True(File.Exists(Path.Combine(save, "StandardScenario.json")));

		Game.Boot(save);
		Assert.Equal("StandardScenario", PrideRixSave.Instance.CurrentScenarioID);
		Assert.Equal(suds, Game.Scenario.Currency);
	}
}
