/*
 * Shows a multiplier as text, a radial fill and a marker that moves along a half circle as the
 * fill rises. Init runs from Start or from the first SetFill, whichever comes first. It treats the
 * marker's starting position as one end of the arc: its horizontal distance becomes the radius and
 * its height becomes the center.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TapTimeSpeedometer : MonoBehaviour
{
    [SerializeField]  Transform _NumberObject = null;
    [SerializeField]  TextMeshProUGUI _NumberText = null;
    [SerializeField]  TextMeshProUGUI _NumberShadow = null;
    [SerializeField]  GameObject _NumberStarburst = null;

    [SerializeField]  RectTransform _WaveMarker = null;  

    [SerializeField]  Image _Fill = null;

    float _WaveOffsetLength;

    Vector2 _WaveCenter = Vector3.zero;

    void Start() {
        Init();
    }

    void Init(){
        if(!inited){
            _WaveOffsetLength = Mathf.Abs(_WaveMarker.localPosition.x);
            _WaveCenter = new Vector2(0, _WaveMarker.localPosition.y);
            inited = true;
        }
    }

    bool inited = false;

    void Update() {
    }

    public void ShowMeter(bool show){
        gameObject.SetActive(show);
        _NumberObject.gameObject.SetActive(show);
    }

    public void SetFill(float multiplier, float fillAmount, Color color){
        Init();
        _Fill.color = color;
        _Fill.fillAmount = fillAmount;
        string number = "x" + multiplier;

        // Above 0.8 the number gains an exclamation mark and the starburst shows.
        if(fillAmount > 0.8f){
            number += "!";
            _NumberStarburst.SetActive(true);
        } else {
            _NumberStarburst.SetActive(false);
        }

        _NumberText.text = number;
        _NumberShadow.text = number;
        // The number grows with the fill, from normal size at 0 to double size at 1.
        _NumberObject.localScale = Vector3.one*(1+fillAmount);

        float waveAngle = 180f * fillAmount;
        _WaveMarker.localRotation = Quaternion.Euler(0, 0, -waveAngle);

        float waveRadian = Mathf.Deg2Rad * waveAngle;

        // Fill 0 puts the marker at the left end, 0.5 at the top and 1 at the right end, and the
        // marker turns by the same angle.
        Vector2 waveTransform = new Vector2(-Mathf.Cos(waveRadian), Mathf.Sin(waveRadian));

        _WaveMarker.localPosition = _WaveCenter + waveTransform * _WaveOffsetLength;
    }
}
