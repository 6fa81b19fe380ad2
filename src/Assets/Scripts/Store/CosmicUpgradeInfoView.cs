/*
 * A popup that shows an upgrade's localized title and description with a copy of its icon;
 * clicking it closes the popup.
 */
using JalraTra.Core.Common;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class CosmicUpgradeInfoView : MonoBehaviour, IPointerClickHandler
{
    private bool _Initialized;

    [SerializeField]
    private GameObject _IconHolder;

    [SerializeField]
    private Popup _Popup;

    [SerializeField]
    private TextMeshProUGUI _TitleText;

    [SerializeField]
    private TextMeshProUGUI _DescriptionText;

    [SerializeField]
    private Backdrop _BackDropView;

    void Update()
    {
    }

    /// <summary>
    /// title and desc are localization keys. Existing icons are destroyed before the new copy is
    /// placed at the holder's local origin, and a null prefab leaves the holder empty.
    /// </summary>
    public void RefreshView(string title, string desc, GameObject iconPrefab)
    {
        _TitleText.text = Singleton<StringLocalization>.Instance.GetString(title);
        _DescriptionText.text = Singleton<StringLocalization>.Instance.GetString(desc);
        foreach(Transform child in _IconHolder.transform)
        {
            Destroy(child.gameObject);
        }

        if (iconPrefab != null)
        {
            var go = Instantiate(iconPrefab, Vector3.zero, Quaternion.identity, _IconHolder.transform);
            go.transform.localPosition = Vector3.zero;
        }

        _Popup.OpenPopup();
    }

    /// <summary>
    /// A pointer click anywhere on this view closes the popup.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        HandleClick();
    }

    public void HandleClick()
    {
        _Popup.ClosePopup();
    }
}
