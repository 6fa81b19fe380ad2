/*
 * ScriptableObject asset, creatable from the editor's Create menu, that only stores tuning numbers
 * for speeds, spawning, revenue and taps and has no behavior of its own.
 */
using UnityEngine;

[CreateAssetMenu]
public class BlitzDataObject : ScriptableObject
{
    #region Public Fields

    /// <summary>
    /// Range limits only the inspector slider; values assigned from code are not clamped.
    /// </summary>
    [Range(0f, 100f)]
    public float AlertSpeed = 18.0f;

    [Range(0f, 100f)]
    public float WorldSpeed = 10.0f;

    [Tooltip("Resolution of the movement curve")]
    public int PathResolution = 5;

    [Range(0f, 100f), Tooltip("The area percentage of the \"ghost area\" rect, from the center")]
    public float GhostAreaNormalized = 100.0f;

    public float SpawnRateMinSeconds = 10.0f;
    public float SpawnRateMaxSeconds = 10.0f;
    public int MaxEntitiesPerScenario = 3;
    public int MaxEntitiesPerGenerator = 1;

    [Range(0f, 100f)]
    public float RevenueSyphonPerc = 20.0f;

    public float TapRevenueBonusMultiplier = 0.01f;
    public float SecondsToClick = 15.0f;
    public int InitialTapCountBracket = 10;
    public float TapBracketMultiplier = 2f;


    #endregion
}
