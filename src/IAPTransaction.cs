/*
 * Holds one in-app purchase record. It is built from a Google Play purchase plus its product, from
 * a stored PlayerRecord, or parsed from JSON dictionaries whose keys are the field names, except
 * that Index is read from "yield". ToString prints every field for logs, with Index again under
 * "yield".
 */
using Prime31;
using System;
using System.Collections.Generic;

public partial class IAPTransaction
{
	public string productid;

	public string formattedprice;

	public string currencycode;

	/// <summary>
	/// Price in millionths of the currency unit; the PlayerRecord constructor turns a Score of 2.5
	/// into 2500000.
	/// </summary>
	public long priceamountmicros;

	public string producttitle;

	public string productdescription;

	public DateTime purchasetime;

	public string orderid;

	public string developerpayload;

	public string purchasetoken;

	public string signature;

	/// <summary>
	/// -1 when the record did not come from the store or the stored value failed to parse.
	/// </summary>
	public int purchasestate;

	public string verifyurl;

	/// <summary>
	/// Purchase quantity, taken from the qty or quantity constructor argument.
	/// </summary>
	public int Index;

	/// <summary>
	/// A blank record, filled field by field from a stored transaction.
	/// </summary>
	public IAPTransaction()
	{
	}

	public IAPTransaction(Prime31.GooglePurchase purchase, IAPProduct product, int qty)
	{
		this.productid = product.productId;
		this.formattedprice = product.price;
		this.currencycode = product.currencyCode;
		this.priceamountmicros = product.priceAmountMicros;
		this.producttitle = product.title;
		this.productdescription = product.description;
		this.purchasetime = new DateTime((long)purchase.purchaseTime / (long)1000);
		this.orderid = purchase.orderId;
		// Development builds always store the payload "Test" instead of the one on the purchase.
		if (Config.IsDevelopmentBuild())
		{
			this.developerpayload = "Test";
		}
		else
		{
			this.developerpayload = purchase.developerPayload;
		}
		this.purchasetoken = purchase.purchaseToken;
		this.signature = purchase.signature;
		this.purchasestate = (int)purchase.purchaseState;
		this.verifyurl = string.Empty;
		this.Index = qty;
	}

	/// <summary>
	/// Maps PlayerRecord fields onto the transaction; a purchase rebuilt this way has no token or
	/// signature, and its state is -1.
	/// </summary>
	internal IAPTransaction(PlayerRecord item, string developerpayload, int quantity)
	{
		this.productid = item.Tag;
		this.formattedprice = item.Note;
		this.currencycode = item.Title;
		this.priceamountmicros = (long)(item.Score * 1000000f);
		this.producttitle = item.Code;
		this.productdescription = item.Name;
		this.purchasetime = item.ExpiresAt;
		this.orderid = item.ImagePath;
		this.developerpayload = developerpayload;
		this.purchasetoken = string.Empty;
		this.signature = string.Empty;
		this.purchasestate = -1;
		this.verifyurl = item.Status;
		this.Index = quantity;
	}

	public override string ToString()
	{
		string str = string.Concat("<IAPTransaction> ", "productid: {", this.productid, "}");
		str = string.Concat(str, ", formattedprice: {", this.formattedprice, "}");
		str = string.Concat(str, ", currencycode: {", this.currencycode, "}");
		string str1 = str;
		str = string.Concat(new object[] { str1, ", priceamountmicros: {", this.priceamountmicros, "}" });
		str = string.Concat(str, ", producttitle: {", this.producttitle, "}");
		str = string.Concat(str, ", productdescription: {", this.productdescription, "}");
		str1 = str;
		// purchasetime is printed as the TotalSeconds of the span NetworkManager computes between
		// it and the Unix epoch, both converted to local time.
		str = string.Concat(new object[] { str1, ", purchasetime: {", NetworkManager.Instance.CalculateTimeSpan(this.purchasetime.ToLocalTime(), (new DateTime(1970, 1, 1, 0, 0, 0, 0)).ToLocalTime()).TotalSeconds, "}" });
		str = string.Concat(str, ", orderid: {", this.orderid, "}");
		str = string.Concat(str, ", developerpayload: {", this.developerpayload, "}");
		str = string.Concat(str, ", purchasetoken: {", this.purchasetoken, "}");
		str = string.Concat(str, ", signature: {", this.signature, "}");
		str1 = str;
		str = string.Concat(new object[] { str1, ", purchasestate: {", this.purchasestate, "}" });
		str = string.Concat(str, ", verifyurl: {", this.verifyurl, "}");
		str1 = str;
		return string.Concat(new object[] { str1, ", yield: {", this.Index, "}" });
	}

