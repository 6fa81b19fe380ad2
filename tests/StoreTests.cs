// Tests of the store jobs: tabs and billing products, unpaid and test-paid purchases, time warps, the ducky bank and costumes.
using System.IO;
using System.Text.Json;
using JalraTra.Core.Common;
using Quadruple;
using StandIns;
using UnityEngine;
using Xunit;

public class StoreTests
{
	/// <summary>
	/// The costume that GoldenRoiButton grants once the other costumes are owned.
	/// </summary>
	private const string GoldenRoi = "costume_tier4_SolidGoldRoi";

	[Fact]
	public void StoreOpensOnItsTabsWithBillingPricesAndAnUnpaidPurchaseGrantsNothing()
	{
		string save = Game.Boot();
		string costumes = Game.Do("tap _StoreOpenButton", "wait 0.5", "tap Tab_costume/_TabOffButton", "wait 0.5", "screen");
		// Costume clones carry a #n index, so a pattern matches whichever slot holds the onesie.
		Assert.Matches(@"Tab_costume/_Container/CostumeTabView/_CostumeContainer/Costume\(Clone\)#\d/_NameText: Dinosaur Onesie", costumes);
		// Only the open tab's content appears in a screen dump.
		Assert.DoesNotContain("Tab_duck/_Container/_Content", costumes);

		string ducks = Game.Do("tap Tab_duck/_TabOffButton", "wait 0.5", "screen");
		Assert.Contains("_DucksArea/Product_DucksMedium[Product_DucksMedium]/TitleText: Bucket of Ducks", ducks);
		// Real-money products show billing prices, and the ducky bank shows a list price with a
		// sale price beside it.
		Assert.Contains("_DucksArea/Product_DucksMedium[Product_DucksMedium]/PriceText: $4.99", ducks);
		Assert.Contains("_DucksArea/Product_DuckyBank[Product_DuckyBank]/PriceText: $2.99", ducks);
		Assert.Contains("_DucksArea/Product_DuckyBank[Product_DuckyBank]/SalePriceText: $0.99", ducks);
		// Time warps and boxes are priced in ducks, drawn as a sprite in the text.
		Assert.Contains("_GachaArea/Product_TimeWarp[Product_TimeWarp]/PriceText: <sprite name=\"Ducks\">25", ducks);
		Assert.Contains("_GachaArea/Gacha_SuperBox[Gacha_SuperBox]/_CostPanel/_CostText: <sprite name=\"Ducks\"> 100", ducks);
		Assert.DoesNotContain("CostumeTabView/_CostumeContainer", ducks);

		// With no purchase allowed, each product fails. Its error popup is closed before the next
		// tap, and a tap on the bare ducks area presses nothing.
		string failed = Game.Do("tap Product_DucksSmall", "wait 0.5", "screen", "tap ErrorAnswerPopup/CenterButton", "tap Product_StarterPack", "wait 0.5",
			"tap ErrorAnswerPopup/CenterButton", "tap Product_DuckyBank", "wait 0.5", "tap ErrorAnswerPopup/CenterButton", "tap _DucksArea", "wait 1", "quit");
		Assert.Contains("ErrorAnswerPopup/_PopupView/_TitleText: Purchase failed", failed);
		// The starter pack and the ducky bank are bought under their sale product IDs.
		Assert.Contains("[Billing] Purchase of [com.jalratra.priderix.starterpack_sale] not paid", failed);
		Assert.Contains("[Billing] Purchase of [com.jalratra.priderix.duckybank_appstoresale] not paid", failed);
		Assert.Contains("tapped _DucksArea: nothing to press there", failed);
		// Game.Do has no call command, so a receipt cannot be verified by hand from a test script.
		Assert.Contains("unknown command: call", Game.Do("call PurchasingManager AttemptReceiptVerification com.jalratra.priderix.ducks_1200 T1 {} sig"));
		Assert.False(PrideRixSave.Instance.HasMadePurchase);
		Assert.False(Game.Scenario.HasPurchasedBundle("StarterPack"));
		Assert.Equal(0, Game.Scenario.GetInventoryAmount("GachaSuperBox"));
		// Ducks stay at the starting 150, both in memory and in the scenario file the quit wrote.
		Assert.Equal(150, Game.Scenario.PremiumCurrency);
		Assert.Equal(150, SavedScenario(save).GetProperty("PremiumCurrency").GetDouble());
	}

