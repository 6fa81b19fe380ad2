/*
 * Describes one flyby type: its icon, tint choices, spawn chance and weighted loot table, with
 * helpers that pick a random tint and a random loot entry.
 */
using UnityEngine;

[CreateAssetMenu()]
public class FlybyDataObject : ScriptableObject
{
    #region Public Types

    [System.Serializable]
    public struct Loot
    {
        [Tooltip("No space, and lower case"),SerializeField]
        public string RewardID;

        [SerializeField]
        public string TargetName;

        [SerializeField]
        public float Quantity;

        [Range(0, 100), SerializeField]
        public float Chance;
    }

    #endregion

    #region Public Fields

    [SerializeField]
    public string ID;

    [SerializeField]
    public GameObject Icon;

    [SerializeField]
    public Color[] ColorVariances;

    [SerializeField,Range(0,100)]
    public float Chance;

    [SerializeField]
    public Loot[] NormalLootTable;

    #endregion

    #region Public Methods
    
    /// <summary>
    /// Picks uniformly among the tints, or returns white when the array is empty.
    /// </summary>
    public Color GetVariedColor()
    {
        if (ColorVariances.Length > 0)
        {
            return ColorVariances[Random.Range(0, ColorVariances.Length)];
        }

        return Color.white;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Weighted pick. With Chances 20, 30 and 50 the total is 100, and a roll of 35 passes the
    /// first entry (20 &lt; 35) and stops at the second (50 &gt;= 35). Weights need not sum to 100.
    /// An empty table throws when reading the last entry, and when all chances are zero the first
    /// entry wins.
    /// </summary>
    public Loot GetRandomLoot()
    {
        // Fallback used if no entry's running total reaches the roll.
        Loot ret = NormalLootTable[NormalLootTable.Length - 1];

        float cumulation = 0f;
        for (int i = 0; i < NormalLootTable.Length; i++)
        {
            cumulation += NormalLootTable[i].Chance;
        }

        float rand = Random.Range(0f, cumulation);
        float accumulated = 0f;

        for (int i = 0; i < NormalLootTable.Length; i++)
        {
            float currentPercentage = NormalLootTable[i].Chance;
            if (accumulated + currentPercentage >= rand)
            {
                ret = NormalLootTable[i];
                break;
            }
            
            accumulated += currentPercentage;
        }

        return ret;
    }

    #endregion
}
