/*
 * Deals a stack of reward cards for an opened gacha box and reveals them one at a time. SetData
 * builds the reward list, picks a different animation for each card and spawns the cards. Each
 * PopNextReward call awards the top remaining card and starts a coroutine that sweeps the
 * previously revealed card off screen, shows the new reward, then sets ReadyToContinue. Rank-up
 * events from the cards are passed on through OnGeneratorRankUp.
 */
using JalraTra.Core.Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using JalraTra.Core;

public class GachaRewardView : InteractableView
{
    public delegate void BasicDelegate(GeneratorInstance generator);
    public event BasicDelegate OnGeneratorRankUp;

    [Header("Cards")]
    [SerializeField] private GameObject _CardPrefab;
    [SerializeField] private Transform _CardContainer;
    [SerializeField] private string[] _AnimationNames;

    public int RewardsLeft { get { return _SpawnedCards.Count; } }
    public int TotalRewardSlots { get { return _TotalRewardSlots; } }
    public bool ReadyToContinue { get; private set; }
    public List<GachaDataObject.GachaRewardResult> Rewards { get { return _Rewards; } }

    private List<GachaDataObject.GachaRewardResult> _Rewards = new List<GachaDataObject.GachaRewardResult>();
    private List<YouGachaCardView> _SpawnedCards = new List<YouGachaCardView>();
    private int _TotalRewardSlots;
    private int _CurrentCardIndex;

    private void Update()
    {
        // A first touch whose deltaTime is zero triggers HandleButtonClick.
        if (Input.touches.Length > 0 && Input.touches[0].deltaTime == 0)
        {
            HandleButtonClick();
        }
    }

    public void SetData(GachaDataObject info)
    {
        List<string> availableAnimations = new List<string>(_AnimationNames);
        List<string> chosenAnimations = new List<string>();

        ClearSpawned();
        _Rewards = info.GetGachaRewards();

        // inject rank up reward early in the game
        int rankCheckpoint = (int)Singleton<PrideRixSave>.Instance.CurrentScenario.GetTutorialCheckpoint("RankCheckpoint");
        // Until the RankCheckpoint tutorial value reaches 60, every box also yields three shards
        // for WoodTub.
        if (rankCheckpoint < 60)
        {
            GachaDataObject.GachaRewardResult shard = new GachaDataObject.GachaRewardResult();
            shard.Type = GachaDataObject.RewardType.Shard;
            shard.Target = "WoodTub";
            shard.Quantity = 3;
            _Rewards.Add(shard);
        }

        // Animations are drawn without repeats, so _AnimationNames needs at least as many entries
        // as there are rewards.
        for (int i = 0; i < _Rewards.Count; i++)
        {
            int index = UnityEngine.Random.Range(0, availableAnimations.Count);
            chosenAnimations.Add(availableAnimations[index]);
            availableAnimations.RemoveAt(index);
        }

        for (int i = 0; i < _Rewards.Count; i++)
        {
            GameObject instance = Instantiate(_CardPrefab, _CardContainer);
            instance.transform.localScale = Vector3.one;

            // Cards fan out diagonally around the middle: with three rewards the offsets are -1, 0
            // and 1, giving positions (-25,-25), (0,0) and (25,25); with four rewards the offsets
            // run from -2 to 1.
            int index = i - (_Rewards.Count / 2);
            instance.transform.localPosition = new Vector3((index) * 25, (index) * 25);

            YouGachaCardView view = instance.GetComponent<YouGachaCardView>();
            if (view != null)
            {
                view.SetReward(_Rewards[i], i + 1, _Rewards.Count, chosenAnimations[i]);
                view.OnGeneratorRankUp += GeneratorRankUp;

                _SpawnedCards.Add(view);
            }
        }

        // Starting one past the end makes the first PopNextReward reveal the last spawned card,
        // which is drawn on top.
        _CurrentCardIndex = _Rewards.Count;
        _TotalRewardSlots = _Rewards.Count;
        ReadyToContinue = false;
    }

    private void GeneratorRankUp(GeneratorInstance generator)
    {
        if(OnGeneratorRankUp!= null)
        {
            OnGeneratorRankUp(generator);
        }
    }

    public GachaDataObject.GachaRewardResult PopNextReward()
    {
        ReadyToContinue = false;

        // Cards are popped from the end: with three cards, successive calls reveal indexes 2, 1
        // and 0, and the fourth call returns a reward of Type None.
        _CurrentCardIndex--;

        if (_CurrentCardIndex < _SpawnedCards.Count && _CurrentCardIndex >= 0)
        {
            _SpawnedCards[_CurrentCardIndex].AwardReward();

            StartCoroutine(ActivateCard(_CurrentCardIndex));
        }

        // is there another card
        bool hasCard = _CurrentCardIndex >= 0;
        GachaDataObject.GachaRewardResult reward = hasCard ? _SpawnedCards[_CurrentCardIndex].Reward : new GachaDataObject.GachaRewardResult();
        if (!hasCard)
        {
            reward.Type = GachaDataObject.RewardType.None;
        }
        return reward;
    }

    private void ClearSpawned()
    {
        for (int i = _SpawnedCards.Count - 1; i >= 0; i--)
        {
            Destroy(_SpawnedCards[i].gameObject);
        }
        _SpawnedCards.Clear();
    }

    private IEnumerator ActivateCard(int index)
    {
        // This stays false until the new reward has been shown, so callers can wait on
        // ReadyToContinue between pops.
        ReadyToContinue = false;

        // The card at index + 1 is the one revealed by the previous pop; before the first reveal
        // there is no such card to sweep.
        if (_CurrentCardIndex + 1 < _SpawnedCards.Count)
        {
            yield return SweepCard(index + 1);
        }

        yield return new WaitForSeconds(0.5f);

        yield return _SpawnedCards[_CurrentCardIndex].ShowReward();

        ReadyToContinue = true;
    }

    private IEnumerator SweepCard(int index)
    {
        Singleton<SFXController>.Instance.PlayOneShot("Store", "CardSwipe");

        YouGachaCardView view = _SpawnedCards[index];

        float time = 0.5f;
        view.transform.DOLocalMoveX(2400, time);
        // The move and the rotation run together for 0.5 seconds; waiting on the rotation is
        // enough because both have the same duration.
        yield return view.transform.DOLocalRotate(new Vector3(0, 0, -90),time).WaitForCompletion();
    }
}
