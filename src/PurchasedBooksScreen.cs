/*
 * Rebuilds the purchased-book list from the JSON "data" array. It clears the list first, then
 * turns each entry into a BookShopData with store ID, title, cover, language, type and a zip path
 * from AppBranding. Each title is registered with BookTitleLookup when that exists.
 */
using Vectrosity;
using com.dradanor.resources;
using com.dradanor.utils;
using I2.Loc;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;


public class PurchasedBooksScreen : AbstractShopScreen
{
    protected override void ParseJsonData()
    {
        base.ParseJsonData();

        JSONArray jsonBookData = rootNode["data"].AsArray;

        bookDataList.Clear();

        for (int i = 0; i < jsonBookData.Count; i++)
        {
            BookShopData bookEntity = new BookShopData();

            bookEntity.appStoreID = jsonBookData[i]["app_store_id"];

            bookEntity.title = jsonBookData[i]["title"];

            bookEntity.coverURL = jsonBookData[i]["image_thumbnail"];

            bookEntity.language = jsonBookData[i]["language"];
            
            bookEntity.bookType = jsonBookData[i]["type"];

            string appstoreID = jsonBookData[i]["app_store_id"];
            bookEntity.zipURL =  AppBranding.GetBookZipPath(appstoreID);

            if (BookTitleLookup.instance != null)
            {
                BookTitleLookup.instance.AddBookTitle(bookEntity.appStoreID, bookEntity.title);
            }

            bookDataList.Add(bookEntity);
        }

        // Runs even for an empty array, showing an empty list.
        ScreenReadyToShow();
    }

 
}
