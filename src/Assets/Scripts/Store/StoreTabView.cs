using JalraTra.Core.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreTabView : MonoBehaviour
{
    #region Enums
    public delegate void OnTabDelegate(); // called when it needs to be refreshed 
    public delegate void OnButtonClickDelegate(string tabName, bool result);
    #endregion

    [SerializeField] private GameObject _Container;
    [SerializeField] private ScrollRect _ScrollContent;
    [SerializeField] private Button _TabOnButton;
    [SerializeField] private Button _TabOffButton;
    // All text objects that should have the tab name
    [SerializeField]
    private TextMeshProUGUI[] _Text;
    
    [SerializeField] private TextMeshProUGUI _SelectButtonText;
    [SerializeField] private StoreScreenPopup _StoreScreenPopup;
    // The name of the tab that will show when the button is clicked
    [SerializeField]
    private string _TabName = "Default";
    /// <summary>
    /// The name is lower-cased here, but HandleButtonClick passes the raw _TabName.
    /// </summary>
    public string TabName { get { return _TabName.ToLower(); } }     
    public event OnTabDelegate OnRefreshView;
    public event OnButtonClickDelegate OnButtonClick;
    // Whether or not the tab is currently selected
    private bool _IsSelected;
    public bool IsSelected { get { return _IsSelected; } }
    [SerializeField] private GameObject _TabObject;
    public GameObject TabObject { get { return _TabObject; } }
    public void SetDisplayText(string text)
    {
        // Every entry in _Text must be non-null.
        foreach (TextMeshProUGUI txt in _Text)
        {
            txt.text = text;
        }
    }
    public void SetData(StoreScreenPopup popup)
    {
        _StoreScreenPopup = popup;
        if (_SelectButtonText != null)
        {
            _SelectButtonText.SetText(_TabName);
        }
    }
    
    public void HandleButtonClick() 
    {
        // _StoreScreenPopup must already be set, by SetData or in the inspector. The popup decides
        // which tabs get selected.
        _StoreScreenPopup.HandleSelectTab(_TabName);
    }

    public StoreTabView Select(bool result)
    {
        
        _IsSelected = result;
        // Every call, selecting or deselecting, scrolls the content back to the top.
        _ScrollContent.verticalNormalizedPosition = 1.0f;
        // The on and off buttons are always in opposite states.
        _TabOnButton.gameObject.SetActive(_IsSelected);
        _TabOffButton.gameObject.SetActive(!_IsSelected);
        if (OnButtonClick != null)
        {
            // Listeners are called on both select and deselect, with the lower-cased name.
            OnButtonClick(this.TabName, result);
        }
        return this;
    }
    public void RefreshView()
    {
        if (_Container != null)
        {
            // The container's visibility follows selection even when no listener is attached.
            _Container.SetActive(_IsSelected);
        }

        if (OnRefreshView != null && _IsSelected) // only refreshes the tab if it is selected
        {
            OnRefreshView();
        }
    }
}
