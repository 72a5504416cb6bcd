// Books: a free download to Read (registered for the user, kept after a restart), My Books with its
// edit mode and delete, a paid book the store stand-in declines, a zip without its plist, and the old
// library copied in on the first start; then the rules these rest on (button states, the download queue).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using com.dradanor.utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the booted app as a reader would: clicks and dialog answers go through Command strings,
/// and the outcome is read from cell labels, the screen dump, files under DataPath and the
/// BookDownloadManager singleton. The rule tests at the end call BookCellButtonControl and the
/// download queue directly. The helpers at the bottom prepare an old install folder, a registered
/// user and a recorder of finished downloads.
/// </summary>
public class BookTests : AppTest
{
	[Fact]
	public void FreeBookDownloadsToReadIsRegisteredAndStaysAfterARestart()
	{
		// Registers a fresh account and saves its UserEntity before Boot, so the app starts logged
		// in. The returned token is used at the end to ask the back end which purchases it holds
		// for this user.
		string token = LogInAsNewUser();
		BootToMyBooks();
		// a book free for registered users is theirs to download too
		Assert.Equal(T("Button/ButtonDownload"), Label(CellPath("The Lost Kite")));
		// The Cell is kept so its child paths (BookButton, Cover) can be built with At.
		Cell fox = CellPath("The Fox in the Forest");

		// The label is expected to pass Waiting before it reaches Read, so both are awaited in
		// that order.
		Command("click " + fox.At("BookButton"));
		Until(() => Label(fox) == T("Button/ButtonWaiting"), 5f, "Waiting");
		Until(() => Label(fox) == T("Button/ButtonRead"), 10f, "Read");
		Assert.True(File.Exists(Path.Combine(DataPath, "products", "fox_forest", "content", "fox_forest.plist")));
		// Besides the book's own plist, the content folder must also hold a second copy named
		// original.plist.
		Assert.True(File.Exists(Path.Combine(DataPath, "products", "fox_forest", "content", "original.plist")));
		// Purchases returns the raw reply text, and the id is matched with its quotes so a longer
		// id that merely contains fox_forest does not count.
		Until(() => Purchases(token).Contains("\"fox_forest\""), 10f, "the free book among the user's purchases");

		// Quitting and booting again plays a restart: the Read label must now come from what was
		// kept on disk, not from the finished download.
		Command("quit");
		BootToMyBooks();
		// The cell is looked up again after the new boot instead of reusing the Cell taken before
		// quit.
		fox = CellPath("The Fox in the Forest");
		Assert.Equal(T("Button/ButtonRead"), Label(fox));
		Until(() => Command("screen").Contains(fox.At("Cover") + ": Image"), 5f, "the thumbnail");
		// The thumbnail is kept under PermCache as the book id with a .png extension.
		Assert.True(File.Exists(Path.Combine(DataPath, "PermCache", "fox_forest.png")), "thumbnail not cached");
	}

	[Fact]
	public void ACellHiddenAndShownWhileItsBookDownloadsStillHearsHowItEnds()
	{
		BootToMyBooks();
		Cell missing = CellPath("The Missing Pages");
		Command("click " + missing.At("BookButton"));
		// the cell hidden and shown again while the book comes in
		GameObject cell = UnityEngine.Object.FindObjectsOfType<BookCell>().First(c => c.appStoreID == "missing_pages").gameObject;
		// Disabling and re-enabling the object runs the cell's disable and enable paths while the
		// download is still under way. The cell must still reach the error label afterwards.
		cell.SetActive(false);
		cell.SetActive(true);
		Until(() => Label(missing) == T("Button/ButtonError"), 10f, "the error state");
		// The message is awaited only after the error label, with a shorter 2 s allowance.
		Until(() => Command("screen").Contains("[message] " + T("Text/MsgBookDownloadError")), 2f, "the download error message");
	}

