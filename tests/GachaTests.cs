// Tests of the gacha box job: the free box's reveal and rewards, how boxes are paid, the loot tables and what each card grants.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using JalraTra.Core.Common;
using Quadruple;
using StandIns;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test boots a fresh save, which starts with 150 ducks and no suds income.
/// </summary>
public class GachaTests
{
	[Fact]
	public void FreeGreatBoxRevealsItsCardsGrantsThemAndRestartsItsTimer()
	{
		Game.Boot();
		ScenarioInstance s = Game.Scenario;
		Quad income = s.GetGeneratorsPPS(false, true);
		Quad suds = s.Currency;
		Game.Do("tap GachaNotification", "wait 0.5", "tap Gacha_GreatBox", "tap GachaPreviewView/BuyButton");
		List<GachaDataObject.GachaRewardResult> rewards = Cards.Rewards.ToList();
		Assert.Equal(4, rewards.Count);
		string summary = Reveal();

		// Adds up the quantity of every rolled card of one type.
		int Total(GachaDataObject.RewardType type) => rewards.Where(r => r.Type == type).Sum(r => r.Quantity);
		// Ducks cards add to the 150 ducks that a fresh save starts with.
		Assert.Equal(150 + Total(GachaDataObject.RewardType.Ducks), s.PremiumCurrency);
		Assert.Equal(Total(GachaDataObject.RewardType.TimeWarp), s.GetInventoryAmount("TimeWarp"));
		// Each suds card pays the income read before opening, times its quantity.
		Assert.Equal(suds + income * (double)Total(GachaDataObject.RewardType.Currency), s.Currency);
		// Shard cards for the same tub are grouped, and each group should give the tub the sum of
		// its quantities.
		foreach (IGrouping<string, GachaDataObject.GachaRewardResult> tub in rewards.Where(r => r.Type == GachaDataObject.RewardType.Shard).GroupBy(r => r.Target))
		{
			Assert.Equal(tub.Sum(r => r.Quantity), s.GetGeneratorData(tub.Key).Shards);
			// The summary shows one line per tub with the summed shards. The optional "#n" matches
			// a numbered clone of the summary item.
			Assert.Matches(@"_GachaSummaryItemContainer/GachaSummaryItem\(Clone\)(#\d)?/_Amount: x" + tub.Sum(r => r.Quantity) + "\n", summary);
		}
		// Opening restarts the free timer at about an hour. The lower bound leaves room for the
		// time the reveal took.
		Assert.InRange(s.GetBoxFreeTime("GreatBox"), 3500, 3600);

		Game.Do("tap SummaryCloseButton", "wait 0.2", "tap BasicAnswerPopup/RightButton", "wait 0.2");
		NotificationsStandIn.Notification reminder = NotificationsStandIn.Scheduled.Single(n => n.AndroidID == 1);
		Assert.Equal("Your free Great Box is ready.", reminder.Message);
		// The reminder fires when the restarted free timer runs out.
		Assert.InRange(reminder.FireInSeconds, 3500, 3600);
	}

	// The inventory pays first, then a free box while its timer is up, then ducks; a box not yet free or beyond the ducks opens nothing.
	[Fact]
	public void BoxesArePaidFromTheInventoryTheFreeTimerOrDucks()
	{
		Game.Boot();
		ScenarioInstance s = Game.Scenario;
		Game.Do("tap _StoreOpenButton", "wait 0.5");
		s.ChangeInventory("GachaBasicBox", 1);
		// A box in the inventory is used before any ducks are spent.
		Assert.Null(Open("BasicBox"));
		Assert.Equal(0, s.GetInventoryAmount("GachaBasicBox"));
		Assert.Equal(150, s.PremiumCurrency);
		// With the inventory empty, a basic box costs 10 ducks: 150 becomes 140.
		Assert.Null(Open("BasicBox"));
		Assert.Equal(140, s.PremiumCurrency);

		Assert.Null(Open("GreatBox"));
		double freeAt = s.GetBoxFreeTime("GreatBox");
		Assert.InRange(freeAt, 3590, 3600);
		// The free box is not ready yet, so the popup is shown instead, and the timer must not
		// move.
		Assert.Contains("BasicAnswerPopup/_PopupView/_DescriptionText: Your free box is ready in 1h 0m.", Open("GreatBox"));
		Assert.Equal(freeAt, s.GetBoxFreeTime("GreatBox"), 1);
		s.ChangeInventory("GachaGreatBox", 1);
		// An inventory box opens even while the free timer runs, and it leaves the timer alone.
		Assert.Null(Open("GreatBox"));
		Assert.Equal(0, s.GetInventoryAmount("GachaGreatBox"));
		Assert.Equal(freeAt, s.GetBoxFreeTime("GreatBox"), 1);
		// Moving the free time into the past makes the box free. Opening it restarts the timer and
		// leaves the ducks untouched.
		s.ChangeBoxFreeTime(PrideRixSave.Instance.CurrentTime - 1, "GreatBox");
		Assert.Null(Open("GreatBox"));
		Assert.InRange(s.GetBoxFreeTime("GreatBox"), 3590, 3600);
		Assert.Equal(140, s.PremiumCurrency);

		// 140 - 41 = 99, one duck short of the super box.
		s.ChangePremiumCurrency(-41);
		Assert.Contains("_DescriptionText: You need 1 more ducks.", Open("SuperBox"));
		Assert.Equal(99, s.PremiumCurrency);
	}

