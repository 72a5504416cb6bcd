// The reader's book model: DataManager opens a book's plist as ReaderController asks it to, maps comic
// panels to pages, saves drawn hotspots back into the plist and resets the book to its original;
// HotspotsManager lays out the hotspots of the pages on screen, finds the one tapped and takes in
// a newly drawn one, in the app booted from Main as a person opens a book.
using System;
using System.Collections.Generic;
using System.IO;
using AppStart;
using Claunia.PropertyList;
using UnityEngine;
using Xunit;

/// <summary>
/// Writes small plist books under products, opens them through DataManager, and for the reader
/// tests boots Main against StubServer.
/// </summary>
public class ReaderModelTests : EngineTest
{
	DataManager dataManager;

	public ReaderModelTests()
	{
		// xUnit builds a new instance for each test, so every test gets its own DataManager.
		dataManager = new GameObject("DataManager").AddComponent<DataManager>();
	}

	string ContentFolder(string book)
	{
		return Path.Combine(DataPath, "products", book, "content");
	}

	static NSDictionary Point(double x, double y)
	{
		NSDictionary p = new NSDictionary();
		p.Add("x", x);
		p.Add("y", y);
		return p;
	}

	/// <summary>A plist hotspot dict with the outline xy (pairs); its centre is the first point.</summary>
	static NSDictionary Hotspot(string recording, params double[] xy)
	{
		NSArray points = new NSArray();
		for (int i = 0; i < xy.Length; i += 2) points.Add(Point(xy[i], xy[i + 1]));
		NSDictionary h = new NSDictionary();
		h.Add("points", points);
		// The centre is simply the first outline point, so for (0.2, 0.3, ...) it is (0.2, 0.3).
		h.Add("center", Point(xy[0], xy[1]));
		h.Add("recording", recording);
		return h;
	}

	/// <summary>Writes products/book/content/book.plist: one page dict per entry of panelCounts (panel i of a page at x = 0.1 * i).</summary>
	void WriteBook(string book, string type, string language, int[] panelCounts, NSDictionary hotspotOnPage1 = null)
	{
		Directory.CreateDirectory(ContentFolder(book));
		// One 40x30 PNG is used for every image file.
		byte[] png = new Texture2D(40, 30).EncodeToPNG();
		NSArray pages = new NSArray();
		for (int i = 0; i < panelCounts.Length; i++)
		{
			NSDictionary page = new NSDictionary();
			// Comic pages share a spread image, two pages each: pages 0 and 1 use spread0.png and
			// pages 2 and 3 use spread1.png. Picture books get one page file per page.
			string image = type == "Comic" ? "spread" + (i / 2) + ".png" : "page" + i + ".png";
			File.WriteAllBytes(Path.Combine(ContentFolder(book), image), png);
			page.Add("image", image);
			// Sides alternate, with even pages on the left.
			page.Add("side", i % 2 == 0 ? "Left" : "Right");
			page.Add("pageNumber", (long)i);
			NSArray panels = new NSArray();
			for (int p = 0; p < panelCounts[i]; p++)
			{
				NSDictionary r = Point(0.1 * p, 0.25);
				r.Add("width", 0.1);
				r.Add("height", 0.5);
				panels.Add(r);
			}
			page.Add("panels", panels);
			NSArray hotspots = new NSArray();
			if (i == 1 && hotspotOnPage1 != null) hotspots.Add(hotspotOnPage1);
			page.Add("hotspots", hotspots);
			pages.Add(page);
		}
		NSDictionary root = new NSDictionary();
		root.Add("bookType", type);
		root.Add("language", language);
		root.Add("pages", pages);
		PropertyListParser.SaveAsXml(root, new FileInfo(Path.Combine(ContentFolder(book), book + ".plist")));
	}

	void Open(string book)
	{
		bool loaded = false;
		// Open reports through the callback, which the wait then looks for.
		dataManager.Open(book, () => loaded = true);
		Until(() => loaded, 5f, "DataManager.Open of " + book);
	}

