/*
 * Plays the reveal of one gacha card and applies its reward to the save. SetReward stores the
 * reward and the face animation name. The ShowReward coroutine then builds the card through
 * LoadReward, plays the Spine face animation and waits for its Complete event. After that it shows
 * the UI and, for shards, runs GiveShards to fill the meter, with a rank-up sequence when the
 * level changes. The shard paths treat the generator's current Shards as already including this
 * reward, so the meter starts at Shards minus Quantity. AwardReward is a separate call that
 * changes the saved scenario.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using JalraTra.Core.Common;
using Spine.Unity;
using Quadruple;
using DG.Tweening;

public class YouGachaCardView : MonoBehaviour {

	/// <summary>
	/// Signature for OnGeneratorRankUp, passing the generator that gained a level.
	/// </summary>
	public delegate void BasicDelegate(GeneratorInstance generator);

	public GachaDataObject.GachaRewardResult Reward{
		get{
			return this._Reward;
		}
	}
	/// <summary>
	/// Raised at the end of GiveShards after a rank-up, once the second meter fill and
	/// UpdateUpgrades have run.
	/// </summary>
	public event BasicDelegate OnGeneratorRankUp;

	[SerializeField]
	private SkeletonGraphic _Face;
	[SerializeField]
	private GameObject _UIContainer;
	[SerializeField]
	private Button _SubmitButton;
	[SerializeField]
	private TextMeshProUGUI _RewardCounterText;
	[SerializeField]
	private TextMeshProUGUI _TubText;
	[SerializeField]
	private TextMeshProUGUI _RewardText;
	[SerializeField]
	private ShardMeterView _ShardMeterView;
	[SerializeField]
	private GameObject _ShardBG;

	[Header("Icon Containers")]
	[SerializeField]
	private GameObject _TargetIcon;
	[SerializeField]
	private GameObject _CurrentIcon;
	[SerializeField]
	private GameObject _UpgradeIcon;
	[SerializeField]
	[Range(1f, 2f)]
	private float _UpgradeIconSize = 1f;
	[Header("Prefabs/Resources")]
	[SerializeField]
	private GameObject _SudsIconPrefab;
	[SerializeField]
	private GameObject _TimewarpIconPrefab;
	[SerializeField]
	private GameObject _DucksIconPrefab;
	[SerializeField]
	private GameObject _DefaultIconPrefab;
	[Header("Tub Upgrade")]
	[SerializeField]
	private GameObject _UpgradeArea;
	[SerializeField]
	private Transform _UpgradeContainer;
	[SerializeField]
	private SkeletonGraphic _UpgradeSwirl;

	[Header("Costumes")]
	[SerializeField]
	protected Transform _CostumeContainer;
	[SerializeField]
	protected GameObject _CostumeObject;
	[SerializeField]
	private TextMeshProUGUI _CurrentGeneratorLevel;
	[SerializeField]
	private TextMeshProUGUI _NextGeneratorLevel;
	[SerializeField]
	private GameObject _NextGeneratorLevelWidget;

	private GachaDataObject.GachaRewardResult _Reward;

	/// <summary>
	/// True while the shard coroutine runs; GiveShards clears it at its end, including on the
	/// max-level early exit.
	/// </summary>
	private bool _GivingShards = false;
	private bool _LastReward = false;
	/// <summary>
	/// Polled by ShowReward and set by ExpressionFinished when the face animation completes.
	/// </summary>
	private bool _AnimationDone = false;
	private Vector3 _UpgradeIconDefaultScale = Vector2.zero;
	private string _AnimationName = string.Empty;

	// Use this for initialization
	void Start () {
		// Every meter fill callback updates _UpgradeIconSize through HandleMeterFill.
		this._ShardMeterView.OnFill += HandleMeterFill;
	}

	public void SetReward(GachaDataObject.GachaRewardResult reward, int count, int maxCount, string animationName){
		this._Reward = reward;
		// A count of 1 marks this card as the last reward.
		this._LastReward = count == 1;
		this._AnimationName = animationName;

		this.ResetUIElements ();
		// The card UI stays hidden until ShowReward sees the face animation finish.
		this._UIContainer.SetActive (false);
	}

	/// <summary>
	/// Clears icons and hides all elements, then turns on and fills in only the parts used by the
	/// current reward type.
	/// </summary>
	public void LoadReward(){
		this.ResetUIElements ();
		this._UIContainer.SetActive (false);

		switch(this._Reward.Type){
		case GachaDataObject.RewardType.Shard:
			this._CurrentIcon.gameObject.SetActive (true);
			this._TargetIcon.gameObject.SetActive (true);
			this._UpgradeIcon.gameObject.SetActive (true);
			this._ShardMeterView.gameObject.SetActive (true);
			this._RewardText.gameObject.SetActive (true);
			this._RewardCounterText.gameObject.SetActive (true);
			this._TubText.gameObject.SetActive (true);
			this._ShardBG.SetActive (true);
			
			GeneratorInstance generator = Singleton<PrideRixSave>.Instance.CurrentScenario.GetGeneratorData(this._Reward.Target);
			GeneratorDataObject upgrade = generator == null ? null : generator.Info;
			// Shards already include this reward, so with 12 shards and a reward of 5 the icons
			// are built for the level held at 7 shards.
			int newShardAmount = generator.Shards;
			int oldShardAmount = newShardAmount - Reward.Quantity;
			if(this._ShardMeterView != null){
				this._ShardMeterView.SetData(generator);
				this._ShardMeterView.RefreshView();
			}
			
			if(this._TubText != null){
				this._TubText.text = Singleton<StringLocalization>.Instance.GetString( generator.Info.DisplayName);
			}
			
			// Icons reflect the level before the reward, so GiveShards can animate the change to
			// the new level.
			this.SpawnShardMeterIcons(upgrade.GetLevel(oldShardAmount), upgrade);
			
			this._RewardText.SetText("x" + Reward.Quantity);
			break;
		case GachaDataObject.RewardType.Currency:
			this._RewardText.gameObject.SetActive (true);
			this._CostumeObject.SetActive (false);

			// The suds amount is the value from GetGeneratorsPPS(false, true) times Quantity, the
			// same product AwardReward adds to the currency.
			Quad newQSudCount = Singleton<PrideRixSave>.Instance.CurrentScenario.GetGeneratorsPPS (false, true);
			string scoreScale = string.Empty;
			string scoreLabel = string.Empty;
			string formattedSudCount = FormattingHelpers.SudCountToString (newQSudCount * Reward.Quantity, out scoreScale, out scoreLabel);

			this._RewardText.SetText ("<sprite name=\"Suds\"> " + formattedSudCount + " " + scoreLabel);
			this._TargetIcon.gameObject.SetActive (true);
			// Comparing a Unity object to false is true when the field is unassigned or destroyed,
			// so the default icon is used in that case.
			GameObject uiObj = GameObject.Instantiate(this._SudsIconPrefab == false ? this._DefaultIconPrefab : this._SudsIconPrefab, this._TargetIcon.transform, false);
			uiObj.transform.localScale = Vector3.one;
			uiObj.transform.localPosition = Vector3.zero;
			uiObj.transform.localRotation = Quaternion.identity;
			break;
		case GachaDataObject.RewardType.TimeWarp :
			this._RewardText.gameObject.SetActive (true);
			this._CostumeObject.SetActive (false);
			this._RewardText.SetText("x" + Reward.Quantity);
			this._TargetIcon.gameObject.SetActive (true);
			GameObject uiObj2 = GameObject.Instantiate(this._TimewarpIconPrefab == false ? this._DefaultIconPrefab : this._TimewarpIconPrefab, this._TargetIcon.transform, false);
			uiObj2.transform.localScale = Vector3.one;
			uiObj2.transform.localPosition = Vector3.zero;
			uiObj2.transform.localRotation = Quaternion.identity;
			break;
		case GachaDataObject.RewardType.Ducks:
			this._RewardText.gameObject.SetActive (true);
			this._CostumeObject.SetActive (false);
			this._RewardText.SetText("x" + Reward.Quantity);
			this._TargetIcon.gameObject.SetActive (true);
			GameObject uiObj3 = GameObject.Instantiate(this._DucksIconPrefab == false ? this._DefaultIconPrefab : this._DucksIconPrefab, this._TargetIcon.transform, false);
			uiObj3.transform.localScale = Vector3.one;
			uiObj3.transform.localPosition = Vector3.zero;
			uiObj3.transform.localRotation = Quaternion.identity;
			break;
		}
	}

	/// <summary>
	/// Coroutine the caller yields on; it finishes only after the face animation ends and any shard
	/// fill or short delay is done.
	/// </summary>
	public IEnumerator ShowReward(){	
		this.LoadReward ();

		this._AnimationDone = false;
		Spine.AnimationState.TrackEntryDelegate del = ExpressionFinished;
		// Initialize(false) and Update(0f) make the first frame of the one-shot animation on track
		// 0 appear at once. Removing the handler before adding it keeps a single subscription if
		// this runs again.
		this._Face.Initialize (false);
		this._Face.AnimationState.SetAnimation (0, this._AnimationName, false);
		this._Face.Update(0f);
		this._Face.AnimationState.Complete -= del;
		this._Face.AnimationState.Complete += del;

		yield return new WaitForSeconds (0.2f);

		Singleton<SFXController>.Instance.PlayOneShot ("Store", "GachaCard");
		// Waits one frame at a time until ExpressionFinished sets the flag.
		while (this._AnimationDone == false) {
			yield return null;
		}
		
		this._Face.gameObject.SetActive (false);
		this._UIContainer.SetActive (true);

		switch(this._Reward.Type){
		case GachaDataObject.RewardType.Shard:
			this._GivingShards = true;
			GeneratorInstance generator = Singleton<PrideRixSave>.Instance.CurrentScenario.GetGeneratorData(this._Reward.Target);
			GeneratorDataObject upgrade = generator == null ? null : generator.Info;

			Debug.Log("Got " + this._Reward.Quantity +" Shards for " + this._Reward.Target);
			int newShardAmount = generator.Shards;
			// Same derivation as in LoadReward: the fill runs from the count before the reward up
			// to the current count.
			int oldShardAmount = newShardAmount - Reward.Quantity;
			yield return GiveShards(generator, oldShardAmount, newShardAmount);
			break;
		case GachaDataObject.RewardType.Currency :
		case GachaDataObject.RewardType.TimeWarp :
		case GachaDataObject.RewardType.Ducks :
			yield return new WaitForSeconds (0.3f);
			break;
		}
	}

	/// <summary>
	/// Unsubscribes itself so later Complete events from the same skeleton do not set the flag
	/// again.
	/// </summary>
	private void ExpressionFinished(Spine.TrackEntry entry){
		this._Face.AnimationState.Complete -= ExpressionFinished;
		this._AnimationDone = true;
	}
	
	/// <summary>
	/// Applies the reward to the current scenario's save. For a shard reward whose generator is not
	/// found, it only logs a warning and adds nothing.
	/// </summary>
	public void AwardReward(){
		switch (this._Reward.Type) {
		case GachaDataObject.RewardType.Currency:
			Quad newQSudCount = Singleton<PrideRixSave>.Instance.CurrentScenario.GetGeneratorsPPS (false, true);
			Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeCurrency(newQSudCount * Reward.Quantity);
			break;
		case GachaDataObject.RewardType.Ducks :
			Singleton<PrideRixSave>.Instance.CurrentScenario.ChangePremiumCurrency (Reward.Quantity);
			break;
		case GachaDataObject.RewardType.Shard :
			GeneratorInstance generator = Singleton<PrideRixSave>.Instance.CurrentScenario.GetGeneratorData(this._Reward.Target);
			if(generator != null){
				generator.AddShards (Reward.Quantity);
			}else{
				Debug.LogWarning("YouGachaScreenPopup: Generator Error: Could not find '" + this._Reward.Target + "Generator'");
			}
			break;
		case GachaDataObject.RewardType.TimeWarp :
			// Time warps are stored as an inventory entry under the key "TimeWarp".
			Singleton<PrideRixSave>.Instance.CurrentScenario.ChangeInventory("TimeWarp", Reward.Quantity);
			break;
		}
	}
	
	public void HandleMeterFill(GeneratorInstance instance, float perc){
		this._UpgradeIconSize = perc + 1f;
	}
	
	public void RefreshView(){
		
	}
	
	/// <summary>
	/// Hides the card's elements and destroys the children of the three icon containers. Unity's
	/// Destroy takes effect at the end of the frame, so destroying children while iterating the
	/// transform does not disturb the loop.
	/// </summary>
	private void ResetUIElements(){
		this._SubmitButton.gameObject.SetActive (false);
		this._TargetIcon.gameObject.SetActive (false);
		this._CurrentIcon.gameObject.SetActive (false);
		this._ShardMeterView.gameObject.SetActive (false);
		this._UpgradeIcon.gameObject.SetActive (false);
		this._RewardText.gameObject.SetActive (false);
		this._RewardCounterText.transform.parent.gameObject.SetActive (false);
		this._TubText.gameObject.SetActive (false);
		
		foreach(Transform t in this._UpgradeIcon.transform){
			GameObject.Destroy(t.gameObject);
		}
		foreach(Transform t in this._TargetIcon.transform){
			GameObject.Destroy(t.gameObject);
		}
		foreach(Transform t in this._CurrentIcon.transform){
			GameObject.Destroy(t.gameObject);
		}
	}

	/// <summary>
	/// Rebuilds the rank widgets for a level. It empties four containers, then places the icon for
	/// this level in both the current and target slots and the next level's icon in the upgrade
	/// slot. It also sets the level labels and shows the costume unlocked at level + 1, if there is
	/// one.
	/// </summary>
	private void SpawnShardMeterIcons(int level, GeneratorDataObject upgrade){
		for(int i = this._CurrentIcon.transform.childCount - 1; i >= 0; --i) {
			GameObject.Destroy(this._CurrentIcon.transform.GetChild(i).gameObject);
		}
		for(int i = this._UpgradeIcon.transform.childCount - 1; i >= 0; --i) {
			GameObject.Destroy(this._UpgradeIcon.transform.GetChild(i).gameObject);
		}

		for(int i = this._CostumeContainer.transform.childCount - 1; i >= 0; --i) {
			GameObject.Destroy(this._CostumeContainer.transform.GetChild(i).gameObject);
		}

		for(int i = this._TargetIcon.transform.childCount - 1; i >= 0; --i) {
			GameObject.Destroy(this._TargetIcon.transform.GetChild(i).gameObject);
		}

		GameObject nextIcon = upgrade != null ? upgrade.GetIconForNextLevel (level) : this._DefaultIconPrefab;
		GameObject currentIcon = null;
		// For level 1 or below the base prefab is used; otherwise the icon reached on entering
		// this level, so level 3 uses GetIconForNextLevel(2).
		if(level > 1){
			currentIcon = upgrade.GetIconForNextLevel (level - 1);
		}else{
			currentIcon = upgrade.IconPrefab;
		}

		if(currentIcon != null){
			this._CurrentIcon.SetActive (true);
			GameObject currentIconInstantiated = GameObject.Instantiate (currentIcon, Vector3.zero, Quaternion.identity, this._CurrentIcon.transform);
			currentIconInstantiated.transform.localPosition = Vector3.zero;

			GameObject targetIcon = GameObject.Instantiate(currentIcon, this._TargetIcon.transform, false);
			targetIcon.transform.localScale = Vector3.one;
			targetIcon.transform.localPosition = Vector3.zero;
			targetIcon.transform.localRotation = Quaternion.identity;
		}
		
		this._UpgradeIcon.SetActive (true);
		// With no icon for the next level, the next-level widget is hidden.
		if( nextIcon != null ){
			this._NextGeneratorLevelWidget.SetActive(true);
			GameObject uiObj = GameObject.Instantiate(nextIcon == false ? this._DefaultIconPrefab : nextIcon, this._UpgradeIcon.transform, false);
			uiObj.transform.localScale = Vector3.one;
			uiObj.transform.localPosition = Vector3.zero;
			uiObj.transform.localRotation = Quaternion.identity;
		}else{
			this._NextGeneratorLevelWidget.SetActive(false);
		}

		this._CurrentGeneratorLevel.text = level.ToString();
		this._NextGeneratorLevel.text = (level + 1).ToString();

		CostumeDataObject costume = upgrade.GetCostumeForLevel(level +1);
		if(costume == null){
			this._CostumeObject.SetActive(false);
		}else{
			this._CostumeObject.SetActive (true);
			GameObject costumeInstantiated = GameObject.Instantiate (costume.Icon, Vector3.zero, Quaternion.identity, this._CostumeContainer);
			costumeInstantiated.transform.localPosition = Vector3.zero;
			costumeInstantiated.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Animates the shard meter from startShards to endShards. A level change is split into two
	/// fills with the rank-up sequence between them.
	/// </summary>
	private IEnumerator GiveShards(GeneratorInstance generator, int startShards, int endShards){
		int oldLevel = generator.Info.GetLevel (startShards);
		int newLevel = generator.Info.GetLevel (endShards);
		
		bool levelsUp = oldLevel != newLevel;
		
		// Each level's meter spans the threshold for the previous level up to the threshold for
		// the next one.
		int minShards = generator.Info.GetMaxShardsForNextLevel (oldLevel - 1);
		int maxShards = generator.Info.GetMaxShardsForNextLevel (oldLevel);
		// A maximum of -1 means no next level, so the upgrade icon is hidden and no fill is shown.
		if (maxShards == -1) {
			this._UpgradeIcon.SetActive(false);
			yield break;
		}
		this._UpgradeIcon.SetActive(true);
		
		int targetShards = endShards;
		// On a level-up the first fill stops at the old segment's top. With min 10, max 25, start
		// 20 and end 30, the bar fills 20 to 25, the rank-up plays, and then it fills within the
		// new segment.
		if(levelsUp){
			targetShards = maxShards;
		}
		yield return FillShardBar (startShards, targetShards, minShards, maxShards);
		
		if (levelsUp) {
			this._UpgradeIcon.SetActive(false);
			this._UpgradeSwirl.gameObject.SetActive(false);
			this._UpgradeArea.SetActive(true);
			
			GameObject upgradeIcon = generator.Info.GetIconForNextLevel(oldLevel) ?? this._DefaultIconPrefab;
			GameObject instantiated = GameObject.Instantiate(upgradeIcon, this._UpgradeContainer);
			// The copy starts at the upgrade icon's world position and size, then grows to scale 2
			// and moves to the container centre over half a second.
			instantiated.transform.position = this._UpgradeIcon.transform.position;
			instantiated.transform.localScale = this._UpgradeIcon.transform.lossyScale;
			
			instantiated.transform.DOScale(2, 0.5f);
			instantiated.transform.DOLocalMove(Vector3.zero, 0.5f, false);
			yield return new WaitForSeconds(0.5f);

			Singleton<SFXController>.Instance.PlayOneShot ("Store", "GachaRank");

			this._UpgradeSwirl.gameObject.SetActive(true);
			this._UpgradeSwirl.AnimationState.SetAnimation(0, "light_swirl_glitter_fx", false);
			this._UpgradeSwirl.Update(0);

			yield return new WaitForSeconds(1.5f);
			this._UpgradeSwirl.gameObject.SetActive(false);
			this._UpgradeArea.SetActive(false);
			
			this._UpgradeIcon.SetActive(true);
			GameObject.Destroy(instantiated);
			// Rebuilds the icons and labels for the new level before the second fill.
			SpawnShardMeterIcons(newLevel, generator.Info);
			
			minShards = generator.Info.GetMaxShardsForNextLevel(newLevel - 1);
			maxShards = generator.Info.GetMaxShardsForNextLevel(newLevel);
			// The new segment starts empty, at its own minimum.
			targetShards = minShards;

			bool loggedIn=UnityEngine.Social.localUser.authenticated;
			// Achievements update only when the platform user is signed in and the scenario ID is
			// "StandardScenario". Reaching level 10 also updates the full-rank achievement, and
			// the all-ranks one when every generator is at max level.
			if(loggedIn && Singleton<PrideRixSave>.Instance.CurrentScenario.Data.ID == "StandardScenario")
			{
				Singleton<AchievementController>.Instance.UpdatedAchievement("Rank_Single", 100);
				if(newLevel == 10)
				{
					Singleton<AchievementController>.Instance.UpdatedAchievement("Rank_Fully", 100);
					if(Singleton<PrideRixSave>.Instance.CurrentScenario.AllGeneratorsMaxLevel())
					{
						Singleton<AchievementController>.Instance.UpdatedAchievement("Rank_All", 100);
					}
				}
			}

			// Fills from the new segment's minimum to the final count, then lets the scenario
			// refresh its upgrades before raising OnGeneratorRankUp.
			yield return FillShardBar (targetShards, endShards, minShards, maxShards); 		
			Singleton<PrideRixSave>.Instance.CurrentScenario.UpdateUpgrades();
			
			if(OnGeneratorRankUp != null){
				OnGeneratorRankUp (generator);
			}
		}
		this._GivingShards = false;
	}

	/// <summary>
	/// Converts shard counts to fractions of the segment. With min 10, max 25, start 20 and end 25,
	/// the bar goes from 0.667 to 1.0. Each frame adds the difference times deltaTime, so any fill
	/// takes about one second, and Mathf.Min keeps it from overshooting.
	/// </summary>
	private IEnumerator FillShardBar(int startShards, int endShard, int minShards, int maxShards){
		float current = (float)(startShards - minShards) / (float)(maxShards - minShards);
		float endAmount = (float)(endShard - minShards) / (float)(maxShards - minShards);
		float difference = endAmount - current;
		// No fill sound plays when the count does not change.
		if (startShards != endShard) {
			Singleton<SFXController>.Instance.PlayOneShot ("Store", "ShardFill");
		}
		// Sets the starting fraction right away so the meter does not show a stale value for a
		// frame.
		this._ShardMeterView.SetManually ((int)((maxShards - minShards) * current), maxShards - minShards, current);
		
		yield return null;
		while (current < endAmount) {
			current = Mathf.Min(current + (difference / 1f) * Time.deltaTime, endAmount);
			this._ShardMeterView.SetManually ((int)((maxShards - minShards) * current), maxShards - minShards, current);
			yield return null;
		}
	}
}
