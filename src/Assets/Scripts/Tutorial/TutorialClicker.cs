/*
 * Places a tapping-hand indicator and animates it by swapping its down and up images. Down shows
 * for 1.5/speed s and up for 0.35/speed s, so a speed of 2 gives 0.75 s and 0.175 s. Each ClickAt
 * first calls Hide, which stops any running animation, so only one loop runs at a time.
 */
using System.Collections;
using JalraTra.Core.Common;
using UnityEngine;

public class TutorialClicker : Singleton<TutorialClicker>
{
    [SerializeField]
    private GameObject _Down;

    [SerializeField]
    private GameObject _Up;

    /// <summary>
    /// position is used directly as a transform position, plus offset.
    /// </summary>
    public void ClickAt(Vector3 position, Vector3 offset, float newRotation, float speed)
    {
        Hide();

        transform.localRotation = Quaternion.Euler(0, 0, newRotation);
        transform.position = position + offset;
        StartCoroutine(Animate(speed));
    }

    public void ClickAt(Transform clickAt, Vector3 offset, float newRotation, float speed)
    {
        Hide();

        if (clickAt is RectTransform)
        {
            // Not sure why this is necessary, but it works
            transform.localScale = Vector3.one;
            // Added to the current anchored position rather than assigned, so the result depends
            // on where the clicker already was.
            GetComponent<RectTransform>().anchoredPosition +=
                    GameUtils.PositionRelativeToRectTransform(clickAt.GetComponent<RectTransform>(),
                                                        GetComponent<RectTransform>());

            GetComponent<RectTransform>().anchoredPosition += new Vector2(offset.x, offset.y);
        }
        else
        {
            // Non-UI targets are projected to screen pixels through the main camera; offset is
            // also in pixels, and its z is dropped.
            transform.position = (Vector3)(RectTransformUtility.WorldToScreenPoint(Camera.main,
                                                                            clickAt.position) +
                                                                            new Vector2(offset.x, offset.y));
        }

        transform.localRotation = Quaternion.Euler(0, 0, newRotation);
        StartCoroutine(Animate(speed));
    }

    public void Hide()
    {
        _Up.SetActive(false);
        _Down.SetActive(false);
        StopAllCoroutines();
    }

    private IEnumerator Animate(float speed)
    {
        _Up.SetActive(false);
        _Down.SetActive(true);

        while (true)
        {
            yield return new WaitForSeconds(1.5f / speed);

            Toggle();

            yield return new WaitForSeconds(0.35f / speed);

            Toggle();
        }
    }

    /// <summary>
    /// Swaps the images based on _Down, so the two always show opposite states.
    /// </summary>
    private void Toggle()
    {
        bool downState = _Down.activeSelf;
        _Up.SetActive(downState);
        _Down.SetActive(!downState);
    }
}
