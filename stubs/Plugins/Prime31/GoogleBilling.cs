// Stand-in for Prime31's Google Play In-App Billing plug-in (GoogleIAB, GoogleIABManager,
// GooglePurchase, GoogleSkuInfo) and its cross-platform IAP wrapper (IAP, IAPProduct). Billing
// answers unpaid: the service binds, but no product is known or owned, and every purchase is
// cancelled. Only a test's own call through BillingTestHooks makes products known or purchases
// go through. Answers arrive on a later frame through the GoogleIABManager events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using UnityEngine;

namespace Prime31
{
	public enum GooglePurchaseState
	{
		Purchased,
	}

	public class GooglePurchase
	{
		public string packageName;
		public string orderId;
		public string productId;
		public string developerPayload;
		public string type;
		public long purchaseTime;
		public GooglePurchaseState purchaseState;
		public string purchaseToken;
		public string signature;
		public string originalJson;

		public override string ToString()
		{
			return string.Format("<GooglePurchase> packageName: {0}, orderId: {1}, productId: {2}, developerPayload: {3}, purchaseToken: {4}, purchaseState: {5}, signature: {6}, type: {7}",
				packageName, orderId, productId, developerPayload, purchaseToken, purchaseState, signature, type);
		}
	}

	public class GoogleSkuInfo
	{
		public string title;
		public string price;
		public string type;
		public string description;
		public string productId;
		public string priceCurrencyCode;

		public override string ToString()
		{
			return string.Format("<GoogleSkuInfo> title: {0}, price: {1}, type: {2}, description: {3}, productId: {4}, priceCurrencyCode: {5}",
				title, price, type, description, productId, priceCurrencyCode);
		}
	}

	public class IAPProduct
	{
		public string productId;
		public string title;
		public string price;
		public string description;
		public string currencyCode;
		public long priceAmountMicros;

		public override string ToString()
		{
			return string.Format("<IAPProduct> productId: {0}, title: {1}, price: {2}, description: {3}", productId, title, price, description);
		}
	}

	/// <summary>The events through which the billing plug-in answers.</summary>
	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void RaiseBillingSupported()
		{
			if (billingSupportedEvent != null) billingSupportedEvent();
		}

		internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
		}

		internal static void RaiseQueryInventoryFailed(string error)
		{
			if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error);
		}

		internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
		{
			if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
		}

		internal static void RaisePurchaseFailed(string error, int response)
		{
			if (purchaseFailedEvent != null) purchaseFailedEvent(error, response);
		}

		internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
		{
			if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
		}

		internal static void RaiseConsumePurchaseFailed(string error)
		{
			if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error);
		}
	}

	public static class GoogleIAB
	{
		// Google Play billing response codes.
		internal const int ResponseUserCanceled = 1;
		internal const int ResponseItemUnavailable = 4;

		private static bool bound;
		private static bool logging;
		private static bool autoVerifySignatures;

		internal static void Log(string message)
		{
			if (logging)
			{
				Debug.Log("[GoogleIAB] " + message);
			}
		}

		/// <summary>Binds the billing service; billingSupportedEvent follows.</summary>
		public static void init(string publicKey)
		{
			bound = true;
			Log("init");
			P31Dispatcher.Later(GoogleIABManager.RaiseBillingSupported);
		}

		public static void enableLogging(bool shouldEnable)
		{
			logging = shouldEnable;
		}

		public static void setAutoVerifySignatures(bool shouldVerify)
		{
			autoVerifySignatures = shouldVerify;
			Log("auto verify signatures: " + autoVerifySignatures);
		}

		/// <summary>The owned purchases and the known products among skus.</summary>
		public static void queryInventory(string[] skus)
		{
			if (!bound)
			{
				P31Dispatcher.Later(() => GoogleIABManager.RaiseQueryInventoryFailed("Billing service is not bound"));
				return;
			}
			List<GooglePurchase> purchases = new List<GooglePurchase>(BillingTestHooks.owned);
			List<GoogleSkuInfo> skuInfos = new List<GoogleSkuInfo>();
			foreach (IAPProduct product in BillingTestHooks.FindProducts(skus))
			{
				skuInfos.Add(new GoogleSkuInfo
				{
					title = product.title,
					price = product.price,
					type = "inapp",
					description = product.description,
					productId = product.productId,
					priceCurrencyCode = product.currencyCode,
				});
			}
			P31Dispatcher.Later(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, skuInfos));
		}

		public static void purchaseProduct(string sku)
		{
			purchaseProduct(sku, string.Empty);
		}

		/// <summary>
		/// Cancelled, unless a test allowed purchases and made the product known: then the product
		/// is owned and purchaseSucceededEvent reports the purchase.
		/// </summary>
		public static void purchaseProduct(string sku, string developerPayload)
		{
			Log("purchase " + sku);
			if (!bound || !BillingTestHooks.purchasesGoThrough)
			{
				P31Dispatcher.Later(() => GoogleIABManager.RaisePurchaseFailed("User canceled.", ResponseUserCanceled));
				return;
			}
			if (BillingTestHooks.FindProducts(new[] { sku }).Count == 0)
			{
				P31Dispatcher.Later(() => GoogleIABManager.RaisePurchaseFailed("Item unavailable: " + sku, ResponseItemUnavailable));
				return;
			}
			GooglePurchase purchase = BillingTestHooks.MakePurchase(sku, developerPayload);
			BillingTestHooks.owned.Add(purchase);
			P31Dispatcher.Later(() => GoogleIABManager.RaisePurchaseSucceeded(purchase));
		}

		/// <summary>Consumes an owned product (it is no longer owned); an unowned one fails.</summary>
		public static void consumeProduct(string sku)
		{
			GooglePurchase purchase = BillingTestHooks.owned.Find(p => p.productId == sku);
			if (purchase == null)
			{
				P31Dispatcher.Later(() => GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku));
				return;
			}
			BillingTestHooks.owned.Remove(purchase);
			P31Dispatcher.Later(() => GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase));
		}
	}

	/// <summary>Prime31's cross-platform purchase wrapper, on its Android side (GoogleIAB).</summary>
	public static class IAP
	{
		public static void init(string androidPublicKey)
		{
			GoogleIAB.init(androidPublicKey);
		}

		/// <summary>The known products among androidSkus, handed over on a later frame.</summary>
		public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
		{
			List<IAPProduct> products = BillingTestHooks.FindProducts(androidSkus);
			P31Dispatcher.Later(() =>
			{
				if (completionHandler != null)
				{
					completionHandler(products);
				}
			});
		}
	}

	/// <summary>
	/// For tests only: no game code calls these. By default the billing stand-in knows no
	/// product, owns nothing and cancels every purchase.
	/// </summary>
	public static class BillingTestHooks
	{
		internal static readonly List<IAPProduct> products = new List<IAPProduct>();
		internal static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
		internal static bool purchasesGoThrough;
		private static int orderCount;

		/// <summary>Makes these products known to the store (prices, titles).</summary>
		public static void SetProductsForTests(params IAPProduct[] known)
		{
			products.Clear();
			products.AddRange(known);
		}

		/// <summary>When true, a purchase of a known product succeeds and the product is owned.</summary>
		public static void SetPurchasesGoThroughForTests(bool goThrough)
		{
			purchasesGoThrough = goThrough;
		}

		/// <summary>Back to the default: no products, nothing owned, purchases cancelled.</summary>
		public static void ResetForTests()
		{
			products.Clear();
			owned.Clear();
			purchasesGoThrough = false;
		}

		internal static List<IAPProduct> FindProducts(string[] skus)
		{
			List<IAPProduct> found = new List<IAPProduct>();
			if (skus == null)
			{
				return found;
			}
			foreach (IAPProduct product in products)
			{
				if (Array.IndexOf(skus, product.productId) >= 0)
				{
					found.Add(product);
				}
			}
			return found;
		}

		internal static GooglePurchase MakePurchase(string sku, string developerPayload)
		{
			orderCount++;
			long time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			string orderId = "TEST." + orderCount.ToString(CultureInfo.InvariantCulture);
			string token = Guid.NewGuid().ToString("N");
			Dictionary<string, object> json = new Dictionary<string, object>
			{
				{ "orderId", orderId },
				{ "packageName", Application.identifier },
				{ "productId", sku },
				{ "purchaseTime", time },
				{ "purchaseState", 0 },
				{ "developerPayload", developerPayload },
				{ "purchaseToken", token },
			};
			return new GooglePurchase
			{
				packageName = Application.identifier,
				orderId = orderId,
				productId = sku,
				developerPayload = developerPayload,
				type = "inapp",
				purchaseTime = time,
				purchaseState = GooglePurchaseState.Purchased,
				purchaseToken = token,
				signature = string.Empty,
				originalJson = JsonSerializer.Serialize(json),
			};
		}
	}
}
