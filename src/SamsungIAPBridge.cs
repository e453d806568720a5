/*
 * Connects Unity to an in-app purchase object on the Java side through
 * AndroidJavaClass/AndroidJavaObject. Awake keeps one instance, and only when the bundle
 * identifier matches mPackageName. The Init coroutine polls until the Java activity class and its
 * static "instance" field are available, then sends the group ID, this GameObject's name and the
 * purchase mode. Requests (GetItems, GetInbox, BuyItem) are Java calls, and results arrive through
 * the string-argument callback methods. Item lists build up one item at a time: GetItems clears
 * mItems, each callbackOnGetOneItem appends a parsed item, and callbackOnGetAllItems hands the
 * list to onPurchaseInfo subscribers. Payment and login results go to the static Action fields.
 */
using System;using System.Collections;using System.Collections.Generic;using System.Runtime.CompilerServices;using UnityEngine;

public class SamsungIAPBridge : MonoBehaviour
{
    /// <summary>
    /// Set by other code; each is invoked from its callback only when non-null.
    /// </summary>
    internal static Action<string> Success;
    internal static Action<string> Failure;
    internal static Action<string> LoginSuccess;
    internal static Action<string> LoginFailure;

    /// <summary>
    /// Awake destroys this component when the running bundle identifier differs from this value.
    /// </summary>
    public const string mPackageName = "com.example.android.raidsofglory.rowsamsung";
    public const string mGroupID = "YOUR_SAMSUNG_ITEM_GROUP_ID";

    public static SamsungIAPBridge instance;

    static private string mActivityClassName = mPackageName + ".MainActivity";
    static private string mInterfaceSetIAPsettings = "setIAPsettings";
    static private string mInterfaceGetItems = "getItems";
    static private string mInterfaceGetInbox = "getInbox";
    static private string mInterfaceBuy = "buy";
    /// <summary>
    /// Each item string from Java must split on mSeperator into exactly this many fields.
    /// </summary>
    static private int mFieldNumber = 6;
    static private char mSeperator = '|';
    /// <summary>
    /// Created by GetItems, which must run before callbackOnGetOneItem appends to it.
    /// </summary>
    static private List<IAPItem> mItems;
    static private List<string> mInboxItems;
    static private AndroidJavaClass mBaseclass;
    static private AndroidJavaObject mSamsungIAP;
    internal static bool isSamsungLoginSuccessful;
    internal static IAPMode mIAPMode;

    //class to represent one IAP item on Samsung store
    public class IAPItem
    {
        public string mID;
        public string mName;
        public string mPrice;
        public string mFormattedPrice;
        public string mCurrency;
        public string mDescription;

        public IAPItem(string[] fields)
        {
            // With a wrong field count every field stays null; callbackOnGetOneItem checks the
            // count before constructing.
            if (fields == null || fields.Length != mFieldNumber)
                return;

            mID = fields[0];
            mName = fields[1];
            mPrice = fields[2];
            mFormattedPrice = fields[3];
            mCurrency = fields[4];
            mDescription = fields[5];
        }
    }

    // purchase modes passed to the Samsung IAP settings
    internal enum IAPMode
    {
        IAPMode_Success = 0,
        IAPMode_Fail = 1,
        IAPMode_Commercial = 2,
    }

    #region Event handlers
    internal delegate void OnPurchaseHandler(ref List<IAPItem> items, string items_string);
    static private volatile OnPurchaseHandler m_callEvent;

    /// <summary>
    /// Add and remove are synchronized, and the backing delegate is volatile.
    /// </summary>
    internal static event OnPurchaseHandler onPurchaseInfo { 
        [MethodImpl(MethodImplOptions.Synchronized)] add { m_callEvent += value; }
        [MethodImpl(MethodImplOptions.Synchronized)] remove { m_callEvent -= value; }
    }
    #endregion

    #region Mono functions
    public void Awake()
    {
        isSamsungLoginSuccessful = false;

        if (Application.bundleIdentifier != mPackageName)
        {
            // Destroys only this component, not its GameObject.
            Destroy(this);
            return;
        }

        // The first instance is kept; later ones destroy themselves.
        if (instance == null)
            instance = this;
        else
        {
            Destroy(this);
            return;
        }
        StartCoroutine(Init());
    }
    #endregion // Mono functions

    #region Bridge setup
    internal void SamsungInit()
    {
        Log("SamsungIAPBridge Init");
        isSamsungLoginSuccessful = false;
        Log("SamsungIAPBridge Init coroutine starting");
        if (Application.bundleIdentifier == mPackageName)
        {
            StopCoroutine(Init());
            StartCoroutine(Init());
        }
    }

