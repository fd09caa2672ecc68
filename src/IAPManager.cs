using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The in-app purchases: the subscriptions that remove the ads and unlock every kit.
/// </summary>
public class IAPManager : MonoBehaviour, IStoreListener
{
    public const string SUBSCRIPTION_WEEK = "subscription_week";
    public const string SUBSCRIPTION_MONTH = "subscription_month";
    public const string SUBSCRIPTION_YEAR = "subscription_year";

    static readonly string[] subscriptions = { SUBSCRIPTION_WEEK, SUBSCRIPTION_MONTH, SUBSCRIPTION_YEAR };

    static IAPManager _instance;
    public static IAPManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("IAP Manager").AddComponent<IAPManager>();
            }
            return _instance;
        }
    }

    IStoreController storeController;

    /// <summary>
    /// True when one of the subscriptions is paid (has a receipt).
    /// </summary>
    public bool IsSubscribed
    {
        get { return storeController != null && subscriptions.Any(id => FindProduct(id).hasReceipt); }
    }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (string id in subscriptions)
        {
            builder.AddProduct(id, ProductType.Subscription);
        }

        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        storeController = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogWarning("IAP initialization failed: " + error);
    }

    /// <summary>
    /// A purchase is completed; the subscription then reads paid from the product's receipt.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.LogWarning("IAP purchase of " + product.definition.id + " failed: " + reason);
    }

    /// <summary>
    /// The store's product with that id, or null while the store is not ready.
    /// </summary>
    public Product FindProduct(string id)
    {
        return storeController != null ? storeController.products.WithID(id) : null;
    }
}
