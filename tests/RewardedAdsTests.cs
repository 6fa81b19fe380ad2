// Tests for the rewarded ads (issue 12): welcome-back double, daily bonus time, host wake-up, and the backup ads when the Fuse session fails.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using StandIns;
using Xunit;

public class RewardedAdsTests
{
	[Fact]
	public void WelcomeBackAnsweredYesPaysTheEarningsDoubledThroughTheAd()
	{
		string save = CoreLoopTests.AwaySave(300);
		Game.Boot(save);
		// The expectation is taken before the tap: the current worth plus the startup earnings
		// doubled by the ad.
		double expected = CoreLoopTests.Worth() + 2 * (double)Game.Scenario.StartupEarnings;

		string shown = Game.Do("tap BasicAnswerPopup/RightButton", "wait 0.2");

		Assert.Contains("[FuseSDK] Showing ad for zone [zone_ReturnBonus]", shown);
		Assert.Equal(expected, CoreLoopTests.Worth(), 3);
		Game.Do("wait 1", "quit");
		// The currency's text form must match the saved string exactly.
		Assert.Equal(Game.Scenario.Currency.ToString(), (string)CoreLoopTests.ReadSave(save)["Currency"]);
	}

	[Fact]
	public void DailyBonusAdsAddBonusTimeUpToItsCapAndDoubleIncomeWhileItLasts()
	{
		string save = Game.Boot();
		// Three wood tubs make 3 a cycle, and the bonus doubles that to 6.
		Game.Scenario.IncreaseOwnedGenerators("WoodTub", 3);
		Assert.Contains("_Popup/_PopupView", Game.Do("tap DailyBonusAdsButton", "wait 0.2", "screen"));

		Game.Do("tap DailyBonusAdsButton/YesButton", "wait 0.2");
		double now = PrideRixSave.Instance.CurrentTime;
		// One ad gives 14,400 s, four hours. The lower bound allows for time passing after now was
		// read.
		Assert.InRange(Game.Scenario.DailyBonusAdsMultiplierExpiryTime - now, 14399, 14400);
		Assert.Equal(6, (double)Game.Scenario.GetProductionAmount("WoodTub"));
		// The bonus still applies at the exact expiry time and is gone one second later, back to
		// 3.
		Assert.Equal(6, (double)Game.Scenario.GetProductionAmount("WoodTub", Game.Scenario.DailyBonusAdsMultiplierExpiryTime));
		Assert.Equal(3, (double)Game.Scenario.GetProductionAmount("WoodTub", Game.Scenario.DailyBonusAdsMultiplierExpiryTime + 1));
		// Host taps double too, from 1 to 2.
		Assert.Equal(2, (double)Game.Scenario.GetHostTapAmount());
		NotificationsStandIn.Notification doubleSuds = NotificationsStandIn.Scheduled.Single(n => n.Title == "Double suds over");
		Assert.InRange(doubleSuds.FireInSeconds, 14399, 14400);
		// The timer shows whole minutes, so just under four hours reads 3h 59m.
		Assert.Contains("DailyBonusAdsButton/TimerText: 3h 59m", Game.Do("screen"));

		// Each further ad adds another four hours on top of the remaining time: 8 hours after the
		// second, 12 after the third.
		Game.Do("tap DailyBonusAdsButton/YesButton", "wait 0.2");
		Assert.InRange(Game.Scenario.DailyBonusAdsMultiplierExpiryTime - now, 28799, 28800);
		Game.Do("tap DailyBonusAdsButton/YesButton", "wait 0.2");
		now = PrideRixSave.Instance.CurrentTime;
		Assert.InRange(Game.Scenario.DailyBonusAdsMultiplierExpiryTime - now, 43199, 43200);
		Game.Do("wait 1", "quit");
		// The expiry time is also written to the scenario save.
		Assert.Equal(Game.Scenario.DailyBonusAdsMultiplierExpiryTime, (double)CoreLoopTests.ReadSave(save)["DailyBonusAdsMultiplierExpiryTime"], 3);
	}

