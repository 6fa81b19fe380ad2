// Tests for issue 8: dragging Roi onto a tub (host bonus, cooldown, idle again), the bubble burst, flyby bubbles and their loot, the hidden guest.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Quadruple;
using UnityEngine;
using Xunit;

public class FlybyTests
{
	private static ScenarioInstance Scenario => Game.Scenario;

	/// <summary>
	/// Seconds on the game's own clock, the scale against which HostEnterTime, ExpiryTime and
	/// GuestDisappearTime are compared.
	/// </summary>
	private static double Now => PrideRixSave.Instance.CurrentTime;

	// Boots and buys the wood tub: Roi can only be dropped on a tub that is owned.
	private static string BootWithWoodTub()
	{
		string save = Game.Boot();
		Assert.DoesNotContain("error", Game.Do("tap LevelView_WoodTub", "wait 0.1"));
		return save;
	}

	// A finger drags Roi out of his button, over a tub (or the suds counter) and lets go.
	private static string DropRoi(string tub)
	{
		// A null tub drops Roi on the suds counter, which is not a tub; otherwise the drop lands
		// on the tub's _SkeletonBack child.
		return Game.Do("drag Host_Button " + (tub != null ? tub + "/_SkeletonBack" : "SudsView"));
	}

	// Suds bubbles are worth so many seconds of the automatic tubs' suds: an automatic wood tub that fills once in 1000 s makes some, yet pays none during a test.
	private static Quad SlowAutomaticWoodTub()
	{
		// Index 0 is taken to be the wood tub. The PPS must be positive because suds loot is paid
		// as quantity × PPS, and a zero rate would pay nothing.
		Scenario.Data.Generators[0].BaseCompletionTime = 1000;
		Scenario.PurchasedUpgrade("WoodTub_Auto", 1);
		Quad pps = Scenario.GetGeneratorsPPS(true);
		Assert.True(pps > 0);
		return pps;
	}

	// Flybys from these tables only, one a second from now on.
	private static FlybyDataList Flybys(params FlybyDataObject[] tables)
	{
		FlybyDataList flybys = Scenario.Data.FlybyData;
		flybys.Tables = tables;
		// Equal minimum and maximum fix the gap between spawns at 1 s; stopping and then running
		// the view restarts it with these tables and this timing.
		flybys.MinSpawnTime = flybys.MaxSpawnTime = 1;
		FlyByView view = Object.FindObjectOfType<FlyByView>();
		view.Stop();
		view.Run();
		return flybys;
	}

	private static FlybyDataObject Table(string id, string loot, float quantity)
	{
		FlybyDataObject table = ScriptableObject.CreateInstance<FlybyDataObject>();
		table.ID = id;
		table.Chance = 100;
		table.ColorVariances = new Color[0];
		// The tests rely on a Chance of 100 on the table and on its single loot to make every
		// bubble from it give exactly this loot.
		table.NormalLootTable = new[] { new FlybyDataObject.Loot { RewardID = loot, Quantity = quantity, Chance = 100 } };
		return table;
	}

