/*
 * Places a bobbing pointer image at target plus offset and rotates it to face the target. The
 * image loops in local Y toward -100 and back every 0.5 s, so Hide must kill that tween and reset
 * the image. For an offset of (100,0,0), the direction is (-1,0) and the angle is 180 − 90 = 90,
 * which lies in [0,180), so the container is mirrored on x. An offset of (0,100,0) gives an angle
 * of -180, which reads back as 180 and keeps normal scale.
 */
using DG.Tweening;
using JalraTra.Core.Common;
using UnityEngine;

public class TutorialPointer : Singleton<TutorialPointer>
{
    [SerializeField]
    private GameObject _Container;

    [SerializeField]
    private GameObject _Image;

    public void PointAt(Vector3 position, Vector3 offset)
    {
        Hide();

        _Container.SetActive(true);
        _Image.transform.DOLocalMoveY(-100, 0.5f).SetLoops(-1, LoopType.Yoyo);
        
        transform.position = position + offset;

        // Direction from the pointer back to the target; a zero offset gives a zero vector and an
        // angle of -90.
        Vector3 direction = (position - transform.position).normalized;
        var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90;
        _Container.transform.localRotation = Quaternion.Euler(0, 0, angle);

        // Reads the angle back from the quaternion, so negative inputs arrive wrapped into 0–360.
        if (_Container.transform.localRotation.eulerAngles.z >= 0 && _Container.transform.localRotation.eulerAngles.z < 180)
        {
            _Container.transform.localScale = new Vector3(-1f, 1f, 1f);
        }
        else
        {
            _Container.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// When lockRotation is true, rotationToLock replaces the computed facing angle.
    /// </summary>
    public void PointAt(Transform pointAt, Vector3 offset, bool lockRotation = false, float rotationToLock = 0)
    {
        Hide();

        _Container.SetActive(true);
        _Image.transform.DOLocalMoveY(-100, 0.5f).SetLoops(-1, LoopType.Yoyo);

        if (pointAt is RectTransform)
        {
            // Added to the current anchored position rather than assigned, just as in
            // TutorialClicker.
            this.GetComponent<RectTransform>().anchoredPosition +=
                    GameUtils.PositionRelativeToRectTransform(pointAt.GetComponent<RectTransform>(),
                                                        GetComponent<RectTransform>());

            this.GetComponent<RectTransform>().anchoredPosition += new Vector2(offset.x, offset.y);
        }
        else
        {
            transform.position = (Vector3)(RectTransformUtility.WorldToScreenPoint(Camera.main,
                                                                            pointAt.position) +
                                                                            new Vector2(offset.x, offset.y));
        }

        float rotation = 0f;

        if (lockRotation)
        {
            rotation = rotationToLock;
        }
        else
        {
            // Puts the target in the same space the pointer was placed in, before computing the
            // facing angle.
            Vector3 pointAtPosition = pointAt is RectTransform ? pointAt.position : (Vector3)RectTransformUtility.WorldToScreenPoint(Camera.main, pointAt.position);
            Vector3 direction = (pointAtPosition - transform.position).normalized;
            rotation = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90;
        }

        _Container.transform.localRotation = Quaternion.Euler(0, 0, rotation);

        if (_Container.transform.localRotation.eulerAngles.z >= 0 &&
                _Container.transform.localRotation.eulerAngles.z < 180)
        {
            _Container.transform.localScale = new Vector3(-1f, 1f, 1f);
        }
        else
        {
            _Container.transform.localScale = Vector3.one;
        }
    }

    public void Hide()
    {
        _Image.transform.DOKill();
        _Image.transform.localPosition = Vector3.zero;
        _Container.SetActive(false);
    }
}
