// Tests for the settings job: sound and notifications kept across runs, rate us, local notifications, leaderboard and achievements, scenario select, music and sound effects.
using System.IO;
using System.Linq;
using System.Reflection;
using StandIns;
using UnityEngine;
using Xunit;

public class SettingsTests
{
	/// <summary>
	/// The AudioSource on the SFXController instance; its volume follows the sound setting, 1 when
	/// on and 0 when off.
	/// </summary>
	private static AudioSource Sfx => SFXController.Instance.GetComponent<AudioSource>();

	/// <summary>
	/// MusicPlayer keeps its AudioSource in the private field _Source, so reflection reads it from
	/// the scene's MusicPlayer.
	/// </summary>
	private static AudioSource Music => (AudioSource)typeof(MusicPlayer).GetField("_Source", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<MusicPlayer>());

	[Fact]
	public void SettingsShowTheVersionAndKeepSoundAndNotificationsAcrossRuns()
	{
		string save = Game.Boot();
		Assert.Contains("SettingsPopup/_PopupView/_BottomText: v1.0.0", Game.Do("tap SettingsButton", "screen"));
		Assert.Contains("[Application] OpenURL https://www.jalratra.com/support/", Game.Do("tap SupportButton"));

		// Both settings are turned off and the game quits; the save.json read next must already
		// hold them.
		Game.Do("tap _SoundOff", "tap _NotificationOff", "wait 1", "quit");
		Assert.Equal(0f, Music.volume);
		string saved = File.ReadAllText(Path.Combine(save, "save.json"));
		Assert.Contains("\"SoundEnabled\": false", saved);
		Assert.Contains("\"NotificationsStatus\": " + NotificationsStatuses.Unauthorized, saved);

		// A second boot on the same save folder must restore both settings before anything is
		// tapped.
		Game.Boot(save);
		Assert.Equal(0f, Sfx.volume);
		Assert.Equal(0f, Music.volume);
		Assert.Equal(NotificationsStatuses.Unauthorized, PrideRixSave.Instance.NotificationsStatus);
		// Switching both back on sets the volumes to 1 and schedules notifications again, one of
		// them titled Ghosts!.
		Game.Do("tap SettingsButton", "tap _SoundOn", "tap _NotificationOn");
		Assert.Equal(1f, Sfx.volume);
		Assert.Equal(1f, Music.volume);
		Assert.Equal(NotificationsStatuses.On, PrideRixSave.Instance.NotificationsStatus);
		Assert.Contains(NotificationsStandIn.Scheduled, n => n.Title == "Ghosts!");
	}

	// A game whose tutorial is down to its gift: the gift's dialogues closed, the tutorial ends by prompting to rate.
	private static void RateUsAfterTutorial()
	{
		string save = Game.Boot();
		// The quit saves the checkpoint and the second boot reads it back, so the tutorial resumes
		// there.
		Game.Scenario.SetTutorialCheckpoint("NarrativeCheckpoint", 200);
		Game.Do("wait 1", "quit");
		Game.Boot(save);
		// One tap closes each dialogue, with a pause for the next one to open; the rate popup must
		// then be active.
		Assert.Contains("active: RateUsController/_RatePopup", Game.Do("tap DialogueBox", "wait 0.5", "tap DialogueBox", "wait 1", "screen"));
	}

	[Fact]
	public void TheTutorialEndsPromptingToRateAndTheStarsLeadToThankYouOrTheStore()
	{
		RateUsAfterTutorial();
		// Three stars give the thank-you screen with no store link and turn the prompt off for
		// good.
		string thanks = Game.Do("tap Star3", "tap _RateUsButton", "wait 1", "screen");
		Assert.Contains("_TitleText: Thank you!", thanks);
		Assert.DoesNotContain("OpenURL", thanks);
		Assert.Equal(RateStatuses.DontShowAgain, PrideRixSave.Instance.RateStatus);

		// A fresh game is needed, since the first case left RateStatus at DontShowAgain.
		RateUsAfterTutorial();
		Assert.Contains("[Application] OpenURL market://details?id=com.jalratra.priderix", Game.Do("tap Star4", "tap _RateUsButton"));
	}

	[Fact]
	public void NotNowCountsUpUnlessDontShowAgainIsTicked()
	{
		RateUsAfterTutorial();
		// RateStatus counts Not now dismissals: one tap raises it by one.
		int status = PrideRixSave.Instance.RateStatus;
		Game.Do("tap _NotNowButton");
		Assert.Equal(status + 1, PrideRixSave.Instance.RateStatus);

		RateUsAfterTutorial();
		// Ticking Don't show again first makes Not now set DontShowAgain rather than count up.
		Game.Do("tap DontShowAgainButton", "tap _NotNowButton");
		Assert.Equal(RateStatuses.DontShowAgain, PrideRixSave.Instance.RateStatus);
	}

