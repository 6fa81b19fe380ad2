/*
 * Shows a hand that repeatedly drags between two points. It starts with the up image, waits 0.2 s,
 * switches to down, waits 0.2 s, tweens to the target over duration, waits 0.2 s, switches back to
 * up, waits 0.2 s, and tweens back. With a duration of 1, one cycle takes 0.8 + 2 × 1 = 2.8 s. One
 * coroutine moves transform.position and the other moves RectTransform.anchoredPosition. Hide
 * stops the coroutine and kills the tweens so a new drag never competes with an old one.
 */
using System.Collections;
using DG.Tweening;
using JalraTra.Core.Common;
using UnityEngine;

public class TutorialDragger : Singleton<TutorialDragger>
{
    [SerializeField]
    private GameObject _Down;

    [SerializeField]
    private GameObject _Up;

    /// <summary>
    /// position is treated as an anchored position; both ends are offsets from it.
    /// </summary>
    public void DragAt(Vector3 position, Vector3 offset, Vector3 dragToOffset, float duration)
    {
        Hide();
        
        StartCoroutine(AnimateAnchoredPosition(position + offset,
                        position + dragToOffset, duration));
    }

    public void DragAt(Transform dragAt, Vector3 offset, Vector3 dragToOffset, float duration)
    {
        Hide();

        if (dragAt is RectTransform)
        {
            // Reset to zero before measuring, so the relative position is taken from the origin
            // rather than added to the current position.
            GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            var dragAtPosition = GameUtils.PositionRelativeToRectTransform(dragAt.GetComponent<RectTransform>(),
                                                        GetComponent<RectTransform>());

            StartCoroutine(AnimateAnchoredPosition(dragAtPosition + new Vector2(offset.x, offset.y),
                            dragAtPosition + new Vector2(dragToOffset.x, dragToOffset.y), duration));
        }
        else
        {
            // Non-UI targets are projected to screen pixels and drive transform.position.
            Vector2 dragAtPosition =  RectTransformUtility.WorldToScreenPoint(Camera.main,
                                                                dragAt.position);

            StartCoroutine(AnimatePosition(dragAtPosition + new Vector2(offset.x, offset.y),
                            dragAtPosition + new Vector2(dragToOffset.x, dragToOffset.y), duration));
        }
    }

    /// <summary>
    /// Measures both ends independently; offset shifts only the start point, and dragTo is the
    /// exact end.
    /// </summary>
    public void DragAt(Transform dragAt, Vector3 offset, Transform dragTo, float duration)
    {
        Hide();

        Vector2 fromPosition = Vector2.zero;
        Vector2 toPosition = Vector2.zero;

        if (dragAt is RectTransform)
        {
            fromPosition = dragAt.position;
        }
        else
        {
            fromPosition = RectTransformUtility.WorldToScreenPoint(Camera.main, dragAt.position);
        }

        if (dragTo is RectTransform)
        {
            toPosition = dragTo.position;
        }
        else
        {
            toPosition = RectTransformUtility.WorldToScreenPoint(Camera.main, dragTo.position);
        }

        StartCoroutine(AnimatePosition(fromPosition + new Vector2(offset.x, offset.y), toPosition, duration));
    }

    public void Hide()
    {
        _Up.SetActive(false);
        _Down.SetActive(false);
        StopAllCoroutines();
        // A UI object's transform is its RectTransform, so this also kills the DOAnchorPos tweens.
        transform.DOKill();
    }

    private IEnumerator AnimatePosition(Vector2 fromPosition, Vector2 toPosition, float duration)
    {
        transform.position = fromPosition;
        
        _Up.SetActive(true);
        _Down.SetActive(false);

        while (true)
        {
            yield return new WaitForSeconds(0.2f);

            Toggle();

            yield return new WaitForSeconds(0.2f);

            // The up and down images stay as the last Toggle left them during the tween, so the
            // hand moves pressed toward the target and released on the way back.
            yield return transform.DOMove(new Vector3(toPosition.x, toPosition.y, 0f), duration).WaitForCompletion();

            yield return new WaitForSeconds(0.2f);

            Toggle();

            yield return new WaitForSeconds(0.2f);

            yield return transform.DOMove(new Vector3(fromPosition.x, fromPosition.y, 0f), duration).WaitForCompletion();
        }
    }

    private IEnumerator AnimateAnchoredPosition(Vector2 fromPosition, Vector2 toPosition, float duration)
    {
        GetComponent<RectTransform>().anchoredPosition = fromPosition;
        
        _Up.SetActive(true);
        _Down.SetActive(false);

        while (true)
        {
            yield return new WaitForSeconds(0.2f);

            Toggle();

            yield return new WaitForSeconds(0.2f);

            yield return GetComponent<RectTransform>().DOAnchorPos(
                    new Vector2(toPosition.x, toPosition.y), duration)
                .WaitForCompletion();

            yield return new WaitForSeconds(0.2f);

            Toggle();

            yield return new WaitForSeconds(0.2f);

            yield return GetComponent<RectTransform>().DOAnchorPos(
                    new Vector2(fromPosition.x, fromPosition.y), duration)
                .WaitForCompletion();
        }
    }

    private void Toggle()
    {
        bool downState = _Down.activeSelf;
        _Up.SetActive(downState);
        _Down.SetActive(!downState);
    }
}
