/*
 * Lifts UI objects out of their hierarchy onto this canvas so they sit above an input-blocking
 * image during tutorials. For each lifted object it records the parent, position, scale, layout
 * group and scroll rect needed to put it back. MoveToCanvas records and reparents an object;
 * ReturnObjectWithID and ReturnAll reparent it and drop the record, then hide both blockers once
 * no records remain. Objects from world-space canvases are moved to their screen pixel and
 * rescaled to keep their apparent size, while others keep their world position. A parent layout
 * group is disabled while its child is lifted.
 */
using System.Collections.Generic;
using JalraTra.Core.Common;
using UnityEngine;
using UnityEngine.UI;

public class TutorialCanvas : Singleton<TutorialCanvas>
{
    /// <summary>
    /// Show activates exactly one of the two blockers; Hide deactivates both.
    /// </summary>
    [SerializeField]
    private Image _VisibleInputBlock;

    [SerializeField]
    private Image _InvisibleInputBlock;

    /// <summary>
    /// Snapshot taken by MoveToCanvas and used by ReturnObject to undo the move.
    /// </summary>
    private class CanvasedObject
    {
        public CanvasedObject(GameObject gameObject, Transform originalParent,
                                string registrationID, Vector3 originalPosition,
                                Vector3 originalScale, LayoutGroup layoutGroup,
                                ScrollRect scrollRect)
        {
            this.GameObject = gameObject;
            this.OriginalParent = originalParent;
            this.RegistrationID = registrationID;
            this.OriginalPosition = originalPosition;
            this.OriginalScale = originalScale;
            this.LayoutGroup = layoutGroup;
            this.ScrollRect = scrollRect;
        }

        public GameObject GameObject { get; private set; }

        public Transform OriginalParent { get; private set; }

        public string RegistrationID { get; private set; }

        public Vector3 OriginalPosition { get; private set; }

        public Vector3 OriginalScale { get; private set; }

        /// <summary>
        /// Null when the parent had no layout group or it was already disabled, so ReturnObject
        /// only re-enables groups this class turned off.
        /// </summary>
        public LayoutGroup LayoutGroup { get; private set; }

        public ScrollRect ScrollRect { get; private set; }
    }

    /// <summary>
    /// One record per lifted object, kept in insertion order.
    /// </summary>
    private List<CanvasedObject> _CanvasedObjects = new List<CanvasedObject>();

