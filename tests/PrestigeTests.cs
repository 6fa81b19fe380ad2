// Tests of issue 7: the focused tub view and its perks, tub rank-up with shards, prestige through the UFO, cosmic perks.
using System;
using System.IO;
using System.Linq;
using Quadruple;
using TMPro;
using UnityEngine;
using Xunit;

public class PrestigeTests
{
	private static ScenarioInstance S => Game.Scenario;

	private static GeneratorInstance Tub(string id) => S.GetGeneratorData(id);

	private static void Own(string id, int count) => S.IncreaseOwnedGenerators(id, count);

	private static void Perks(params string[] ids) => Array.ForEach(ids, id => S.PurchasedUpgrade(id, 1));

	/// <summary>
	/// Truncates 150 × √(total ÷ PrestigeDivisor) to a whole number. A total equal to the divisor
	/// gives 150, and four times the divisor gives 300.
	/// </summary>
	private static long Earnings(Quad total) => (long)(150 * Math.Sqrt((double)total / S.Data.PrestigeDivisor));

	/// <summary>
	/// Computed in float and then widened. 100 cosmic suds give 2.0 and 50 give 1.5. Assertions
	/// using it therefore compare with a tolerance.
	/// </summary>
	private static double Boost => (double)(1.0f + (float)S.PrestigeCurrency / 100.0f);

	// Three auto tubs making over the 1000 suds/s the UFO asks, and a million suds earned; the gold tub still missing.
	private static void AlmostThere()
	{
		Own("WoodTub", 100);
		Own("CopperTub", 50);
		Own("MarbleTub", 12);
		Perks("WoodTub_Auto", "CopperTub_Auto", "MarbleTub_Auto", "WoodTub_Income1", "CopperTub_Income1", "generators_Income1");
		// Tops up by the gap between the total earned and one million rather than by a fixed
		// amount, since the total already holds what was earned earlier in the run.
		S.ChangeCurrency(1e6 - (double)S.TotalCurrencyEarned);
	}

	// From the revealed UFO: buy it with its price button, drop Roi on it; returns what the drop paid.
	private static long BuyAndBoard()
	{
		// The price must be paid first, because a drag onto an unbought UFO does nothing. The
		// expected payout is taken after the purchase and before the drop, which resets the run.
		Game.Do("tap Prestige_Price", "wait 1");
		long expected = Earnings(S.TotalCurrencyEarned);
		Game.Do("drag Host_Button PrestigeObjectView", "wait 1");
		return expected;
	}

