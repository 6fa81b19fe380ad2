/*
 * Switches the scenario's generator buy mode between One and Max, shows the localized label for
 * the current mode, notifies OnChanged listeners and saves the scenario.
 */
using JalraTra.Core.Common;
using TMPro;
using UnityEngine;

public class BuyModeView : MonoBehaviour
{
    public delegate void OnBuyModeChangedDelegate(GeneratorBuyMode buyMode);
    public event OnBuyModeChangedDelegate OnChanged;

    [SerializeField]
    private TextMeshProUGUI _Text;

    public enum GeneratorBuyMode
    {
        One,
        Max,
    }

    private void Start()
    {
        UpdateText();
    }

    /// <summary>
    /// The label is refreshed every frame, so it follows the saved mode even when other code
    /// changes it.
    /// </summary>
    private void Update()
    {
        UpdateText();
    }

    public void HandleButtonClicked()
    {
        // Advancing from Max (1) gives 2, which wraps back to 0, so the mode alternates One, Max,
        // One.
        int newIndex = (int)Singleton<PrideRixSave>.Instance.CurrentScenario.CurrentBuyMode + 1;
        if (newIndex > 1)
        {
            newIndex = 0;
        }
        Singleton<PrideRixSave>.Instance.CurrentScenario.CurrentBuyMode = (GeneratorBuyMode)newIndex;

        UpdateText();

        if (OnChanged != null)
        {
            OnChanged(Singleton<PrideRixSave>.Instance.CurrentScenario.CurrentBuyMode);
        }

        // The scenario is saved after listeners have handled the change.
        Singleton<PrideRixSave>.Instance.CurrentScenario.SaveData();
    }

    public void UpdateText()
    {
        switch (Singleton<PrideRixSave>.Instance.CurrentScenario.CurrentBuyMode)
        {
            case GeneratorBuyMode.One:
                _Text.text = Singleton<StringLocalization>.Instance.GetString("string_BuyMode_1");
                break;
            case GeneratorBuyMode.Max:
                _Text.text = Singleton<StringLocalization>.Instance.GetString("string_BuyMode_Max");
                break;
        }
    }
}