    /// <summary>
    /// Always updates the blockers, but registers and moves the object only if it is not already
    /// listed. registrationID is not checked for uniqueness, and ReturnObjectWithID acts on the
    /// first match.
    /// </summary>
    public void MoveToCanvas(GameObject gameObject, string registrationID,
                                bool showVisibleBlock)
    {
        Show(showVisibleBlock);

        // Make sure it's not already on-canvas
        if (_CanvasedObjects.Find(x => x.GameObject.Equals(gameObject)) == null)
        {
            // Only the immediate parent's group; it is disabled so it does not relayout the
            // remaining siblings while this child is away.
            LayoutGroup layoutGroup =
                    gameObject.transform.parent.GetComponent<LayoutGroup>();

            // Only disable layout group if it's an active layout group
            if (layoutGroup)
            {
                if (!layoutGroup.enabled)
                {
                    // An already-disabled group is stored as null, so returning the object will
                    // not turn it on.
                    layoutGroup = null;
                }
                else
                {
                    layoutGroup.enabled = false;
                }
            }

            // Searches the object itself and its ancestors.
            ScrollRect scrollRect =
                    gameObject.transform.GetComponentInParent<ScrollRect>();

            if (scrollRect && (!scrollRect.enabled))
            {
                scrollRect = null;
            }

            _CanvasedObjects.Add(new CanvasedObject(gameObject,
                                                    gameObject.transform.parent,
                                                    registrationID,
                                                    gameObject.transform.position,
                                                    gameObject.transform.localScale,
                                                    layoutGroup,
                                                    scrollRect));

            // The original parent's canvas decides which placement path is used.
            var parentCanvas = gameObject.transform.parent.GetComponentInParent<Canvas>();
            if (parentCanvas != null && parentCanvas.renderMode == RenderMode.WorldSpace)
            {
                var mainCamera = Camera.main;

                // Save original touch position
                Vector3 originalPosition = mainCamera.WorldToScreenPoint(gameObject.transform.position);

                // Calculate scale transform
                RectTransform originalGameObjectRect = gameObject.GetComponent<RectTransform>();
                RectTransform thisRectTransform = GetComponent<RectTransform>();

                float referencePixelsPerUnit =
                    parentCanvas.GetComponent<CanvasScaler>().referencePixelsPerUnit;

                // Converts the rect size to world units; for example, 200×100 at 100 pixels per
                // unit gives 2×1.
                Vector2 objectSize = originalGameObjectRect.sizeDelta / referencePixelsPerUnit;
                Vector3 lowerScreenPosition =
                    mainCamera.WorldToViewportPoint(gameObject.transform.position - new Vector3(objectSize.x, objectSize.y, 0f) / 2f);
                Vector3 topScreenPosition =
                    mainCamera.WorldToViewportPoint(gameObject.transform.position + new Vector3(objectSize.x, objectSize.y, 0f) / 2f);
                // Viewport span of the corners times this rect's size × 2. For example, a span of
                // 0.25×0.1 on an 800×600 rect gives 400×120, and dividing by 200×100 gives a scale
                // of 2×1.2.
                var scalingSize = Vector2.Scale(topScreenPosition - lowerScreenPosition, thisRectTransform.sizeDelta * 2f);
                Vector2 newSizeScale = new Vector2(scalingSize.x / originalGameObjectRect.sizeDelta.x, scalingSize.y / originalGameObjectRect.sizeDelta.y);

                // Move the object and resize
                gameObject.transform.SetParent(this.transform, worldPositionStays: false);
                gameObject.transform.position = originalPosition;
                gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x * newSizeScale.x,
                                                                gameObject.transform.localScale.y * newSizeScale.y,
                                                                1f);
            }
            else
            {
                // Unity adjusts local values so the object stays where and how it appeared.
                gameObject.transform.SetParent(this.transform, worldPositionStays: true);
            }
        }
    }

    public void Show(bool showVisibleBlock)
    {
        _VisibleInputBlock.gameObject.SetActive(showVisibleBlock);
        _InvisibleInputBlock.gameObject.SetActive(!showVisibleBlock);
    }

    public void Hide()
    {
        _VisibleInputBlock.gameObject.SetActive(false);
        _InvisibleInputBlock.gameObject.SetActive(false);
    }

    /// <summary>
    /// An unknown ID logs a warning and changes nothing.
    /// </summary>
    public void ReturnObjectWithID(string registrationID)
    {
        CanvasedObject canvasedObject =
                _CanvasedObjects.Find(x => x.RegistrationID.Equals(registrationID));

        if (canvasedObject == null)
        {
            Logging.LogWarning("TutorialCanvas::ReturnObjectWithID(string): " +
                                    "Could not find a canvased object with ID [" +
                                    registrationID + "].");
        }
        else
        {
            ReturnObject(canvasedObject);

            // Remove it from the canvased objects
            _CanvasedObjects.Remove(canvasedObject);


            HandleObjectReturned();
        }
    }

    public void ReturnAll()
    {
        for (int i = 0; i < _CanvasedObjects.Count; ++i)
        {
            ReturnObject(_CanvasedObjects[i]);
        }

        // Records are dropped only after every object has been returned.
        _CanvasedObjects.Clear();

        HandleObjectReturned();
    }

    /// <summary>
    /// Returns the object to its saved parent; if that parent no longer exists, the object is
    /// destroyed instead.
    /// </summary>
    private void ReturnObject(CanvasedObject canvasedObject)
    {
        if (canvasedObject.OriginalParent)
        {
            if (canvasedObject.GameObject)
            {
                // An inactive parent only triggers a warning; the object is still reparented.
                if (!canvasedObject.OriginalParent.gameObject.activeInHierarchy)
                {
                    Logging.LogWarning("TutorialCanvas.ReturnObject(CanvasedObject): " +
                                            "Returning object [" +
                                            canvasedObject.RegistrationID +
                                            "] to a parent that is no longer active.");
                }

                var parentCanvas = canvasedObject.OriginalParent.GetComponentInParent<Canvas>();
                if (parentCanvas != null && parentCanvas.renderMode == RenderMode.WorldSpace)
                {
                    canvasedObject.GameObject.transform.SetParent(canvasedObject.OriginalParent, worldPositionStays: true);
                    // Restores the saved world position and scale, undoing the rescale done by
                    // MoveToCanvas.
                    canvasedObject.GameObject.transform.position = canvasedObject.OriginalPosition;
                    canvasedObject.GameObject.transform.localScale = canvasedObject.OriginalScale;
                }
                else
                {
                    canvasedObject.GameObject.transform.SetParent(canvasedObject.OriginalParent, worldPositionStays: true);
                }

                // Re-enable layout group if we're on its last object
                if (canvasedObject.LayoutGroup
                    && _CanvasedObjects.FindAll(x => x.LayoutGroup == canvasedObject.LayoutGroup).Count == 1)
                {
                    canvasedObject.LayoutGroup.enabled = true;
                }
            }
        }
        else
        {
            Destroy(canvasedObject.GameObject);
        }
    }

    private void HandleObjectReturned()
    {
        if (_CanvasedObjects.Count == 0)
        {
            Hide();
        }
    }
}
