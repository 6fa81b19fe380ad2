// Tests for issue 14: settings, rate us, local notifications, leaderboard and achievements, scenario select, music and sound effects, analytics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JalraTra.Core.VisualScripting;
using LitJson;
using StandIns;
using UnityEngine;
using Xunit;

public class SettingsTests
{
	private static AudioSource Sfx => SFXController.Instance.GetComponent<AudioSource>();

	private static AudioSource Music => (AudioSource)typeof(MusicPlayer).GetField("_Source", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<MusicPlayer>());

	[Fact]
	public void SettingsShowTheVersionAndKeepSoundAndNotificationsAcrossRuns()
	{
		string save = Game.Boot();
		Assert.Contains("SettingsPopup/_PopupView/_BottomText: v1.0.0", Game.Do("call SettingsPopup OpenPopup", "screen"));
		Assert.Contains("[Application] OpenURL https://www.jalratra.com/support/", Game.Do("call SettingsPopup HandleSupportClicked"));

		Game.Do("call SettingsPopup HandleSoundClicked false", "call SettingsPopup HandleNotificationClicked false", "wait 1", "quit");
		Assert.Equal(0f, Music.volume);
		string saved = File.ReadAllText(Path.Combine(save, "save.json"));
		Assert.Contains("\"SoundEnabled\": false", saved);
		Assert.Contains("\"NotificationsStatus\": " + NotificationsStatuses.Unauthorized, saved);

		Game.Boot(save);
		Assert.Equal(0f, Sfx.volume);
		Assert.Equal(0f, Music.volume);
		Assert.Equal(NotificationsStatuses.Unauthorized, PrideRixSave.Instance.NotificationsStatus);
		NotificationsStandIn.Scheduled.Clear();
		Game.Do("call SettingsPopup OpenPopup", "call SettingsPopup HandleSoundClicked true", "call SettingsPopup HandleNotificationClicked true");
		Assert.Equal(1f, Sfx.volume);
		Assert.Equal(1f, Music.volume);
		Assert.Equal(NotificationsStatuses.On, PrideRixSave.Instance.NotificationsStatus);
		Assert.Contains(NotificationsStandIn.Scheduled, n => n.Title == "Ghosts!");
	}

	[Fact]
	public void PromptToRateOpensRateUsAndTheStarsLeadToThankYouOrTheStore()
	{
		Game.Boot();
		VisualScriptingManager.Instance.ExecuteFromJsonData(JsonMapper.ToObject("{\"name\": \"Rate\", \"start\": {\"id\": \"Start\", \"actions\": [{\"id\": \"rate\", \"type\": \"PromptToRate\"}]}}"));
		Assert.Contains("active: RateUsController/_RatePopup", Game.Do("wait 1", "screen"));

		string thanks = Game.Do("call RateUsController SetStarFills 3", "call RateUsController HandleRateUsClick", "wait 1", "screen");
		Assert.Contains("_TitleText: Thank you!", thanks);
		Assert.DoesNotContain("OpenURL", thanks);
		Assert.Equal(RateStatuses.DontShowAgain, PrideRixSave.Instance.RateStatus);

		Assert.Contains("[Application] OpenURL market://details?id=com.jalratra.priderix",
			Game.Do("call RateUsController OpenPopup", "call RateUsController SetStarFills 4", "call RateUsController HandleRateUsClick"));
	}

	[Fact]
	public void NotNowCountsUpUnlessDontShowAgainIsTicked()
	{
		Game.Boot();
		int status = PrideRixSave.Instance.RateStatus;
		Game.Do("call RateUsController OpenPopup", "call RateUsController HandleNotNowClick");
		Assert.Equal(status + 1, PrideRixSave.Instance.RateStatus);

		Game.Do("call RateUsController OpenPopup", "call RateUsController HandleDontShowMeClick", "call RateUsController HandleNotNowClick");
		Assert.Equal(RateStatuses.DontShowAgain, PrideRixSave.Instance.RateStatus);
	}