	private static PermanentUpgradeView CosmicPerk(string title)
	{
		// First active perk view whose _Title text matches. First throws if none is on screen.
		return EngineHost.AllGameObjects.Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<PermanentUpgradeView>())
			.First(v => v.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.name == "_Title" && t.text == title));
	}

	[Fact]
	public void FocusedTubSellsAPerkOnlyWhenUnlockedAndAffordable()
	{
		Game.Boot();
		// With 40 suds, five taps buy five tubs for 17 suds in all, leaving 23.
		S.ChangeCurrency(40);
		Game.Do("wait 0.1", "tap LevelView_WoodTub", "tap LevelView_WoodTub", "tap LevelView_WoodTub", "tap LevelView_WoodTub", "tap LevelView_WoodTub");
		Assert.Equal(5, Tub("WoodTub").Owned);
		Assert.Equal(23, (double)S.Currency);

		string focused = Game.Do("wait 0.1", "tap Tub_WoodTub/_SkeletonBack", "wait 1", "screen");
		Assert.True(FindObject<ScenarioView>().GeneratorFocused);
		Assert.Contains("FocusedGeneratorView/_GeneratorName: Wooden Tub", focused);
		// Auto costs 30 and is still unaffordable with 23 suds. Income1 is locked until the tub
		// reaches level 10.
		Assert.Contains("[Upgrade_WoodTub_Auto]/_Cost/_CostText: <sprite name=\"Suds\"> 30", focused);
		Assert.Contains("[Upgrade_WoodTub_Income1]/_Cost/_CostText: Requires level 10", focused);

		Game.Do("tap Upgrade_WoodTub_Auto/_Button");
		Assert.Equal(0, S.GetUpgradeCount("WoodTub_Auto"));
		Assert.Equal(23, (double)S.Currency);

		// With 1023 suds, Income1 stays locked at five tubs. Auto is bought for 30, leaving 993,
		// and turns auto-completion on.
		S.ChangeCurrency(1000);
		Game.Do("wait 0.1", "tap Upgrade_WoodTub_Income1/_Button", "tap Upgrade_WoodTub_Auto/_Button", "wait 0.1");
		Assert.Equal(0, S.GetUpgradeCount("WoodTub_Income1"));
		Assert.Equal(1, S.GetUpgradeCount("WoodTub_Auto"));
		Assert.Equal(993, (double)S.Currency);
		Assert.True(Tub("WoodTub").AutoCompletes);
		// A perk already bought shows no cost text.
		Assert.DoesNotMatch(@"\[Upgrade_WoodTub_Auto\].*/_CostText", Game.Do("screen"));

		Game.Do("tap FocusedGeneratorView/CloseButton", "wait 1");
		Assert.False(FindObject<ScenarioView>().GeneratorFocused);
		Assert.DoesNotContain("FocusedGeneratorView", Game.Do("screen"));
	}

	[Fact]
	public void ShardsRankTheTubUpWithItsCostumeNoticeWhenTheStoreCloses()
	{
		Game.Boot();
		Game.Do("tap LevelView_WoodTub");
		// Three shards take the tub to rank 2, with the next rank shown as 0 of 5. The rank-up
		// only registers once the store has been opened and closed.
		Tub("WoodTub").AddShards(3);
		Game.Do("tap _StoreOpenButton", "wait 0.5", "tap _StoreCloseButton", "wait 2");

		Assert.Equal(2, Tub("WoodTub").SeenShardLevel);
		CostumeBankNotification notice = FindObject<CostumeBankNotification>();
		// The costume notice is told to open by an Animator trigger named Open.
		Assert.Contains("Open", notice.GetComponentsInChildren<Animator>(true).SelectMany(a => a.Triggers));
		string focused = Game.Do("wait 0.1", "tap Tub_WoodTub/_SkeletonBack", "wait 1", "screen");
		Assert.Contains("FocusedGeneratorView/_ShardCurrentLevel: 2", focused);
		Assert.Contains("FocusedGeneratorView/_ShardsProgress: <sprite name=\"Token\">0/5", focused);
	}

	[Fact]
	public void RoiOnTheBoughtUfoPaysCosmicSudsResetsTheTubsAndOpensTheCosmicStore()
	{
		string save = Game.Boot();
		AlmostThere();
		Own("GoldTub", 1);
		// The UFO needs a few seconds to show. At zero cosmic suds its price is 10,000 suds.
		string ufo = Game.Do("wait 3", "screen");
		Assert.True(S.CanPrestige);
		Assert.Contains("PrestigeObjectView/_PriceObject[Prestige_Price]/_PriceText: 10.00K", ufo);

		Quad suds = S.Currency;
		Game.Do("tap Prestige_Price");
		Assert.True(S.BoughtPrestige);
		Assert.Equal((double)suds - 10000, (double)S.Currency, 6);
		Game.Do("wait 1");
		// The expected payout is measured after the purchase and before boarding, because boarding
		// resets the earned total.
		long earned = Earnings(S.TotalCurrencyEarned);
		string store = Game.Do("drag Host_Button PrestigeObjectView", "wait 2", "screen");
		Assert.Equal(1, S.PrestigeCount);
		Assert.Equal(earned, S.PrestigeCurrency);
		Assert.Contains("_EarnedPrestige: You earned <sprite name=\"Golden\">" + earned.ToString("N0"), store);
		// Only the last popups line counts, as it lists what is open now.
		Assert.Contains("CosmicStorePopup", store.Split('\n').Last(l => l.Contains("popups open")));

		Game.Do("tap Cosmic_Store/_CloseButton", "wait 6", "quit");
		Assert.All(S.Data.Generators, g => Assert.Equal(0, Tub(g.ID).Owned));
		Assert.Equal(0, (double)S.Currency);
		Assert.Equal(0, S.GetPurchasedUpgradeCount());
		Assert.False(S.CanPrestige);
		Assert.Equal(1, S.PrestigeCount);
		string lifetime = File.ReadAllText(Path.Combine(save, "save.json"));
		// save.json stores the lifetime cosmic suds as a number with a fraction part, while the
		// scenario file stores PrestigeCurrency as a whole number.
		Assert.Contains("\"LifetimePrestigeCurrency\": " + earned + ".0", lifetime);
		// The lifetime total of suds earned survives the reset that zeroes the currency.
		Assert.True((double)PrideRixSave.Instance.LifetimeEarnedCurrency >= 1e6);
		Assert.Contains("\"PrestigeCurrency\": " + earned, File.ReadAllText(Path.Combine(save, "StandardScenario.json")));
	}

	[Fact]
	public void CosmicPerkBoughtInTheStoreDoublesTheTubsAfterTheReset()
	{
		Game.Boot();
		AlmostThere();
		Own("GoldTub", 1);
		Game.Do("wait 3");
		long earned = BuyAndBoard();
		Game.Do("wait 1");

		Game.Do("tap " + Program.Label(CosmicPerk("Galactic Foam").GetComponentsInChildren<UnityEngine.UI.Button>().Single().gameObject));
		Assert.True(S.HasPermanentUpgrade("cosmic_TubIncome"));
		// Galactic Foam costs 50 cosmic suds.
		Assert.Equal(earned - 50, S.PrestigeCurrency);
		Game.Do("tap Cosmic_Store/_CloseButton", "wait 6");

		// The store's cosmic tab: one card for the one owned perk; a tap on it shows the perk, a tap on the info closes it.
		string info = Game.Do("tap _StoreOpenButton", "wait 0.5", "tap Tab_cosmic/_TabOffButton", "wait 0.5", "tap CosmicUpgrade(Clone)", "wait 0.5", "screen");
		Assert.Contains("CosmicStoreTabView/_InfoView/_Popup/_TitleText: Galactic Foam", info);
		Assert.Contains("CosmicStoreTabView/_InfoView/_Popup/_DescriptionText: All tubs make double suds.", info);
		// After a tap on the info view, the current popups line no longer lists its popup.
		Assert.DoesNotContain("_InfoView/_Popup", Game.Do("tap _InfoView", "wait 0.5", "screen").Split('\n').Single(l => l.Contains("popups open")));
		Game.Do("tap _StoreCloseButton", "wait 1");

		S.ChangeCurrency(5);
		Game.Do("wait 0.1", "tap LevelView_WoodTub", "wait 0.1");
		Assert.Equal(1, Tub("WoodTub").Owned);
		// One wood tub makes 1 suds a cycle. Galactic Foam doubles that and the cosmic boost
		// multiplies it again: with 150 cosmic suds left, 2 × 2.5 = 5.
		Assert.Equal(2 * Boost, (double)S.GetProductionAmount("WoodTub"), 6);
	}

	[Fact]
	public void PerksMultiplyOnlyTheirTargets()
	{
		Game.Boot();
		S.Upgrades.Remove("GoldTub"); // a tub with no perks of its own
		Own("WoodTub", 10);
		Own("CopperTub", 10);
		Perks("WoodTub_Income1");
		// Ten wood tubs make 1 each, doubled by Income1 to 20. Ten copper tubs make 12 each with
		// no perk, so 120.
		Assert.Equal(20, (double)S.GetProductionAmount("WoodTub"));
		Assert.Equal(120, (double)S.GetProductionAmount("CopperTub"));
		// generators_Income1 doubles both tubs. The speed and auto perks leave production amounts
		// alone and change only completion time and auto-completion.
		Perks("generators_Income1", "CopperTub_Speed1", "WoodTub_Auto");
		Assert.Equal(40, (double)S.GetProductionAmount("WoodTub"));
		Assert.Equal(240, (double)S.GetProductionAmount("CopperTub"));
		Assert.Equal(2, Tub("WoodTub").GetCompletionTime());
		Assert.Equal(2, Tub("CopperTub").GetCompletionTime());
		Assert.True(Tub("WoodTub").AutoCompletes);
		Assert.False(Tub("CopperTub").AutoCompletes);
		// A host tap starts at 1. The two tap perks give 2 plus 5% of the tubs' suds per second.
		Assert.Equal(1, (double)S.GetHostTapAmount());
		Perks("host_Tap1", "host_TapPPS1");
		Assert.Equal(2 + 0.05 * (double)S.GetGeneratorsPPS(true, false), (double)S.GetHostTapAmount(), 6);
		Perks("global_TapTime1", "host_Bonus1");
		// global_TapTime1 lengthens tap time by 5 seconds, and host_Bonus1 doubles the drag bonus.
		Assert.Equal(S.Data.TapTimeData.TimeActive + 5, S.GetTapTimeMaxTime(), 4);
		Assert.Equal(2, (double)S.GetDragBonusUseMultiplier());
	}

	[Fact]
	public void UfoShowsForEveryTubAtTheRateAndNeedsSudsThenAPurchaseBeforeRoiBoards()
	{
		Game.Boot();
		AlmostThere();
		Game.Do("wait 2");
		// Enough income alone does not bring the UFO while the gold tub is missing.
		Assert.False(S.CanPrestige);

		Own("GoldTub", 1);
		// With zero suds the price tap buys nothing, though the UFO is now available.
		S.ChangeCurrency(-S.Currency);
		Game.Do("wait 3", "tap Prestige_Price");
		Assert.True(S.CanPrestige);
		Assert.False(S.BoughtPrestige);

		// Dragging Roi onto an unbought UFO pays nothing and counts no prestige.
		Game.Do("drag Host_Button PrestigeObjectView", "wait 1");
		Assert.Equal(0, S.PrestigeCount);
		Assert.Equal(0, S.PrestigeCurrency);

		// 200 cosmic suds raise the price from 10,000 to 30,000. One suds short fails, and the
		// exact price succeeds and leaves 0.
		S.ChangePrestigeCurrency(200);
		Assert.Equal(30000, (double)S.Data.GetPrestigeCost(S.PrestigeCurrency));
		S.ChangeCurrency(29999 - (double)S.Currency);
		Game.Do("wait 0.1", "tap Prestige_Price");
		Assert.False(S.BoughtPrestige);
		S.ChangeCurrency(1);
		Game.Do("wait 0.1", "tap Prestige_Price");
		Assert.True(S.BoughtPrestige);
		Assert.Equal(0, (double)S.Currency);
	}

	[Fact]
	public void CosmicPerksOutliveTheResetThatClearsTheTubPerks()
	{
		Game.Boot();
		S.ChangePrestigeCurrency(100);
		foreach (string id in new[] { "cosmic_TubIncome", "cosmic_TubDiscount", "cosmic_PerkDiscount", "cosmic_TubSpeed", "cosmic_AutoEarlyTubs", "cosmic_TapFlat", "cosmic_Tap" })
		{
			S.PurchasedPermanentUpgrade(id);
		}
		Own("WoodTub", 10);
		Own("MarbleTub", 1);
		Perks("WoodTub_Income1");
		// The reset clears tubs and tub perks. The cosmic perks bought above stay.
		S.PrestigeReset();
		Game.Do("wait 0.1");

		Assert.Equal(0, Tub("WoodTub").Owned);
		Assert.Equal(0, S.GetUpgradeCount("WoodTub_Income1"));
		Own("WoodTub", 10);
		Own("MarbleTub", 1);
		// Ten tubs × 2 from the cosmic income perk × boost. WoodTub_Income1 no longer applies.
		Assert.Equal(10 * 2 * Boost, (double)S.GetProductionAmount("WoodTub"), 4);
		// The cosmic speed perk cuts the 2-second cycle by a quarter, to 1.5 s.
		Assert.Equal(2 * 0.75, Tub("WoodTub").GetCompletionTime(), 6);
		Assert.Equal(4, (double)S.Data.Generators[0].GetNextCost(0, S.PermanentTubPriceMultiplier));
		// Auto's 30-suds price drops to 27, which is 10% off.
		Assert.Equal(27, (double)Tub("WoodTub").GetUpgradeCost(S.FindUpgrade("WoodTub_Auto"), 0), 6);
		// Wood and copper tubs are automatic straight after the reset; the marble tub is not.
		Assert.True(Tub("WoodTub").AutoCompletes);
		Assert.Equal(1, S.GetUpgradeCount("CopperTub_Auto"));
		Assert.False(Tub("MarbleTub").AutoCompletes);
		// A flat 5 is added to the base tap of 1. That total is doubled and then boosted.
		Assert.Equal((1 + 5) * 2 * Boost, (double)S.GetHostTapAmount(), 4);
	}

	[Fact]
	public void EachRankMakesTheTubFillAQuarterFasterUpToTheLast()
	{
		Game.Boot();
		Own("WoodTub", 1);
		Assert.Equal(2, Tub("WoodTub").GetCompletionTime());
		Tub("WoodTub").AddShards(8);
		// Upgrades are recalculated after the shards are added, before the completion time is
		// read.
		S.UpdateUpgrades();
		Game.Do("wait 0.1");
		Assert.Equal(3, Tub("WoodTub").Info.GetLevel(Tub("WoodTub").Shards));
		// Eight shards reach rank 3, which is two rank-ups: 2 ÷ 1.25 ÷ 1.25 = 1.28 s.
		Assert.Equal(2 / 1.25 / 1.25, Tub("WoodTub").GetCompletionTime(), 6);
		Tub("WoodTub").AddShards(1000);
		S.UpdateUpgrades();
		Assert.Contains("_ShardsProgress: Max Level", Game.Do("wait 0.1", "tap Tub_WoodTub/_SkeletonBack", "wait 1", "screen"));
		Assert.Equal(10, Tub("WoodTub").Info.GetLevel(Tub("WoodTub").Shards));
		// Rank 10 is the last, nine rank-ups above rank 1: 2 ÷ 1.25⁹ ≈ 0.268 s.
		Assert.Equal(2 / Math.Pow(1.25, 9), Tub("WoodTub").GetCompletionTime(), 6);
	}

	private static T FindObject<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
}
