/*
 * Fills one preview row from a GachaPreview. SetData shows or hides the guaranteed banner. For
 * each of the four reward types it turns on one matching icon, turns the other icons off, and
 * writes the amount as a single number or a "min-max" range. Currency previews are multiplied by
 * the current generators PPS and formatted with a magnitude suffix.
 */
using UnityEngine;
using TMPro;
using JalraTra.Core.Common;

public class GachaPreviewItem : MonoBehaviour
{

    [SerializeField]
    TextMeshProUGUI _Amount;
    [SerializeField]
    GameObject _SudsIcon;
    [SerializeField]
    GameObject _DucksIcon;
    [SerializeField]
    GameObject _ShardsIcon;
    [SerializeField]
    GameObject _TimeWarpIcon;
    [SerializeField]
    GameObject _GuaranteedBanner;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetData(GachaDataObject.GachaPreview preview)
    {
        _GuaranteedBanner.SetActive(preview.Guaranteed);
        // A type outside these four cases leaves the icons and the amount text as they were.
        switch (preview.Type)
        {
            case GachaDataObject.RewardType.Shard:
                _SudsIcon.SetActive(false);
                _DucksIcon.SetActive(false);
                _TimeWarpIcon.SetActive(false);
                _ShardsIcon.SetActive(true);

                // Equal bounds show one number, so 5 and 5 gives "5". Different bounds show a
                // range, so 3 and 7 gives "3-7".
                if (preview.MinRewarded == preview.MaxRewarded)
                    _Amount.text = preview.MinRewarded.ToString();
                else
                    _Amount.text = preview.MinRewarded.ToString() + "-" + preview.MaxRewarded.ToString();
                break;
            case GachaDataObject.RewardType.Currency:
                _SudsIcon.SetActive(true);
                _DucksIcon.SetActive(false);
                _TimeWarpIcon.SetActive(false);
                _ShardsIcon.SetActive(false);
                // Currency bounds are multiples of this PPS value. With bounds 2–4 and a PPS of
                // 100, the row shows the formatted values of 200 and 400, so the text follows
                // current production.
                Quadruple.Quad pps = Singleton<PrideRixSave>.Instance.CurrentScenario.GetGeneratorsPPS(false, true);
                if (preview.MinRewarded == preview.MaxRewarded)
                {
                    string suffix;
                    string name;

                    // The bound is converted to Quad through double and then scaled by pps. The
                    // formatter returns the digits and a separate suffix, and the two are
                    // concatenated.
                    string result = FormattingHelpers.SudCountToString((Quadruple.Quad)(double)preview.MinRewarded * pps, out suffix, out name);

                    _Amount.text = result + suffix;

                }
                else
                {
                    string suffix1;
                    string name1;
                    string result1 = FormattingHelpers.SudCountToString((Quadruple.Quad)(double)preview.MinRewarded * pps, out suffix1, out name1);

                    string suffix2;
                    string name2;
                    string result2 = FormattingHelpers.SudCountToString((Quadruple.Quad)(double)preview.MaxRewarded * pps, out suffix2, out name2);
                    // Each end of the range keeps its own suffix, because the two scaled bounds
                    // can fall into different magnitude ranges.
                    _Amount.text = result1 + suffix1 + "-" + result2 + suffix2;
                }
                break;
            case GachaDataObject.RewardType.TimeWarp:
                _SudsIcon.SetActive(false);
                _DucksIcon.SetActive(false);
                _TimeWarpIcon.SetActive(true);
                _ShardsIcon.SetActive(false);

                if (preview.MinRewarded == preview.MaxRewarded)
                    _Amount.text = preview.MinRewarded.ToString();
                else
                    _Amount.text = preview.MinRewarded.ToString() + "-" + preview.MaxRewarded.ToString();
                break;
            case GachaDataObject.RewardType.Ducks:
                _SudsIcon.SetActive(false);
                _TimeWarpIcon.SetActive(false);
                _ShardsIcon.SetActive(false);
                _DucksIcon.SetActive(true);
                if (preview.MinRewarded == preview.MaxRewarded)
                    _Amount.text = preview.MinRewarded.ToString();
                else
                    _Amount.text = preview.MinRewarded.ToString() + "-" + preview.MaxRewarded.ToString();
                break;
        }
    }
}