	public static List<IAPTransaction> transactionsFromJson(string json)
	{
		List<IAPTransaction> transactions = new List<IAPTransaction>();
		// When listFromJson returns null, the result is an empty list rather than null.
		List<object> dictionaries = json.listFromJson();
		if (dictionaries == null)
		{
			return transactions;
		}
		List<object>.Enumerator enumerator = dictionaries.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				// Each element must be a dictionary; any other element makes the cast throw.
				Dictionary<string, object> dictionary = (Dictionary<string, object>)enumerator.Current;
				transactions.Add(IAPTransaction.transactionFromDictionary(dictionary));
			}
		}
		finally
		{
			enumerator.Dispose();
		}
		return transactions;
	}

	public static IAPTransaction transactionFromJson(string json)
	{
		Dictionary<string, object> dictionary = json.dictionaryFromJson();
		if (dictionary == null)
		{
			// A null parse gives a blank transaction with default fields, never null.
			return new IAPTransaction();
		}
		return IAPTransaction.transactionFromDictionary(dictionary);
	}

	public static IAPTransaction transactionFromDictionary(Dictionary<string, object> dict)
	{
		// Every key is optional: an absent key leaves the field at its default (null string, zero
		// number, DateTime.MinValue).
		IAPTransaction item = new IAPTransaction();
		if (dict.ContainsKey("productid"))
		{
			item.productid = dict["productid"].ToString();
		}
		if (dict.ContainsKey("formattedprice"))
		{
			item.formattedprice = dict["formattedprice"].ToString();
		}
		if (dict.ContainsKey("currencycode"))
		{
			item.currencycode = dict["currencycode"].ToString();
		}
		// TryParse writes straight into the field; on failure the field is reset explicitly, so
		// "abc" gives 0.
		if (dict.ContainsKey("priceamountmicros") && !long.TryParse(dict["priceamountmicros"].ToString(), out item.priceamountmicros))
		{
			item.priceamountmicros = (long)0;
		}
		if (dict.ContainsKey("producttitle"))
		{
			item.producttitle = dict["producttitle"].ToString();
		}
		if (dict.ContainsKey("productdescription"))
		{
			item.productdescription = dict["productdescription"].ToString();
		}
		// An unparsable purchase time becomes the current UTC time, whereas an absent one stays
		// DateTime.MinValue.
		if (dict.ContainsKey("purchasetime") && !DateTime.TryParse(dict["purchasetime"].ToString(), out item.purchasetime))
		{
			item.purchasetime = DateTime.UtcNow;
		}
		if (dict.ContainsKey("orderid"))
		{
			item.orderid = dict["orderid"].ToString();
		}
		if (dict.ContainsKey("developerpayload"))
		{
			item.developerpayload = dict["developerpayload"].ToString();
		}
		if (dict.ContainsKey("purchasetoken"))
		{
			item.purchasetoken = dict["purchasetoken"].ToString();
		}
		if (dict.ContainsKey("signature"))
		{
			item.signature = dict["signature"].ToString();
		}
		// An unparsable state becomes -1, matching the state given to PlayerRecord-based
		// transactions.
		if (dict.ContainsKey("purchasestate") && !int.TryParse(dict["purchasestate"].ToString(), out item.purchasestate))
		{
			item.purchasestate = -1;
		}
		if (dict.ContainsKey("verifyurl"))
		{
			item.verifyurl = dict["verifyurl"].ToString();
		}
		// Quantity is read from the "yield" key; a bad value gives 0.
		if (dict.ContainsKey("yield") && !int.TryParse(dict["yield"].ToString(), out item.Index))
		{
			item.Index = 0;
		}
		return item;
	}
}