	[Fact]
	public void DeleteInEditModeAsksFirstCancelKeepsTheBookConfirmRemovesIt()
	{
		BootToMyBooks();
		Cell sea = CellPath("Sea Friends");
		Command("click " + sea.At("BookButton"));
		Until(() => Label(sea) == T("Button/ButtonRead"), 10f, "Read");
		string folder = Path.Combine(DataPath, "products", "sea_friends");

		// In edit mode the same button turns into Delete, and clicking it asks before removing
		// anything.
		Command("click EditButton");
		Assert.Equal(T("Button/ButtonDelete"), Label(sea));
		Command("click " + sea.At("BookButton"));
		Assert.Contains("[dialog] " + T("Text/TitleDeleteItem"), Command("screen"));
		Command("dialog cancel");
		// Cancel must leave both the files and the Delete label as they were.
		Assert.True(Directory.Exists(folder));
		Assert.Equal(T("Button/ButtonDelete"), Label(sea));

		// This time the question is opened through the cell's ButtonDelete child rather than
		// BookButton. Answering ok removes the folder and the device record.
		Command("click " + sea.At("ButtonDelete"));
		Command("dialog ok");
		Assert.False(Directory.Exists(folder));
		Assert.False(BookDownloadManager.Instance.IsDownloadedOnDevice("sea_friends"));
		// Clicking EditButton again leaves edit mode, and the book now shows as downloadable once
		// more.
		Command("click EditButton");
		Assert.Equal(T("Button/ButtonDownload"), Label(sea));
	}

	[Fact]
	public void PaidBookIsDeclinedByTheStoreAndRestoreUnlocksNothing()
	{
		string token = LogInAsNewUser();
		BootToMyBooks();
		Command("click HambugerButton");
		Command("click SearchButton");
		Command("type SearchScreen/inputField Moon");
		Cell moon = null;
		// CellPath with false may return null, so the assignment inside the condition keeps the
		// found cell once the search results list it.
		Until(() => (moon = CellPath("Moon Song", false)) != null, 10f, "Moon Song in the search results");
		string price = Label(moon);
		// A paid book shows its price instead of Download, and the price text is carried on to
		// check the book's page.
		Assert.StartsWith("$", price);

		// bought from the book's page
		Command("click " + moon.At("Cover"));
		// The book's page is recognised by its ActionButton showing the same price as the search
		// cell.
		Until(() => Command("screen").Contains("ActionButton/Text: Text \"" + price + "\""), 10f, "the book's page");
		Command("click ActionButton");
		Until(() => Command("screen").Contains("[dialog] " + T("Text/TitlePurchaseFailed")), 10f, "the purchase-failed dialog");
		Command("dialog ok");
		// After the declined purchase the button still shows the price, which means nothing was
		// unlocked.
		Assert.Contains("ActionButton/Text: Text \"" + price + "\"", Command("screen"));
		Assert.False(BookDownloadManager.Instance.IsPurchasedOrAcquired("moon_song"));

		Command("click HambugerButton");
		FromSideMenu(T("Menu/MenuAccount"));
		Command("click LoggedInScreenIAP/RestoreButton");
		// Restore reports that no products were found, in a dialog titled with the Restore
		// button's text.
		Until(() => Command("screen").Contains("[dialog] " + T("Button/ButtonRestore") + ": " + T("Text/MsgNoProductsFound")), 10f, "the restore message");
		Command("dialog ok");
		Assert.False(BookDownloadManager.Instance.IsPurchasedOrAcquired("moon_song"));
		// Neither the app, the back end nor the disk may hold the book after the failed buy and
		// the empty restore.
		Assert.DoesNotContain("moon_song", Purchases(token));
		Assert.False(Directory.Exists(Path.Combine(DataPath, "products", "moon_song")));
	}

	[Fact]
	public void ZipWithoutItsPlistEndsAsFailedWithItsMessage()
	{
		BootToMyBooks();
		Cell missing = CellPath("The Missing Pages");

		Command("click " + missing.At("BookButton"));
		Until(() => Label(missing) == T("Button/ButtonError"), 10f, "the error state");
		Until(() => Command("screen").Contains("[message] " + T("Text/MsgBookDownloadError")), 2f, "the download error message");
		// The failed download must leave no products folder behind, so a later try starts from
		// nothing.
		Assert.False(Directory.Exists(Path.Combine(DataPath, "products", "missing_pages")));
		Assert.False(BookDownloadManager.Instance.IsDownloadedOnDevice("missing_pages"));
	}

	[Fact]
	public void FirstStartCopiesTheOldLibraryIntoProductsAndShowsIt()
	{
		string old = OldLibrary();
		// The variable points the app at the old install folder. The finally block clears it so
		// later tests boot with no old library to copy.
		Environment.SetEnvironmentVariable("APP_INSTALL_FOLDER", old);
		try
		{
			BootToMyBooks();
		}
		finally
		{
			Environment.SetEnvironmentVariable("APP_INSTALL_FOLDER", null);
		}

		// The book sat at old/lost_kite/content and the comic under old/comics. Both must end up
		// under products by their ids.
		Assert.True(File.Exists(Path.Combine(DataPath, "products", "lost_kite", "content", "lost_kite.plist")));
		Assert.True(File.Exists(Path.Combine(DataPath, "products", "space_cats_mc", "content", "space_cats_mc.plist")));
		// the titles come from the back end: they show when My Books is opened again
		Until(() => BookDownloadManager.Instance.GetBookTitle("space_cats_mc") == "Space Cats", 10f, "the comic's title");
		// My Books is left and opened again so its list is rebuilt with the titles now known.
		FromSideMenu(T("Menu/MenuHome"));
		Command("click MyBooksButton");
		Until(() => CellPath("Space Cats", false) != null, 5f, "the comic in My Books");
		Assert.Equal(T("Button/ButtonRead"), Label(CellPath("The Lost Kite")));
		Assert.Equal(T("Button/ButtonRead"), Label(CellPath("Space Cats")));
		// When every book copies, the old folder is removed.
		Assert.False(Directory.Exists(old), "the old library is left behind");
	}

