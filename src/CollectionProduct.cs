/*
 * Holds one book within a collection as a serializable record, and merges such records. The
 * constructor marks every field as unset, with bookID at -1 and all strings empty. Copy then
 * overwrites the target field by field from a source.
 */
using System;
using SimpleJSON;
using com.dradanor.utils;
using UnityEngine;


[Serializable]
public class CollectionProduct
{
    public int bookID;

    public string title;

    public string appStoreID;

    public string bookType;

    public string imageThumbnailURL;


    public CollectionProduct()
    {
        bookID = -1;

        title = string.Empty;

        appStoreID = string.Empty;

        bookType = string.Empty;

        imageThumbnailURL = string.Empty;
    }
}

public static class CollectionProductExtensions
{
    /// <summary>
    /// bookID is copied even when it is -1, while the other strings are copied only when non-empty.
    /// appStoreID is copied only when updateAppStoreID is true, so by default the target keeps its
    /// store id.
    /// </summary>
    public static void Copy(this CollectionProduct target, CollectionProduct source, bool updateAppStoreID = false)
    {
        target.bookID = source.bookID;

        if(!string.IsNullOrEmpty(source.title))
        {
            target.title = source.title;
        }

        if(updateAppStoreID && !string.IsNullOrEmpty(source.appStoreID))
        {
            target.appStoreID = source.appStoreID;
        }

        if(!string.IsNullOrEmpty(source.bookType))
        {
            target.bookType = source.bookType;
        }

        if(!string.IsNullOrEmpty(source.imageThumbnailURL))
        {
            target.imageThumbnailURL = source.imageThumbnailURL;
        }
    }
}
