/*
 * Wraps OpenIAB in-app billing for a Unity component: OnEnable hooks handlers to OpenIAB events,
 * Init starts billing with a store key map, and Start maps one generic SKU to per-store SKUs. Once
 * billing is reported supported, a flag is set and every owned purchase is consumed through an
 * inventory query. Purchase and consume requests pass to OpenIAB only while that flag is true.
 * Successful purchases of the four stardust SKUs are consumed at once; any other SKU only logs a
 * warning.
 */
using UnityEngine;
using System.Collections.Generic;
using OnePF;

public class InAppBillingHelper : MonoBehaviour
{
    /// <summary>
    /// False until billingSupportedEvent fires, so PurchaseProduct and ConsumeProduct do nothing
    /// before then.
    /// </summary>
    bool _isBillingSupported = false;

    void OnEnable()
    {
        OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
        OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
        OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
        OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
        OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
        OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
        OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
    }

    private void consumePurchaseFailedEvent(string obj)
    {
    }

    private void consumePurchaseSucceededEvent(OnePF.Purchase obj)
    {
    }

    private void purchaseFailedEvent(string obj)
    {
    }

    private void purchaseSucceededEvent(Purchase obj)
    {
        switch (obj.Sku)
        {
            case "100k.stardust":
            case "10k.stardust":
            case "2k.stardust":
            case "50k.stardust":
                // Calls OpenIAB directly rather than ConsumeProduct, so the support flag is not
                // checked here.
                OpenIAB.consumeProduct(obj);
                break;
            default:
                Debug.LogWarning("Unknown SKU: " + obj.Sku);
                break;
        }
    }

    private void queryInventoryFailedEvent(string obj)
    {
    }

    public void ConsumeAll()
    {
        // Both handlers remove both subscriptions, so this pair is dropped after the first
        // inventory reply of either kind.
        OpenIABEventManager.queryInventorySucceededEvent += ConsumeAllQuerySucceed;
        OpenIABEventManager.queryInventoryFailedEvent += ConsumeAllQueryFailed;
        OpenIAB.queryInventory();
    }

    void ConsumeAllQueryFailed(string obj)
    {
        OpenIABEventManager.queryInventorySucceededEvent -= ConsumeAllQuerySucceed;
        OpenIABEventManager.queryInventoryFailedEvent -= ConsumeAllQueryFailed;
    }

    void ConsumeAllQuerySucceed(Inventory obj)
    {
        OpenIABEventManager.queryInventorySucceededEvent -= ConsumeAllQuerySucceed;
        OpenIABEventManager.queryInventoryFailedEvent -= ConsumeAllQueryFailed;
        // The purchases are copied to an array before each one is consumed.
        Purchase[] itemList = obj.GetAllPurchases().ToArray();
        foreach (Purchase item in itemList)
        {
            ConsumeProduct(item);
        }
    }

    private void queryInventorySucceededEvent(Inventory obj)
    {
    }

    private void billingNotSupportedEvent(string obj)
    {
        _isBillingSupported = false;
    }

    private void billingSupportedEvent()
    {
        _isBillingSupported = true;
        // Consumes anything still owned as soon as billing is confirmed.
        ConsumeAll();
    }

    public bool IsBillingSupported
    {
        get { return _isBillingSupported; }
    }

    public void Init()
    {
        Dictionary<string, string> map = new Dictionary<string, string>();
        map.Add(OpenIAB_Android.STORE_GOOGLE, "YOUR_GOOGLE_PLAY_PUBLIC_KEY");
        OpenIAB.init(map);
    }

    public void PurchaseProduct(string sku, string devPayLoad = "")
    {
        // A request made while billing is unsupported is dropped with no event raised.
        if (IsBillingSupported)
        {
            OpenIAB.purchaseProduct(sku, devPayLoad);
        }
    }

    public void ConsumeProduct(Purchase product)
    {
        if (IsBillingSupported)
        {
            OpenIAB.consumeProduct(product);
        }
    }

    void Start()
    {
        // Maps the generic name "sku" to a separate product ID for each store.
        OpenIAB.mapSku("sku", OpenIAB_iOS.STORE, "some.ios.sku");
        OpenIAB.mapSku("sku", OpenIAB_Android.STORE_GOOGLE, "google-play.sku");
    }
}
