/*
 * Animates a liquid-like fill meter. SetFillAmount sets the level's height, blends its color
 * through a list of colors and sets how far the fill rocks. Update sways the fill sideways on a
 * sine wave, rocks it back and forth, and drives a shake Animator once the level passes two
 * thirds. SetReadyToActivate(true) forces a full meter in a fixed color, stops the rocking and
 * blocks later level changes until the flag is cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public class TapTimeFill : MonoBehaviour
{
    [SerializeField] private Transform _FillTransform;

    [SerializeField] private Image[] _FillImages;

    [SerializeField] private float _MaxHeight;
    [SerializeField] private float _MinHeight;

    [SerializeField] private float _XShiftSpeed = 1.0f;
    [SerializeField] private float _XShiftDistance;

    private float _YHeight;
    private float _Time;

    private float _FillAmount;
    private float _RotationStrength;
    private float _CurrentRotation;

    private bool _ReadyToActivate;
    [SerializeField] private Color _ReadyToActivateColor = Color.white;

    [SerializeField] private float _MaxRotation = 10.0f;
    private float _RotationDirection = 1.0f;

    [SerializeField] private Color[] _TweenColors;

    [SerializeField] private Animator _ShakeAnimator;
    private bool _ShakeEnabled = true;

    private void Start()
    {
        _YHeight = _MinHeight;
    }

    private void Update()
    {
        // The sway speeds up with the level: at full fill the sine runs twice as fast as when
        // empty.
        _FillTransform.transform.localPosition = new Vector3(Mathf.Sin(_Time * (1 + _FillAmount) * _XShiftSpeed) * _XShiftDistance, _YHeight, 0);

        if (_ReadyToActivate)
        {
            _CurrentRotation = 0;
        }
        else
        {
            // Rocks at _MaxRotation degrees per second whatever the strength; the strength only
            // sets the turning points.
            _CurrentRotation += _MaxRotation * _RotationDirection * Time.deltaTime;
        }

        // At zero strength, each frame clamps the angle back to 0 and flips direction, so the fill
        // stays level.
        if (_RotationDirection > 0)
        {
            if (_CurrentRotation >= _MaxRotation * _RotationStrength)
            {
                _CurrentRotation = _MaxRotation * _RotationStrength;
                _RotationDirection *= -1;
            }
        }
        else
        {
            if (_CurrentRotation <= -_MaxRotation * _RotationStrength)
            {
                _CurrentRotation = -_MaxRotation * _RotationStrength;
                _RotationDirection *= -1;
            }
        }

        _FillTransform.transform.localRotation = Quaternion.Euler(0, 0, _CurrentRotation);

        _Time += Time.deltaTime;

        if (_ShakeEnabled)
        {
            UpdateShakeSpeed(_FillAmount);
        }
    }

    public void SetFillAmount(float fill)
    {
        if (!_ReadyToActivate)
        {
            _FillAmount = Mathf.Clamp(fill, 0, 1);

            _YHeight = _MinHeight + ((_MaxHeight - _MinHeight) * (_FillAmount));

            // Splits 0 to 1 into one band per pair of neighbouring colors, so at least two colors
            // are needed. With 5 colors each band is 0.25, and fill 0.6 gives index 3, blending
            // colors 2 and 3 at (0.6 - 0.5) / 0.25 = 0.4.
            float numColors = _TweenColors.Length - 1;
            float delta = 1.0f / numColors;
            int index = Mathf.CeilToInt(fill / delta);

            // Fill 0 gives index 0, which is raised to 1 so the first band is used.
            if (index == 0)
            {
                index = 1;
            }
            else if (index >= _TweenColors.Length)
            {
                index = _TweenColors.Length - 1;
            }

            var lastColor = _TweenColors[index - 1];
            var currentColor = _TweenColors[index];
            var percent = ((_FillAmount - ((index - 1) * delta)) / delta);
 
            var finalColor = new Color(lastColor.r + (currentColor.r - lastColor.r) * percent, lastColor.g + (currentColor.g - lastColor.g) * percent, lastColor.b + (currentColor.b - lastColor.b) * percent, 1.0f);

            for (int i = 0; i < _FillImages.Length; i++)
            {
                _FillImages[i].color = finalColor;
            }

            // Rocking starts past half full and reaches full strength at 1. For example, fill 0.75
            // gives strength 0.5.
            if (fill > 0.5f)
            {
                _RotationStrength = (fill - 0.5f) * 2;
            }
            else
            {
                _RotationStrength = 0;
            }
        }
    }

    public void SetReadyToActivate(bool activate)
    {
        if (activate)
        {
            // The level is set before the flag so SetFillAmount is not blocked. The fixed color
            // then replaces the blended one.
            SetFillAmount(1);

            for (int i = 0; i < _FillImages.Length; i++)
            {
                _FillImages[i].color = _ReadyToActivateColor;
            }
        }

        _ReadyToActivate = activate;
    }

    public void EnableShaking(bool enabled)
    {
        _ShakeEnabled = enabled;

        if (!_ShakeEnabled)
        {
            UpdateShakeSpeed(0.0f);
        }
        else
        {
            UpdateShakeSpeed(_FillAmount);
        }
    }

    private void UpdateShakeSpeed(float fillAmount)
    {
        float speed = 0.0f;

        //Starts at 2/3 fill for shake, then grows from 0.5 to a maximum of 1.0
        if (fillAmount > 0.6666f)
        {
            // Maps fill from two thirds to full onto a speed of 0.5 to 1.0. For example, fill
            // 0.8333 gives 0.75 and fill 1 gives 1.0.
            speed = fillAmount - 0.6666f;
            speed /= 0.3334f;
            speed /= 2;
            speed += 0.5f;
            _ShakeAnimator.SetFloat("ShakeSpeed", speed);
            _ShakeAnimator.SetBool("ShouldShake", true);
        }
        else
        {
            // Below the threshold, the pose left by the shake is reset to neutral.
            _ShakeAnimator.SetFloat("ShakeSpeed", 0.5f);
            _ShakeAnimator.SetBool("ShouldShake", false);
            _ShakeAnimator.transform.localScale = Vector3.one;
            _ShakeAnimator.transform.localRotation = Quaternion.identity;
        }
    }
}
