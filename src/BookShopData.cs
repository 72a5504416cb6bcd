/*
 * Holds the shop record for one book or collection as serializable public fields. Identity rests
 * on appStoreID alone, compared without regard to letter case: both Equals overloads and
 * GetHashCode lowercase it, so two records with the same id are equal whatever their other fields
 * hold. CompareTo gives a list order: downloaded first, then records with an id before those
 * without, then by id, where a difference in wasDeleted overrides the id order. ConvertNullTexts
 * turns literal "null" texts into empty strings, and Erase returns a record to the constructor's
 * defaults.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BookShopData : IEquatable<BookShopData>, IComparable<BookShopData>
{
	/// <summary>
	/// Key for equality, hashing and sorting, and IsCollection and IsComic read its text; it must
	/// not be null when those run, since ToLower is called on it.
	/// </summary>
	public string					appStoreID;
	public int						bookID;
	public string					coverURL;
	public string					title;
	public string					fullTitle;
	public string					author;
	public string					narration;
	public string					tags;
	public string					publisher;
	public string					description;
	public string					description_inner;
	public string					description_outer;
	public string					imageThumbnailURL;
	public string[] 				imageURLs;
	public bool						freeForRegistered;
	public int						seriesOrder;
	public bool						isDemo;
	public string[]					categories;
	public string[]					characters;
	public string[]					themes;
	public string					ageRange;
	public string					bookType;
	public string					language;	
	public string					zipURL;
	public string					collectionParentAppStoreID;
	public bool						isDownloaded;				// indicates if this one has been downloaded or not
	public bool						wasDeleted;
	public bool						wasPurchased;
	public List<CollectionProduct>	collectionProducts;			// relevant to collections, holds the child products that are part of this collection

	/// <summary>
	/// String fields start empty rather than null so the ToLower calls elsewhere can run, while the
	/// four arrays start null and are null-checked where used; the list starts empty.
	/// </summary>
	public BookShopData()
	{
		bookID							= 0;
		appStoreID						= string.Empty;
		coverURL						= string.Empty;
		title							= string.Empty;
		fullTitle						= string.Empty;
		author							= string.Empty;
		narration						= string.Empty;
		tags							= string.Empty;
		publisher						= string.Empty;
		description						= string.Empty;
		description_inner				= string.Empty;
		description_outer				= string.Empty;
		imageThumbnailURL				= string.Empty;
		imageURLs						= null;
		freeForRegistered				= false;
		seriesOrder						= 0;
		isDemo							= false;
		categories						= null;
		characters						= null;
		themes							= null;
		ageRange						= string.Empty;
		bookType						= string.Empty;
		language						= string.Empty;
		zipURL							= string.Empty;
		collectionParentAppStoreID		= string.Empty;
		isDownloaded					= false;
		wasDeleted						= false;
		wasPurchased					= false;
		collectionProducts				= new List<CollectionProduct>();
	}

	/// <summary>
	/// Strings are shared, which is harmless as they are immutable; arrays are copied element by
	/// element, so editing the copy's arrays leaves the source untouched.
	/// </summary>
	public BookShopData(BookShopData source)
	{
		bookID							= source.bookID;
		appStoreID						= source.appStoreID;
		coverURL						= source.coverURL;
		title							= source.title;
		fullTitle						= source.fullTitle;
		author							= source.author;
		narration						= source.narration;
		tags							= source.tags;
		publisher						= source.publisher;
		description						= source.description;
		description_inner				= source.description_inner;
		description_outer				= source.description_outer;
		imageThumbnailURL				= source.imageThumbnailURL;
		imageURLs						= source.imageURLs == null ? null : new string[ source.imageURLs.Length ];
		// When the source array is null, the ?. makes the bound null, i < null is false, and the
		// loop never runs.
		for ( int i = 0; i < source.imageURLs?.Length; i++ )
		{
			imageURLs[ i ]				= source.imageURLs[ i ];
		}
		freeForRegistered				= source.freeForRegistered;
		seriesOrder						= source.seriesOrder;
		isDemo							= source.isDemo;
		categories						= source.categories == null ? null : new string[ source.categories.Length ];
		for ( int i = 0; i < source.categories?.Length; i++ )
		{
			categories[ i ]				= source.categories[ i ];
		}
		characters						= source.characters == null ? null : new string[ source.characters.Length ];
		for ( int i = 0; i < source.characters?.Length; i++ )
		{
			characters[ i ]				= source.characters[ i ];
		}
		themes							= source.themes == null ? null : new string[ source.themes.Length ];
		for ( int i = 0; i < source.themes?.Length; i++ )
		{
			themes[ i ]					= source.themes[ i ];
		}
		ageRange						= source.ageRange;
		bookType						= source.bookType;
		language						= source.language;
		zipURL							= source.zipURL;
		collectionParentAppStoreID		= source.collectionParentAppStoreID;
		isDownloaded					= source.isDownloaded;
		wasDeleted						= source.wasDeleted;
		wasPurchased					= source.wasPurchased;
		// The new list holds the same CollectionProduct objects, so ConvertNullTexts on either
		// record edits products the other also sees; the source list must not be null.
		collectionProducts				= new List<CollectionProduct>( source.collectionProducts );
	}

	/// <summary>
	/// Hashes the lowercased id to match Equals, so "ABC" and "abc" hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		return appStoreID.ToLower().GetHashCode();
	}

	public bool IsCollection()
	{
		// True when there are child products, or when the id contains "_collection_" in any letter
		// case, e.g. "Book_Collection_01".
		return ( ( collectionProducts != null && collectionProducts.Count > 0 ) || appStoreID.ToLower().Contains( "_collection_" ) );
	}

	public bool IsComic()
	{
		// Matches ids ending in "_mc" in any letter case.
		return appStoreID.ToLower().EndsWith( "_mc" );
	}

	/// <summary>
	/// Returns false for null; otherwise only the case-insensitive ids are compared.
	/// </summary>
	public bool Equals( BookShopData other )
	{
		bool isMatch = false;

		if ( other != null )
		{
			isMatch = ( appStoreID.ToLower() == other.appStoreID.ToLower() );
		}

		return isMatch;
	}

	public override string ToString()
	{
		return "AppStoreID: " + appStoreID + "   Name: " + title;
	}

	/// <summary>
	/// Non-BookShopData objects and null give false; everything else goes to the typed Equals.
	/// </summary>
	public override bool Equals( System.Object obj )
	{
		//Check for null
		if ( obj == null )
		{
				return false;
		}

		BookShopData item = obj as BookShopData;

		// If parameter cannot be cast to this object type, return false
		if ( item == null )
		{
			return false;
		}

		// Return true if the data fields match that is sent in
		return Equals( item );
	}

	/// <summary>
	/// Uses no instance state; string.CompareTo compares by the current culture.
	/// </summary>
	public int SortByNameAscending( string name1, string name2 )
	{
		return name1.CompareTo( name2 );
	}

	/// <summary>
	/// Negative means this record sorts first. A null argument puts this record after nothing, so
	/// it returns 1.
	/// </summary>
	public int CompareTo( BookShopData compareBookShopData )
	{
		// default: books of equal priority
		int value = 0;

		// if we are sorting against a null_instance, we are greater
		if ( compareBookShopData == null )
		{
			value = 1;
		}
		// downloaded books should be on first pages
		else if ( isDownloaded == true && compareBookShopData.isDownloaded == false )
		{
			// Download state is checked first, so a downloaded record precedes any record that is
			// not downloaded, whatever the ids.
			value = -1;
		}
		else if ( isDownloaded == false && compareBookShopData.isDownloaded == true )
		{
			value = 1;
		}
		else
		{
			// both downloaded or both not downloaded so now compare against appstore id and deleted states
			bool thisHasID = !string.IsNullOrEmpty( appStoreID );
			bool compareHasID = !string.IsNullOrEmpty( compareBookShopData.appStoreID );

			// we both have null app store IDs so do nothing 
			if ( !thisHasID && !compareHasID )
				return 0;

			// the one we are comparing to has a null appStore, but this one doesnt, so sort this one first
			if ( !compareHasID )
				return -1;

			// this one has a null appStore, so sort it after
			if ( !thisHasID )
				return 1;

			// some quick and dirty sorting
			value = appStoreID.CompareTo( compareBookShopData.appStoreID );

			// if we werent deleted, but the book we are comparing against was, put it ahead of the other
			if ( wasDeleted == false && compareBookShopData.wasDeleted == true )
				value = -1;
			else if ( wasDeleted == true && compareBookShopData.wasDeleted == false )
				value = 1;
		}

		return value;
	}

	/// <summary>
	/// Resets every field to the constructor's values, but clears the existing list rather than
	/// making a new one, so any other record sharing this list object sees it empty too; the list
	/// must not be null here.
	/// </summary>
	public void Erase()
	{
		bookID							= 0;
		appStoreID						= string.Empty;
		coverURL						= string.Empty;
		title							= string.Empty;
		fullTitle						= string.Empty;
		author							= string.Empty;
		narration						= string.Empty;
		tags							= string.Empty;
		publisher						= string.Empty;
		description						= string.Empty;
		description_inner				= string.Empty;
		description_outer				= string.Empty;
		imageThumbnailURL				= string.Empty;
		imageURLs						= null;
		freeForRegistered				= false;
		seriesOrder						= 0;
		isDemo							= false;
		categories						= null;
		characters						= null;
		themes							= null;
		ageRange						= string.Empty;
		bookType						= string.Empty;
		language						= string.Empty;
		zipURL							= string.Empty;
		collectionParentAppStoreID		= string.Empty;
		isDownloaded					= false;
		wasDeleted						= false;
		wasPurchased					= false;
		collectionProducts.Clear();
	}

	/// <summary>
	/// Replaces fields whose text is "null" in any letter case with empty strings. Each checked
	/// string must be non-null, as ToLower is called on it; categories, characters and themes are
	/// not checked.
	/// </summary>
	public void ConvertNullTexts()
	{
		if ( appStoreID.ToLower().Equals( "null" ) )
		{
			appStoreID						= string.Empty;
		}
		if ( coverURL.ToLower().Equals( "null" ) )
		{
			coverURL						= string.Empty;
		}
		if ( title.ToLower().Equals( "null" ) )
		{
			title							= string.Empty;
		}
		if ( fullTitle.ToLower().Equals( "null" ) )
		{
			fullTitle						= string.Empty;
		}
		if ( author.ToLower().Equals( "null" ) )
		{
			author							= string.Empty;
		}
		if ( narration.ToLower().Equals( "null" ) )
		{
			narration						= string.Empty;
		}
		if ( tags.ToLower().Equals( "null" ) )
		{
			tags							= string.Empty;
		}
		if ( publisher.ToLower().Equals( "null" ) )
		{
			publisher						= string.Empty;
		}
		if ( description.ToLower().Equals( "null" ) )
		{
			description						= string.Empty;
		}
		if ( description_inner.ToLower().Equals( "null" ) )
		{
			description_inner				= string.Empty;
		}
		if ( description_outer.ToLower().Equals( "null" ) )
		{
			description_outer				= string.Empty;
		}
		if ( imageThumbnailURL.ToLower().Equals( "null" ) )
		{
			imageThumbnailURL				= string.Empty;
		}
		// The array may be null, so it is checked, but each entry in it must be non-null.
		if ( imageURLs != null )
		{
			for ( int i = 0; i < imageURLs.Length; ++i )
			{
				if ( imageURLs[ i ].ToLower().Equals( "null" ) )
				{
					imageURLs[ i ]			= string.Empty;
				}
			}
		}
		if ( ageRange.ToLower().Equals( "null" ) )
		{
			ageRange						= string.Empty;
		}
		if ( bookType.ToLower().Equals( "null" ) )
		{
			bookType						= string.Empty;
		}
		if ( language.ToLower().Equals( "null" ) )
		{
			language						= string.Empty;
		}
		if ( zipURL.ToLower().Equals( "null" ) )
		{
			zipURL							= string.Empty;
		}
		if ( collectionParentAppStoreID.ToLower().Equals( "null" ) )
		{
			collectionParentAppStoreID		= string.Empty;
		}
		// Each product's four string fields are changed in place, so a record copied with the copy
		// constructor sees the same changes.
		if ( collectionProducts != null && collectionProducts.Count > 0 )
		{
			for ( int i = 0; i < collectionProducts.Count; ++i )
			{
				if ( collectionProducts[ i ].appStoreID.ToLower().Equals( "null" ) )
				{
					collectionProducts[ i ].appStoreID = string.Empty;
				}
				if ( collectionProducts[ i ].title.ToLower().Equals( "null" ) )
				{
					collectionProducts[ i ].title = string.Empty;
				}
				if ( collectionProducts[ i ].bookType.ToLower().Equals( "null" ) )
				{
					collectionProducts[ i ].bookType = string.Empty;
				}
				if ( collectionProducts[ i ].imageThumbnailURL.ToLower().Equals( "null" ) )
				{
					collectionProducts[ i ].imageThumbnailURL = string.Empty;
				}
			}
		}
	}

}