	// A bonus that ran out while the next ad played: the ad's time counts from now.
	[Fact]
	public void ABonusThatRanOutDuringTheAdRestartsFromNow()
	{
		Game.Boot();
		Game.Do("tap DailyBonusAdsButton", "wait 0.2", "tap DailyBonusAdsButton/YesButton");
		// The expiry is set a minute in the past while the ad is still playing. The granted time
		// then counts from now, not from the stale expiry.
		Game.Scenario.DailyBonusAdsMultiplierExpiryTime = PrideRixSave.Instance.CurrentTime - 60;
		Game.Do("wait 0.2");
		Assert.InRange(Game.Scenario.DailyBonusAdsMultiplierExpiryTime - PrideRixSave.Instance.CurrentTime, 14399, 14400);
	}

	[Fact]
	public void AWakeUpAdEndsRoisCooldown()
	{
		string save = Game.Boot();
		Game.Do("wait 1", "quit");
		JsonNode saved = CoreLoopTests.ReadSave(save);
		saved["DragBonus"]["Target"] = "cooldown";
		// Roi is put on a 100-second cooldown directly in the save before rebooting.
		saved["DragBonus"]["ExpiryTime"] = PrideRixSave.Instance.CurrentTime + 100;
		File.WriteAllText(Path.Combine(save, "StandardScenario.json"), saved.ToJsonString());
		Game.Boot(save);
		Assert.Equal("cooldown", Game.Scenario.HostDrag.Target);
		Assert.Contains("HostButton[Host_Button]/_TimerText:", Game.Do("screen"));

		// The timer button offers a wake-up ad. Accepting it puts Roi back to idle and removes the
		// timer.
		Game.Do("tap Host_Button/_TimerButton", "wait 0.2");
		Assert.Contains("BasicAnswerPopup/_PopupView/_TitleText: Wake Roi up?", Game.Do("screen"));
		Game.Do("tap BasicAnswerPopup/RightButton", "wait 0.5");

		Assert.Equal("idle", Game.Scenario.HostDrag.Target);
		Assert.DoesNotContain("_TimerText", Game.Do("screen"));
	}

	[Fact]
	public void WhenTheFuseSessionFailsTheBackupAdsPayTheSameRewards()
	{
		// FuseSDK.SessionFails is static. It is reset in finally so later tests boot with a
		// working session.
		FuseSDK.SessionFails = true;
		try
		{
			Game.Boot(CoreLoopTests.AwaySave(300));
			Assert.False(FuseManager.Instance.SessionStarted);
			Assert.True(AdBackupManager.Instance.UsingAdBackup);
			double expected = CoreLoopTests.Worth() + 2 * (double)Game.Scenario.StartupEarnings;

			string shown = Game.Do("tap BasicAnswerPopup/RightButton", "wait 0.2");
			// The backup service uses the same zone name as its placement.
			Assert.Contains("[Advertisement] Showing ad for placement [zone_ReturnBonus]", shown);
			Assert.DoesNotContain("[FuseSDK] Showing ad", shown);
			Assert.Equal(expected, CoreLoopTests.Worth(), 3);

			Game.Do("tap DailyBonusAdsButton", "wait 0.2", "tap DailyBonusAdsButton/YesButton", "wait 0.2");
			Assert.InRange(Game.Scenario.DailyBonusAdsMultiplierExpiryTime - PrideRixSave.Instance.CurrentTime, 14399, 14400);
		}
		finally
		{
			FuseSDK.SessionFails = false;
		}
	}

	[Fact]
	public void WithNoAdToShowTheWelcomeBackErrsAndAsksAgainAndPaysOnce()
	{
		FuseSDK.SessionFails = true;
		try
		{
			Game.Boot(CoreLoopTests.AwaySave(300));
			// Marking the first backup service uninitialized leaves no ad to show.
			AdBackupManager.Instance.AdServices[0].Initialized = false;
			// The expected total is the startup earnings once, with no doubling.
			double expected = CoreLoopTests.Worth() + (double)Game.Scenario.StartupEarnings;

			// The wait lets the error appear and the welcome-back popup come back.
			string screen = Game.Do("tap BasicAnswerPopup/RightButton", "wait 6", "screen");
			Assert.Contains("No videos are available right now.", screen);
			Assert.Contains("BasicAnswerPopup/_PopupView/_TitleText: Welcome back!", screen);

			// LeftButton declines, and the earnings are paid once despite the failed attempt.
			Game.Do("tap BasicAnswerPopup/LeftButton", "wait 0.2");
			Assert.Equal(expected, CoreLoopTests.Worth(), 3);
		}
		finally
		{
			FuseSDK.SessionFails = false;
		}
	}
}
