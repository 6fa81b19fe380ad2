/*
 * Settings asset that groups the flyby tables for regular flybys and for bubble bursts, along with
 * shared spawn, motion and burst timing values.
 */
using UnityEngine;

[CreateAssetMenu()]
public class FlybyDataList : ScriptableObject
{
    #region Enumerations

    /// <summary>
    /// Chooses the easing curve that BurstEaseType refers to; Quadratic is the default there.
    /// </summary>
    public enum EaseInterpolation
    {
        Linear,
        Quadratic
    }

    #endregion

    #region Public Fields

    public FlybyDataObject[] Tables;

    public FlyByRewardView RewardPrefab = null;

    /// <summary>
    /// Both padding sliders are limited to the range 0 to 100 in the inspector.
    /// </summary>
    [Header("Flyby Settings")]
    [Range(0, 100)]
    public float TopPadding = 0;

    [Range(0, 100)]
    public float BottomPadding = 0;

    [Header("Bubble Burst Settings")]
    public FlybyDataObject[] BurstTables;

    [Header("General Settings")]
    public int MaximumOnScreen = 3;

    public float MinSpawnTime = 5f;
    public float MaxSpawnTime = 10f;
    public float RelativeAmplitude = 1f;
    public float FrequencyMultiplier = 1;
    public float SecondsOnScreen = 5f;
    public float EndTweenDuration = 2f;
    public float PhaseOffScreenDuration = 0.5f;

    public int BurstNumberOfSpawns = 10;
    public float TotalBurstDuration = 0.25f;
    public float BurstEaseTime = 1;
    public float BurstDelta = 50;
    public EaseInterpolation BurstEaseType = EaseInterpolation.Quadratic;
    public float BubbleBurstFinalSpeed = 75;

    #endregion
}