	[Fact]
	public void PictureBookOpensWithItsPagesAndHotspots()
	{
		WriteBook("pb_book", "PictureBook", "en", new[] { 0, 0, 0 }, Hotspot("voice.wav", 0.2, 0.3, 0.4, 0.3, 0.3, 0.6));

		Open("pb_book");

		BookData book = dataManager.GetBookData();
		Assert.True(dataManager.AssetsAreSinglePages);
		Assert.False(dataManager.IsArabic);
		Assert.Equal(3, dataManager.NumPages);
		Assert.Equal(0, dataManager.NumPanels);
		Assert.Equal("pb_book", dataManager.BookName);
		// GetFullPath makes the stored name comparable with the written path of the third page.
		Assert.Equal(Path.Combine(ContentFolder("pb_book"), "page2.png"), Path.GetFullPath(book.GetPageData(2).assetFilename));
		Assert.Equal(new[] { PageSide.Left, PageSide.Right, PageSide.Left }, book.pages.ConvertAll(p => p.side).ToArray());
		Assert.Equal(new[] { 0, 1, 2 }, book.pages.ConvertAll(p => p.pageNumber).ToArray());
		SoundHotspotData hotspot = Assert.Single(book.GetPageData(1).SoundHotspotList);
		Assert.Equal("voice.wav", hotspot.RecordingFileName);
		// The second outline point, (0.4, 0.3), is read back unchanged for a picture book.
		Assert.Equal(new Vector2(0.4f, 0.3f), hotspot.PointList[1]);
	}

	[Fact]
	public void ComicOpensAsSpreadsWithPanelsCountedInPageOrder()
	{
		// Panel counts 2, 1, 0 and 3 add up to the 6 panels checked below.
		WriteBook("comic_mc", "Comic", "ar", new[] { 2, 1, 0, 3 }, Hotspot("", 0.75, 0.25, 0.9, 0.25, 0.8, 0.5));

		Open("comic_mc");

		BookData book = dataManager.GetBookData();
		Assert.False(dataManager.AssetsAreSinglePages);
		Assert.True(dataManager.IsArabic);
		Assert.Equal(4, dataManager.NumPages);
		Assert.Equal(6, dataManager.NumPanels);
		Assert.Equal(book.GetPageData(0).assetFilename, book.GetPageData(1).assetFilename);
		Assert.Equal(new Rect(0.1f, 0.25f, 0.1f, 0.5f), book.GetPageData(3).PanelList[1]);
		// Panel indexes count through pages in order: 0 and 1 are on page 0, 2 is on page 1, page
		// 2 has none, and 3 to 5 are on page 3, so 5 maps to (3, 2).
		Assert.Equal(new KeyValuePair<int, int>(0, 1), dataManager.GetPageAndPanelFromPanelIndex(1));
		Assert.Equal(new KeyValuePair<int, int>(1, 0), dataManager.GetPageAndPanelFromPanelIndex(2));
		Assert.Equal(new KeyValuePair<int, int>(3, 2), dataManager.GetPageAndPanelFromPanelIndex(5));
		// Index 6 is past the last panel and gives (-1, -1).
		Assert.Equal(new KeyValuePair<int, int>(-1, -1), dataManager.GetPageAndPanelFromPanelIndex(6));
		// Page 3 starts at index 3, so its panel 1 is index 4.
		Assert.Equal(4, dataManager.GetPanelIndexFromPageAndPanel(3, 1));
		// The reader takes comic hotspots 1 below the spread's 0..1 (PanelController.ConvertHotspotPointForComic).
		Assert.Equal(new Vector2(-0.25f, -0.75f), book.GetPageData(1).SoundHotspotList[0].PointList[0]);
	}

