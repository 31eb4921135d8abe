/*
 * Start registers every product as a consumable with the store, sets up the matching button, then
 * starts store initialization. OnInitialized later stores the controller that buying needs, and
 * until then BuyProductID shows a message instead of buying. When the store reports a purchase,
 * ProcessPurchase credits the product's gold, reports it to PlayFabManager and saves.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Gold packs sold through Unity IAP. Sets up one IAPButton per product and grants the gold when
/// the store reports a purchase.
/// </summary>
public class Shop : MonoBehaviour, IStoreListener
{
    #region # SINGLETON #

    /// <summary>
    /// Awake sets this field, so Instance returns the last Shop to wake.
    /// </summary>
    private static Shop _instance;
    public static Shop Instance { get { return _instance; } }

    #endregion

    #region # CONFIG #

    [SerializeField]
    private ShopProduct[] _products;

    // Button i sells product i.
    [SerializeField]
    private IAPButton[] _buttons;

    [Serializable]
    public class ShopProduct
    {
        public string id;
        public int gold;
        public float bonus;
        public string price;
        public Sprite icon;
    }

    #endregion

    #region # PRIVATE #

    /// <summary>
    /// This stays null until OnInitialized, which comes after Start and only if store
    /// initialization succeeds.
    /// </summary>
    private IStoreController _controller;

    #endregion

    #region # METHODS #

    private void Awake()
    {
        _instance = this;
    }

    private void Start()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        for (int i = 0; i < _products.Length; i++)
        {
            ShopProduct p = _products[i];
            builder.AddProduct(p.id, ProductType.Consumable);
            // Products past the button count are still registered but get no button, and buttons
            // past the product count are left alone.
            if (i < _buttons.Length)
                _buttons[i].Setup(i, p.icon, p.gold, p.price, (decimal)p.bonus, p.id);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public void BuyConsumable(int id)
    {
        // Here id is an index into _products, not a store id.
        BuyProductID(_products[id].id);
    }

    public void BuyProductID(string id)
    {
        Product product = _controller == null ? null : _controller.products.WithID(id);
        if (product == null || !product.availableToPurchase)
        {
            MainMenu.Instance.ShowMessage("The store is not available. Please try again later");
            return;
        }
        _controller.InitiatePurchase(product);
    }

    #endregion

    #region # STORE #

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _controller = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogError("Store initialization failed: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        foreach (ShopProduct p in _products)
        {
            // Every entry with the purchased id is credited, so two entries sharing an id pay
            // twice, and an unknown id pays nothing.
            if (p.id == args.purchasedProduct.definition.id)
            {
                SaveManager.Instance.Data.Gold += p.gold;
                PlayFabManager.Instance.OnGoldChanged(p.gold, true);
                SaveManager.Instance.Save();
            }
        }
        // Complete tells Unity IAP the purchase is finished, even when no product matched.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        MainMenu.Instance.ShowMessage("Purchase failed: " + reason);
    }

    #endregion
}
