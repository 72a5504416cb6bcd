/*
 * Copies one downloaded book's record onto another, nested collection products included, so that
 * the target matches the source.
 */
using UnityEngine;

public static class DownloadedBookEntityExtension
{
    public static void Copy (this DownloadedBookEntity target, DownloadedBookEntity source, bool updateAppStoreID = false)
    {
        // The id changes only when asked and when the source has one, so an empty id never
        // overwrites a known one.
        if (updateAppStoreID && !string.IsNullOrEmpty(source.id))
        {
            target.id = source.id;
        }
        target.productID = source.productID;
        target.title = source.title;
        target.thumbnailURL = source.thumbnailURL;
        target.thumbnailCached = source.thumbnailCached;
        target.parentCollectionAppStoreID = source.parentCollectionAppStoreID;
        target.isDownloaded = source.isDownloaded;
        target.wasDeleted = source.wasDeleted;
        target.wasPurchased = source.wasPurchased;

        // Products are matched by position: existing ones are copied in place, extra source ones
        // are appended as they are, and surplus ones are trimmed below. For example, a target with
        // 3 and a source with 2 gives two copies and one removal.
        for (int i = 0; i < source.collectionProducts.Count; i++)
        {
            if (target.collectionProducts.Count <= i)
            {
                target.collectionProducts.Add(source.collectionProducts[i]);
            }
            else
            {
                target.collectionProducts[i].Copy(source.collectionProducts[i], updateAppStoreID);
            }
        }
        if (target.collectionProducts.Count > source.collectionProducts.Count)
        {
            target.collectionProducts.RemoveRange(source.collectionProducts.Count, target.collectionProducts.Count - source.collectionProducts.Count);
        }
    }
}