	// The first notification the game schedules is rescheduled by a second bonus ad: the earlier one must be cancelled.
	[Fact]
	public void DailyBonusAdsScheduleAndRescheduleDoubleSudsAndPauseSchedulesAll()
	{
		Game.Boot();
		NotificationsStandIn.Scheduled.Clear();
		NotificationsStandIn.Cancelled.Clear();
		Game.Scenario.ChangeBoxFreeTime(PrideRixSave.Instance.CurrentTime + 3600, "GreatBox");

		string first = Game.Do("call DailyBonusAdsButton HandleButtonPressed", "wait 1", "call BonusTimeAdPopup HandleYesPressed", "wait 1");
		Assert.Contains("[Analytics] WatchedAd {AdZone: DailyBonus, RewardItem: BonusMultiplier, RewardAmount: 1}", first);
		Assert.DoesNotContain("[Tenjin] Event WatchedAd", first);
		NotificationsStandIn.Notification sudsOver = Assert.Single(NotificationsStandIn.Scheduled);
		Assert.Equal("Double suds over", sudsOver.Title);

		Game.Do("call DailyBonusAdsButton HandleButtonPressed", "wait 1", "call BonusTimeAdPopup HandleYesPressed", "wait 1");
		Assert.Contains(sudsOver, NotificationsStandIn.Cancelled);
		Assert.True(Assert.Single(NotificationsStandIn.Scheduled).FireInSeconds > sudsOver.FireInSeconds);

		Game.Do("quit");
		Assert.Equal(new[] { 1, 2, 3 }, NotificationsStandIn.Scheduled.Select(n => n.AndroidID).OrderBy(id => id));
		Assert.InRange(NotificationsStandIn.Scheduled.Single(n => n.AndroidID == 1).FireInSeconds, 3590, 3600);
	}

	[Fact]
	public void LifetimeSudsAndUnlockedTubsReachTheSocialStandInAndReadBack()
	{
		Game.Boot();
		LeaderboardController.Instance.LeaderboardID = "Test_" + Guid.NewGuid().ToString("N");
		Game.Do("call LeaderboardController Initialize");
		Game.Do(Enumerable.Repeat("tap Host_Button", 12).Append("wait 3").ToArray());

		Assert.Contains("[Social] ReportScore 1 to [" + LeaderboardController.Instance.LeaderboardID + "]", Game.Do("call SettingsPopup OpenPopup"));
		Assert.Contains("[Social] ReportProgress [Unlock_WoodTub] 100", Game.Do("tap LevelView_WoodTub", "wait 1"));

		Game.Do("call LeaderboardController Initialize", "call AchievementController Initialize");
		Assert.Equal(1, LeaderboardController.Instance.Highscore);
		Assert.Contains(AchievementController.Instance.Achievements, a => a.id == "Unlock_WoodTub" && a.completed);
	}

	[Fact]
	public void BackOpensScenarioSelectAndItsButtonReloadsTheScenario()
	{
		Game.Boot();
		Game.Do("tap LevelView_WoodTub", "wait 1");
		Assert.Contains("ScenarioSelectButton(Clone)/TitleText: Standard Scenario", Game.Do("call ScenarioView HandleBackButtonPressed", "wait 3", "screen"));
		Assert.Null(UnityEngine.Object.FindObjectOfType<ScenarioView>());

		Game.Do("tap ScenarioSelectButton", "wait 3");
		Assert.True(Game.Started);
		Assert.Equal(1, Game.Scenario.GetGeneratorData("WoodTub").Owned);
	}

	[Fact]
	public void MusicPlaysTheThemeAndSoundEffectsPlayFromEveryBank()
	{
		Game.Boot();
		Assert.Equal("Theme", Music.Played.Last().name);
		Assert.True(Music.isPlaying);

		Game.Do("call SFXController PlayOneShot RoiVO Tubduction", "call SFXController PlayOneShot HostVO GoodBoy", "call SFXController PlaySFX PopUp");
		Assert.Equal(new[] { "Tubduction", "GoodBoy", "PopUp" }, Sfx.Played.Select(clip => clip.name).TakeLast(3));
	}

	[Fact]
	public void OnlySingleValueEventsAlsoGoToTenjin()
	{
		Game.Boot();
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try
		{
			AnalyticsManager.Instance.TrackEvent("Speed", new Dictionary<string, object> { { "Value", 2.6 } });
			AnalyticsManager.Instance.TrackEvent("Muted", new Dictionary<string, object> { { "Value", true } });
			AnalyticsManager.Instance.TrackEvent("Pair", new Dictionary<string, object> { { "A", 1 }, { "B", "two" } });
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Contains("[Tenjin] Event Speed = 3", log.ToString());
		Assert.Contains("[Tenjin] Event Muted = 1", log.ToString());
		Assert.Contains("[Analytics] Pair {A: 1, B: two}", log.ToString());
		Assert.DoesNotContain("[Tenjin] Event Pair", log.ToString());
	}
}
