/*
 * Represents one scenario entry: SetData stores a scenario and titles the entry with its ID passed
 * through FormattingHelpers.SplitCamelCase, and a click reaches OnClicked listeners with this
 * button as argument.
 */
using UnityEngine;
using JalraTra.Core.Common;

public class ScenarioSelectButton : MonoBehaviour
{
    public delegate void OnClickedDelegate(ScenarioSelectButton button);
    public event OnClickedDelegate OnClicked;

    public ScenarioDataObject Data { get; private set; }

    [SerializeField] TMPro.TextMeshProUGUI TitleText;

    void Start()
    {

    }

    void Update()
    {

    }

    public void HandleButtonClick()
    {
        // With no subscriber the click does nothing, so an unwired button is harmless.
        if (OnClicked != null)
        {
            OnClicked(this);
        }
    }

    public void SetData(ScenarioDataObject data)
    {
        Data = data;
        TitleText.text = FormattingHelpers.SplitCamelCase(Data.ID);
    }
}
