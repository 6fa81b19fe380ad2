/*
 * Holds one generator's tuning data and turns it into prices, income and shard levels. Purchase
 * prices grow geometrically by CostCoefficient per owned unit. GetNextCost prices one unit, and
 * GetBulkCost sums a run of units with the closed-form series. GetMaxBuyAmount inverts that sum to
 * find how many units a budget covers, and GetMaxCost then prices that many. Shard levels come
 * from the ascending Quantity thresholds in ShardMultipliers, and the per-level icon, costume and
 * multiplier lookups all index that same array by level minus one.
 */
using UnityEngine;

[CreateAssetMenu]
public class GeneratorDataObject : ScriptableObject
{
	[System.Serializable]
	public struct ShardsMultiplier
	{
		public int Quantity;
		public double Multiplier;
		public GameObject Icon;

        /// <summary>
        /// A property rather than a field, so Unity does not serialize it; it holds only what
        /// SetCostumeForLevel assigns at runtime.
        /// </summary>
        public CostumeDataObject UnlockCostume { get; set; }
	}

	public string ID;
	public string DisplayName;
    public GameObject IconPrefab;
    public string[] Upgrades;
    public ShardsMultiplier[] ShardMultipliers;

    public double BaseIncome = 1.67f;

	public double StartingCost = 3.7f;
	public double CostCoefficient = 1.07f;

    public double BaseCompletionTime = 5;
    public double BaseHostTime = 30;

    public int PurchasesPerDuckyBankIncrease = 1;

    public Color StartColor = Color.white;

    public Quadruple.Quad GetNextCost(int numOwned, double startingCostMultiplier)
	{
		// Example: StartingCost 3.7, multiplier 1 and 10 owned give 3.7 × 1.07^10 ≈ 7.28,
		// truncated to 7.
		return Quadruple.Quad.Truncate((StartingCost * startingCostMultiplier) * Quadruple.Quad.Pow(CostCoefficient, numOwned));
	}

    public Quadruple.Quad GetBulkCost(int numOwned, int numberToBuy, double startingCostMultiplier)
    {
        double t = CostCoefficient - 1;
        Quadruple.Quad ratio = CostCoefficient;

        // These are the geometric sums up to numOwned units and up to numOwned+numberToBuy units,
        // so their difference prices units numOwned through numOwned+numberToBuy-1. Example: 0
        // owned, buy 2, coefficient 1.07 gives (1.1449-1)/0.07 = 2.07, times 3.7 is 7.659,
        // truncated to 7. CostCoefficient must not be 1, as t is the divisor.
        Quadruple.Quad initialAmount = (Quadruple.Quad.Pow(ratio, numOwned) - 1) / t;
        Quadruple.Quad endAmount = (Quadruple.Quad.Pow(ratio, numOwned + numberToBuy) - 1) / t;

        return Quadruple.Quad.Truncate((StartingCost * startingCostMultiplier) * (endAmount - initialAmount));
    }

    public int GetMaxBuyAmount(int numOwned, Quadruple.Quad money, double startingCostMultiplier)
    {
        Quadruple.Quad owned = Quadruple.Quad.Pow(CostCoefficient, numOwned);
        // Solves the bulk-cost formula for the total exponent: the largest k with
        // coefficient^(numOwned+k) not above this amount is affordable. Example: money 7.659 and 0
        // owned give 0.07×7.659/3.7+1 = 1.1449, whose log ratio to 1.07 is 2.
        Quadruple.Quad amount = (CostCoefficient - 1) * money / (StartingCost * startingCostMultiplier) + owned;

        double amountLog = Quadruple.Quad.Log(amount);
        double log = System.Math.Log(CostCoefficient);

        int result = (int)System.Math.Floor(amountLog / log) - numOwned;

        // Because GetBulkCost truncates, one more unit may still fit after the log estimate, and
        // this check adds it.
        if (GetBulkCost(numOwned, result + 1, startingCostMultiplier) <= money)
        {
            result += 1;
        }
        return result;
    }

	public Quadruple.Quad GetMaxCost(int numOwned, Quadruple.Quad money, double startingCostMultiplier)
	{
		int numBought = GetMaxBuyAmount(numOwned, money, startingCostMultiplier);
        return GetBulkCost(numOwned, numBought, startingCostMultiplier);
	}

	public Quadruple.Quad GetProductionAmount(int numOwned)
	{
		// Uses only BaseIncome and the owned count, floored: 1.67 × 3 = 5.01 gives 5.
		return System.Math.Floor(BaseIncome * numOwned);
	}

	public double GetCompletionTime()
	{
		return BaseCompletionTime;
	}

    public int GetLevel(int shardCount)
    {
        // The level is one plus the number of thresholds reached. Example: Quantities 10 and 25
        // give level 1 for 0–9 shards, 2 for 10–24 and 3 from 25 on.
        for (int i = 0; i < ShardMultipliers.Length; i++)
        {
            if (shardCount < ShardMultipliers[i].Quantity)
                return i + 1;
        }
        return ShardMultipliers.Length + 1;
    }

    public double GetMultiplierForLevel(int level)
    {
        double mult = 1.0f;
        // Each level passed divides by that level's Multiplier, so multipliers below 1 raise the
        // result: 0.5 and 0.25 give 8 at level 3. level must not exceed ShardMultipliers.Length +
        // 1.
        for (int i = 0; i < level - 1; i++)
        {
            mult /= ShardMultipliers[i].Multiplier;
        }
        return mult;
    }

	public int GetMaxShardsForNextLevel(int level)
	{
        // -1 means the top level has no next threshold; levels below 1 get 0.
        if (level - 1 >= ShardMultipliers.Length)
        {
            return -1;
        }
        if (level < 1)
        {
            return 0;
        }
        return ShardMultipliers[level-1].Quantity;
	}

    public GameObject GetIconForNextLevel(int level)
    {
        if (level - 1 >= ShardMultipliers.Length || level < 1)
        {
            return null;
        }

        return ShardMultipliers[level-1].Icon;
    }

    public void SetCostumeForLevel(int level, CostumeDataObject costume)
    {
        if (level - 1 >= ShardMultipliers.Length || level < 1)
        {
            return;
        }

        // Indexing the array writes into the stored struct element itself, not into a copy.
        ShardMultipliers[level - 1].UnlockCostume = costume;
    }

    public CostumeDataObject GetCostumeForLevel(int level)
    {
        if (level - 1 >= ShardMultipliers.Length || level < 1)
        {
            return null;
        }

        return ShardMultipliers[level - 1].UnlockCostume;
    }

}
