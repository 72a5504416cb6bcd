/*
 * Serializable record of a book's identity, thumbnail, parent collection, and download and
 * purchase state, optionally listing the products of a collection.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class DownloadedBookEntity
{
    public string id;
    public int productID;
    public string title;
    public string thumbnailURL;
    public string thumbnailCached;

    public string parentCollectionAppStoreID;

    public bool isDownloaded;
    public bool wasDeleted;
    public bool isFree;
    public bool wasPurchased;

    public List<CollectionProduct> collectionProducts;


    public DownloadedBookEntity()
    {
        id = string.Empty;
        productID = -1;
        title = string.Empty;
        thumbnailURL = string.Empty;
        thumbnailCached = string.Empty;
        parentCollectionAppStoreID = string.Empty;
        isDownloaded = false;
        wasDeleted = false;
        isFree = false;
        wasPurchased = false;
        collectionProducts = new List<CollectionProduct>();
    }

    public bool IsCollection()
    {
        if (collectionProducts != null  && collectionProducts.Count > 0)
        {
            return true;
        }
        else
        {
            // With no collection products, the id decides, compared in lower case: an id such as
            // "Book_Collection_2" lowercases to contain "_collection_", so it counts as a
            // collection.
            return id.ToLower().Contains("_collection_");
        }
    }
}
