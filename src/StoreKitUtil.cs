using UnityEngine;
using Zenlarel;
using LuaInterface;
using System.Runtime.InteropServices;

public class StoreKitUtil : Zenlarel.Module
{
    public const string ON_PURCHASED = "OnPurchased";
    public const string ON_RESTORE_PURCHASES = "OnRestorePurchases";

    [DllImport("__Internal")]
    private static extern void _iap_purchase(string productId);
    [DllImport("__Internal")]
    private static extern void _iap_restorePurchases();
    [DllImport("__Internal")]
    private static extern void _iap_verifyPurchase(string productId);

    /// <summary>
    /// Creates and registers the module on first access if AppFacade has none, so callers never get
    /// null.
    /// </summary>
    public static StoreKitUtil Instance
    {
        get
        {
            StoreKitUtil skUtil = AppFacade.Instance.GetModule<StoreKitUtil>();
            if (skUtil != null)
            {
                return skUtil;
            }
            return AppFacade.Instance.AddModule<StoreKitUtil>();
        }
    }

    public static void Purchase(string productId)
    {
#if UNITY_IPHONE && !UNITY_EDITOR
        _iap_purchase(productId);
#endif
    }

    public static void RestorePurchases()
    {
#if UNITY_IPHONE && !UNITY_EDITOR
        _iap_restorePurchases();
#endif
    }

    public static void VerifyPurchase(string productId)
    {
#if UNITY_IPHONE && !UNITY_EDITOR
        _iap_verifyPurchase(productId);
#endif
    }

    /// <summary>
    /// Forwards the raw string unparsed to ON_PURCHASED listeners under the key "jsonData".
    /// </summary>
    public void _Iap_OnPurchased(string jsonData)
    {
        DynamicDictionary args = new DynamicDictionary();
        args.set("jsonData", jsonData);
        Notify(ON_PURCHASED, args);
    }

    /// <summary>
    /// Forwards the restore state string unchanged to ON_RESTORE_PURCHASES listeners under the key
    /// "state".
    /// </summary>
    public void _Iap_OnRestorePurchases(string state)
    {
        DynamicDictionary args = new DynamicDictionary();
        args.set("state", state);
        Notify(ON_RESTORE_PURCHASES, args);
    }

    private LuaEventEmitter<LuaEventListener> emitter = new LuaEventEmitter<LuaEventListener>();

    public void AddListener(string key, LuaFunction luaFunc, LuaTable luaTable)
    {
        emitter.AddListener(key, luaFunc, luaTable);
    }

    public void RemoveListener(string key, LuaFunction luaFunc, LuaTable luaTable)
    {
        emitter.RemoveListener(key, luaFunc, luaTable);
    }

    public void RemoveAllListeners(LuaTable luaTable)
    {
        emitter.RemoveAllListeners(luaTable);
    }

    public void Clear()
    {
        emitter.Clear();
    }

    public void Notify(string key, DynamicDictionary args)
    {
        emitter.Notify(key, args);
    }

    /// <summary>
    /// Drops every registered Lua listener when the module is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        Clear();
    }
}