    IEnumerator Init()
    {
        Log("Waiting for IAP class");
        // Waits before the first lookup, then retries every Yielders.Get(0.3f) until the Java
        // class and instance both exist.
        yield return Yielders.Get(2.0f);

        while (mBaseclass == null)
        {
            yield return Yielders.Get(0.3f);
            mBaseclass = new AndroidJavaClass(mActivityClassName);
            // Unity's overloaded null check becomes true once the component is destroyed, which
            // ends the coroutine.
            if (this == null)
                yield break;
        }

        Log("Waiting for IAP instance");
        while (mSamsungIAP == null)
        {
            yield return Yielders.Get(0.3f);
            mSamsungIAP = mBaseclass.GetStatic<AndroidJavaObject>("instance");
            if (this == null)
                yield break;
        }

        // Development builds use IAPMode_Success; all others use IAPMode_Commercial.
        if (Config.IsDevelopmentBuild()) SamsungIAPBridge.mIAPMode = IAPMode.IAPMode_Success;
        else SamsungIAPBridge.mIAPMode = IAPMode.IAPMode_Commercial;

        Log("Samsung Purchase mode set to " + mIAPMode.ToString());
        SetIAPsettings(mGroupID, (int)SamsungIAPBridge.mIAPMode);
    }
    #endregion

    #region IAP Functions

    // calls java function to set API settings like group ID and purchase mode etc
    private void SetIAPsettings(string groupID, int purchaseMode)
    {
        Log(mInterfaceSetIAPsettings);
        // The Java method receives the group ID, this GameObject's name and the mode as an int.
        mSamsungIAP.Call(mInterfaceSetIAPsettings, groupID, gameObject.name, purchaseMode);
    }

    // call java function to return all items
    internal void GetItems(IAPMode mode)
    {
        // The list is cleared even when the Java object is not ready, so callers see an empty list
        // rather than old items.
        mItems = new List<IAPItem>();

        if (mSamsungIAP == null)
        {
            return;
        }

        mSamsungIAP.Call(mInterfaceGetItems, (int)mode);
    }

    // Callback from java, appending data of one item to list
    internal void callbackOnGetOneItem(string data)
    {
        if (this == null) return;

        if (string.IsNullOrEmpty(data))
        {
            Error("callbackOnGetOneItem IsNullOrEmpty data");
            return;
        }
        string[] strData = data.Split(mSeperator);
        if (strData == null || strData.Length != mFieldNumber)
        {
            Error("callbackOnGetOneItem fields null or not enough strings");
            return;
        }
        mItems.Add(new IAPItem(strData));
    }
    
    // callback from java, returning list of items in one string
    internal void callbackOnGetAllItems(string data)
    {
        if (this == null) return;

        if (m_callEvent != null)
        {
            // Passed by ref so a handler may replace the list, along with the raw string from
            // Java.
            m_callEvent(ref mItems, data);
        }
    }
    
    // call java function to return inbox item
    internal void GetInbox()
    {
        // Like GetItems, this clears the inbox list before the Java call that fills it.
        mInboxItems = new List<string>();

        if (mSamsungIAP == null)
        {
            return;
        }
        mSamsungIAP.Call(mInterfaceGetInbox);
    }
    
    // Callback from java, appending data of one inbox item to list
    internal void callbackOnGetOneInbox(string data)
    {
        if (this == null) return;

        if (string.IsNullOrEmpty(data))
        {
            Error("callbackOnGetOneInbox IsNullOrEmpty data");
            return;
        }
        mInboxItems.Add(data);
    }
    
    // callback from java, returning list of items in one string
    internal void callbackOnGetAllInbox(string data)
    {
        if (this == null) return;
    }
    
    // call java function to execute buy Item of id itemID
    internal void BuyItem(string itemID)
    {
        if (this == null) return;

        if (mSamsungIAP == null)
        {
            return;
        }
        mSamsungIAP.Call(mInterfaceBuy, itemID);
    }
    #endregion

    #region Callbacks

    // Success callback from java
    internal void callbackOnPaymentSuccess(string itemID)
    {
        if (this == null) return;

        if (Success != null)
            Success(itemID);
    }
    
    // failure callback from java
    internal void callbackOnPaymentFailure(string message)
    {
        if (this == null) return;

        if (Failure != null)
            Failure(message);
    }

    internal void callbackOnLoginSuccess(string ownerId)
    {
        if (this == null) return;
        // Set before LoginSuccess runs, so handlers already see the flag as true.
        SamsungIAPBridge.isSamsungLoginSuccessful = true;
        if (LoginSuccess != null)
            LoginSuccess(ownerId);
    }

    internal void callbackOnLoginFailure(string message)
    {
        if (this == null) return;

        if (LoginFailure != null)
            LoginFailure(message);
    }
    #endregion // Callbacks

    #region Debug Function Wrappers
    /// <summary>
    /// Discards messages; only Error writes to the console, with the "Purchase: " prefix.
    /// </summary>
    private static void Log(string message)
    {}

    private static void Error(string message)
    {
        Debug.LogError("Purchase: " + message);
    }
    #endregion // Debug Function Wrappers
}
