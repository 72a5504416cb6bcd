/*
 * Gathers the string and number constants shared by the online code: locale codes, book types, age
 * ranges, server error codes and store-id fragments. It also defines two serializable records.
 * ProductsPageData describes one page of a paged listing and can be copied and cleaned up.
 * IAPProductID holds one in-app purchase product's ids, price, state and receipt.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using com.dradanor.utils;


public class OnlineServiceAPI : MonoBehaviour
{
    /// <summary>
    /// The bare language prefixes end in an underscore, so a full locale code such as en_US begins
    /// with them.
    /// </summary>
    public const string english = "en_";
    public const string en_US = "en_US";
    public const string en_UK = "en_UK";
    
    public const string arabic = "ar_";
    public const string ar_SA = "ar_SA";
    public const string ar_AE = "ar_AE";
    public const string ar_BH = "ar_BH";
    
    /// <summary>
    /// The space between the words is written as '+', which is how a space appears in an encoded
    /// query string.
    /// </summary>
    public const string pictureBook = "picture+book";
    public const string chapterBook = "chapter+book";
    public const string comic = "comic";
    
    public const string token = "token";

    public const string ageRange1 = "0-3";
    public const string ageRange2 = "4-6";
    public const string ageRange3 = "7+";
    public const string popular = "popular";

    public const string strCode = "code";
    /// <summary>
    /// These error codes are held as strings rather than numbers.
    /// </summary>
    public const string strErrorCode_EmailAlreadyTaken = "103"; 
    public const string strErrorCode_NeedToResetPassword = "107";
    public const string strErrorCode_MaxDevicesReached = "108";

    public const int MIN_PASSWORD_LENGTH = 3;

    public const string strCollectionInAppStoreID = "_collection_";
    public const string strComicInAppStoreID = "_mc";
}


[Serializable]
public class ProductsPageData
{

    public int overallTotalItems;
    public int itemCount;
    public int pageIndex;
    public int lastPageIndex;
    public string nextPageURL;
    public string previousPageURL;
    public int fromItemIndex;
    public int toItemIndex;



    /// <summary>
    /// The URLs start as empty strings rather than null, so ConvertNullTexts can call ToLower on a
    /// freshly built object.
    /// </summary>
    public ProductsPageData()
    {
        overallTotalItems = 0;
        itemCount=0;
        pageIndex = 0;
        lastPageIndex=0;
        nextPageURL = string.Empty;
        previousPageURL = string.Empty;
        fromItemIndex = 0;
        toItemIndex = 0;
    }


    /// <summary>
    /// Copies field by field, so any new field must also be added here. A null source throws.
    /// </summary>
    public ProductsPageData(ProductsPageData source)
    {
        overallTotalItems = source.overallTotalItems;
        itemCount = source.itemCount;
        pageIndex = source.pageIndex;
        lastPageIndex = source.lastPageIndex;
        nextPageURL = source.nextPageURL;
        previousPageURL = source.previousPageURL;
        fromItemIndex = source.fromItemIndex;
        toItemIndex = source.toItemIndex;
    }



    public void ConvertNullTexts()
    {
        if (nextPageURL.ToLower().Equals("null"))
        {
            nextPageURL = string.Empty;
        }

        if (previousPageURL.ToLower().Equals("null"))
        {
            previousPageURL = string.Empty;
        }
    }
}

[Serializable]
public class IAPProductID
{
    public string appStoreIDLowerCase;
    public string appStoreSpecificID;
    public string localizedPrice;
    public ProductIDState status;
    public string receipt;
    public bool isComic;

    /// <summary>
    /// A new product starts as availableToPurchase, with every text empty and isComic false.
    /// </summary>
    public IAPProductID()
    {
        appStoreIDLowerCase = string.Empty;
        appStoreSpecificID=string.Empty;
        localizedPrice = string.Empty;
        status = ProductIDState.availableToPurchase;
        receipt = string.Empty;
        isComic = false;
    }

}