	// Only a test's own AllowNextPurchase lets one purchase through: each reward type lands, the first purchase starts the upsell sale,
	// a bundle is consumed, the ducky bank pays what it holds and empties to its minimum; the next purchase is unpaid again.
	[Fact]
	public void PaidPurchasesGrantTheirRewards()
	{
		Game.Boot();
		ScenarioInstance s = Game.Scenario;
		Game.Do("tap _StoreOpenButton", "wait 0.5");

		BuyPaid("DucksSmall");
		// DucksSmall adds 100 ducks, taking 150 to 250. The first purchase also starts the upsell
		// sale, at most a few seconds ago.
		Assert.Equal(250, s.PremiumCurrency);
		Assert.True(PrideRixSave.Instance.HasMadePurchase);
		Assert.InRange(s.GetTimeSinceBundleSaleStartTime("UpsellPack"), 0, 5);

		BuyPaid("StarterPack");
		// The starter pack adds 300 ducks (250 to 550), one super box and two time warps, and it
		// leaves the store.
		Assert.Equal(550, s.PremiumCurrency);
		Assert.Equal(1, s.GetInventoryAmount("GachaSuperBox"));
		Assert.Equal(2, s.GetInventoryAmount("TimeWarp"));
		Assert.True(s.HasPurchasedBundle("StarterPack"));
		Assert.DoesNotContain("Product_StarterPack[", Game.Do("screen"));

		BuyPaid("DinoPack");
		Assert.True(s.CheckCostumeOwned("costume_tier3_DinosaurOnesie"));
		// The dino pack also adds 100 ducks, taking 550 to 650.
		Assert.Equal(650, s.PremiumCurrency);

		s.AddToDuckyBank(50);
		// The bank pays 650 after the added 50, so it held 600. Ducks go from 650 to 1300 and the
		// bank drops to its minimum.
		string bank = BuyPaid("DuckyBank");
		Assert.Contains("You got 650 ducks from your Ducky Bank.", bank);
		Assert.Equal(1300, s.PremiumCurrency);
		Assert.Equal(s.MinimumDuckyBank, s.DuckyBankReward);

		// After the reward popup is closed, a second DucksSmall has no allowance left and is not
		// paid.
		Assert.Contains("not paid", Game.Do("tap BasicAnswerPopup/CenterButton", "tap Product_DucksSmall", "wait 0.5"));
		Assert.Equal(1300, s.PremiumCurrency);
	}

	[Fact]
	public void TimeWarpBoughtWithDucksPaysEightHoursOfIncome()
	{
		Game.Boot();
		ScenarioInstance s = Game.Scenario;
		// Eight hours of income is suds per second times 3600 × 8 = 28800 seconds, added to the
		// current suds.
		Quad expected = s.Currency + s.GetGeneratorsPPS(true, true) * 3600d * 8d;
		Game.Do("tap _StoreOpenButton", "wait 0.5", "tap Product_TimeWarp", "wait 3");
		// The warp costs 25 ducks, taking 150 to 125, and no warp is left in stock.
		Assert.Equal(125, s.PremiumCurrency);
		Assert.Equal(0, s.GetInventoryAmount("TimeWarp"));
		Assert.Equal(expected, s.Currency);
	}

	// A time warp in the inventory is used before ducks are spent; with too few ducks and none owned nothing is paid.
	[Fact]
	public void TimeWarpUsesTheInventoryFirstAndNeedsItsPriceInDucks()
	{
		Game.Boot();
		ScenarioInstance s = Game.Scenario;
		Quad warp = s.GetGeneratorsPPS(true, true) * 3600d * 8d;
		Quad suds = s.Currency;
		s.ChangeInventory("TimeWarp", 1);
		Game.Do("tap _StoreOpenButton", "wait 0.5", "tap Product_TimeWarp", "wait 3");
		// The owned warp is used, so ducks stay at 150.
		Assert.Equal(150, s.PremiumCurrency);
		Assert.Equal(0, s.GetInventoryAmount("TimeWarp"));
		Assert.Equal(suds + warp, s.Currency);

		// 150 − 126 leaves 24 ducks, one short of the 25 price, so nothing is spent and suds stay
		// put.
		s.ChangePremiumCurrency(-126);
		string shown = Game.Do("tap Product_TimeWarp", "wait 3", "screen");
		Assert.Contains("BasicAnswerPopup/_PopupView/_DescriptionText: You need 1 more ducks.", shown);
		Assert.Equal(24, s.PremiumCurrency);
		Assert.Equal(suds + warp, s.Currency);
	}

