/*
 * Checks the shop's data rules directly, with no app booted: records are built in code, merged
 * with Copy, sorted and compared, and strings go through the string extensions for email format
 * and right-to-left detection.
 */
using System.Collections.Generic;
using Xunit;

// The rules of the first commit's shop records and text checks that the shop, account and
// My Books jobs rest on.
public class ShopDataRulesTests
{
	[Fact]
	public void EmailCheckAcceptsOnlyNameAtDomainDotSomething()
	{
		// Address shapes: a name, one @ and a dotted domain pass; a domain with no dot, a double
		// @, a space or an empty string fail.
		Assert.True("reader.one@example.com".IsValidEmailAddressFormat());
		Assert.False("reader@example".IsValidEmailAddressFormat());
		Assert.False("reader@@example.com".IsValidEmailAddressFormat());
		Assert.False("reader example.com".IsValidEmailAddressFormat());
		Assert.False(string.Empty.IsValidEmailAddressFormat());
	}

	[Fact]
	public void RightToLeftIsFoundInArabicTextOnly()
	{
		Assert.True("كتاب".IsRightToLeftLanguage());
		Assert.False("Book 12".IsRightToLeftLanguage());

		bool isRTL;
		// Left-to-right text comes back unchanged, with the flag cleared.
		Assert.Equal("Book", "Book".GetRTL(out isRTL));
		Assert.False(isRTL);
		"كتاب".GetRTL(out isRTL);
		Assert.True(isRTL);
	}

	[Fact]
	public void CopyKeepsKnownValuesReplacesArraysAndOnlyRaisesFlags()
	{
		var target = new BookShopData { bookID = 7, appStoreID = "book_a", title = "Old", imageURLs = new[] { "a", "b", "c" }, isDownloaded = true, seriesOrder = 4 };
		target.collectionProducts.Add(new CollectionProduct());
		var source = new BookShopData { bookID = -1, title = "New", author = "", imageURLs = new[] { "x", "" }, isDownloaded = false, wasPurchased = true };

		// Traced: the source's bookID -1 and null appStoreID leave 7 and "book_a" alone; "New"
		// replaces the title; the array is replaced whole, with "" turned into null; isDownloaded
		// stays true though the source says false, while wasPurchased is raised; seriesOrder takes
		// the source's 0; collectionProducts is emptied.
		target.Copy(source);

		Assert.Equal(7, target.bookID);
		Assert.Equal("book_a", target.appStoreID);
		Assert.Equal("New", target.title);
		Assert.Equal(new[] { "x", null }, target.imageURLs);
		Assert.True(target.isDownloaded);
		Assert.True(target.wasPurchased);
		Assert.Equal(0, target.seriesOrder);
		Assert.Empty(target.collectionProducts);
	}

	[Fact]
	public void CopyOfARecordWithoutArraysKeepsThemUnset()
	{
		// The copy constructor leaves categories null when the source never set them.
		var copy = new BookShopData(new BookShopData { appStoreID = "book_a" });

		Assert.Equal("book_a", copy.appStoreID);
		Assert.Null(copy.categories);
	}

	[Fact]
	public void DownloadedBookCopyTakesTheStoreIdOnlyWhenAsked()
	{
		var target = new DownloadedBookEntity { id = "Fox_Forest" };
		var source = new DownloadedBookEntity { id = "fox_forest", title = "The Fox" };

		// Without the flag, an id that differs only in case is kept.
		target.Copy(source);
		Assert.Equal("Fox_Forest", target.id);
		Assert.Equal("The Fox", target.title);

		target.Copy(source, true);
		Assert.Equal("fox_forest", target.id);
	}

	[Fact]
	public void CollectionProductCopyKeepsStoreIdUnlessAsked()
	{
		var target = new CollectionProduct { bookID = 3, appStoreID = "kept", title = "Old" };
		var source = new CollectionProduct { bookID = -1, appStoreID = "other", title = "" };

		// Here the bookID -1 is copied, unlike in BookShopData, while the empty title and the
		// other appStoreID are not.
		target.Copy(source);
		Assert.Equal(-1, target.bookID);
		Assert.Equal("kept", target.appStoreID);
		Assert.Equal("Old", target.title);

		target.Copy(source, true);
		Assert.Equal("other", target.appStoreID);
	}

	[Fact]
	public void OrderPutsDownloadedFirstThenIdsThenUndeleted()
	{
		var downloaded = new BookShopData { appStoreID = "zz", isDownloaded = true };
		var plain = new BookShopData { appStoreID = "bb" };
		var deleted = new BookShopData { appStoreID = "aa", wasDeleted = true };
		var noId = new BookShopData();
		var list = new List<BookShopData> { noId, deleted, plain, downloaded };

		// Sorted order: the downloaded record first and the record with no id last.
		list.Sort();

		Assert.Same(downloaded, list[0]);
		Assert.Same(noId, list[3]);
		Assert.True(plain.CompareTo(deleted) < 0);
		Assert.True(deleted.CompareTo(plain) > 0);
		Assert.True(noId.CompareTo(plain) > 0);
		// Any record sorts after null.
		Assert.Equal(1, plain.CompareTo(null));
	}

	[Fact]
	public void IdentityIgnoresCaseAndKindComesFromTheStoreId()
	{
		// Equality ignores the case of the store id.
		Assert.Equal(new BookShopData { appStoreID = "Book_One" }, new BookShopData { appStoreID = "book_one" });
		Assert.False(new BookShopData { appStoreID = "a" }.Equals(null));
		Assert.True(new BookShopData { appStoreID = "set_collection_1" }.IsCollection());
		Assert.False(new BookShopData { appStoreID = "book_one" }.IsCollection());
		// As these ids show, the collection and comic checks read the kind from the store id
		// alone.
		Assert.True(new BookShopData { appStoreID = "hero_MC" }.IsComic());
	}

	[Fact]
	public void AgeRangeTakesTheFirstKnownRange()
	{
		Assert.Equal(AgeRangeType.ages_4_6, BookShopDataUtils.GetAgeRangeType("Ages 4-6"));
		// With several ranges in the text, the first one listed wins; text with no known range
		// gives notSet.
		Assert.Equal(AgeRangeType.ages_0_3, BookShopDataUtils.GetAgeRangeType("0-3, 4-6"));
		Assert.Equal(AgeRangeType.ages_7_plus, BookShopDataUtils.GetAgeRangeType("7+"));
		Assert.Equal(AgeRangeType.notSet, BookShopDataUtils.GetAgeRangeType("adult"));
	}
}
