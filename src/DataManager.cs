using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;

/// <summary>
/// The reader's book model. Open reads products/&lt;book&gt;/content/&lt;book&gt;.plist under the data
/// path: the book's type and language, and its pages (image, side, number, comic panels, sound
/// hotspots). SaveCurrentPlist writes the hotspots back into that plist when something changed;
/// ResetCurrentPlist puts content/original.plist back and opens the book again.
/// Hotspot points are kept as PanelController.ConvertHotspotPointFor* take them: 0..1 of the page
/// for picture books, 0..1 of the spread image less 1 for comics. In the plist both are 0..1 of the
/// page's image, y from the top, like the panel rects.
/// </summary>
public class DataManager : MonoBehaviour
{
	// Plist keys (root dict)
	public const string KEY_BOOK_TYPE		= "bookType";		// "PictureBook" | "Comic"
	public const string KEY_LANGUAGE		= "language";		// "en", "ar", ...
	public const string KEY_PAGES			= "pages";			// array of page dicts
	// page dict
	public const string KEY_IMAGE			= "image";			// file name in content/
	public const string KEY_SIDE			= "side";			// "Left" | "Right"
	public const string KEY_PAGE_NUMBER		= "pageNumber";		// integer, the page's index
	public const string KEY_PANELS			= "panels";			// array of rect dicts (comics)
	public const string KEY_HOTSPOTS		= "hotspots";		// array of hotspot dicts
	// rect, point and hotspot dicts
	public const string KEY_X				= "x";
	public const string KEY_Y				= "y";
	public const string KEY_WIDTH			= "width";
	public const string KEY_HEIGHT			= "height";
	public const string KEY_POINTS			= "points";			// array of point dicts
	public const string KEY_CENTER			= "center";			// point dict
	public const string KEY_RECORDING		= "recording";		// file name in content/, "" = none

	public const string ORIGINAL_PLIST		= "original.plist";
	const string RECORDED_SOUND_PREFIX		= "RecordedSound_";
	const string ARABIC						= "ar";

	public static DataManager Instance { get; private set; }

	BookData bookData = new BookData();
	NSDictionary plistRoot;
	string plistPath = string.Empty;
	bool isDirty = false;

	void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void OnDestroy()
	{
		if (Instance == this) Instance = null;
	}

	public string BookName { get; private set; }

	public BookData GetBookData()
	{
		return bookData;
	}

	public int NumPages
	{
		get { return bookData.pages.Count; }
	}

	public int NumPanels
	{
		get
		{
			int count = 0;
			for (int i = 0; i < bookData.pages.Count; i++) count += bookData.pages[i].PanelList.Count;
			return count;
		}
	}

	/// <summary>
	/// Comics come as spreads: one image holds a left and a right page.
	/// </summary>
	public bool AssetsAreSinglePages
	{
		get { return bookData.bookType != BookType.Comic; }
	}

	public bool IsArabic
	{
		get { return string.Equals(bookData.language, ARABIC, StringComparison.OrdinalIgnoreCase); }
	}

	/// <summary>
	/// Key: the page number, Value: the panel on that page, counting every page's panels in page
	/// order. (-1, -1) when the book has no such panel.
	/// </summary>
	public KeyValuePair<int, int> GetPageAndPanelFromPanelIndex(int panelIndex)
	{
		int first = 0;
		for (int i = 0; i < bookData.pages.Count; i++)
		{
			int count = bookData.pages[i].PanelList.Count;
			if (panelIndex >= first && panelIndex < first + count)
				return new KeyValuePair<int, int>(bookData.pages[i].pageNumber, panelIndex - first);
			first += count;
		}
		if (Debug.isDebugBuild) Debug.LogWarning("DataManager: GetPageAndPanelFromPanelIndex: no panel " + panelIndex);
		return new KeyValuePair<int, int>(-1, -1);
	}

	public int GetPanelIndexFromPageAndPanel(int page, int panel)
	{
		int first = 0;
		for (int i = 0; i < bookData.pages.Count; i++)
		{
			if (bookData.pages[i].pageNumber == page) return first + panel;
			first += bookData.pages[i].PanelList.Count;
		}
		if (Debug.isDebugBuild) Debug.LogWarning("DataManager: GetPanelIndexFromPageAndPanel: no page " + page);
		return 0;
	}

