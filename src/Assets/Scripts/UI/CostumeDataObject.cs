/*
 * Editor-created data for one costume: its cost, Spine atlas, text, icon, and unlock gates that
 * each pair a generator ID with a tub rank.
 */
using UnityEngine;

[CreateAssetMenu]
public class CostumeDataObject : ScriptableObject
{
    [System.Serializable]
    public class GeneratorGate
    {
        public string GeneratorID;
        public int TubRank;
    }

    public double Cost;
    public Spine.Unity.AtlasAsset AnimAtlas;
    public string ID = "default";
    public string Name = string.Empty;
    public string Description = string.Empty;
    public GameObject Icon;
    public bool HiddenUntilOwned;

    [Tooltip("Requirements Before Unlockable (assumes 1 gate for now)")]
    public GeneratorGate[] Gates;

    /// <summary>
    /// Unity does not serialize this property, so it holds only a value set at runtime.
    /// </summary>
    public int SortValue { get; set; }
}
