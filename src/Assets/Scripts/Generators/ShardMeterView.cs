/*
 * Shows a generator's shard progress within its current level as a fill image and a "current/max"
 * text. SetData turns the generator's total shards into counts relative to the level, subtracting
 * the threshold of the previous level. RefreshView then calls SetFill to get the clamped ratio,
 * raise OnFill and draw the result. SetManually skips that calculation and draws the numbers and
 * fill the caller passes in.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ShardMeterView : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _ProgressText;
    [SerializeField] private Image _FillImage;
    [SerializeField] private Mask _FillMask;

    private GeneratorInstance _GeneratorInstance;
    /// <summary>
    /// -1 marks "no data"; RefreshView hides the progress text while either count is negative.
    /// </summary>
    private int _PrevShards = -1;
    private int _CurrentShards = -1;
    private int _MaxShards = -1;   

    public delegate void OnFillDelegate (GeneratorInstance instance, float fillPerc);
    public event OnFillDelegate OnFill;

    public void SetData(GeneratorInstance instance)
    {
        _GeneratorInstance = instance;

        _CurrentShards = _MaxShards = -1;

        if (_GeneratorInstance != null)
        {
            int currentLevel = instance.Info.GetLevel(instance.Shards);
            // Example: at level 3, with a threshold of 20 for level 2, 50 for level 3 and 32
            // shards, base is 20, max becomes 30 and current becomes 12.
            int baseShards = 0;

            if (currentLevel > 1)
            {
                baseShards = instance.Info.GetMaxShardsForNextLevel(currentLevel - 1);
            }

            _MaxShards = instance.Info.GetMaxShardsForNextLevel(currentLevel);

            // A negative maximum leaves the current count at -1, so the progress text stays
            // hidden.
            if (_MaxShards >= 0)
            {
                _MaxShards -= baseShards;
                _CurrentShards = instance.Shards - baseShards;
            }

        }
    }

    /// <summary>
    /// Sets the view to be the current state of the shards
    /// </summary>
    public float SetFill()
    {
        float percentage = 0;

        if (_GeneratorInstance != null)
        {
            // For example, 12/30 gives 0.4; Clamp01 keeps the fill within 0..1 if shards run past
            // the maximum.
            percentage = Mathf.Clamp01((float)_CurrentShards / (float)_MaxShards);
        }

        if (OnFill != null)
        {
            OnFill(_GeneratorInstance, percentage);
        }

        return percentage;
    }

    public void SetManually(int shardNumber, int maxShards, float percentage)
    {
        _CurrentShards = shardNumber;
        _MaxShards = maxShards;

        RefreshView(percentage);
    }

    /// <summary>
    /// Sets the percentage and refreshes the view
    /// </summary>
    public void RefreshView()
    {        
        float percentage = SetFill();
        
        RefreshView(percentage);
    }

    // Updates the view with a given fill
    private void RefreshView (float fill)
    {
        if (_FillImage != null)
        {
            _FillImage.fillAmount = fill;

            if (_FillMask != null)
            {
                // The mask graphic is shown only once the bar is completely full.
                _FillMask.showMaskGraphic = fill >= 1f;
            }
        }

        if (_ProgressText != null)
        {
            if (_CurrentShards > -1 && _MaxShards > -1)
            {
                _ProgressText.gameObject.SetActive(true);
                _ProgressText.SetText("<sprite name=\"Token\">" + _CurrentShards + "/" + _MaxShards);
            }
            else
            {
                _ProgressText.gameObject.SetActive(false);
            }
        }
    }
}
