/*
 * Shows a reminder popup about the ducky bank reward, with a sale variant that changes the title
 * and message. Go closes the popup and opens the store at the ducks section.
 */
using UnityEngine;
using TMPro;
using JalraTra.Core.Common;

public class DuckyReminderPopup : MonoBehaviour
{
    [SerializeField]
    private Popup _PopupView = null;
    [SerializeField]
    private TextMeshProUGUI _TitleText = null;
    [SerializeField]
    private TextMeshProUGUI _MessageText = null;
    [SerializeField]
    private StoreScreenPopup _StorePopup = null;

    // Use this for initialization
    private void Start()
    {
    }

    public void OpenPopup(bool sale = false)
    {
        _PopupView.OpenPopup();

        _TitleText.text = Singleton<StringLocalization>.Instance.GetString(!sale ? "string_DuckyReminder_Title" : "string_DuckySaleReminder_Title");
        // The reward is cast to int for the message, so any fractional part is cut off.
        _MessageText.text = Singleton<StringLocalization>.Instance.GetStringWithIntReplacement(!sale ? "string_DuckyReminder_Description" : "string_DuckySaleReminder_Description", "{value}", (int)Singleton<PrideRixSave>.Instance.CurrentScenario.DuckyBankReward);
    }

    public bool IsOpen()
    {
        return _PopupView.IsOpen;
    }

    public void ClosePopup()
    {
        _PopupView.ClosePopup();
    }

    public void HandleClosePressed()
    {
        ClosePopup();
    }

    public void HandleGoPressed()
    {
        // The reminder closes before the store opens at the ducks section.
        ClosePopup();
        _StorePopup.OpenToDucks();
    }
}
