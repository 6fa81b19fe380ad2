/*
 * Base class for store layout entries, each either a heading or an item, with alignment and size
 * fractions set in the inspector. Nesting follows the transform hierarchy: AddContentAsChild
 * parents items under a heading, Heading finds the enclosing heading, and RefreshView walks
 * everything below. Subclasses override Init and RefreshView for their own setup.
 */
using JalraTra.Core.Common;
using UnityEngine;
using UnityEngine.UI;

public abstract class StoreContentView : InteractableView
{
    [Header("Store Content View")]
    [SerializeField] private string _ContentName = "default";
    private int _ContentNumberID;
    private StoreScreenPopup _ContentScreen;
    #region Enums & Properties
    public enum StoreContentType : int { Heading, Item }
    public enum StoreContentHorizontalAlignment : int { Left, Center, Right }

    [field: SerializeField]
    public StoreContentType ContentType { get; protected set; }
    public string ContentName
    {
        get { return _ContentName; }
        set
        {
            _ContentName = value;
        }
    }    
    [SerializeField] private StoreContentHorizontalAlignment _Alignment = StoreContentHorizontalAlignment.Center;
    public StoreContentHorizontalAlignment ContentAlignment { get { return _Alignment; } }
    /// <summary>
    /// Width, height and padding are fractions limited by the inspector to the range 0.1..1.
    /// </summary>
    [SerializeField, Range(0.1f, 1.0f)] private float _ContentWidth = 1.0f;
    public float ContentWidth { get { return _ContentWidth; } }
    [SerializeField, Range(0.1f, 1.0f)] private float _ContentHeight = 1.0f;
    public float ContentHeight { get { return _ContentHeight; } }
    [SerializeField, Range(0.1f, 1.0f)] private float _ContentPadding = 0.0f;
    public float ContentPadding { get { return _ContentPadding; } }
    public bool NeedsRefresh { get; protected set; }
    public StoreContentView Heading
    {
        get
        {
            // The search starts at the parent because GetComponentInParent also checks the object
            // itself; the nearest ancestor view is returned only if it is a heading, otherwise
            // null, even when a heading sits higher up.
            StoreContentView heading = transform.parent != null ? transform.parent.GetComponentInParent<StoreContentView>() : null;
            if (heading != null && heading.ContentType == StoreContentType.Heading)
            {
                return heading;
            }
            return null;
        }
    }
    public StoreContentView[] ChildContent
    {
        get
        {
            // Includes this view itself and all deeper descendants on active objects, not only
            // direct children.
            return GetComponentsInChildren<StoreContentView>();
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Attempts to add a child (item) element to a heading
    /// Does nothing if no heading or the child element is also a heading
    /// </summary>
    public virtual void AddContentAsChild(StoreContentView content)
    {
        // Headings cannot nest: only non-heading content is reparented, and only under a heading.
        if (ContentType == StoreContentType.Heading && content != null && content.ContentType != StoreContentType.Heading)
        {
            content.transform.SetParent(this.transform);
        }
    }
    #endregion Methods


    public virtual void Init(StoreScreenPopup screen)
    {
        // Nothing by default
        // Provided for child classes
    }

    public virtual void RefreshView()
    {
        // Refreshes any child content
        StoreContentView[] children = ChildContent;
        foreach (StoreContentView content in children)
        {
            // recursive refresh!
            if (content != this)
            {
                content.RefreshView();
            }
        }
    }
}