	public void SetDirty()
	{
		isDirty = true;
	}

	string ContentFolder(string book)
	{
		return Application.persistentDataPath + FilePathConsts.folderProducts + FilePathConsts.folderSeparator + book + FilePathConsts.folderContent + FilePathConsts.folderSeparator;
	}

	/// <summary>
	/// bookFolder is the book's folder name under products (its app store id). Reads the plist and
	/// calls onLoaded; a book that cannot be read is logged and the app goes back to the shop.
	/// </summary>
	public void Open(string bookFolder, Action onLoaded)
	{
		if (Debug.isDebugBuild) Debug.Log("DataManager: Open: " + bookFolder);

		if (isDirty) SaveCurrentPlist();

		BookName = bookFolder;
		string contentFolder = ContentFolder(bookFolder);
		plistPath = contentFolder + bookFolder + ".plist";

		try
		{
			plistRoot = (NSDictionary)PropertyListParser.Parse(plistPath);
			bookData = ReadBook(plistRoot, bookFolder, contentFolder);
			isDirty = false;

			// A book keeps its first state so that a reset can bring it back.
			if (!File.Exists(contentFolder + ORIGINAL_PLIST)) File.Copy(plistPath, contentFolder + ORIGINAL_PLIST);
		}
		catch (Exception e)
		{
			if (Debug.isDebugBuild) Debug.LogError("DataManager: Open: cannot read " + plistPath + ": " + e.Message);
			plistRoot = null;
			bookData = new BookData();
			bookData.BookFolder = bookFolder;
			isDirty = false;

			GameAnalytics.LogBookError(bookFolder, "PLIST");
			// leave the shop, as ReaderController does, so that going back shows My Books
			if (ShopController.instance != null) ShopController.instance.Show(false, ShopScreenType.Main);
			if (AppManager.instance != null) AppManager.instance.ReturnFromReaderToDownloadedBooks();
			return;
		}

		if (Debug.isDebugBuild) Debug.Log("DataManager: Open: " + bookData.bookType + ", pages: " + NumPages + ", panels: " + NumPanels);

		if (onLoaded != null) onLoaded();
	}

	/// <summary>
	/// Writes every page's hotspots into the plist, if any changed since it was read or saved.
	/// </summary>
	public void SaveCurrentPlist()
	{
		if (!isDirty || plistRoot == null) return;

		if (Debug.isDebugBuild) Debug.Log("DataManager: SaveCurrentPlist: " + plistPath);

		bool isComic = bookData.bookType == BookType.Comic;
		NSArray pagesArray = (NSArray)plistRoot[KEY_PAGES];
		for (int i = 0; i < bookData.pages.Count; i++)
		{
			NSArray hotspots = new NSArray();
			foreach (SoundHotspotData hotspot in bookData.pages[i].SoundHotspotList)
			{
				NSArray points = new NSArray();
				foreach (Vector2 p in hotspot.PointList) points.Add(PointToPlist(p, isComic));

				NSDictionary hotspotDict = new NSDictionary();
				hotspotDict.Add(KEY_POINTS, points);
				hotspotDict.Add(KEY_CENTER, PointToPlist(hotspot.Center, isComic));
				hotspotDict.Add(KEY_RECORDING, hotspot.RecordingFileName ?? string.Empty);
				hotspots.Add(hotspotDict);
			}
			((NSDictionary)pagesArray[i])[KEY_HOTSPOTS] = hotspots;
		}

		try
		{
			PropertyListParser.SaveAsXml(plistRoot, new FileInfo(plistPath));
			isDirty = false;
		}
		catch (Exception e)
		{
			if (Debug.isDebugBuild) Debug.LogError("DataManager: SaveCurrentPlist: " + e.Message);
		}
	}

