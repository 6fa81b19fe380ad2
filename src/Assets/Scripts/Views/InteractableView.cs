/*
 * Passes a button click to listeners, along with this view, but only when the registered condition
 * check allows it.
 */
using JalraTra.Core.Common;
using UnityEngine;

public class InteractableView : MonoBehaviour
{
    [SerializeField]
    private string _ViewName = "Default";

    public string ViewName
    {
        get
        {
            return _ViewName;
        }
    }

    public delegate void OnClickedDelegate( InteractableView view );
    public event OnClickedDelegate OnClicked;

    public delegate bool OnConditionDelegate();
    public event OnConditionDelegate OnCondition;

    /// <summary>
    /// With no condition subscribed this returns false, whereas HandleButtonClick treats a missing
    /// condition as allowed. If several handlers are subscribed, only the last one's result counts.
    /// </summary>
    public bool CheckCondition()
    {
        return OnCondition != null && OnCondition();
    }

    public void HandleButtonClick()
    {
        if ( OnClicked != null )
        {
            if ( OnCondition == null || OnCondition() )
            {
                OnClicked( this );
            }
        }
    }
}