	// The first notification the game schedules is rescheduled by a second bonus ad: the earlier one must be cancelled.
	[Fact]
	public void DailyBonusAdsScheduleAndRescheduleDoubleSudsAndPauseSchedulesAll()
	{
		Game.Boot();
		// Moves the GreatBox free time an hour past the current time; the last check expects the
		// notification with Android ID 1 to fire 3590 to 3600 seconds out.
		Game.Scenario.ChangeBoxFreeTime(PrideRixSave.Instance.CurrentTime + 3600, "GreatBox");

		string first = Game.Do("tap DailyBonusAdsButton", "wait 1", "tap DailyBonusAdsButton/YesButton", "wait 1");
		// The watched ad is logged to analytics with its zone and reward, but not as the other
		// WatchedAd event.
		Assert.Contains("[Analytics] WatchedAd {AdZone: DailyBonus, RewardItem: BonusMultiplier, RewardAmount: 1}", first);
		Assert.DoesNotContain("[Tenjin] Event WatchedAd", first);
		NotificationsStandIn.Notification sudsOver = Assert.Single(NotificationsStandIn.Scheduled);
		Assert.Equal("Double suds over", sudsOver.Title);

		Game.Do("tap DailyBonusAdsButton", "wait 1", "tap DailyBonusAdsButton/YesButton", "wait 1");
		Assert.Contains(sudsOver, NotificationsStandIn.Cancelled);
		// The replacement is the only scheduled notification and fires later than the cancelled
		// one.
		Assert.True(Assert.Single(NotificationsStandIn.Scheduled).FireInSeconds > sudsOver.FireInSeconds);

		Game.Do("quit");
		// Quitting leaves exactly Android IDs 1, 2 and 3 scheduled; sorting makes the check ignore
		// order.
		Assert.Equal(new[] { 1, 2, 3 }, NotificationsStandIn.Scheduled.Select(n => n.AndroidID).OrderBy(id => id));
		Assert.InRange(NotificationsStandIn.Scheduled.Single(n => n.AndroidID == 1).FireInSeconds, 3590, 3600);
	}

	// Lifetime suds go to the leaderboard when the settings open, an unlocked tub to its achievement; the Game Center button signs in and reads them back.
	[Fact]
	public void GameCenterButtonReadsTheLeaderboardAndAchievementsBack()
	{
		Game.Boot();
		// Twelve host taps and three seconds earn the lifetime suds that opening the settings
		// reports as score 1.
		Game.Do(Enumerable.Repeat("tap Host_Button", 12).Append("wait 3").ToArray());
		Assert.Contains("[Social] ReportScore 1 to [GuavaRanking]", Game.Do("tap SettingsButton", "tap _CloseButton"));
		Assert.Contains("[Social] ReportProgress [Unlock_WoodTub] 100", Game.Do("tap LevelView_WoodTub", "wait 1"));
		// Nothing has read the achievements back yet.
		Assert.Null(AchievementController.Instance.Achievements);

		Game.Do("tap SettingsButton", "tap _GameCenterButton");
		Assert.Equal(1, LeaderboardController.Instance.Highscore);
		Assert.Contains(AchievementController.Instance.Achievements, a => a.id == "Unlock_WoodTub" && a.completed);
	}

	[Fact]
	public void BackOrTheSettingsOpenScenarioSelectWhoseButtonReloadsTheScenario()
	{
		Game.Boot();
		Game.Do("tap LevelView_WoodTub", "wait 1");
		// Back leaves the tub scene for scenario select after its 3 s load, and no ScenarioView is
		// left.
		Assert.Contains("ScenarioSelectButton(Clone)/TitleText: Standard Scenario", Game.Do("tap BackButton", "wait 3", "screen"));
		Assert.Null(UnityEngine.Object.FindObjectOfType<ScenarioView>());

		Game.Do("tap ScenarioSelectButton(Clone)", "wait 3");
		Assert.True(Game.Started);
		// Choosing the scenario loads it with the tub bought earlier, so progress carries over the
		// switch.
		Assert.Equal(1, Game.Scenario.GetGeneratorData("WoodTub").Owned);

		Game.Do("tap SettingsButton", "tap SwitchScenarioButton", "wait 3");
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<ScenarioSelectView>());
		Assert.Null(UnityEngine.Object.FindObjectOfType<ScenarioView>());
	}

	[Fact]
	public void MusicPlaysTheThemeAndCollectingATubPlaysItsSound()
	{
		Game.Boot();
		// Played lists the clips each source has played, newest last.
		Assert.Equal("Theme", Music.Played.Last().name);
		Assert.True(Music.isPlaying);

		// The tub is bought, given 3 s to fill, and its bar tapped to collect, which plays
		// CollectBubbles.
		Game.Do("tap LevelView_WoodTub", "wait 3", "tap CompletionBar_WoodTub", "wait 1");
		Assert.Equal("CollectBubbles", Sfx.Played.Last().name);
	}
}
