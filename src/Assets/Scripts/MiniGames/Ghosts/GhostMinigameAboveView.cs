using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Overlay for the ghost mini game. It holds a smoke screen that starts play and a yes/no popup.
/// Each handler hides the overlay before it raises its event.
/// </summary>
public class GhostMinigameAboveView : MonoBehaviour
{
    public delegate void BasicDelegate();

    public event BasicDelegate OnStartPressed;

    public event BasicDelegate OnNoPressed;

    public event BasicDelegate OnYesPressed;

    [SerializeField] private GameObject _SmokeScreen;

    [SerializeField] private AnimatedPopupView _Popup;

    #region MonoBehaviours

    /// <summary>
    /// Start is called on the frame when a script is enabled just before
    /// any of the Update methods is called the first time.
    /// </summary>
    private void Start()
    {
    }

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    private void Update()
    {
    }

    #endregion

    #region Public Methods

    public void ShowSmoke()
    {
        // The object is activated first so the smoke is not left under an inactive parent.
        this.gameObject.SetActive(true);
        _SmokeScreen.SetActive(true);
    }

    public void ShowPopup()
    {
        this.gameObject.SetActive(true);
        _Popup.OpenPopup();      
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The overlay is hidden before the event is raised, so a listener that shows it again is not
    /// undone afterwards.
    /// </summary>
    public void HandleSmokeClick()
    {
        _SmokeScreen.SetActive(false);
        this.gameObject.SetActive(false);
        if(OnStartPressed != null)
        {
            OnStartPressed();
        }

    }


    public void HandleYesPressed()
    {
        _Popup.ClosePopup();
        this.gameObject.SetActive(false);
        if(OnYesPressed != null)
        {
            OnYesPressed();
        }
    }

    public void HandleNoPressed()
    {
        _Popup.ClosePopup();
        this.gameObject.SetActive(false);
        if(OnNoPressed != null)
        {
            OnNoPressed();
        }
    }

    #endregion

}
