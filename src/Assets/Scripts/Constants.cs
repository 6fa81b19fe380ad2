/*
 * Holds shared compile-time values (string identifiers, time spans in seconds, counts, a default
 * reward and an asset path) that other code reads as Constants.Name; the class adds no behaviour
 * of its own.
 */
using UnityEngine;

public class Constants : MonoBehaviour
{
	public const string DragBonusCooldown = "cooldown";
	public const string DragBonusIdle = "idle";
	public const string HostID = "host";
	/// <summary>
	/// A day in seconds: 24 × 3600 = 86400, so DayLength is 24 × HourLength.
	/// </summary>
	public const double DayLength = 86400;
	public const double HourLength = 3600;
	
	public const int BasicBoxResetHours = 4;
	
	public const int MaxBonusAds = 5;

	public const float PPSUpdateTime = 0.1f;
	
	public const double GuestCooldownTimerInactive = -1000;
	
	public const double DuckyBankDefaultReward = 600;
	public const double DuckyBankRewardInc = 1;
	
	public const string DuckyBankID = "DuckyBank";
	public const string TimeWarpID = "TimeWarp";
	public const string GachaID = "Gacha";

	public const string DefaultCostumeID = "costume_default";
	public const string GoldenCostumeID = "costume_tier4_SolidGoldRoi";		
	
	public const int RATINGS_PROMPT_DELTA = 2592000; //30 days, measured in seconds.
	
	public const string SFXAudioAssetBundlePath = "Audio/SFX";
}