	// Each tub level bought adds to the bank's pool, paid in on the next frame with its notice; passing a multiple of 500 opens the reminder, whose Go opens the store.
	[Fact]
	public void TubLevelsFillTheDuckyBankAndEveryFiveHundredShowsItsReminder()
	{
		Game.Boot();
		ScenarioInstance s = Game.Scenario;
		// A million suds so that a tub level can be bought.
		s.ChangeCurrency(1000000d);
		Assert.Contains("DuckyBankNotification/_DisplayText: <sprite name=\"Ducks\">601", Game.Do("tap LevelView_WoodTub", "wait 0.5", "screen"));
		// From the 600 a fresh bank holds, one level adds 1 duck to make 601, which passes no
		// multiple of 500.
		Assert.Equal(601, s.DuckyBankReward);
		Assert.DoesNotContain("_ReminderPopup/_PopupView", Game.Do("screen"));

		// 398 more makes 999, so the next level reaches 1000, a multiple of 500, and opens the
		// reminder.
		s.AddToDuckyBank(398);
		string reminder = Game.Do("tap LevelView_WoodTub", "wait 0.5", "screen");
		Assert.Equal(1000, s.DuckyBankReward);
		Assert.Contains("DuckyBankNotification/_ReminderPopup/_PopupView/_MessageText: Your Ducky Bank holds 1000 ducks.", reminder);
		// Go on the reminder opens the store popup.
		Assert.Contains("StoreScreenPopup/_PopupView", Game.Do("tap GoButton", "wait 0.5", "screen"));
	}

	[Fact]
	public void CostumesAreBoughtWithDucksEquippedAndOwningThemAllUnlocksTheGoldenRoi()
	{
		string save = Game.Boot();
		ScenarioInstance s = Game.Scenario;
		// 1000 suds buy the wood and copper tubs, and three Wood Tub shards are added for the tub
		// rank the shower cap asks for.
		s.ChangeCurrency(1000d);
		Game.Do("tap LevelView_WoodTub", "wait 0.5", "tap LevelView_CopperTub", "wait 0.5");
		s.GetGeneratorData("WoodTub").AddShards(3);
		int swaps = 0;
		// Counts the outfit changes on Roi's outfit switcher.
		Object.FindObjectOfType<RoiOutfitSwitcher>().OnChangedOutfit += () => swaps++;

		Game.Do("tap _StoreOpenButton", "wait 0.5", "tap Tab_costume/_TabOffButton", "wait 0.5", "tap Costume_costume_tier3_DinosaurOnesie");
		Assert.True(s.CheckCostumeEquipped("costume_tier3_DinosaurOnesie"));
		Assert.False(s.CheckCostumeOwned(GoldenRoi));
		Game.Do("tap Costume_costume_tier2_Snorkel", "tap Costume_costume_tier1_ShowerCap", "tap GoldenRoiButton", "tap _StoreCloseButton", "wait 0.5", "quit");
		// The three costumes cost 120 ducks together, taking 150 to 30. The onesie alone is 60,
		// since in the gated case 50 ducks fall 10 short.
		Assert.Equal(30, s.PremiumCurrency);
		Assert.True(s.CheckCostumeOwned(GoldenRoi));
		Assert.True(s.CheckCostumeEquipped(GoldenRoi));
		// Only two outfit changes happen over the four costume taps.
		Assert.Equal(2, swaps);
		// The equipped costume is saved under Costumes.EquippedCostume in the scenario file.
		Assert.Equal(GoldenRoi, SavedScenario(save).GetProperty("Costumes").GetProperty("EquippedCostume").GetString());
	}

	// A costume gated by a tub's rank cannot be pressed; one the ducks cannot pay shows its popup; neither is owned nor paid.
	[Fact]
	public void GatedAndUnaffordableCostumesStayUnowned()
	{
		Game.Boot();
		ScenarioInstance s = Game.Scenario;
		// 150 − 100 leaves 50 ducks, 10 short of the onesie.
		s.ChangePremiumCurrency(-100);
		string shown = Game.Do("tap _StoreOpenButton", "wait 0.5", "tap Tab_costume/_TabOffButton", "wait 0.5", "tap Costume_costume_tier1_ShowerCap", "wait 0.5", "screen",
			"tap Costume_costume_tier3_DinosaurOnesie", "wait 0.5", "screen");
		Assert.Matches(@"Costume\(Clone\)#\d/_RequiredText: Tub rank required", shown);
		Assert.Contains("BasicAnswerPopup/_PopupView/_DescriptionText: You need 10 more ducks for this costume.", shown);
		Assert.False(s.CheckCostumeOwned("costume_tier1_ShowerCap"));
		Assert.False(s.CheckCostumeOwned("costume_tier3_DinosaurOnesie"));
		Assert.True(s.CheckCostumeEquipped("costume_default"));
		Assert.Equal(50, s.PremiumCurrency);
	}

	/// <summary>
	/// Allows exactly one paid purchase, taps the product and returns the screen dump so any reward
	/// popup can be read.
	/// </summary>
	private static string BuyPaid(string product)
	{
		PurchasingStandIn.AllowNextPurchase();
		return Game.Do("tap Product_" + product, "wait 0.5", "screen");
	}

	/// <summary>
	/// Parses StandardScenario.json from the save folder as the last quit wrote it.
	/// </summary>
	private static JsonElement SavedScenario(string save)
	{
		return JsonDocument.Parse(File.ReadAllText(Path.Combine(save, "StandardScenario.json"))).RootElement;
	}
}
