/*
 * What sets this app apart from the other reading apps built on the same code: how books are sold,
 * whether server links are forced to https, and where a book's zip is served.
 */
using UnityEngine;

public static class AppBranding
{
	/// <summary>
	/// This app sells book by book through the store (in-app purchases), not by subscription.
	/// </summary>
	public static bool isSubscriptionModel = false;

	/// <summary>
	/// Links the back end sends with http:// are switched to https:// before use.
	/// </summary>
	public static bool USE_HTTPS = true;

	private const string BOOKS_BASE_URL = "https://books.example/books/";

	/// <summary>
	/// The zip of a book is served as &lt;appStoreID&gt;/&lt;appStoreID&gt;.zip; BookDownloadManager takes the
	/// book's folder name from the last segment.
	/// </summary>
	public static string GetBookZipPath(string appStoreID)
	{
		return BOOKS_BASE_URL + appStoreID + "/" + appStoreID + ".zip";
	}
}
