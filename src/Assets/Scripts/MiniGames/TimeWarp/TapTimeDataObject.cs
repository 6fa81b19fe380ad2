/*
 * Asset holding tap-speed sections. GetMultiplier and GetSectionIndex pick the first section whose
 * MaxTaps is at least the given taps per second, falling back to the last section. GetMeterPercent
 * divides the rate by the last section's MaxTaps and clamps to 0–1. With MaxTaps of 5, 10 and 20,
 * a rate of 7 gives index 1 and a meter of 0.35, and a rate of 25 gives the last section.
 */
using UnityEngine;

[CreateAssetMenu()]
public class TapTimeDataObject : ScriptableObject
{
    [System.Serializable]
    public struct Section
    {
        public int MaxTaps;
        public float Multiplier;
        public Color Color;
    }

    /// <summary>
    /// Sections must be in ascending MaxTaps order for the first-match search. An empty array
    /// throws IndexOutOfRangeException in all three methods.
    /// </summary>
    public Section[] Sections;
    public float TimeActive = 10.0f;
    public float PercentOfPPSPerTap = 0.1f;
    public int TapsToFill = 1000;
    public float FillPerMinute = 0.1f;

    public float GetMultiplier(float TapsPerSecond)
    {
        for (int i = 0; i < Sections.Length; ++i)
        {
            if (TapsPerSecond <= Sections[i].MaxTaps)
            {
                return Sections[i].Multiplier;
            }
        }

        return Sections[Sections.Length - 1].Multiplier;
    }

    public float GetMeterPercent(float TapsPerSecond)
    {
        float end = Sections[Sections.Length - 1].MaxTaps;

        return Mathf.Clamp(TapsPerSecond / end, 0.0f, 1.0f);
    }

    public int GetSectionIndex(float TapsPerSecond)
    {
        for (int i = 0; i < Sections.Length; ++i)
        {
            if (TapsPerSecond <= Sections[i].MaxTaps)
            {
                return i;
            }
        }

        return Sections.Length - 1;
    }
}
