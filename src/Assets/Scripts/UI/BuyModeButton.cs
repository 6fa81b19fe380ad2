/*
 * A button for one buy mode: a click raises OnClicked with its BuyMode, and SetSelected sets
 * whether the button can be clicked.
 */
using JalraTra.Core.Common;
using UnityEngine;
using UnityEngine.UI;

public class BuyModeButton : MonoBehaviour
{
    public BuyModeView.GeneratorBuyMode BuyMode;

    [SerializeField]
    private Button _Button;

    public delegate void OnClickedDelegate(BuyModeView.GeneratorBuyMode buyMode);
    public event OnClickedDelegate OnClicked;

    public void Start()
    {
    }

    public void HandleClick()
    {
        if (OnClicked != null)
        {
            OnClicked(BuyMode);
        }
    }

    /// <summary>
    /// The flag goes straight to interactable, so passing true makes the button clickable.
    /// </summary>
    public void SetSelected(bool selected)
    {
        _Button.interactable = selected;
    }
}
