/*
 * Plays the assigned shake clip on the Animation component whenever ShakeCamera is called.
 */
using UnityEngine;

public class CameraAnimator : MonoBehaviour
{
    [SerializeField]
    private Animation _Animation;

    [SerializeField]
    private AnimationClip _ShakeClip;

    public void ShakeCamera()
    {
        _Animation.clip = _ShakeClip;
        _Animation.Play();
    }
}
