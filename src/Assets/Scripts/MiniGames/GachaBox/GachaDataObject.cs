/*
 * Defines a gacha box and draws its rewards. GetGachaRewards goes through UsedLootTables and looks
 * up each referenced box in the current scenario's data. It then asks that box's
 * GetRandomRewardsFromTable for Slots weighted draws and appends them in table order. Each draw
 * weights rewards by Chance. Shard rewards for generators the player does not own are rerolled,
 * unless prestige has been bought or TargetMustBeOwned is off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class GachaDataObject : ScriptableObject
{
    public enum RewardType
    {
        None = -1,
        Currency = 0,
        Shard = 1,
        TimeWarp = 2,
        Ducks = 3
    }

    [Serializable]
    public class GachaReward
    {
        public RewardType Type;
        public int Quantity;
        /// <summary>
        /// A relative weight: each draw compares it to the sum of all Chance values, so the values
        /// need not add up to 1.
        /// </summary>
        public float Chance;
        public string Target;
    }

    [Serializable]
    public class GachaPreview
    {
        public RewardType Type;
        public bool Guaranteed;
        public float MinRewarded;
        public float MaxRewarded;
    }

    [Serializable]
    public struct GachaRewardLootTable
    {
        [SerializeField]
        public int Slots;
        [SerializeField]
        public string boxID;
    }

    public struct GachaRewardResult
    {
        public RewardType Type;
        public int Quantity;
        public string Target;
    }

    public string ID;
    public string Name = string.Empty;
    public int Price;
    public bool CanBeFree;

    public bool TargetMustBeOwned = true;

    public int FreeTimeInHours = 4;

    [SerializeField]
    public GachaRewardLootTable[] UsedLootTables;

    public GameObject IconPrefab;

    public GachaReward[] Rewards;

    public GachaPreview[] Previews;

    public List<GachaRewardResult> GetGachaRewards()
    {
        List<GachaRewardResult> rewards = new List<GachaRewardResult>();

        for (int j = 0; j < this.UsedLootTables.Length; j++)
        {
            int amount = this.UsedLootTables[j].Slots;
            GachaDataObject data = JalraTra.Core.Common.Singleton<PrideRixSave>.Instance.CurrentScenario.Data.GetGachaData(this.UsedLootTables[j].boxID);
            // Tables naming an unknown box are skipped and add no slots.
            if (data != null)
            {
                GachaRewardResult[] results = data.GetRandomRewardsFromTable(amount);

                foreach (var t in results)
                {
                    rewards.Add(t);
                }
            }
        }

        return rewards;
    }

    public GachaRewardResult[] GetRandomRewardsFromTable(int amount)
    {
        // If Rewards is empty, no reward is matched and every slot keeps its default: Currency
        // type, quantity 0, null target.
        GachaRewardResult[] results = new GachaRewardResult[amount];

        bool buyPrestige = JalraTra.Core.Common.Singleton<PrideRixSave>.Instance.CurrentScenario.BoughtPrestige;

        float totalChance = 0;

        int i = 0;

        for (i = 0; i < this.Rewards.Length; i++)
        {
            totalChance += this.Rewards[i].Chance;
        }

        int rerolls = 0;

        for (i = 0; i < amount; i++)
        {
            // Cumulative pick: with Chances 1 and 3 the total is 4. A roll of 2.5 fails 0+1 ≥ 2.5,
            // then passes 1+3 ≥ 2.5 and gives the second reward.
            float chance = UnityEngine.Random.Range(0f, totalChance);

            float runningChance = 0f;

            for (int j = 0; j < this.Rewards.Length; j++)
            {
                if (runningChance + this.Rewards[j].Chance >= chance)
                {
                    results[i].Quantity = this.Rewards[j].Quantity;
                    results[i].Target = this.Rewards[j].Target;
                    results[i].Type = this.Rewards[j].Type;

                    if (results[i].Type == RewardType.Shard)
                    {

                        if (TargetMustBeOwned && buyPrestige == false)
                        {
                            var gen = JalraTra.Core.Common.Singleton<PrideRixSave>.Instance.CurrentScenario.GetGeneratorData(results[i].Target);
                            // Compares against the player's owned count for the shard's target
                            // generator.
                            if (gen.Owned <= 0)
                            {
                                rerolls++;

                                // Stepping i back redraws this slot. The counter is shared by all
                                // slots of the call, so after 29 rerolls any further unowned
                                // shards are kept.
                                if (rerolls < 30)
                                {
                                    i--;
                                }
                            }
                        }
                    }

                    break;
                }

                runningChance += this.Rewards[j].Chance;
            }
        }

        return results;
    }
}