	private static FlyByRewardView[] Bubbles(FlyByRewardView.BubbleType type = FlyByRewardView.BubbleType.Normal)
	{
		// Only live bubbles count: inactive objects, objects without the view and bubbles marked
		// for destroy are left out, so popped or departed ones drop from the result.
		return EngineHost.AllGameObjects.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<FlyByRewardView>()).Where(b => b != null && !b.MarkedForDestroy && b.Type == type).ToArray();
	}

	// A finger pops the next bubble of that kind that floats by (not one already popping).
	private static FlyByRewardView Pop(FlyByRewardView.BubbleType type = FlyByRewardView.BubbleType.Normal)
	{
		// Waits up to 150 × 0.1 s = 15 s for a clickable bubble. If none comes, First throws and
		// the test fails there; otherwise the bubble is tapped through its on-screen label.
		for (int i = 0; i < 150 && !Bubbles(type).Any(b => b.Clickable); i++)
		{
			Game.Do("wait 0.1");
		}
		FlyByRewardView bubble = Bubbles(type).First(b => b.Clickable);
		Game.Do("tap " + Program.Label(bubble.gameObject), "wait 0.1");
		return bubble;
	}

	[Fact]
	public void DroppingRoiOnATubGivesItTheHostBonusThenRoiSleepsOffHisCooldownAndCanBeDraggedAgain()
	{
		string save = BootWithWoodTub();
		Scenario.HostDrag.CooldownTime = 4; // instead of 120 s

		// DropRoi returns the command output; an "error" in it means the drag did not go through.
		Assert.DoesNotContain("error", DropRoi("Tub_WoodTub"));
		Assert.Equal("WoodTub", Scenario.HostDrag.Target);
		Assert.True(Scenario.HostDrag.ExpiryTime > Now);
		// The tub records when Roi went in, to within a millisecond of now.
		Assert.Equal(Now, Scenario.GetGeneratorData("WoodTub").HostEnterTime, 3);
		Assert.True(Scenario.InMiniGame);

		// The tub entry and the burst (3 s), then the cooldown: Roi sleeps with a timer and can't be dragged.
		string sleeping = Game.Do("wait 6.5", "screen");
		Assert.Equal("cooldown", Scenario.HostDrag.Target);
		Assert.Equal(-1, Scenario.GetGeneratorData("WoodTub").HostEnterTime);
		Assert.Contains("HostButton[Host_Button]/_TimerText: ", sleeping);
		// A drag during cooldown is ignored, so the target stays "cooldown".
		DropRoi("Tub_WoodTub");
		Assert.Equal("cooldown", Scenario.HostDrag.Target);

		// The cooldown was set to 4 s above, so after 4 more seconds Roi is idle, his expiry is
		// reset to -1, the timer text is gone and he can be dropped again.
		Game.Do("wait 4");
		Assert.Equal("idle", Scenario.HostDrag.Target);
		Assert.Equal(-1, Scenario.HostDrag.ExpiryTime);
		Assert.DoesNotContain("_TimerText", Game.Do("screen"));
		DropRoi("Tub_WoodTub");
		Assert.Equal("WoodTub", Scenario.HostDrag.Target);

		Game.Do("wait 1", "quit");
		// The running bonus is saved with its target and its expiry time.
		JsonNode dragBonus = JsonNode.Parse(File.ReadAllText(Path.Combine(save, "StandardScenario.json")))["DragBonus"];
		Assert.Equal("WoodTub", (string)dragBonus["Target"]);
		Assert.Equal(Scenario.HostDrag.ExpiryTime, (double)dragBonus["ExpiryTime"], 3);
	}

	[Theory]
	[InlineData(null)]
	[InlineData("Tub_CopperTub")]
	public void RoiLetGoOffAnOwnedTubIsIdleAgainWithoutBonus(string tub)
	{
		BootWithWoodTub();
		DropRoi(tub);
		Game.Do("wait 4");

		Assert.Equal("idle", Scenario.HostDrag.Target);
		Assert.False(Scenario.InMiniGame);
		Assert.Empty(Bubbles(FlyByRewardView.BubbleType.Burst));
		DropRoi("Tub_WoodTub");
		Assert.Equal("WoodTub", Scenario.HostDrag.Target);
	}

	[Fact]
	public void RoiStillInATubWhenTheGameQuitsSleepsOffHisCooldownOnTheNextStart()
	{
		string save = BootWithWoodTub();
		DropRoi("Tub_WoodTub");
		Game.Do("wait 1", "quit");
		// The save is read while the bonus still runs, so its expiry lies in the future.
		double bonusEnd = (double)JsonNode.Parse(File.ReadAllText(Path.Combine(save, "StandardScenario.json")))["DragBonus"]["ExpiryTime"];
		Assert.True(bonusEnd > Now);

		Game.Boot(save);
		// On the next boot the bonus is not resumed: Roi is in cooldown, which ends one cooldown
		// after the saved bonus end.
		Assert.Equal("cooldown", Scenario.HostDrag.Target);
		Assert.Equal(bonusEnd + Scenario.GetDragBonusCooldownTime(), Scenario.HostDrag.ExpiryTime, 3);
		Assert.Contains("HostButton[Host_Button]/_TimerText: ", Game.Do("wait 0.5", "screen"));
	}

	[Fact]
	public void BurstBubblesPoppedFillTheCounterWhichPaysWhenTheBurstEnds()
	{
		BootWithWoodTub();
		Quad pps = SlowAutomaticWoodTub();
		// Burst loot is a number of seconds of PPS, so 5 / pps makes each burst bubble pay 5 suds.
		// Three pops fill the counter to 15 while Currency stays the same until the burst ends;
		// because the quantity is a float, the payout is compared to six decimals.
		Scenario.Data.FlybyData.BurstTables = new[] { Table("burst", "suds", (float)(5 / (double)pps)) };
		Quad suds = Scenario.Currency;

		DropRoi("Tub_WoodTub");
		Game.Do("wait 1.2"); // Roi's dive into the tub
		Pop(FlyByRewardView.BubbleType.Burst);
		Pop(FlyByRewardView.BubbleType.Burst);
		Pop(FlyByRewardView.BubbleType.Burst);
		Assert.Contains("FlyByView[Flyby_View]/_MinigameCounter/_AmountText: 15", Game.Do("wait 4.5", "screen"));
		Assert.Equal(suds, Scenario.Currency);

		string paid = Game.Do("wait 8", "screen");
		Assert.DoesNotContain("_MinigameCounter", paid);
		Assert.Equal((double)(suds + 15), (double)Scenario.Currency, 6);
		Assert.False(Scenario.InMiniGame);
		Assert.Equal("cooldown", Scenario.HostDrag.Target);
	}

	[Fact]
	public void BurstWhoseBubblesStartOffScreenStillEndsTheMiniGame()
	{
		BootWithWoodTub();
		// The wood tub's burst point is moved far off screen, to (-5000, -5000), so its bubbles
		// start out of view.
		EngineHost.AllGameObjects.First(go => go.name == "_BubbleBurstPoint" && go.transform.parent.name == "Tub_WoodTub").transform.position = new Vector3(-5000, -5000, 0);

		DropRoi("Tub_WoodTub");
		Game.Do("wait 10");

		Assert.Empty(Bubbles(FlyByRewardView.BubbleType.Burst));
		Assert.False(Scenario.InMiniGame);
		Assert.Equal("cooldown", Scenario.HostDrag.Target);
	}

	[Fact]
	public void BurstWithNoEaseTimeFliesItsBubblesOffAndEnds()
	{
		BootWithWoodTub();
		// With no ease time, the burst bubbles must still fly off and end the mini-game within 12
		// s.
		Scenario.Data.FlybyData.BurstEaseTime = 0;

		DropRoi("Tub_WoodTub");
		Game.Do("wait 12");

		Assert.Empty(Bubbles(FlyByRewardView.BubbleType.Burst));
		Assert.False(Scenario.InMiniGame);
	}

	[Fact]
	public void GoldenFlybyOffersItsAdFirstAndPaysItsLootOnceWatched()
	{
		Game.Boot();
		Flybys(Table("golden", "ducks", 10));
		double ducks = Scenario.PremiumCurrency;

		// Pop waits for the golden bubble. The offer popup is on screen 2.5 s later, and no ducks
		// are paid before the answer.
		FlyByRewardView golden = Pop();
		string offer = Game.Do("wait 2.5", "screen");
		Assert.Contains("BasicAnswerPopup/_PopupView/_TitleText: Golden bubble!", offer);
		Assert.Contains("Watch a video to get <sprite name=\"Ducks\"> 10?", offer);
		Assert.Equal(ducks, Scenario.PremiumCurrency);

		// RightButton accepts: the ad for the flyby zone must show in the output, and then the 10
		// ducks are paid. By then the bubble must be destroyed, which UnityEngine.Object reports
		// by comparing equal to null.
		Assert.Contains("[FuseSDK] Showing ad for zone [zone_FlybyBonus]", Game.Do("tap BasicAnswerPopup/RightButton", "wait 2"));
		Assert.Equal(ducks + 10, Scenario.PremiumCurrency);
		Assert.True(golden == null);
	}

	[Fact]
	public void GoldenFlybyDeclinedPaysNothing()
	{
		Game.Boot();
		Flybys(Table("golden", "ducks", 10));
		double ducks = Scenario.PremiumCurrency;

		FlyByRewardView golden = Pop();
		// LeftButton declines the ad: nothing is paid, and the bubble is still destroyed.
		Game.Do("wait 2.5", "tap BasicAnswerPopup/LeftButton", "wait 2");
		Assert.Equal(ducks, Scenario.PremiumCurrency);
		Assert.True(golden == null);
	}

	[Theory]
	[InlineData("suds", 30, null)]
	[InlineData("ducks", 2, null)]
	[InlineData("oogi", 1, null)]
	[InlineData("snorkel", 1, null)]
	[InlineData("basicbox", 1, "GachaBasicBox")]
	[InlineData("BasicBox", 1, "GachaBasicBox")]
	[InlineData("superbox", 1, "GachaSuperBox")]
	public void PoppedFlybyPaysItsLoot(string loot, float quantity, string item)
	{
		BootWithWoodTub();
		Quad pps = SlowAutomaticWoodTub();
		Flybys(Table("basic", loot, quantity));
		Quad suds = Scenario.Currency;
		double ducks = Scenario.PremiumCurrency;
		int items = item != null ? Scenario.GetInventoryAmount(item) : 0;

		Pop();
		Game.Do("wait 4");

		Assert.Equal((double)(suds + (loot == "suds" ? quantity * pps : 0)), (double)Scenario.Currency, 9);
		Assert.Equal(ducks + (loot == "ducks" ? quantity : loot == "oogi" || loot == "snorkel" ? 1 : 0), Scenario.PremiumCurrency);
		if (item != null)
		{
			Assert.Equal(items + (int)quantity, Scenario.GetInventoryAmount(item));
		}
	}

	[Fact]
	public void FlybysNeverCrowdPastTheScreenMaximumAndThoseFlyingOffUnpoppedMakeRoomWithoutPaying()
	{
		Game.Boot();
		FlybyDataList flybys = Flybys(Table("basic", "ducks", 2));
		// One bubble comes each second and stays on screen 2 s, with at most two at once. Sampling
		// every 0.25 s for 15 s, the peak must be exactly two and at least eight different bubbles
		// must have come and gone; none is popped, so the ducks stay the same.
		flybys.SecondsOnScreen = 2;
		flybys.MaximumOnScreen = 2;
		double ducks = Scenario.PremiumCurrency;

		HashSet<FlyByRewardView> seen = new HashSet<FlyByRewardView>();
		int most = 0;
		for (int i = 0; i < 60; i++)
		{
			Game.Do("wait 0.25");
			seen.UnionWith(Bubbles());
			most = System.Math.Max(most, Bubbles().Length);
		}
		Assert.Equal(2, most);
		Assert.True(seen.Count >= 8, seen.Count + " flybys");
		Assert.Equal(ducks, Scenario.PremiumCurrency);
	}

	[Fact]
	public void HiddenGuestTappedDigsUpABurstThenLeavesAndHisCooldownRestarts()
	{
		BootWithWoodTub();
		// The test expects each suds bubble of the guest's burst to pay 5 × PPS.
		Quad perBubble = 5 * SlowAutomaticWoodTub();
		// A 1 s cooldown makes the guest appear within the 3 s wait, after which his timer is
		// inactive and his disappear time lies ahead. The cooldown is then raised to 100 so that
		// its restart after he leaves can be recognised.
		Scenario.Data.MinGuestCooldownTime = Scenario.Data.MaxGuestCooldownTime = 1;
		Scenario.ResetGuestCooldownTimer();
		Game.Do("wait 3");
		Assert.True(Scenario.GuestCooldownTimerIsInactive());
		Assert.True(Scenario.GuestDisappearTime > Now);
		Scenario.Data.MinGuestCooldownTime = Scenario.Data.MaxGuestCooldownTime = 100;
		Quad suds = Scenario.Currency;

		// Each bubble of his burst popped the moment it appears: all ten pay, suds or a duck.
		Game.Do("tap _GuestTransform");
		List<FlyByRewardView> popped = new List<FlyByRewardView>();
		// 120 steps of 0.034 s is about 4.1 s. Every burst bubble that is clickable and not yet
		// popping is tapped in the step it shows up, so each is counted once.
		for (int frame = 0; frame < 30 * 4; frame++)
		{
			foreach (FlyByRewardView bubble in Bubbles(FlyByRewardView.BubbleType.Burst).Where(b => b.Clickable && !b.Popping))
			{
				Game.Do("tap " + Program.Label(bubble.gameObject));
				popped.Add(bubble);
			}
			Game.Do("wait 0.034");
		}
		Game.Do("wait 10");

		Assert.False(Scenario.InMiniGame);
		Assert.Equal(10, popped.Count);
		// Only suds bubbles raise Currency: for example, 7 suds bubbles out of 10 add 7 × 5 × PPS,
		// and the rest paid ducks.
		Assert.Equal((double)(suds + popped.Count(b => b.Loot.RewardID == "suds") * perBubble), (double)Scenario.Currency, 9);
		Assert.Equal(-1, Scenario.GuestDisappearTime);
		// The 100 s cooldown restarted when he left and has been counting down through the waits
		// since, hence 85 to 100.
		Assert.InRange(Scenario.GuestCooldownTimer, 85, 100);
	}

	[Fact]
	public void HiddenGuestNotTappedLeavesByHimselfAndHisCooldownRestarts()
	{
		BootWithWoodTub();
		ScenarioDataObject data = Scenario.Data;
		data.MinGuestCooldownTime = data.MaxGuestCooldownTime = 1;
		// He appears after a 1 s cooldown and stays 2 s, so at 2.5 s he is showing; the cooldown
		// is raised to 100 before he leaves.
		data.MinGuestAppearTime = data.MaxGuestAppearTime = 2;
		Scenario.ResetGuestCooldownTimer();
		Game.Do("wait 2.5");
		Assert.True(Scenario.GuestCooldownTimerIsInactive());
		data.MinGuestCooldownTime = data.MaxGuestCooldownTime = 100;

		// 4 s later he has left by himself, no mini-game has started, and the fresh 100 s cooldown
		// has run at most 5 s.
		Game.Do("wait 4");
		Assert.False(Scenario.InMiniGame);
		Assert.Equal(-1, Scenario.GuestDisappearTime);
		Assert.InRange(Scenario.GuestCooldownTimer, 95, 100);
		Assert.DoesNotContain("_GuestTransform", Game.Do("screen"));
	}
}
