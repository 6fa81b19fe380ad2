/*
 * Applies the skin named by the public SkinName field to the Spine skeleton once, in Start, so
 * SkinName must be set before then.
 */
using JalraTra.Core.Common;
using JalraTra.Core.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using Spine.Unity;

public class DraggedObjectView : MonoBehaviour
{
    [SerializeField]
    private SkeletonGraphic _DraggedSkeleton;

    public string SkinName;

    void Start () 
    {
        _DraggedSkeleton.Skeleton.SetSkin(SkinName);
	}
    
	void Update () 
    {
		
	}
}
