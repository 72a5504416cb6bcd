// The reader, as a child uses it on the back end's books: opened from My Books, pages turned by drags
// in portrait and landscape, comic panels zoomed and followed, sound hotspots played, drawn, recorded,
// thrown away, saved and reset, the help video and the way back to My Books.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Claunia.PropertyList;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ReaderTests : AppTest
{
	/// <summary>
	/// Object path that every press and drag in these tests targets, whether sent through Tap and
	/// Drag or as a raw command.
	/// </summary>
	const string Surface = "ReaderCanvas/InteractionImage";

	/// <summary>
	/// The folder under DataPath where a book's files sit: Read copies the book here, and the
	/// recording tests look here for recorded files.
	/// </summary>
	string Content(string book)
	{
		return Path.Combine(DataPath, "products", book, "content");
	}

	/// <summary>Puts the back end's book where the app unzips a download (then lets change alter its content folder), boots and opens it as My Books' Read does.</summary>
	void Read(string book, Action<string> change = null)
	{
		// The folder must exist before File.Copy can write into it.
		Directory.CreateDirectory(Content(book));
		// Copies each file from the ServerData/books folder next to the test assembly; File.Copy
		// without overwrite throws if a file of that name is already in the content folder.
		foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "ServerData", "books", book)))
			File.Copy(file, Path.Combine(Content(book), Path.GetFileName(file)));
		// The change runs after the copy and before the boot, so the reader parses the edited
		// content.
		if (change != null) change(Content(book));
		Boot("Main");
		// The book is opened only once the shop reports it is ready, just as a child would reach
		// Read from My Books.
		Until(() => ShopController.instance != null && ShopController.instance.IsReady, 10f, "the shop");
		AppManager.instance.GotoBook(book);
		Until(() => ReaderController.Instance != null && ReaderController.Instance.IsLoaded, 15f, "the reader to open " + book);
		// The landscape panels holding the neighbouring pages must have a first texture, so the
		// drags that follow turn onto pages that are already loaded.
		Until(() => ReaderController.Instance.landscapePanels.All(p => p.GetTexture(0) != null), 3f, "the neighbouring pages");
	}

	/// <summary>
	/// Formats a number with invariant culture and at most one decimal, so the command line always
	/// gets dots: 800f gives "800" and 33.6f gives "33.6", even under a comma-decimal locale.
	/// </summary>
	static string N(float f)
	{
		return f.ToString("0.#", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A 0.05 s press at p; two calls in a row make the double tap the comic tests use. Checking
	/// the "Pressed" answer makes a missed target fail at once.
	/// </summary>
	void Tap(Vector2 p)
	{
		Assert.StartsWith("Pressed", Command("press " + Surface + " " + N(p.x) + " " + N(p.y) + " 0.05"));
	}

	/// <summary>A finger drawn through the points (x, y pairs) on the reader; then the page or panel turn it started settles.</summary>
	void Drag(params float[] xy)
	{
		// The points go out as one flat list, "x1 y1 x2 y2 …", in the order they are given.
		Assert.StartsWith("Dragged", Command("drag " + Surface + " " + string.Join(" ", xy.Select(N))));
		// The reader is captured once, so the wait checks the same instance's panels.
		ReaderController reader = ReaderController.Instance;
		// Waits up to 3 s until no landscape or comic panel reports IsMoving, so the asserts after
		// a drag see the settled page.
		Until(() => !reader.landscapePanels.Concat(reader.comicPanels).Any(p => p.IsMoving()), 3f, "the turn");
	}

	/// <summary>The screen point of a point in hotspot coordinates on the pages now shown.</summary>
	static Vector2 OnScreen(Vector2 point, PageSide side)
	{
		// The reader maps the point to world space for that side, and the main camera turns it
		// into screen pixels; the implicit Vector3 to Vector2 conversion drops z.
		return Camera.main.WorldToScreenPoint(ReaderController.Instance.ConvertHotspotPoint(point, side));
	}

	/// <summary>What an image shows: the image file, and where in it when only a part (a half spread, a panel).</summary>
	static string Shows(Image image)
	{
		// A missing sprite or texture still yields a string, so a failed comparison shows which
		// image was empty.
		if (image.sprite == null || image.sprite.texture == null) return image.name + ": no image";
		Rect r = image.sprite.rect;
		Texture2D t = image.sprite.texture;
		// A sprite covering the whole texture gives only the texture name. A smaller sprite adds
		// the rect's origin: a right half starting at x 32 gives "spread_1.png at 32,0".
		return t.name + (r.width == t.width && r.height == t.height ? "" : " at " + N(r.x) + "," + N(r.y));
	}

	/// <summary>The pages on screen once the turn has settled, left to right.</summary>
	string Pages(int count)
	{
		// Gives the turn a short moment to finish before the page's children are read.
		Command("wait 0.1");
		Transform page = ReaderController.Instance.CurrentPage.transform;
		// Children that have no Image are skipped, and only the first count images are kept, so
		// portrait tests ask for 1 and landscape tests ask for 2; the results are joined with " |
		// ".
		return string.Join(" | ", Enumerable.Range(0, page.childCount).Select(i => page.GetChild(i).GetComponent<Image>()).Where(i => i != null).Take(count).Select(Shows));
	}

	string Playing()
	{
		// Takes the first line of the screen dump that begins "[audio playing]" and keeps only the
		// part after its last path separator, such as "sound.wav". It returns null when nothing is
		// playing.
		return Command("screen").Split('\n').Where(l => l.StartsWith("[audio playing]")).Select(l => Path.GetFileName(l.Trim())).FirstOrDefault();
	}

	[Fact]
	public void BookDownloadedInMyBooksOpensShowsItsHelpAndClosesBackToMyBooks()
	{
		Boot("Main");
		Until(() => ShopController.instance != null && ShopController.instance.IsReady, 10f, "the shop");
		FromSideMenu(TranslationManager.GetTranslation("Menu/MenuMyBooks"));
		Cell fox = null;
		// The lambda assigns fox while it polls, so the cell found is the one used for both
		// clicks.
		Until(() => (fox = CellPath("The Fox in the Forest", false)) != null, 10f, "the free book in My Books");
		Command("click " + fox.At("BookButton"));
		// The button's label turns to the Read text once the download finishes; the same button
		// then opens the book.
		Until(() => Label(fox) == TranslationManager.GetTranslation("Button/ButtonRead"), 15f, "the download");

		Command("click " + fox.At("BookButton"));

		// Also waits for the loading overlay to go, so the screen dump shows the page itself.
		Until(() => ReaderController.Instance != null && ReaderController.Instance.IsLoaded && !LoadingActivityController.Instance.IsShowing, 15f, "the book on screen");
		Assert.Contains("PagePanel1/Page0: Image 40x30 page_1.png", Command("screen"));
		// The help button's movie call can only be seen as a console line, so Console.Out is
		// swapped for a StringWriter while that button is clicked.
		StringWriter console = new StringWriter();
		TextWriter output = Console.Out;
		Console.SetOut(console);
		Command("click ReaderUI/MenuButton");
		try { Command("click ReaderUI/Menu/HelpButton"); }
		finally { Console.SetOut(output); }
		Assert.Contains("PlayFullScreenMovie: MeBooksTutorial.mp4", console.ToString());

		Command("click ReaderUI/Menu/ExitButton");

		// The My Books title is matched in upper case, as the menu bar shows it, and the reader
		// instance must be gone.
		Until(() => ReaderController.Instance == null && Command("screen").Contains("MenuBar/TextMenuTitle: Text \"" + TranslationManager.GetTranslation("Menu/MenuMyBooks").ToUpper() + "\""), 10f, "My Books");
	}

	[Fact]
	public void ABookWhosePlistCannotBeReadGoesBackToMyBooks()
	{
		// Only a plist that fails to parse is written, with no page images beside it.
		Directory.CreateDirectory(Content("fox_forest"));
		File.WriteAllText(Path.Combine(Content("fox_forest"), "fox_forest.plist"), "not a plist");
		Boot("Main");
		Until(() => ShopController.instance != null && ShopController.instance.IsReady, 10f, "the shop");
		AppManager.instance.GotoBook("fox_forest");

		Until(() => ReaderController.Instance == null && Command("screen").Contains("MenuBar/TextMenuTitle: Text \"" + TranslationManager.GetTranslation("Menu/MenuMyBooks").ToUpper() + "\""), 15f, "My Books");
	}

	[Fact]
	public void DragsTurnPagesAndSpreadsAndTheLastOneWrapsToTheFirst()
	{
		Read("fox_forest");
		Assert.Equal("page_1.png", Pages(1));

		// A right-to-left drag across the portrait screen (x 800 to 200 at y 960) moves forward
		// one page.
		Drag(800, 960, 200, 960);
		Assert.Equal("page_2.png", Pages(1));
		// with the options panel open the page takes no touch
		Command("click ReaderUI/MenuButton");
		Command("click ReaderUI/Menu/OptionsButton");
		// A raw command, so neither the "Dragged" answer nor the settle wait is asserted while the
		// options panel covers the page.
		Command("drag " + Surface + " 800 960 200 960");
		Assert.Equal("page_2.png", Pages(1));
		// A second click on the menu button closes the menu, and the next drags turn pages again.
		Command("click ReaderUI/MenuButton");
		Drag(800, 960, 200, 960);
		Drag(800, 960, 200, 960);
		Assert.Equal("page_4.png", Pages(1));
		// From page 4, the last of this book, a forward drag wraps round to page 1.
		Drag(800, 960, 200, 960);
		Assert.Equal("page_1.png", Pages(1));
		// A left-to-right drag goes back; from page 1 it wraps to page 4, and the next drag
		// returns to page 1 before the rotation.
		Drag(200, 960, 800, 960);
		Assert.Equal("page_4.png", Pages(1));
		Drag(800, 960, 200, 960);

		// After the rotation the same position is shown as the spread of pages 1 and 2.
		Command("rotate");
		Command("wait 0.5");
		Assert.Equal("page_1.png | page_2.png", Pages(2));
		// the neighbours load a moment after the turn of the screen
		Until(() => ReaderController.Instance.NextPage.GetTexture(1)?.name == "page_4.png", 3f, "the next spread");
		// Landscape drags run across the wider screen, from x 1500 to 500 at y 540.
		Drag(1500, 540, 500, 540);
		Assert.Equal("page_3.png | page_4.png", Pages(2));
		// Forward from the last spread wraps to pages 1 and 2; the backward drag after it wraps to
		// pages 3 and 4.
		Drag(1500, 540, 500, 540);
		Assert.Equal("page_1.png | page_2.png", Pages(2));
		Drag(500, 540, 1500, 540);
		Assert.Equal("page_3.png | page_4.png", Pages(2));
	}

	[Fact]
	public void ComicDoubleTapZoomsIntoAPanelDragsFollowThePanelsAcrossPagesAndDoubleTapZoomsOut()
	{
		Read("space_cats_mc");
		// Portrait shows one half of the spread image, the left one, starting at 0,0.
		Assert.Equal("spread_1.png at 0,0", Pages(1));
		// Outside every panel (the margin above the page) a double tap does nothing.
		Tap(new Vector2(540, 1900));
		Tap(new Vector2(540, 1900));
		Command("wait 0.5");
		Assert.Equal(ReaderController.ViewMode.FullPages, ReaderController.Instance.BookViewMode);

		// Comic points are 0..1 of the spread, less 1: the lower panel of the left page.
		Vector2 lowerPanel = OnScreen(new Vector2(0.25f, 0.75f) - Vector2.one, PageSide.Left);
		Tap(lowerPanel);
		Tap(lowerPanel);

		// The panel image must already show the spread texture, not just be in panel mode, before
		// its rect is read.
		Until(() => ReaderController.Instance.BookViewMode == ReaderController.ViewMode.ComicPanels && Shows(ReaderController.Instance.CurrentComicPanel.img[0]).StartsWith("spread"), 3f, "the panel view");
		Assert.Equal("spread_1.png at 1.6,2.4", Shows(ReaderController.Instance.CurrentComicPanel.img[0]));
		Assert.All(ReaderController.Instance.comicPanels, p => Assert.Equal(PanelController.PanelType.Comic, p.panelType));
		Drag(800, 960, 200, 960);
		// The tapped lower-left panel is followed by index 2, the upper panel of the right page,
		// so the page index becomes 1.
		Until(() => ReaderController.Instance.CurrentComicPanelIndex == 2, 3f, "the next panel");
		Assert.Equal("spread_1.png at 33.6,25.4", Shows(ReaderController.Instance.CurrentComicPanel.img[0]));
		Assert.Equal(1, ReaderController.Instance.CurrentPageIndex);
		Drag(800, 960, 200, 960);
		Drag(800, 960, 200, 960);
		// Panel indices run on across spreads: after two more drags, index 4 is the first panel of
		// spread_2.
		Until(() => ReaderController.Instance.CurrentComicPanelIndex == 4, 3f, "the first panel of the next spread");
		Assert.Equal("spread_2.png at 1.6,25.4", Shows(ReaderController.Instance.CurrentComicPanel.img[0]));

		Tap(lowerPanel);
		Tap(lowerPanel);

		Until(() => ReaderController.Instance.BookViewMode == ReaderController.ViewMode.FullPages, 3f, "the page view");
		// Zooming out lands on the page of the current panel, page 2, the left half of spread_2.
		Assert.Equal(2, ReaderController.Instance.CurrentPageIndex);
		Assert.Equal("spread_2.png at 0,0", Pages(1));
	}

	[Fact]
	public void InLandscapeComicPanelsFollowFromTheLeftPageToTheRightAndOnToTheNextSpread()
	{
		// Set before Read boots the app, so the reader starts in landscape.
		Environment.SetEnvironmentVariable("APP_SCREEN", "1920x1080");
		Read("space_cats_mc");
		Assert.Equal("spread_1.png at 0,0 | spread_1.png at 32,0", Pages(2));
		// Worked through: (0.75, 0.25) minus (1, 1) gives (-0.25, -0.75), here on the right page,
		// which is panel index 2.
		Vector2 rightUpperPanel = OnScreen(new Vector2(0.75f, 0.25f) - Vector2.one, PageSide.Right);
		Tap(rightUpperPanel);
		Tap(rightUpperPanel);
		Until(() => ReaderController.Instance.BookViewMode == ReaderController.ViewMode.ComicPanels && ReaderController.Instance.CurrentComicPanelIndex == 2, 3f, "the panel view");

		Drag(1500, 540, 500, 540);
		Drag(1500, 540, 500, 540);

		Until(() => ReaderController.Instance.CurrentComicPanelIndex == 4, 3f, "the first panel of the next spread");
		Assert.Equal("spread_2.png at 1.6,25.4", Shows(ReaderController.Instance.CurrentComicPanel.img[0]));
		Tap(rightUpperPanel);
		Tap(rightUpperPanel);
		Until(() => ReaderController.Instance.BookViewMode == ReaderController.ViewMode.FullPages, 3f, "the page view");
		Assert.Equal("spread_2.png at 0,0 | spread_2.png at 32,0", Pages(2));
	}

	[Fact]
	public void InLandscapeTheNextComicPanelPassesSpreadsWithoutPanels()
	{
		Environment.SetEnvironmentVariable("APP_SCREEN", "1920x1080");
		// Six spreads; only pages 0, 1 and 6 have panels.
		Read("space_cats_mc", content =>
		{
			string plist = Path.Combine(content, "space_cats_mc.plist");
			NSDictionary root = (NSDictionary)PropertyListParser.Parse(plist);
			NSArray pages = new NSArray();
			for (int i = 0; i < 12; i++)
			{
				// The plist is parsed again for each page, so every page is a fresh dictionary
				// copied from original page i % 2, and later edits don't touch the other pages.
				NSDictionary page = (NSDictionary)((NSArray)((NSDictionary)PropertyListParser.Parse(plist))["pages"])[i % 2];
				// Two pages per spread: i = 0 and 1 use spread_1, and i = 10 and 11 use spread_6.
				page["image"] = new NSString("spread_" + (i / 2 + 1) + ".png");
				page["pageNumber"] = new NSNumber(i);
				// An empty panels array leaves a page with no panels.
				if (i > 1 && i != 6) page["panels"] = new NSArray();
				pages.Add(page);
				// For i = 4, 6, 8 and 10 the files of spreads 1 and 2 are copied in turn to
				// spread_3 to spread_6 (i = 4 copies spread_1 to spread_3), so each new spread has
				// an image file.
				if (i > 3 && i % 2 == 0) File.Copy(Path.Combine(content, "spread_" + (i / 2 % 2 + 1) + ".png"), Path.Combine(content, "spread_" + (i / 2 + 1) + ".png"));
			}
			root["pages"] = pages;
			// Saved as XML over the same file before the app boots and reads it.
			PropertyListParser.SaveAsXml(root, new FileInfo(plist));
		});
		Vector2 rightLowerPanel = OnScreen(new Vector2(0.75f, 0.75f) - Vector2.one, PageSide.Right);
		Tap(rightLowerPanel);
		Tap(rightLowerPanel);
		// Index 3 is the lower panel of the right page, the last panel of the first spread.
		Until(() => ReaderController.Instance.BookViewMode == ReaderController.ViewMode.ComicPanels && ReaderController.Instance.CurrentComicPanelIndex == 3 && Shows(ReaderController.Instance.CurrentComicPanel.img[0]).StartsWith("spread"), 3f, "the last panel of the first spread");

		// From the right page to spread 4, on within page 6, from the left page round to spread 1.
		Drag(1500, 540, 500, 540);
		Drag(1500, 540, 500, 540);
		Drag(1500, 540, 500, 540);

		// The third drag wraps round to panel 0, the first panel of the book.
		Until(() => ReaderController.Instance.CurrentComicPanelIndex == 0, 3f, "the first panel again");
		Tap(rightLowerPanel);
		Tap(rightLowerPanel);
		Until(() => ReaderController.Instance.BookViewMode == ReaderController.ViewMode.FullPages, 3f, "the page view");
		Assert.Equal("spread_1.png at 0,0 | spread_1.png at 32,0", Pages(2));
	}

	[Fact]
	public void TapOnAHotspotPlaysItsSoundAndASecondTapStopsIt()
	{
		Read("fox_forest");
		// The book's hotspot points are used directly on the page, with no minus-one shift as in
		// the comic.
		Vector2 hotspot = OnScreen(new Vector2(0.4f, 0.4f), PageSide.Left);

		Tap(hotspot);
		Until(() => Playing() == "sound.wav", 2f, "the hotspot's sound");
		// The second tap comes 0.6 s after the first, while the sound is still playing.
		Command("wait 0.6");
		Tap(hotspot);

		// The sound lasts 1.5 s: it stops well before its end.
		Until(() => Playing() == null, 0.6f, "the sound to stop");
	}

	[Fact]
	public void WithTheMenuOpenAHotspotIsDrawnRecordedPlayedAndThrownOffThePage()
	{
		Read("fox_forest");
		Command("click ReaderUI/MenuButton");
		// The list of page 0 is held by reference and checked as the hotspots change.
		PageData page = DataManager.Instance.GetBookData().GetPageData(0);

		// A stroke with no inside is too small a shape.
		Drag(600, 1000, 900, 1000);
		Assert.Single(page.SoundHotspotList);
		// A closed path round a 300 by 300 square that ends 10 px short of its start; it adds a
		// hotspot with an empty recording name.
		Drag(600, 1000, 900, 1000, 900, 700, 600, 700, 600, 990);
		Assert.Equal(2, page.SoundHotspotList.Count);
		SoundHotspotData drawn = page.SoundHotspotList[1];
		Assert.Equal("", drawn.RecordingFileName);

		// A 2.5 s press at the square's centre records into it and names the file.
		Assert.StartsWith("Pressed", Command("press " + Surface + " 750 850 2.5"));
		Assert.StartsWith("RecordedSound_", drawn.RecordingFileName);
		// The recording is written into the book's content folder.
		Assert.True(File.Exists(Path.Combine(Content("fox_forest"), drawn.RecordingFileName)));
		// A long press let go at once records nothing and keeps the recording.
		string recorded = drawn.RecordingFileName;
		Assert.StartsWith("Pressed", Command("press " + Surface + " 750 850 0.45"));
		Command("wait 0.5");
		Assert.DoesNotContain("[recording]", Command("screen"));
		Assert.Equal(recorded, drawn.RecordingFileName);
		Tap(new Vector2(750, 850));
		// A plain tap now plays the recording instead of the book's sound.
		Until(() => Playing() == drawn.RecordingFileName, 2f, "the recording");

		Command("wait 0.6");
		Tap(new Vector2(750, 850));
		// The double tap selects the hotspot that the next drag moves.
		Tap(new Vector2(750, 850));
		Assert.NotNull(HotspotsManager.instance.SelectedHotspot);
		// Dragging the hotspot off to x 350 deletes it along with its recording file, so the page
		// is left with its original hotspot and nothing is found at the old point.
		Drag(750, 850, 350, 850);

		Until(() => page.SoundHotspotList.Count == 1, 2f, "the hotspot to go");
		Assert.False(File.Exists(Path.Combine(Content("fox_forest"), drawn.RecordingFileName)));
		Assert.Null(HotspotsManager.instance.FindSoundHotspot(new Vector2(750, 850)));
	}

	[Fact]
	public void SavedHotspotsStayAfterReopeningAndResetAfterConfirmingBringsBackTheOriginals()
	{
		Read("fox_forest");
		Command("click ReaderUI/MenuButton");
		// The same closed square as in the drawing test.
		Drag(600, 1000, 900, 1000, 900, 700, 600, 700, 600, 990);
		Command("click ReaderUI/Menu/OptionsButton");
		Command("click ReaderUI/Options/SaveButton");
		Command("click ReaderUI/Menu/ExitButton");
		// Waits for the reader to close and the shop to show the DownloadedBooks screen.
		Until(() => ReaderController.Instance == null && ShopController.instance != null && ShopController.instance.IsReady && ShopController.instance.CurrentShopScreenType == ShopScreenType.DownloadedBooks, 10f, "My Books");

		AppManager.instance.GotoBook("fox_forest");
		Until(() => ReaderController.Instance != null && ReaderController.Instance.IsLoaded, 15f, "the book again");
		// Two hotspots after reopening show that the save reached the stored book.
		Assert.Equal(2, DataManager.Instance.GetBookData().GetPageData(0).SoundHotspotList.Count);

		Command("click ReaderUI/MenuButton");
		Command("click ReaderUI/Menu/OptionsButton");
		Command("click ReaderUI/Options/ResetButton");
		Until(() => Command("screen").Contains("[dialog] " + TranslationManager.GetTranslation("Text/TitleResetBook")), 2f, "the reset dialog");
		// Cancelling the dialog keeps the drawn hotspot.
		Command("dialog cancel");
		Command("wait 0.5");
		Assert.Equal(2, DataManager.Instance.GetBookData().GetPageData(0).SoundHotspotList.Count);

		Command("click ReaderUI/Menu/OptionsButton");
		Command("click ReaderUI/Options/ResetButton");
		Until(() => Command("screen").Contains("[dialog]"), 2f, "the reset dialog");
		// Confirming reloads the book, which goes back to one hotspot on its first page.
		Command("dialog ok");

		Until(() => ReaderController.Instance.IsLoaded && DataManager.Instance.GetBookData().GetPageData(0).SoundHotspotList.Count == 1, 10f, "the original book");
		Until(() => !LoadingActivityController.Instance.IsShowing, 5f, "the book on screen");
		Assert.Equal("page_1.png", Pages(1));
	}

	[Fact]
	public void ATapOnAComicHotspotInThePanelViewPlaysIt()
	{
		Read("space_cats_mc");
		Vector2 upperPanel = OnScreen(new Vector2(0.25f, 0.25f) - Vector2.one, PageSide.Left);
		Tap(upperPanel);
		Tap(upperPanel);
		// Besides the panel mode, the wait requires NextFreeSoundHotspot to report index 1.
		Until(() => ReaderController.Instance.BookViewMode == ReaderController.ViewMode.ComicPanels && HotspotsManager.instance.NextFreeSoundHotspot.SoundHotspotIndex == 1, 3f, "the panel view with its hotspot");
		Command("wait 0.6");

		// The panel view lays hotspots out with y negated (PanelController.ConvertHotspotPointForComicStrip).
		Vector2 hotspot = OnScreen(new Vector2(0.25f, 0.25f) - Vector2.one, PageSide.Left);
		Tap(new Vector2(hotspot.x, -hotspot.y));

		Until(() => Playing() == "sound.wav", 2f, "the hotspot's sound");
	}

	[Fact]
	public void AShortDragWithAHotspotSelectedLeavesItsSelectSound()
	{
		Read("fox_forest");
		SoundManager sound = SoundManager.instance;
		// One second of silence (44100 samples at 44100 Hz, mono) as the Engage effect, so the
		// select sound has a clip to play.
		sound.soundEffectsList.Add(new SoundManager.EnumSound { sfx = SoundManager.SoundEffect.Engage, clip = AudioClip.Create("Engage", 44100, 1, 44100, false) });
		Command("click ReaderUI/MenuButton");
		Vector2 hotspot = OnScreen(new Vector2(0.4f, 0.4f), PageSide.Left);
		Tap(hotspot);
		Tap(hotspot);
		Assert.NotNull(HotspotsManager.instance.SelectedHotspot);

		// A raw 40 px drag downward that starts on the selected hotspot.
		Command("drag " + Surface + " " + N(hotspot.x) + " " + N(hotspot.y) + " " + N(hotspot.x) + " " + N(hotspot.y + 40));

		Assert.True(sound.sfxAudioSource.isPlaying);
	}

	[Fact]
	public void ASecondReaderControllerMenuOrTouchSurfaceLeavesTheFirstInCharge()
	{
		Read("fox_forest");
		ReaderController reader = ReaderController.Instance;
		ReaderUIController menu = ReaderUIController.instance;
		ReaderInteractionController touch = ReaderInteractionController.instance;

		// Each added component would claim its static instance if the first did not stay.
		new GameObject("Reader2").AddComponent<ReaderController>();
		new GameObject("Menu2").AddComponent<ReaderUIController>();
		new GameObject("Touch2").AddComponent<ReaderInteractionController>();
		Command("wait 0.2");

		Assert.Same(reader, ReaderController.Instance);
		Assert.Same(menu, ReaderUIController.instance);
		Assert.Same(touch, ReaderInteractionController.instance);
		// The page still turns, so the first touch surface still handles input.
		Drag(800, 960, 200, 960);
		Assert.Equal("page_2.png", Pages(1));
	}

	[Fact]
	public void APageLoadedAgainBeforeItsImagesArriveShowsAndReportsOnlyTheLastLoad()
	{
		Read("fox_forest");
		PanelController next = ReaderController.Instance.NextPage;
		int reports = 0;

		// The second load starts before the first one's images arrive.
		next.LoadPage(0, 1, n => reports++);
		next.LoadPage(2, 3, n => reports++);

		// Texture 0 of the second load is page index 2, that is page_3.png.
		Until(() => reports > 0 && next.GetTexture(0).name == "page_3.png", 3f, "the last load");
		// A short extra wait lets any late report from the first load arrive before the count is
		// checked.
		Command("wait 0.3");
		Assert.Equal(1, reports);
	}

	[Fact]
	public void PagesWrapAtBothEndsOfTheBook()
	{
		Read("fox_forest");
		ReaderController reader = ReaderController.Instance;

		// In this four-page book indices wrap modulo 4: -1 gives 3, 4 gives 0 and 5 gives 1.
		Assert.Equal(3, reader.ClampPage(-1));
		Assert.Equal(0, reader.ClampPage(4));
		Assert.Equal(1, reader.ClampPage(5));
		Assert.Equal(3, reader.PrevPageIndex);
		// The setter wraps too: 4 reads back as 0.
		reader.CurrentPageIndex = 4;
		Assert.Equal(0, reader.CurrentPageIndex);
		reader.CurrentPageIndex = -1;
		// -1 is stored as 3, so the next page wraps to 0.
		Assert.Equal(0, reader.NextPageIndex);
	}
}