	[Fact]
	public void HotspotAddedAndSavedIsReadBackAfterReopening()
	{
		WriteBook("comic_mc", "Comic", "en", new[] { 1, 1 });
		Open("comic_mc");
		SoundHotspotData drawn = new SoundHotspotData();
		drawn.PointList.AddRange(new[] { new Vector2(-0.9f, -0.8f), new Vector2(-0.7f, -0.8f), new Vector2(-0.8f, -0.6f) });
		// Points are given as the reader holds comic hotspots, each coordinate 1 below the image's
		// 0..1.
		drawn.Center = new Vector2(-0.8f, -0.7f);
		drawn.RecordingFileName = "RecordedSound_0_12.3gp";
		dataManager.GetBookData().GetPageData(0).SoundHotspotList.Add(drawn);
		// The book is marked dirty before the save.
		dataManager.SetDirty();

		dataManager.SaveCurrentPlist();
		Open("comic_mc");

		SoundHotspotData read = Assert.Single(dataManager.GetBookData().GetPageData(0).SoundHotspotList);
		Assert.Equal(drawn.PointList, read.PointList);
		Assert.Equal(drawn.Center, read.Center);
		Assert.Equal("RecordedSound_0_12.3gp", read.RecordingFileName);
		// In the file the points are 0..1 of the image, as the plist keys say.
		NSDictionary root = (NSDictionary)PropertyListParser.Parse(Path.Combine(ContentFolder("comic_mc"), "comic_mc.plist"));
		NSDictionary center = (NSDictionary)((NSDictionary)((NSArray)((NSDictionary)((NSArray)root["pages"])[0])["hotspots"])[0])["center"];
		// The centre of -0.8 in the reader is stored as 0.2 of the image, compared to 5 decimals
		// since it passed through float.
		Assert.Equal(0.2, ((NSNumber)center["x"]).ToDouble(), 5);
	}

	[Fact]
	public void ResetBringsBackTheOriginalBookAndDropsRecordings()
	{
		WriteBook("pb_book", "PictureBook", "en", new[] { 0, 0 }, Hotspot("voice.wav", 0.2, 0.3, 0.4, 0.3, 0.3, 0.6));
		Open("pb_book");
		dataManager.GetBookData().GetPageData(1).SoundHotspotList.Clear();
		// Page 0 gets a hotspot whose recording file is written next to the plist.
		dataManager.GetBookData().GetPageData(0).SoundHotspotList.Add(new SoundHotspotData { PointList = new List<Vector2> { Vector2.zero, Vector2.one, new Vector2(0f, 1f) }, RecordingFileName = "RecordedSound_0_5.3gp" });
		File.WriteAllText(Path.Combine(ContentFolder("pb_book"), "RecordedSound_0_5.3gp"), "sound");
		dataManager.SetDirty();
		dataManager.SaveCurrentPlist();

		// Reset must restore page 1's voice.wav hotspot, drop the added one and delete its
		// recording file.
		dataManager.ResetCurrentPlist();

		BookData book = dataManager.GetBookData();
		Assert.Empty(book.GetPageData(0).SoundHotspotList);
		Assert.Equal("voice.wav", Assert.Single(book.GetPageData(1).SoundHotspotList).RecordingFileName);
		Assert.False(File.Exists(Path.Combine(ContentFolder("pb_book"), "RecordedSound_0_5.3gp")));
	}

	[Fact]
	public void BookWithoutPlistDoesNotLoad()
	{
		bool loaded = false;

		dataManager.Open("missing_book", () => loaded = true);

		// With no plist the callback is never called, but GetBookData still returns an object.
		Assert.False(loaded);
		Assert.Equal(0, dataManager.NumPages);
		Assert.NotNull(dataManager.GetBookData());
	}

	/// <summary>Boots the app from Main and opens the book as My Books does; waits until the reader has laid out its hotspots.</summary>
	void ReadBook(string book, int hotspotsOnScreen)
	{
		// StubServer.Start gives the server address. Scenes are registered before Boot so Main can
		// be found.
		Environment.SetEnvironmentVariable("APP_SERVER", StubServer.Start());
		Program.RegisterScenes();
		Boot("Main");
		Until(() => ShopController.instance != null && AppManager.instance != null, 10f, "the shop");
		AppManager.instance.GotoBook(book);
		Until(() => ReaderController.Instance != null && ReaderController.Instance.IsLoaded, 15f, "the reader to open " + book);
		// The next free hotspot's index equals the count already laid out, so it shows when the
		// reader is ready.
		Until(() => HotspotsManager.instance.NextFreeSoundHotspot.SoundHotspotIndex == hotspotsOnScreen, 5f, hotspotsOnScreen + " hotspots laid out");
	}