	[Fact]
	public void FirstStartWithAnEmptyOldLibraryStillPricesThePaidBooks()
	{
		// The old folder exists but is empty, so the first-start copy has nothing to move.
		string old = Path.Combine(DataPath, "external", ".SolmeRix");
		Directory.CreateDirectory(old);
		Environment.SetEnvironmentVariable("APP_INSTALL_FOLDER", old);
		try
		{
			BootToMyBooks();
		}
		finally
		{
			Environment.SetEnvironmentVariable("APP_INSTALL_FOLDER", null);
		}

		ShopController.instance.GotoHome();
		// The first cell of the animals_collection_1 row must still get a price starting with $
		// after an empty copy.
		Until(() => Command("screen").Contains("animals_collection_1/BookCell1/BookButton/Text: Text \"$"), 10f, "a paid book's price");
	}

	[Fact]
	public void FirstStartKeepsTheOldLibraryWhenABookFailsToCopy()
	{
		string old = OldLibrary();
		// a page that cannot be read
		File.CreateSymbolicLink(Path.Combine(old, "lost_kite", "content", "page_9.png"), Path.Combine(DataPath, "gone.png"));
		Environment.SetEnvironmentVariable("APP_INSTALL_FOLDER", old);
		try
		{
			// Boot alone is used here, with no wait for My Books.
			Boot("Main");
		}
		finally
		{
			Environment.SetEnvironmentVariable("APP_INSTALL_FOLDER", null);
		}

		Assert.True(File.Exists(Path.Combine(DataPath, "products", "space_cats_mc", "content", "space_cats_mc.plist")));
		// The book that failed to copy keeps its plist in the old folder, while the comic has been
		// copied into products.
		Assert.True(File.Exists(Path.Combine(old, "lost_kite", "content", "lost_kite.plist")), "the book that failed to copy is deleted");
	}

	// ---- the rules ----

	[Fact]
	public void ButtonStateFollowsWhatTheUserMayDoWithTheBook()
	{
		// A bare control on a new object; it needs only its Text and background Image to be
		// assigned before UpdateState is called.
		GameObject go = new GameObject("Button");
		BookCellButtonControl control = go.AddComponent<BookCellButtonControl>();
		control.buttonText = new GameObject("Text").AddComponent<Text>();
		control.buttonBackground = go.AddComponent<Image>();

		// UpdateState returns the resulting CellButtonState and also sets the label text, which
		// the next line reads.
		Assert.Equal(CellButtonState.Downloaded, control.UpdateState(ProductIDState.downloaded, "fox_forest", false));
		Assert.Equal(T("Button/ButtonRead"), control.buttonText.text);
		// With the fourth argument true, the background is drawn at half alpha (0.5).
		Assert.Equal(CellButtonState.AvailableToDownload, control.UpdateState(ProductIDState.availableToDownload, "fox_forest", false, true));
		Assert.Equal(0.5f, control.buttonBackground.color.a);
		// With the third argument true and starter_collection_free, an availableToDownload product
		// gives View rather than AvailableToDownload.
		Assert.Equal(CellButtonState.View, control.UpdateState(ProductIDState.availableToDownload, "starter_collection_free", true));
		Assert.Equal(CellButtonState.Deleting, control.UpdateState(ProductIDState.editMode, "fox_forest", false));
		Assert.Equal(T("Button/ButtonDelete"), control.buttonText.text);
		Assert.Equal(CellButtonState.StoreUnavailable, control.UpdateState(ProductIDState.storeUnavailable, "moon_song", false));
		Assert.Equal(CellButtonState.Error, control.UpdateState(ProductIDState.error, "moon_song", false));
		Assert.Equal(T("Button/ButtonError"), control.buttonText.text);
	}

