/*
 * Displays one row of a gacha summary: an amount label plus one reward icon. SetShardData turns on
 * the shard icon and, when the current scenario's data has a generator for the target, places that
 * generator's icon prefab in the shard type container. SetData does the same switch for currency,
 * time warp and ducks rewards without spawning anything.
 */
using UnityEngine;
using JalraTra.Core.Common;
using TMPro;

public class GachaSummaryItem : MonoBehaviour {

	[SerializeField]
	private TextMeshProUGUI _Amount;

	[SerializeField]
	private GameObject _SudsIcon;
	[SerializeField]
	private GameObject _DucksIcon;
	[SerializeField]
	private GameObject _ShardsIcon;
	[SerializeField]
	private Transform _ShardsTypeIconContainer;
	[SerializeField]
	private GameObject _TimeWarpIcon;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void SetShardData(string target, string amount){
		this._SudsIcon.SetActive (false);
		this._DucksIcon.SetActive (false);
		this._TimeWarpIcon.SetActive (false);
		this._ShardsIcon.SetActive (true);

		this._Amount.text = amount;
		GeneratorDataObject gen = Singleton<PrideRixSave>.Instance.CurrentScenario.Data.GetGeneratorData(target);

		if(gen != null){
			// The spawned icon is parented to the container, then moved to its origin at unit
			// scale so the prefab's own transform does not offset it; each call adds another child
			// to the container.
			GameObject image = GameObject.Instantiate (gen.IconPrefab, this._ShardsTypeIconContainer);
			image.transform.localPosition = Vector3.zero;
			image.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Any other RewardType value, such as Shard, matches no case and leaves the icons as they
	/// were, though the amount text is still set.
	/// </summary>
	public void SetData(GachaDataObject.RewardType type, string amount){
		this._Amount.text = amount;
		switch(type){
		case GachaDataObject.RewardType.Currency:
			this._DucksIcon.SetActive (false);
			this._TimeWarpIcon.SetActive (false);
			this._ShardsIcon.SetActive (false);
			this._SudsIcon.SetActive (true);
			break;
		case GachaDataObject.RewardType.TimeWarp:
			this._SudsIcon.SetActive (false);
			this._DucksIcon.SetActive (false);
			this._ShardsIcon.SetActive (false);
			this._TimeWarpIcon.SetActive (true);
			break;
		case GachaDataObject.RewardType.Ducks:
			this._SudsIcon.SetActive (false);
			this._TimeWarpIcon.SetActive (false);
			this._ShardsIcon.SetActive (false);
			this._DucksIcon.SetActive (true);
			break;
		}
	}

}
