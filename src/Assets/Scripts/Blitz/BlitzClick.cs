/*
 * Forwards each pointer-down on this object to any OnClick subscribers with the unchanged event
 * data, and does nothing when none are subscribed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BlitzClick : MonoBehaviour, IPointerDownHandler
{
    public delegate void ClickDelegate(PointerEventData eventData);

    public event ClickDelegate OnClick = null;
    
    public void OnPointerDown(PointerEventData eventData)
    {
        if (OnClick != null)
            OnClick(eventData);
    }
}