	[Fact]
	public void DownloadQueueTakesOneBookAtATimeAndARequestedBookGoesFirst()
	{
		List<string> finished = BootWithFreeBooks();

		// fox_forest is asked for first and comes first in the finished order. The other two wait
		// behind it.
		BookDownloadManager.Instance.DownloadBook(Book("fox_forest"));
		BookDownloadManager.Instance.DownloadBook(Book("missing_pages"));
		BookDownloadManager.Instance.DownloadBook(Book("sea_friends"));
		// A book still waiting in the queue already counts as downloading.
		Assert.True(BookDownloadManager.Instance.IsDownloadingBook(Book("missing_pages")));
		// asked again: it moves ahead of the books still waiting
		BookDownloadManager.Instance.DownloadBook(Book("sea_friends"));

		Until(() => finished.Count == 3, 15f, "three downloads");
		// Each entry is the status and the file name of the URL without its extension, which here
		// is the id. The order shows sea_friends jumping ahead of missing_pages, which then fails.
		Assert.Equal(new[] { "success fox_forest", "success sea_friends", "failed missing_pages" }, finished);
		Assert.False(BookDownloadManager.Instance.IsDownloadingBook(Book("missing_pages")));
		Assert.True(BookDownloadManager.Instance.IsDownloadedOnDevice("sea_friends"));
		Assert.False(BookDownloadManager.Instance.IsDownloadedOnDevice("missing_pages"));
	}

