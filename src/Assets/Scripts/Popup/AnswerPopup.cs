/*
 * Base for singleton question popups with up to two answer buttons. A caller supplies a title, a
 * description and button labels. Setup shows no buttons, one center button or a left and right
 * pair. A coroutine then checks each frame until a button handler stores the choice, and closes
 * the view. The answer is read from SelectedButton or passed to a callback, and IsClosed reports
 * when the close animation has also finished.
 */
using System.Collections;
using System.Collections.Generic;
using JalraTra.Core.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class AnswerPopup<T> : Singleton<T> where T : Singleton<T>
{
    /// <summary>
    /// None means no answer yet. The wait loop keeps running while this value is set.
    /// </summary>
    public enum Button
    {
        None,
        Left,
        Center,
        Right
    }

    public delegate void AnswerCallback(Button selectedButton);

    [SerializeField] private AnimatedPopupView _PopupView = null;
    [SerializeField] private GameObject _TwoButtons = null;
    [SerializeField] private GameObject _OneButton = null;
    [SerializeField] private TextMeshProUGUI _TitleText = null;
    [SerializeField] private TextMeshProUGUI _DescriptionText = null;
    [SerializeField] private TextMeshProUGUI _LeftButtonText = null;
    [SerializeField] private TextMeshProUGUI _RightButtonText = null;
    [SerializeField] private TextMeshProUGUI _CenterButtonText = null;

    /// <summary>
    /// Every open shares this one property, so opening again while an earlier open is waiting
    /// resets that wait too.
    /// </summary>
    public Button SelectedButton { get; private set; }

    /// <summary>
    /// Starts the popup and returns right away. The answer is only available through
    /// SelectedButton.
    /// </summary>
    public void OpenPopup(string titleText, string descriptionText, string firstText = null, string secondText = null)
    {
        StartCoroutine(OpenPopupAndWait(titleText, descriptionText, firstText, secondText));
    }

    public void OpenPopupWithAnswer(string titleText, string descriptionText, AnswerCallback callback, string firstText = null, string secondText = null)
    {
        StartCoroutine(OpenPopupAndWaitForAnswer(titleText, descriptionText, callback, firstText, secondText));
    }

    public IEnumerator OpenLocalizedPopupAndWait(string titleText, string descriptionText, string firstText = null, string secondText = null)
    {
        yield return OpenPopupAndWait(StringLocalization.Instance.GetString(titleText), StringLocalization.Instance.GetString(descriptionText), StringLocalization.Instance.GetString(firstText), StringLocalization.Instance.GetString(secondText));
    }

    public IEnumerator OpenPopupAndWait(string titleText, string descriptionText, string firstText = null, string secondText = null)
    {
        Setup(titleText, descriptionText, firstText, secondText);

        _PopupView.OpenPopup();

        // If no labels were given, no button is shown, and this loop waits until a handler is
        // called some other way.
        while (SelectedButton == Button.None)
        {
            yield return null;
        }

        // Returns as soon as closing starts. Use IsClosed to wait out the close animation.
        _PopupView.ClosePopup();
    }

    /// <summary>
    /// Public so UI buttons can call it. The first handler called after Setup ends the wait.
    /// </summary>
    public void HandleLeftButtonClick()
    {
        SelectedButton = Button.Left;
    }

    public void HandleCenterButtonClick()
    {
        SelectedButton = Button.Center;
    }

    public void HandleRightButtonClick()
    {
        SelectedButton = Button.Right;
    }

    public bool IsClosed()
    {
        return !_PopupView.IsOpen && !_PopupView.IsClosing;
    }

    private void Setup(string titleText, string descriptionText, string firstText, string secondText)
    {
        // Must be reset first, or a choice left over from the last popup would end the next wait
        // at once.
        SelectedButton = Button.None;

        _TitleText.text = titleText;
        _DescriptionText.text = descriptionText;

        bool noFirstText = string.IsNullOrEmpty(firstText);
        bool noSecondText = string.IsNullOrEmpty(secondText);

        // A second label without a first one shows no buttons.
        if (noFirstText)
        {
            _TwoButtons.SetActive(false);
            _OneButton.SetActive(false);
        }
        else
        {
            _TwoButtons.SetActive(!noSecondText);
            _OneButton.SetActive(noSecondText);

            if (noSecondText)
            {
                _CenterButtonText.text = firstText;
            }
            else
            {
                _LeftButtonText.text = firstText;
                _RightButtonText.text = secondText;
            }
        }
    }

    private IEnumerator OpenPopupAndWaitForAnswer(string titleText, string descriptionText, AnswerCallback callback, string firstText = null, string secondText = null)
    {
        yield return OpenPopupAndWait(titleText, descriptionText, firstText, secondText);

        if (callback != null)
        {
            callback(SelectedButton);
        }
    }
}
