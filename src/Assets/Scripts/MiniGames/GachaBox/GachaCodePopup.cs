/*
 * Runs a popup where the player types a code. Start clears the input field and the message text,
 * then hooks the field's value-changed, end-edit, select and deselect events. OpenPopup shows the
 * view and resets the field and message. Submitting is gated by _IsCheckingValue: a submit sets it
 * and passes the field's text to OnCode, and only the field's end-edit event clears it. Close
 * clicks take effect only while this popup is the popup manager's active popup.
 */
using JalraTra.Core.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GachaCodePopup : MonoBehaviour
{
    #region Variables

    [SerializeField]
    private Popup _PopupView;
    [SerializeField]
    private InteractableView _SubmitButton;
    [SerializeField]
    private TMP_InputField _InputField;
    [SerializeField]
    private TextMeshProUGUI _MessageText;
    [SerializeField]
    private InteractableView _CloseButton;

    [SerializeField]
    private GachaStoreView _GachaStoreView;
    [SerializeField]
    private Vector3 _TransformStartPosition;
    [SerializeField]
    private YouGachaScreenPopup _YouGachaPopup;
    /// <summary>
    /// Set by a submit and cleared only by the input field's end-edit event. While it is set,
    /// further submit clicks are ignored.
    /// </summary>
    private bool _IsCheckingValue;

    #endregion
    #region Properties

    public bool PopupActive
    {
        // True only when the popup manager's active popup is this view. Being open is not enough
        // if another popup sits on top.
        get { return Singleton<PopupManager>.Instance.ActivePopup == _PopupView; }
    }

    public bool PopupOpen
    {
        get { return _PopupView.IsOpen; }
    }

    #endregion
    #region Unity Methods

    // Use this for initialization
    void Start()
    {
        _InputField.text = string.Empty;
        SetupButtons();
        SetupEvents();
        SetupViews();
    }
    #endregion

    #region Setup

    void SetupButtons()
    {

    }

    void SetupEvents()
    {
        // Events are hooked only when a field is assigned. Start and OpenPopup still use
        // _InputField directly, so they need a field anyway.
        if (_InputField != null)
        {
            _InputField.onValueChanged.AddListener(HandleInputOnValueChanged);
            _InputField.onEndEdit.AddListener(HandleInputOnEndEdit);
            _InputField.onSelect.AddListener(HandleInputSelect);
            _InputField.onDeselect.AddListener(HandleInputDeselect);
        }
    }

    void SetupViews()
    {
        _MessageText.SetText(string.Empty);
    }

    #endregion Setup
    #region  Utility Methods
    public void OpenPopup()
    {
        _PopupView.OpenPopup();
        DisplayMessage(string.Empty);
        _InputField.text = string.Empty;
        _InputField.MoveTextStart(true);
    }

    public void ClosePopup()
    {
        _PopupView.ClosePopup();
    }

    public void OnCode(string codeValue)
    {
    }

    void DisplayMessage(string message)
    {
        _MessageText.SetText(message);
    }
    #endregion

    #region Event Handlers
    public void HandleCloseButtonClicked()
    {
        // Closes only when this popup is the active one, so a click while another popup is in
        // front does nothing.
        if (PopupActive)
        {
            ClosePopup();
        }
    }

    public void HandleSubmitButtonClick()
    {
        if (!_IsCheckingValue)
        {
            // The flag is set before OnCode runs, so a second click before end-edit cannot submit
            // the same text again.
            _IsCheckingValue = true;
            OnCode(_InputField.text);
        }
    }

    public void HandleInputSelect(string value)
    {
        // Each time the field is focused, the previous entry and the message are wiped, so every
        // attempt starts from an empty field.
        _InputField.text = string.Empty;
        _InputField.MoveTextStart(true);
        DisplayMessage(string.Empty);
    }

    public void HandleInputDeselect(string value)
    {

    }

    public void HandleInputOnValueChanged(string value)
    {

    }

    public void HandleInputOnEndEdit(string value)
    {
        // Ending an edit re-arms the submit button.
        _IsCheckingValue = false;
    }
    #endregion
}
