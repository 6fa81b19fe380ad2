/*
 * Removes the whole banner object from the scene when it is clicked.
 */
using UnityEngine;

public class StoreBannerView : MonoBehaviour
{
    public void HandleClick()
    {
        Destroy(this.gameObject);
    }
}
