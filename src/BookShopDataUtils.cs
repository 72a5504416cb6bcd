/*
 * Merges book shop records and sorts free-text age ranges into categories, with no state kept
 * between calls. Copy folds a source BookShopData into an existing target field by field. Strings
 * and a non-negative bookID overwrite only when the source has a value, and arrays are rebuilt
 * from the source when it has entries. Boolean status flags can only turn from false to true,
 * while seriesOrder and collectionProducts are always replaced. GetAgeRangeType maps an age-range
 * string to AgeRangeType by substring matching.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public static class BookShopDataExtensions
{
    /// <summary>
    /// Mutates target in place, and both arguments must be non-null. Applying the same source twice
    /// leaves the same result as applying it once.
    /// </summary>
    public static void Copy(this BookShopData target, BookShopData source)
    {
        // A record merged into itself stays as it is (the arrays below would be emptied).
        if(ReferenceEquals(target, source))
        {
            return;
        }

        // A negative source id counts as unset, so a source carrying -1 leaves the target's id as
        // it was.
        if(source.bookID >= 0)
        {
            target.bookID = source.bookID;
        }

        // Every string field below follows the same rule: null or empty in the source means
        // unknown, so the target keeps its current value.
        if(!string.IsNullOrEmpty(source.appStoreID))
        {
            target.appStoreID = source.appStoreID;
        }

        if(!string.IsNullOrEmpty(source.coverURL))
        {
            target.coverURL = source.coverURL;
        }

        if(!string.IsNullOrEmpty(source.title))
        {
            target.title = source.title;
        }

        if(!string.IsNullOrEmpty(source.fullTitle))
        {
            target.fullTitle = source.fullTitle;
        }

        if(!string.IsNullOrEmpty(source.author))
        {
            target.author = source.author;
        }

        if(!string.IsNullOrEmpty(source.narration))
        {
            target.narration = source.narration;
        }

        if(!string.IsNullOrEmpty(source.tags))
        {
            target.tags = source.tags;
        }
        
        if(!string.IsNullOrEmpty(source.publisher))
        {
            target.publisher = source.publisher;
        }

        if(!string.IsNullOrEmpty(source.description))
        {
            target.description = source.description;
        }

        if(!string.IsNullOrEmpty(source.description_inner))
        {
            target.description_inner = source.description_inner;
        }

        if(!string.IsNullOrEmpty(source.description_outer))
        {
            target.description_outer = source.description_outer;
        }

        if(!string.IsNullOrEmpty(source.imageThumbnailURL))
        {
            target.imageThumbnailURL = source.imageThumbnailURL;
        }

        // The target array is replaced, not merged. Its length becomes the source length, and a
        // slot that is empty in the source ends up null. For example, target [a,b,c] merged with
        // source [x,""] becomes [x,null].
        if(source.imageURLs != null && source.imageURLs.Length > 0)
        {
            target.imageURLs = new string[source.imageURLs.Length];

            for(int i = 0; i < source.imageURLs.Length; ++i)
            {
                if(!string.IsNullOrEmpty(source.imageURLs[i]))
                {
                    target.imageURLs[i] = source.imageURLs[i];
                }
            }
        }

        // Flags merge as a logical OR, so a false source never clears a true target. Target false
        // with source true gives true, and target true with source false stays true.
        if(!target.freeForRegistered)
        {
            target.freeForRegistered = source.freeForRegistered;
        }

        // Copied unconditionally, so the source's value always wins, even when it is a default.
        target.seriesOrder = source.seriesOrder;

        if(!target.isDemo)
        {
            target.isDemo = source.isDemo;
        }

        // Same replace-not-merge rule as imageURLs; characters and themes below do the same.
        if(source.categories != null && source.categories.Length > 0)
        {
            target.categories = new string[source.categories.Length];

            for(int i = 0; i < source.categories.Length; ++i)
            {
                if(!string.IsNullOrEmpty(source.categories[i]))
                {
                    target.categories[i] = source.categories[i];
                }
            }
        }

        if(source.characters != null && source.characters.Length > 0)
        {
            target.characters = new string[source.characters.Length];

            for(int i = 0; i < source.characters.Length; ++i)
            {
                if(!string.IsNullOrEmpty(source.characters[i]))
                {
                    target.characters[i] = source.characters[i];
                }
            }
        }

        if(source.themes != null && source.themes.Length > 0)
        {
            target.themes = new string[source.themes.Length];

            for(int i = 0; i < source.themes.Length; ++i)
            {
                if(!string.IsNullOrEmpty(source.themes[i]))
                {
                    target.themes[i] = source.themes[i];
                }
            }
        }

        if(!string.IsNullOrEmpty(source.ageRange))
        {
            target.ageRange = source.ageRange;
        }

        if(!string.IsNullOrEmpty(source.bookType))
        {
            target.bookType = source.bookType;
        }

        if(!string.IsNullOrEmpty(source.language))
        {
            target.language = source.language;
        }

        if(!string.IsNullOrEmpty(source.zipURL))
        {
            target.zipURL = source.zipURL;
        }

        if(!string.IsNullOrEmpty(source.collectionParentAppStoreID))
        {
            target.collectionParentAppStoreID = source.collectionParentAppStoreID;
        }

        // isDownloaded, wasDeleted and wasPurchased use the same one-way OR as isDemo.
        if(!target.isDownloaded)
        {
            target.isDownloaded = source.isDownloaded;
        }

        if(!target.wasDeleted)
        {
            target.wasDeleted = source.wasDeleted;
        }

        if(!target.wasPurchased)
        {
            target.wasPurchased = source.wasPurchased;
        }

        // Always assigns a fresh list, so a source with no products clears the target's list. When
        // the source has products, the new list holds the same CollectionProduct references, so
        // editing an item through either record affects both.
        if(source.collectionProducts != null && source.collectionProducts.Count > 0)
        {
            target.collectionProducts = new List<CollectionProduct>(source.collectionProducts);
        }
        else
        {
            target.collectionProducts = new List<CollectionProduct>();
        }
    }
}

public class BookShopDataUtils : MonoBehaviour{


    #region Age Range

    private const string ageRange0_3 = "0-3";
    private const string ageRange4_6 = "4-6";
    private const string ageRange7plus = "7+";


    /// <summary>
    /// Checks the substrings in a fixed order and returns the first match, or notSet when none
    /// match. For example, "Ages 4-6" gives ages_4_6, while "0-3, 4-6" gives ages_0_3 because 0-3
    /// is checked first. ageRange must be non-null, since Contains is called on it directly.
    /// </summary>
    public static AgeRangeType GetAgeRangeType(string ageRange)
    {
        AgeRangeType type = AgeRangeType.notSet;

        if (ageRange.Contains(ageRange0_3)){
            type = AgeRangeType.ages_0_3;
        }
        else if (ageRange.Contains(ageRange4_6))
        {
            type = AgeRangeType.ages_4_6;
        }
        else if (ageRange.Contains(ageRange7plus))
        {
            type = AgeRangeType.ages_7_plus;
        }

        return type;
    }

    // Use this for initialization
    void Awake () {

    }

    // Use this for initialization
    void Start () {

    }

    #endregion Age Range
}
