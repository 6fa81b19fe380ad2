/*
 * Plays the chosen sound effect from the Common bank whenever the Button that RequireComponent
 * guarantees on this object is clicked; the listener is attached in Start.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonAudio : MonoBehaviour
{
    private Button _Button;
    public SFXController.SFXNames SFXName = SFXController.SFXNames.OptionClick;

    void Start()
    {
        _Button = GetComponent<Button>();

        if (_Button != null)
        {
            _Button.onClick.AddListener(HandleClicked);
        }
    }

    public void HandleClicked()
    {
        SFXController.Instance.PlaySFX(SFXName);
    }
}
