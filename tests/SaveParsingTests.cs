/*
 * Boots the game on a hand-written save.json and checks each value it reads back: 42.0 into an
 * int, "1E+20" as text into a Quad, and a non-numeric RateStatus and an absent NotificationsStatus
 * both left at 1.
 */
using System;
using System.IO;
using Quadruple;
using Xunit;

public class SaveParsingTests
{
	[Fact]
	public void SaveValuesAreReadAcrossNumberKindsAndBadOrMissingKeysKeepDefaults()
	{
		string save = Path.Combine(Path.GetTempPath(), "priderix-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(save);
		File.WriteAllText(Path.Combine(save, "save.json"), "{ \"PremiumCurrency\": 42.0, \"SoundEnabled\": false, \"TotalPlayTime\": 12, \"RateStatus\": \"high\", \"LifetimeEarnedCurrency\": \"1E+20\", \"CurrentScenario\": \"StandardScenario\" }");

		Game.Boot(save);

		PrideRixSave data = PrideRixSave.Instance;
		Assert.Equal(42, data.PremiumCurrency);
		Assert.False(data.SoundEnabled);
		// Play time keeps counting after the boot, so only a lower bound holds.
		Assert.True(data.TotalPlayTime >= 12);
		Assert.Equal(1, data.RateStatus);
		Assert.Equal(1, data.NotificationsStatus);
		Assert.Equal((Quad)1e20, data.LifetimeEarnedCurrency);
		Assert.Equal("StandardScenario", Game.Scenario.Data.ID);
	}
}