	/// <summary>
	/// Puts the book's original plist back, drops the sounds recorded on it and opens it again, in
	/// the reader when there is one.
	/// </summary>
	public void ResetCurrentPlist()
	{
		if (Debug.isDebugBuild) Debug.Log("DataManager: ResetCurrentPlist: " + BookName);

		string contentFolder = ContentFolder(BookName);
		if (File.Exists(contentFolder + ORIGINAL_PLIST))
		{
			File.Copy(contentFolder + ORIGINAL_PLIST, plistPath, true);
		}
		else
		{
			if (Debug.isDebugBuild) Debug.LogError("DataManager: ResetCurrentPlist: no " + ORIGINAL_PLIST + " in " + contentFolder);
		}

		if (Directory.Exists(contentFolder))
		{
			foreach (string file in Directory.GetFiles(contentFolder, RECORDED_SOUND_PREFIX + "*")) File.Delete(file);
		}
		isDirty = false;

		if (ReaderController.Instance != null)
			ReaderController.Instance.LoadBook(BookName, ReaderController.Instance.CurrentPageIndex);
		else
			Open(BookName, null);
	}

	#region plist reading

	BookData ReadBook(NSDictionary root, string bookFolder, string contentFolder)
	{
		BookData book = new BookData();
		book.BookFolder = bookFolder;
		book.bookType = (BookType)Enum.Parse(typeof(BookType), GetString(root, KEY_BOOK_TYPE, BookType.PictureBook.ToString()));
		book.language = GetString(root, KEY_LANGUAGE, string.Empty);

		bool isComic = book.bookType == BookType.Comic;
		NSArray pagesArray = (NSArray)root[KEY_PAGES];
		for (int i = 0; i < pagesArray.Count; i++)
		{
			NSDictionary pageDict = (NSDictionary)pagesArray[i];
			PageData page = new PageData();
			page.assetFilename = contentFolder + GetString(pageDict, KEY_IMAGE, string.Empty);
			page.side = (PageSide)Enum.Parse(typeof(PageSide), GetString(pageDict, KEY_SIDE, (i % 2 == 0 ? PageSide.Left : PageSide.Right).ToString()));
			page.pageNumber = pageDict.ContainsKey(KEY_PAGE_NUMBER) ? ((NSNumber)pageDict[KEY_PAGE_NUMBER]).ToInt() : i;

			NSArray panels = pageDict.ContainsKey(KEY_PANELS) ? (NSArray)pageDict[KEY_PANELS] : new NSArray();
			foreach (NSObject panel in panels)
			{
				NSDictionary r = (NSDictionary)panel;
				page.PanelList.Add(new Rect(GetFloat(r, KEY_X), GetFloat(r, KEY_Y), GetFloat(r, KEY_WIDTH), GetFloat(r, KEY_HEIGHT)));
			}

			NSArray hotspots = pageDict.ContainsKey(KEY_HOTSPOTS) ? (NSArray)pageDict[KEY_HOTSPOTS] : new NSArray();
			foreach (NSObject hotspot in hotspots)
			{
				NSDictionary h = (NSDictionary)hotspot;
				SoundHotspotData data = new SoundHotspotData();
				foreach (NSObject point in (NSArray)h[KEY_POINTS]) data.PointList.Add(PointFromPlist((NSDictionary)point, isComic));
				data.Center = PointFromPlist((NSDictionary)h[KEY_CENTER], isComic);
				data.RecordingFileName = GetString(h, KEY_RECORDING, string.Empty);
				page.SoundHotspotList.Add(data);
			}

			book.pages.Add(page);
		}
		return book;
	}

	static string GetString(NSDictionary dict, string key, string defaultValue)
	{
		return dict.ContainsKey(key) ? ((NSString)dict[key]).Content : defaultValue;
	}

	static float GetFloat(NSDictionary dict, string key)
	{
		return (float)((NSNumber)dict[key]).ToDouble();
	}

	// Comic hotspots live 1 below the spread's 0..1 in the reader (see PanelController.ConvertHotspotPointForComic).
	static Vector2 PointFromPlist(NSDictionary point, bool isComic)
	{
		Vector2 p = new Vector2(GetFloat(point, KEY_X), GetFloat(point, KEY_Y));
		return isComic ? p - Vector2.one : p;
	}

	static NSDictionary PointToPlist(Vector2 p, bool isComic)
	{
		if (isComic) p += Vector2.one;
		NSDictionary point = new NSDictionary();
		point.Add(KEY_X, Math.Round((double)p.x, 6));
		point.Add(KEY_Y, Math.Round((double)p.y, 6));
		return point;
	}

	#endregion
}
