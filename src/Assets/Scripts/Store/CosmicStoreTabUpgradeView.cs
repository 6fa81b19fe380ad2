/*
 * One upgrade cell in the cosmic store tab. SetData swaps the cell's icon for the upgrade's
 * thumbnail prefab, or shows the default icon, and marks the power level. A click raises OnClick
 * with the cell itself.
 */
using JalraTra.Core.Common;
using UnityEngine;
using UnityEngine.UI;

public class CosmicStoreTabUpgradeView : MonoBehaviour
{
    public delegate void OnClickDelegate(CosmicStoreTabUpgradeView upgrade);
    public event OnClickDelegate OnClick;

    [SerializeField]
    private GameObject _Icon;

    public GameObject Icon
    {
        get
        {
            return _Icon;
        }
    }

    [SerializeField]
    private GameObject _DefaultIcon;

    [SerializeField]
    private Button _Button;

    public PermanentUpgradeData Data;

    public void SetData(PermanentUpgradeData data)
    {
        Data = data;
        // Every child except the default icon is destroyed, including an earlier thumbnail, so
        // repeated SetData calls don't stack icons.
        foreach (Transform child in transform)
        {
            if (child.gameObject != _DefaultIcon)
            {
                Destroy(child.gameObject);
            }
        }
        if (Data.ThumbnailPrefab != null)
        {
            _Icon = Instantiate(data.ThumbnailPrefab, transform, false);
            var upgrade = _Icon.GetComponent<UpgradeIcon>();
            if (upgrade != null)
            {
                upgrade.SetBackground(Data.PowerLevel);
            }
            else
            {
                // For thumbnails without UpgradeIcon, a child whose name contains the power level
                // is shown and other children with "bg" in the name are hidden; e.g. power level 2
                // shows "bg2" and hides "bg1".
                foreach (Transform child in _Icon.transform)
                {
                    if (child.name.Contains(Data.PowerLevel.ToString()))
                    {
                        child.gameObject.SetActive(true);
                    }
                    else if (child.name.ToLower().Contains("bg"))
                    {
                        child.gameObject.SetActive(false);
                    }
                }
            }

            _DefaultIcon.SetActive(false);
        }
        else
        {
            _DefaultIcon.SetActive(true);
        }
    }

    public void SetInteractable(bool b)
    {
        if (_Button != null && _Button.interactable != b)
        {
            _Button.interactable = b;
        }
    }

    public void HandleClick()
    {
        if (OnClick != null)
        {
            OnClick(this);
        }
    }
}
