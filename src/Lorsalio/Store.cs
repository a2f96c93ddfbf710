using UnityEngine;

namespace Lorsalio
{
	/// <summary>
	/// The class which will perform the game <-> store tasks (i.e. provide the payment options, perform the purchase 
	/// process & then notify the game that the content has been purchased / activated).  On Android this is done
	/// via Google's Play Billing
	/// </summary>
  public class Store
  {
#if UNITY_ANDROID && !UNITY_EDITOR
	private static AndroidJavaClass s_storeInterface = null;
#endif
    private const string UnknownResponseString = "??";

    public static void Initalise()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
		try 
		{
			s_storeInterface = new AndroidJavaClass("com.dorbetor.sonicboomandroid.store.HLStoreInterface");
			s_storeInterface.CallStatic("Initialise", new object[]{ false });
		}
		catch (AndroidJavaException)
		{
			s_storeInterface = null;
		}
#endif
    }
	
	public static void Start()
	{

	}
	
    public static void Update()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
		if(s_storeInterface != null)
		{
			s_storeInterface.CallStatic("Update");
		}
#endif
    }
    public static ProductStateCode GetProductState(string ProductID)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
		if(s_storeInterface != null)
		{
			return (ProductStateCode)s_storeInterface.CallStatic<int>("GetProductInfo", new object[]{ ProductID });
		}
#endif
		return ProductStateCode.None;
    }

    public static string GetProductCost(string ProductID)
    {
        ProductStateCode state = GetProductState(ProductID);

#if UNITY_ANDROID && !UNITY_EDITOR
		if(s_storeInterface != null && state == ProductStateCode.Done)
		{
			return s_storeInterface.CallStatic<string>("GetProductInfoPrice");
		}
#endif
        return UnknownResponseString;
    }
	
	public static string GetProductCostClean(string ProductID)
	{
		ProductStateCode state = GetProductState(ProductID);

		#if UNITY_ANDROID && !UNITY_EDITOR
		if(s_storeInterface != null && state == ProductStateCode.Done)
		{
			return s_storeInterface.CallStatic<string>("GetProductInfoPriceClean");
		}
		#endif
		return UnknownResponseString;
	}

    public static string GetProductCurrencyCode(string ProductID)
    {
        ProductStateCode state = GetProductState(ProductID);

#if UNITY_ANDROID && !UNITY_EDITOR
		if(s_storeInterface != null && state == ProductStateCode.Done)
		{
			return s_storeInterface.CallStatic<string>("GetProductInfoCurrencyCode");
		}
#endif
        return UnknownResponseString;
    }

    public static string GetProductName(string ProductID)
    {
        ProductStateCode state = GetProductState(ProductID);

#if UNITY_ANDROID && !UNITY_EDITOR
		if(s_storeInterface != null && state == ProductStateCode.Done)
		{
			return s_storeInterface.CallStatic<string>("GetProductInfoName");
		}
#endif
        return UnknownResponseString;
    }

    public static string GetProductDesc(string ProductID)
    {
        ProductStateCode state = GetProductState(ProductID);

#if UNITY_ANDROID && !UNITY_EDITOR
		if(s_storeInterface != null && state == ProductStateCode.Done)
		{
			return s_storeInterface.CallStatic<string>("GetProductInfoDesc");
		}
#endif
        return UnknownResponseString;
    }
    public static bool RequestPayment(string productID, int quantity, string callbackData)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
		if(s_storeInterface != null)
		{
			return s_storeInterface.CallStatic<bool>("RequestPayment", new object[]{ productID, quantity, callbackData });
		}
#endif
        return false;
    }

    public static void ResetProductInfo()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        if (s_storeInterface != null)
        {
            s_storeInterface.CallStatic("StoreReset");
        }
#endif
    }

    public static void DirectPurchaseRequestedResult(string productID, bool Approved)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        if (s_storeInterface != null)
        {
            s_storeInterface.CallStatic("DirectPaymentResult", new object[] { productID, Approved });
        }
#endif
    }

    public static void RestorePurchases()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
		if(s_storeInterface != null)
		{
			s_storeInterface.CallStatic("RestorePurchases");
		}
#endif
    }

    public static void SetReceiptVerification(bool Flag)
    {
    }

    public static void RetryUnverifiedReceipts()
    {
    }

    public static void SetUserProperty(string key, string value)
    {
    }
  }
}