	[Fact]
	public void ADownloadWithNoAnswerTimesOutAsFailedAndCanBeAskedAgain()
	{
		List<string> finished = BootWithFreeBooks();
		BookShopData fox = Book("fox_forest");

		// a server that takes the request and never answers; ten times the time makes the 20 s pass in 2
		TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		// Every download request now goes to the silent port until the finally block puts back the
		// test server's address.
		Environment.SetEnvironmentVariable("APP_SERVER", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
		try
		{
			BookDownloadManager.Instance.DownloadBook(fox);
			Time.timeScale = 10f;
			Until(() => finished.Count == 1, 5f, "the time-out");
		}
		finally
		{
			// The time scale and server are restored before the asserts, so a failing assert
			// cannot leave the next test running fast or pointed at a dead port.
			Time.timeScale = 1f;
			Environment.SetEnvironmentVariable("APP_SERVER", server);
			silent.Stop();
		}
		Assert.Equal("failed fox_forest", finished[0]);
		// After the time-out the book is out of the queue, so the same BookShopData can be asked
		// for again.
		Assert.False(BookDownloadManager.Instance.IsDownloadingBook(fox));

		BookDownloadManager.Instance.DownloadBook(fox);
		// The second try goes to the real server again and succeeds.
		Until(() => finished.Count == 2, 10f, "the second try");
		Assert.Equal("success fox_forest", finished[1]);
	}

	[Fact]
	public void JustAfterAResumeAnEmptyAnswerIsTriedAgainAndBooksAskedForComeOneAtATime()
	{
		List<string> finished = BootWithFreeBooks();

		// asked for while the resume waits and the shop fetches its menu
		Command("pause");
		// Pause then resume puts the app into its just-resumed state, during which the menu fetch
		// and two downloads are started together.
		Command("resume");
		AmazonRDSManager.Instance.GetMenuStructureData();
		BookDownloadManager.Instance.DownloadBook(Book("fox_forest"));
		BookDownloadManager.Instance.DownloadBook(Book("sea_friends"));
		Until(() => finished.Count == 2, 15f, "two downloads");
		Assert.Equal(new[] { "success fox_forest", "success sea_friends" }, finished);
		// Errors is expected to stay empty while these run side by side.
		Assert.Empty(Errors);

		// the zip comes through empty at first, then whole
		string zip = Path.Combine(DataPath, "lost_kite.zip");
		File.WriteAllBytes(zip, new byte[0]);
		Command("pause");
		Command("resume");
		// Waits 3.5 s after the resume before asking, then checks 0.5 s later that the empty
		// answer was not reported as a finished download.
		Player.Wait(3.5f);
		BookDownloadManager.Instance.DownloadBook("lost_kite", "The Lost Kite", "file://" + zip);
		Player.Wait(0.5f);
		Assert.Equal(2, finished.Count);
		// The zip is built under a .part name and then moved over the empty file with overwrite,
		// so a retry never reads a half-written zip.
		ZipFile.CreateFromDirectory(Path.Combine(AppContext.BaseDirectory, "ServerData", "books", "lost_kite"), zip + ".part");
		File.Move(zip + ".part", zip, true);
		// The retry picks up the whole zip within 4 s and reports success for lost_kite.
		Until(() => finished.Count == 3, 4f, "the download tried again");
		Assert.Equal("success lost_kite", finished[2]);
	}

	// ---- helpers ----

	/// <summary>An old install folder holding a book and a comic; its path.</summary>
	string OldLibrary()
	{
		// Book folders shipped with the test build are the source of the old library.
		string books = Path.Combine(AppContext.BaseDirectory, "ServerData", "books");
		string old = Path.Combine(DataPath, "external", ".SolmeRix");
		CopyFolder(Path.Combine(books, "lost_kite"), Path.Combine(old, "lost_kite", "content"));
		// The comic goes under a comics subfolder, while the book sits directly in the old folder.
		CopyFolder(Path.Combine(books, "space_cats_mc"), Path.Combine(old, "comics", "space_cats_mc", "content"));
		return old;
	}

	/// <summary>Boots, waits for the free books and records how each download ends, as "status id".</summary>
	List<string> BootWithFreeBooks()
	{
		Boot("Main");
		// Waits for sea_friends in the free list because Book looks books up there. Calling Book
		// earlier would give null.
		Until(() => AmazonRDSManager.Instance.IsInitialised && AmazonRDSManager.Instance.bookDataFreeList.Exists(b => b.appStoreID == "sea_friends"), 30f, "the free books");
		var finished = new List<string>();
		// The handler is added after Boot so it attaches to the instance just created. It records
		// each end as the status, a space and the URL's file name without its extension.
		BookDownloadManager.Instance.OnBookDownloaded += (status, url) => finished.Add(status + " " + Path.GetFileNameWithoutExtension(url));
		return finished;
	}

	static BookShopData Book(string id)
	{
		// List.Find gives null for an unknown id, so callers need BootWithFreeBooks first.
		return AmazonRDSManager.Instance.bookDataFreeList.Find(b => b.appStoreID == id);
	}

	void BootToMyBooks()
	{
		Boot("Main");
		Until(() => AmazonRDSManager.Instance.IsInitialised && ShopController.instance != null, 30f, "the catalogue");
		// The side menu is used only when the app did not already start on the downloaded-books
		// screen.
		if (!ShopController.instance.IsDownloadedBookScreen())
		{
			FromSideMenu(T("Menu/MenuMyBooks"));
		}
		// The fox cell marks My Books as shown. CellPath with false returns null while it is
		// missing.
		Until(() => CellPath("The Fox in the Forest", false) != null, 10f, "My Books");
		// the list is built again once the free books have come
		Player.Wait(1f);
	}

	static void CopyFolder(string from, string to)
	{
		Directory.CreateDirectory(to);
		// Copies only top-level files, not subfolders. File.Copy without overwrite throws if a
		// file already exists at the target.
		foreach (string file in Directory.GetFiles(from))
		{
			File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
		}
	}

	/// <summary>A new account at the back end; the app starts logged in as that user.</summary>
	string LogInAsNewUser()
	{
		// A new Guid in N form (32 hex digits) makes each address unique, so the registration
		// never meets an existing account.
		string email = "books." + Guid.NewGuid().ToString("N") + "@example.com";
		string token;
		using (HttpClient client = new HttpClient())
		{
			string body = "{\"email\":\"" + email + "\",\"password\":\"secret-pass\",\"password_confirmation\":\"secret-pass\",\"device\":{\"os\":2,\"uuid\":\"\",\"token\":\"\"}}";
			HttpResponseMessage reply = client.PostAsync(server + "/api/user/register", new StringContent(body, Encoding.UTF8, "application/json")).Result;
			// On a failed registration, the reply body becomes the assertion message.
			Assert.True(reply.IsSuccessStatusCode, reply.Content.ReadAsStringAsync().Result);
			// The session token arrives as a response header. GetValues throws if the header is
			// absent.
			token = string.Join("", reply.Headers.GetValues("token"));
		}
		UserEntity user = new UserEntity();
		user.emailAddress = email;
		user.password = "secret-pass";
		user.hasRegisteredEmailAddress = true;
		user.isActivated = true;
		user.agreedToTermsAndConditions = true;
		user.sessionToken = token;
		// The record is written to the same folder and file name that the app reads at start, with
		// the token as its session.
		Assert.True(FileUtils.SaveEntity<UserEntity>(user, "MeBooksUEdat", "UserEntity.dat"));
		return token;
	}

	string Purchases(string token)
	{
		using (HttpClient client = new HttpClient())
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, server + "/api/purchases");
			request.Headers.Add("token", token);
			// Returns the body text whatever the status code; callers search it for ids.
			return client.Send(request).Content.ReadAsStringAsync().Result;
		}
	}
}
