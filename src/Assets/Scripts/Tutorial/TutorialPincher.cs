/*
 * Shows a pinch gesture at an anchored position by swapping its In and Out images. The first image
 * holds for 0.5 s and the other for 1.5 s, and the loop repeats. AnimateIn starts on Out, so In is
 * the longer-held pose; AnimateOut starts on In, so Out is. Hide stops the loop.
 */
using System.Collections;
using JalraTra.Core.Common;
using UnityEngine;

public class TutorialPincher : Singleton<TutorialPincher>
{
    [SerializeField]
    private GameObject _In;

    [SerializeField]
    private GameObject _Out;

    public void PinchInAt(Vector2 position, Vector3 offset)
    {
        Hide();

        // The offset's z is ignored.
        transform.GetComponent<RectTransform>().anchoredPosition = position + new Vector2(offset.x, offset.y);
        StartCoroutine(AnimateIn());
    }

    public void PinchOutAt(Vector2 position, Vector3 offset)
    {
        Hide();

        transform.GetComponent<RectTransform>().anchoredPosition = position + new Vector2(offset.x, offset.y);
        StartCoroutine(AnimateOut());
    }

    public void Hide()
    {
        _Out.SetActive(false);
        _In.SetActive(false);
        StopAllCoroutines();
    }

    private IEnumerator AnimateIn()
    {
        _Out.SetActive(true);
        _In.SetActive(false);

        while (true)
        {
            yield return new WaitForSeconds(0.5f);

            Toggle();

            yield return new WaitForSeconds(1.5f);

            Toggle();
        }
    }

    private IEnumerator AnimateOut()
    {
        _Out.SetActive(false);
        _In.SetActive(true);

        while (true)
        {
            yield return new WaitForSeconds(0.5f);

            Toggle();

            yield return new WaitForSeconds(1.5f);

            Toggle();
        }
    }

    /// <summary>
    /// Always leaves In and Out in opposite states.
    /// </summary>
    private void Toggle()
    {
        bool outState = _Out.activeSelf;
        _In.SetActive(outState);
        _Out.SetActive(!outState);
    }
}
