using JalraTra.Core.Common;
using TMPro;
using UnityEngine;

public class StoreItemView : MonoBehaviour
{
    #region Enums
    public delegate void ClickDelegate(StoreItemView item);
    public enum Currency { Suds, Ducks }
    #endregion

    [SerializeField] public string Product;
    [SerializeField] public Currency UsedCurrency = Currency.Suds;
    [SerializeField] public int Cost = 0;
    [SerializeField] public int Quantity = 1;
    [SerializeField] public GachaStoreView _StoreView;
    // has the item been added to the store view?
    private bool _Active = false;
    [SerializeField] private TextMeshProUGUI _CostText;
    [SerializeField] private TextMeshProUGUI _QuantityText;
    public event ClickDelegate OnClick;

    [System.Serializable]
    public struct TextType { public string ID; public string Text; public TextMeshProUGUI Displayed; }
    // How many "sets" of items we have in our inventory, according to the current scenario
    // In other words, how many times we are able to sell this object.
    public int StoredInventory
    {
        get
        {
            int inventory = Singleton<PrideRixSave>.Instance.CurrentScenario.GetInventoryAmount(Product);
            // Integer division counts whole sets only: 7 in inventory with a Quantity of 3 gives
            // 2. A Quantity of zero or less returns 0 rather than dividing by zero.
            return Quantity <= 0 ? 0 : inventory / Quantity;
        }
    }
    
    
    public void SetData()
    {

        if (_CostText != null)
        {
            _CostText.text = "<sprite name=\"Ducks\">" + Cost;
        }

        if (_QuantityText != null)
        {
            _QuantityText.text = Quantity.ToString();
        }
    }
    private void Update()
    {
        // The item registers with the store view once, on the first frame a view is assigned.
        // _Active stops it from being added again.
        if (!_Active && _StoreView != null)
        {
            _Active = true;
            _StoreView.AddStoreItem(this);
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