	// Each box rolls one reward per slot of its tables; shards go only to owned tubs until a prestige is bought.
	[Fact]
	public void LootTablesRollTheirSlotsAndShardsGoToOwnedTubs()
	{
		Game.Boot();
		ScenarioInstance s = Game.Scenario;
		s.IncreaseOwnedGenerators("WoodTub", 1);
		foreach ((string box, int slots) in new[] { ("BasicBox", 2), ("GoodBox", 3), ("GreatBox", 3), ("SuperBox", 5) })
		{
			// Twenty rolls per box give any shard for an unowned tub many chances to show.
			for (int i = 0; i < 20; i++)
			{
				List<GachaDataObject.GachaRewardResult> rewards = s.Data.GetGachaData(box).GetGachaRewards();
				Assert.Equal(slots, rewards.Count);
				Assert.All(rewards.Where(r => r.Type == GachaDataObject.RewardType.Shard), r => Assert.Equal("WoodTub", r.Target));
			}
		}
		s.BoughtPrestige = true;
		// Once the prestige is bought, shards may go to tubs that aren't owned.
		Assert.Contains(Enumerable.Range(0, 20).SelectMany(i => s.Data.GetGachaData("GreatBox").GetGachaRewards()), r => r.Type == GachaDataObject.RewardType.Shard && r.Target != "WoodTub");
	}

	// What each kind of card grants when popped, and the summary's line for it: suds are the income (or the first tub's base income) times the card's amount.
	[Theory]
	[InlineData(GachaDataObject.RewardType.Currency, 300, "_Amount: 150")]
	[InlineData(GachaDataObject.RewardType.Ducks, 5, "_Amount: x5")]
	[InlineData(GachaDataObject.RewardType.TimeWarp, 1, "_Amount: x1")]
	public void EachCardGrantsWhatTheSummaryShows(GachaDataObject.RewardType type, int quantity, string line)
	{
		Game.Boot();
		ScenarioInstance s = Game.Scenario;
		s.SetTutorialCheckpoint("RankCheckpoint", 60);
		// The only reward left has chance 1, so every slot of the basic box rolls the card under
		// test.
		s.Data.GetGachaData("Table_Common").Rewards = new[] { new GachaDataObject.GachaReward { Type = type, Quantity = quantity, Chance = 1 } };
		s.ChangeInventory("GachaBasicBox", 1);
		Quad suds = s.Currency;
		Game.Do("tap GachaNotification", "wait 0.5", "tap Gacha_BasicBox", "tap GachaPreviewView/BuyButton");
		Assert.Matches(@"_SummaryPopupView/_GachaSummaryItemContainer/GachaSummaryItem\(Clone\)(#\d)?/" + Regex.Escape(line) + "\n", Reveal());
		// With no tubs owned, 300 × the first tub's base income comes to 150 suds.
		Assert.Equal(suds + (type == GachaDataObject.RewardType.Currency ? 150d : 0d), s.Currency);
		Assert.Equal(150 + (type == GachaDataObject.RewardType.Ducks ? quantity : 0), s.PremiumCurrency);
		Assert.Equal(type == GachaDataObject.RewardType.TimeWarp ? quantity : 0, s.GetInventoryAmount("TimeWarp"));
	}

	/// <summary>
	/// Exactly one reward view must exist, because Single throws on none or several.
	/// </summary>
	internal static GachaRewardView Cards
	{
		get { return EngineHost.AllGameObjects.Select(go => go.GetComponent<GachaRewardView>()).Single(c => c != null); }
	}

	// Opens a box from its preview popup; returns the popup shown instead of a reveal, or null when the box opened.
	private static string Open(string box)
	{
		GachaRewardView cards = Cards;
		// Opening a box gives the view a new rewards list. A reference that differs afterwards is
		// how a successful open is told apart from a refused one.
		List<GachaDataObject.GachaRewardResult> before = cards.Rewards;
		Game.Do("tap Gacha_" + box, "tap GachaPreviewView/BuyButton", "tap GachaPreviewView/CloseButton");
		// The screen is captured before the centre button dismisses any popup.
		string shown = Game.Do("screen");
		Game.Do("tap BasicAnswerPopup/CenterButton");
		return before != cards.Rewards ? null : shown;
	}

	// Taps through the reveal as a player would, each card once it is ready, until the summary shows; returns the screen then.
	internal static string Reveal()
	{
		GachaRewardView cards = Cards;
		// Steps at most 1800 frames and stops as soon as the summary popup is active.
		for (int frame = 0; frame < 30 * 60 && PopupManager.Instance.ActivePopup?.name != "_SummaryPopupView"; frame++)
		{
			EngineHost.Step();
			// Taps only while the view says a card is ready, one tap per ready card.
			if (cards.CheckCondition())
			{
				Game.Do("tap _RewardView");
			}
		}
		return Game.Do("screen");
	}
}
