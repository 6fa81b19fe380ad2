/*
 * Guest spawn spot: sorting layer and order, entry offset and cached scroll slide; a positive
 * offset x flips the guest.
 */
using UnityEngine;

public class GuestHideAndSeekPoint : MonoBehaviour
{
    public string Layer;
    public int Order;
    public Vector3 AppearOffset = Vector3.zero;
    public float ScrollPosition = -1;

    public bool ShouldFlip()
    {
        return AppearOffset.x > 0;
    }
}