	[Fact]
	public void TapOnAHotspotPlaysItsRecording()
	{
		WriteBook("pb_book", "PictureBook", "en", new[] { 0, 0 });
		NSDictionary root = (NSDictionary)PropertyListParser.Parse(Path.Combine(ContentFolder("pb_book"), "pb_book.plist"));
		((NSArray)((NSDictionary)((NSArray)root["pages"])[0])["hotspots"]).Add(Hotspot("voice.3gp", 0.3, 0.3, 0.5, 0.3, 0.5, 0.5, 0.3, 0.5));
		PropertyListParser.SaveAsXml(root, new FileInfo(Path.Combine(ContentFolder("pb_book"), "pb_book.plist")));
		// 64 zero bytes serve as the recording file next to the plist.
		File.WriteAllBytes(Path.Combine(ContentFolder("pb_book"), "voice.3gp"), new byte[64]);
		ReadBook("pb_book", 1);
		// (0.4, 0.4) lies inside the square. It is turned into a world point and then a screen
		// point, which FindSoundHotspot expects.
		Vector2 screenPos = Camera.main.WorldToScreenPoint(ReaderController.Instance.ConvertHotspotPoint(new Vector2(0.4f, 0.4f), PageSide.Left));
		SoundHotspot hotspot = HotspotsManager.instance.FindSoundHotspot(screenPos);
		Assert.NotNull(hotspot);

		// Presses at that screen point for 0.1 s.
		Command("press InteractionImage " + screenPos.x + " " + screenPos.y + " 0.1");

		Until(() => SoundManager.instance.IsCurrentlyPlaying(hotspot), 3f, "the hotspot's recording to play");
		// (0.8, 0.8) lies outside every outline, so no hotspot is found.
		Assert.Null(HotspotsManager.instance.FindSoundHotspot(Camera.main.WorldToScreenPoint(ReaderController.Instance.ConvertHotspotPoint(new Vector2(0.8f, 0.8f), PageSide.Left))));
	}

	[Fact]
	public void OutlineDrawnOnTheRightPageOfASpreadIsSavedOnThatPage()
	{
		Environment.SetEnvironmentVariable("APP_SCREEN", "1920x1080");
		WriteBook("pb_book", "PictureBook", "en", new[] { 0, 0 });
		ReadBook("pb_book", 0);
		SoundHotspot pen = HotspotsManager.instance.NextFreeSoundHotspot;

		// As ReaderInteractionController draws: every point as the left page's, x past 1 on the right page.
		pen.StartDrawing(new Vector2(1.2f, 0.2f), PageSide.Left);
		// x from 1.2 to 1.6 lies on the right page, whose 0..1 is found by taking 1 off.
		foreach (Vector2 p in new[] { new Vector2(1.4f, 0.2f), new Vector2(1.6f, 0.2f), new Vector2(1.6f, 0.6f), new Vector2(1.4f, 0.6f), new Vector2(1.2f, 0.6f) })
			pen.AddPoint(p, PageSide.Left);
		pen.FinishDrawing();
		ReaderUIController.instance.SaveBook();

		// Nothing may land on the left page.
		Assert.Empty(DataManager.Instance.GetBookData().GetPageData(0).SoundHotspotList);
		Assert.Equal(1, HotspotsManager.instance.NextFreeSoundHotspot.SoundHotspotIndex);
		NSDictionary root = (NSDictionary)PropertyListParser.Parse(Path.Combine(ContentFolder("pb_book"), "pb_book.plist"));
		NSDictionary hotspot = (NSDictionary)((NSArray)((NSDictionary)((NSArray)root["pages"])[1])["hotspots"])[0];
		NSDictionary center = (NSDictionary)hotspot["center"];
		// After taking 1 off x, the outline covers 0.2 to 0.6 on page 1 and its centre is saved at
		// (0.4, 0.4).
		Assert.Equal(0.4, ((NSNumber)center["x"]).ToDouble(), 5);
		Assert.Equal(0.4, ((NSNumber)center["y"]).ToDouble(), 5);
		// Six points: the start plus the five added.
		Assert.Equal(6, ((NSArray)hotspot["points"]).Count);
	}
}
