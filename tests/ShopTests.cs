// The shop: home with its featured banner, rows and paging, the side menu and its levels, category
// results, search, the product page and the language toggle, driven from the app's start against
// the in-process back end stand-in; then the rules they rest on (paging, filters, menu levels).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class ShopTests : AppTest
{
	// ---- the jobs, as a person does them ----

	[Fact]
	public void HomeShowsTheBannerAndRowsAndShowMeMoreOpensTheMenu()
	{
		BootShop();
		FromSideMenu(T("Menu/MenuHome"));

		Shows("[BOOKCELL ]fox_forest/BookCell0/Title: Text \"The Fox in the Forest\"");
		// one slide a featured item, each with its image
		Until(() => Regex.Matches(Command("screen"), @"ShopBanner/Slides/BannerImage\(Clone\)#\d: Image \d+x\d+").Count == 3, 10f, "three banner images");
		Shows("[BOOKCELL ]animals_collection_1/BookCell1/BookButton/Text: Text \"$0.99\"");
		string screen = Command("screen");
		Assert.Contains("MenuBar/TextMenuTitle: Text \"" + T("Menu/MenuHome").ToUpper() + "\"", screen);
		// the collection first, then the popular books, priced by the store or free to download
		Assert.Contains("[BOOKCELL ]animals_collection_1/BookCell0/Title: Text \"Animal Friends\"", screen);
		Assert.Contains("[BOOKCELL ]animals_collection_1/BookCell1/Title: Text \"Lion's Big Day\"", screen);
		Assert.Contains("[BOOKCELL ]fox_forest/BookCell0/BookButton/Text: Text \"" + T("Button/ButtonDownload") + "\"", screen);

		ScrollToEnd("MainShopScreen/Scroller");
		Assert.Contains("[BOOKCELL ]sea_friends/BookCell1/Title: Text \"Moon Song\"", Command("screen"));
		Do("click \"Container/[BUTTON_SHOW ]\"");
		Assert.True(DynamicSideMenu.Instance.IsVisible);
		Assert.Contains("DynamicButton(Clone)/Text#1: Text \"" + T("Menu/MenuHome") + "\"", Command("screen"));
	}

	[Fact]
	public void SideMenuAgeItemOpensTheBooksOfThatAge()
	{
		BootShop();
		Do("click HambugerButton");
		// the app's own items around the back end's menu
		Assert.Equal(new[] { T("Menu/MenuHome"), T("Menu/MenuMyBooks"), T("Menu/MenuAllBooks"), "Age", "Categories", "More", T("Menu/MenuAccount"), T("Menu/MenuSupport") }, MenuLabels());

		Tap("Age");
		Assert.Equal(new[] { "0-3", "4-6", "7+" }, MenuLabels().Select(l => l.Substring(T("Text/TitleAge").Length)));
		Tap(MenuLabels()[1]);

		Shows("CategoryResultsScreen/categoryResultsTitle: Text \"" + T("Text/TitleAge") + "4-6\"");
		Assert.False(DynamicSideMenu.Instance.IsVisible);
		ShowsTitles("CategoryResultsScreen", "Animal Friends", "Lion's Big Day", "The Lost Kite", "Sea Friends");
		// the covers of the rows in view come in, and stay
		Shows("SingleRowCellsView(Clone)/BookCell0/Cover#1: Image");
		Player.Wait(2f);
		Assert.Contains("SingleRowCellsView(Clone)/BookCell0/Cover#1: Image", Command("screen"));
	}

	[Fact]
	public void CategoryResultsLoadTheNextPageAtTheEndOfTheList()
	{
		using (var relay = new SmallPages(server))
		{
			Environment.SetEnvironmentVariable("APP_SERVER", relay.Url);
			BootShop();
			FromSideMenu(T("Menu/MenuAllBooks"));

			Shows("MenuBar/TextMenuTitle: Text \"" + T("Menu/MenuAllBooks").ToUpper() + "\"");
			// the first page: both collections, two books, as rows of two
			Shows("SingleRowCellsView(Clone)/BookCell1/Title#2: Text \"Moon Song\"");
			Assert.StartsWith("Animal Friends|Starter Pack|The Fox in the Forest|Moon Song", string.Join("|", Titles("CategoryResultsScreen")));
			// each time the end of the list comes into view, the next page comes in, up to the last
			Until(() => { ScrollToEnd("CategoryResultsScreen/Scroller"); return AmazonRDSManager.Instance.GetSizeOfDataList(DataQueryType.allBooks) == 11; }, 15f, "every page of All Books");
			ScrollToEnd("CategoryResultsScreen/Scroller");
			Shows("Text \"The Missing Pages\"");
			Assert.True(relay.Pages.Count(p => p.StartsWith("/api/products")) >= 5, string.Join(" ", relay.Pages));
		}
	}

	[Fact]
	public void HomeLoadsTheNextPageAtTheEndOfTheList()
	{
		using (var relay = new SmallPages(server))
		{
			Environment.SetEnvironmentVariable("APP_SERVER", relay.Url);
			BootShop();
			FromSideMenu(T("Menu/MenuHome"));

			Shows("[BOOKCELL ]animals_collection_1/BookCell1/Title: Text \"Lion's Big Day\"");
			Assert.DoesNotContain("Moon Song", Command("screen"));
			// the next page cannot come at first; it is asked for again
			relay.Failing = "products?page=2&category=popular";
			ScrollToEnd("MainShopScreen/Scroller");
			Until(() => relay.Pages.Any(p => p.StartsWith("/api/products?page=2")), 10f, "the next page to be asked for");
			relay.Failing = null;
			ScrollToEnd("MainShopScreen/Scroller");
			// the last page of the popular books: a page of one more row
			Shows("Title: Text \"Moon Song\"");
			Assert.Contains(relay.Pages, p => p.StartsWith("/api/products?page=3&category=popular"));
		}
	}

	[Fact]
	public void SearchShowsTheMatchesOrSaysNothingWasFound()
	{
		BootShop();
		Do("click HambugerButton");
		Do("click SearchButton");
		Shows("MenuBar/TextMenuTitle: Text \"" + T("Menu/MenuSearch").ToUpper() + "\"");

		Do("type SearchScreen/inputField fox");
		Shows("SearchScreen/Scroller/Container/SingleRowCellsView(Clone)/BookCell0/Title: Text \"The Fox in the Forest\"");
		Assert.Equal(new[] { "The Fox in the Forest" }, Titles("SearchScreen"));

		// an empty word changes nothing
		Do("type SearchScreen/inputField");
		Player.Wait(1f);
		Assert.Equal(new[] { "The Fox in the Forest" }, Titles("SearchScreen"));
		Assert.DoesNotContain("[message]", Command("screen"));

		// every word counts, "&" too: no book or collection has them all
		Do("type SearchScreen/inputField friends & fox");
		Shows("[message] " + T("Text/MsgNoProductsFound"));
		Assert.Empty(Titles("SearchScreen"));
	}

	[Fact]
	public void ProductPageShowsTheBookAndBackReturnsToTheList()
	{
		BootShop();
		Do("click HambugerButton");
		Do("click SearchButton");
		Do("type SearchScreen/inputField fox");
		Shows("BookCell0/Title: Text \"The Fox in the Forest\"");

		Do("click SearchScreen/Scroller/Container/SingleRowCellsView(Clone)/BookCell0/Cover");

		Shows("ProductScreen/titleText: Text \"The Fox in the Forest\"");
		// the cover first, then the book's other image
		Shows("ProductSlideShow/Slides/ProductSlide(Clone)#2: Image");
		string screen = Command("screen");
		Assert.Contains("ProductScreen/authorText: Text \"Ada Lane\"", screen);
		Assert.Contains("NarrationText: Text \"" + T("Text/TitleNarration") + ": Mia Stone\"", screen);
		Assert.Contains("PublisherText: Text \"" + T("Text/TitlePublisher") + ": Storyshelf Press\"", screen);
		Assert.Contains("ProductScreen/bodyText: Text \"A little fox walks through the forest at night.\"", screen);
		Assert.Contains("ActionButton/Text: Text \"" + T("Button/ButtonDownload") + "\"", screen);
		Assert.Matches(@"ProductSlide\(Clone\)#1: Image 48x36", screen);

		Do("click HambugerButton");
		Until(() => !Player.FindForCommand("ProductScreen").activeInHierarchy, 5f, "the product page to close");
		Assert.Equal(ShopScreenType.Search, ShopController.instance.CurrentShopScreenType);
		Assert.Equal(new[] { "The Fox in the Forest" }, Titles("SearchScreen"));
	}

	[Fact]
	public void HomeBannerBackFromTheStoreGetsItsImagesAndMovesOneSlideAtATime()
	{
		// the start could not fetch the banner images, so the banner fetches them itself
		using (var relay = new SmallPages(server, false))
		{
			relay.FailingOnce = "/images/banner_";
			Environment.SetEnvironmentVariable("APP_SERVER", relay.Url);
			BootShop();
			FromSideMenu(T("Menu/MenuHome"));
			Until(() => UnityEngine.Object.FindObjectOfType<ShopBanner>()?.slideRT.childCount == 3, 10f, "the banner's slides");
			BuyFromHomeAndComeBack();
			Until(() => Regex.Matches(Command("screen"), @"ShopBanner/Slides/BannerImage\(Clone\)#\d: Image").Count == 3, 10f, "three banner images");

			ShopBanner banner = UnityEngine.Object.FindObjectOfType<ShopBanner>();
			int slide = (int)Player.Get(banner, "currentSlide");
			BuyFromHomeAndComeBack();
			Until(() => (int)Player.Get(banner, "currentSlide") != slide, 6f, "the next slide");
			Assert.Equal((slide + 1) % 3, (int)Player.Get(banner, "currentSlide"));
			Assert.Empty(Errors);
		}
	}

	[Fact]
	public void ProductPageSlidesGoOnPastAnImageThatFailsToLoad()
	{
		BootShop();
		Do("click HambugerButton");
		Do("click SearchButton");
		Do("type SearchScreen/inputField fox");
		Shows("BookCell0/Title: Text \"The Fox in the Forest\"");
		// the cached cover is an empty file
		System.IO.File.WriteAllBytes(System.IO.Path.Combine(DataPath, "TempCache", "fox_forest_cover.png"), new byte[0]);

		Do("click SearchScreen/Scroller/Container/SingleRowCellsView(Clone)/BookCell0/Cover");
		Shows("ProductScreen/titleText: Text \"The Fox in the Forest\"");
		Shows("ProductSlideShow/Slides/ProductSlide(Clone)#2: Image 24x32");
	}

	[Fact]
	public void ArabicProductPageHasTheRightToLeftTitleFontAndKeepsEachSlideOnceAfterAResume()
	{
		BootShop();
		Do("click HambugerButton");
		Do("click SearchButton");
		Do("type SearchScreen/inputField القمر");
		Shows("SearchScreen/Scroller/Container/SingleRowCellsView(Clone)/BookCell0/Title");
		Do("click SearchScreen/Scroller/Container/SingleRowCellsView(Clone)/BookCell0/Cover");
		Shows("ProductSlideShow/Slides/ProductSlide(Clone)#2: Image");
		Assert.Same(LocalisationFonts.Instance.textTitleRTLFont, Player.FindForCommand("ProductScreen/titleText").GetComponent<UnityEngine.UI.Text>().font);

		ProductSlideShow slideShow = UnityEngine.Object.FindObjectOfType<ProductSlideShow>();
		Do("pause");
		Do("resume");
		Player.Wait(1.5f);
		var slides = (List<RectTransform>)Player.Get(slideShow, "imgRTList");
		Assert.Equal(2, slides.Count);
		Assert.Equal(2, slides.Distinct().Count());
	}

	[Fact]
	public void LanguageToggleSwitchesLabelsAndTitlesToArabicAndBack()
	{
		BootShop();
		FromSideMenu(T("Menu/MenuHome"));
		Shows("[BOOKCELL ]fox_forest/BookCell0/BookButton/Text: Text \"" + T("Button/ButtonDownload") + "\"");
		Do("click HambugerButton");

		Do("click LanguageButton");
		Assert.True(I2.Loc.LocalizationManager.IsRight2Left);
		string screen = Command("screen");
		Assert.Contains("MenuBar/TextMenuTitle: Text \"" + Arabic("Menu/MenuHome") + "\"", screen);
		Assert.Contains(Arabic("Menu/MenuAllBooks"), MenuLabels());
		Assert.Contains("LanguageButton/Text: Text \"English\"", screen);
		// the rows on show say it in Arabic at once
		Assert.Contains("[BOOKCELL ]fox_forest/BookCell0/BookButton/Text: Text \"" + Arabic("Button/ButtonDownload") + "\"", screen);

		Do("click LanguageButton");
		Assert.False(I2.Loc.LocalizationManager.IsRight2Left);
		Assert.Contains("MenuBar/TextMenuTitle: Text \"" + T("Menu/MenuHome").ToUpper() + "\"", Command("screen"));
		Assert.Equal(T("Menu/MenuAllBooks"), MenuLabels()[2]);
	}

	[Fact]
	public void InArabicAllBooksAfterAnAgeListsEveryBookAgain()
	{
		BootShop();
		FromSideMenu(T("Menu/MenuAllBooks"));
		Until(() => Titles("CategoryResultsScreen").Contains("Animal Friends"), 10f, "All Books");
		Do("click HambugerButton");
		Do("click LanguageButton");
		Tap("Age");
		Tap(MenuLabels()[2]);
		ShowsTitles("CategoryResultsScreen", "Space Cats", "Robot Pancakes", "The Missing Pages");

		Do("click HambugerButton");
		Do("click DynamicSideMenu/BackButton");
		Tap(Arabic("Menu/MenuAllBooks"));
		Until(() => Titles("CategoryResultsScreen").Contains("Animal Friends"), 10f, "All Books again");
	}

	[Fact]
	public void HomeLeftAsItsLoadFailsShowsItsBooksWhenOpenedAgain()
	{
		using (var relay = new SmallPages(server))
		{
			Environment.SetEnvironmentVariable("APP_SERVER", relay.Url);
			relay.Failing = "category=popular";
			BootShop();
			int asked = relay.Pages.Count;
			FromSideMenu(T("Menu/MenuHome"));
			// its books cannot come; My Books is opened in the half second before home shows
			Until(() => relay.Pages.Skip(asked).Any(p => p.StartsWith("/api/products?page=1&category=popular")), 10f, "the home's books to be asked for");
			Player.Wait(0.1f);
			Do("click MyBooksButton");

			relay.Failing = null;
			FromSideMenu(T("Menu/MenuHome"));
			Shows("[BOOKCELL ]animals_collection_1/BookCell1/Title: Text \"Lion's Big Day\"");
		}
	}

	[Fact]
	public void CoversScrolledOutOfViewAndBackShowAgain()
	{
		// a tablet on its side: the first row leaves the screen as the list scrolls
		Environment.SetEnvironmentVariable("APP_SCREEN", "1280x800");
		BootShop();
		FromSideMenu(T("Menu/MenuHome"));
		string cover = "[BOOKCELL ]animals_collection_1/BookCell0/Cover: Image";
		Shows(cover);

		for (int i = 0; i < 3; i++) Do("drag MainShopScreen/Scroller 540 100 540 700");
		Player.Wait(2f);
		for (int i = 0; i < 3; i++) Do("drag MainShopScreen/Scroller 540 700 540 100");
		Shows(cover);
	}

	// ---- the rules they rest on ----

	[Fact]
	public void StartEndsWhenABookIsLookedUpMeanwhile()
	{
		Boot("Main");
		// a purchase that comes in at start has its book looked up while the shop's data is still coming
		AmazonRDSManager.Instance.AddToProductIDRequestQueue(-1, "lost_kite", string.Empty);
		Until(() => AmazonRDSManager.Instance.IsInitialised, 30f, "the shop's data");
		Assert.Equal("The Lost Kite", AmazonRDSManager.Instance.GetBookTitleFromCachedReferences("lost_kite"));
	}

	[Fact]
	public void LookUpsOfIdsTheBackEndDoesNotKnowStillAnswer()
	{
		BootShop();
		var manager = AmazonRDSManager.Instance;
		int answers = 0;
		Action<BookShopData> onAnswer = book => answers++;

		manager.GetProductByAppStoreID("withdrawn_book", onAnswer);
		Until(() => answers == 1 && manager.IsReady, 10f, "the book's answer");
		manager.GetCollectionByAppStoreID("withdrawn_collection", onAnswer);
		Until(() => answers == 2 && manager.IsReady, 10f, "the collection's answer");
		// a book of a collection
		manager.GetProductByID(999, "animals_collection_1", onAnswer);
		Until(() => answers == 3 && manager.IsReady, 10f, "the collection's book's answer");
	}

	[Fact]
	public void APurchasedListThatCannotBeReadStillLetsItsScreenShow()
	{
		BootShop();
		var screen = Player.FindForCommand("PurchasedScreen").GetComponent<PurchasedBooksScreen>();
		screen.gameObject.SetActive(true);
		bool ready = false;
		screen.LoadData("file://" + System.IO.Path.Combine(DataPath, "purchased.json"), ShopScreenType.Main, () => ready = true);
		Until(() => ready, 5f, "the screen to be ready");
	}

	[Fact]
	public void MenuLevelsOpenASubmenuGoBackAndFilterByCategory()
	{
		BootShop();
		Do("click HambugerButton");
		Tap("More");
		Assert.Equal(new[] { "Stories" }, MenuLabels());
		Tap("Stories");
		Assert.Equal(new[] { "Adventure", "Funny" }, MenuLabels());
		Do("click DynamicSideMenu/BackButton");
		Assert.Equal(new[] { "Stories" }, MenuLabels());
		Do("click DynamicSideMenu/BackButton");
		Assert.Equal(8, MenuLabels().Length);

		Tap("Categories");
		Assert.Equal(new[] { "Animals", "Bedtime" }, MenuLabels());
		Tap("Animals");
		Shows("CategoryResultsScreen/categoryResultsTitle: Text \"Animals\"");
		ShowsTitles("CategoryResultsScreen", "Animal Friends", "The Fox in the Forest", "Lion's Big Day", "Sea Friends");
		// the menu opens again on the level it was left at
		Do("click HambugerButton");
		Assert.Equal(new[] { "Animals", "Bedtime" }, MenuLabels());
	}

	[Fact]
	public void NextPagesFollowTheServerUntilItHasNoMore()
	{
		BootShop();
		var manager = AmazonRDSManager.Instance;
		var pages = new List<ProductsPageData>();
		Action<ProductsPageData> onPage = page => pages.Add(page);

		Assert.True(manager.GetProductsData(DataQueryType.category, 1, 2, new List<string> { "Adventure" }, string.Empty, onPage));
		Until(() => pages.Count == 1, 10f, "the first page");
		Assert.Equal(2, manager.GetSizeOfDataList(DataQueryType.category));
		Assert.Equal(2, pages[0].lastPageIndex);

		Assert.True(manager.GetNextPageProductsData(DataQueryType.category, onPage));
		Until(() => pages.Count == 2, 10f, "the second page");
		Assert.Equal(4, manager.GetSizeOfDataList(DataQueryType.category));
		Assert.True(string.IsNullOrEmpty(pages[1].nextPageURL));

		// the last page had no next one: nothing is asked, the caller hears so at once
		Assert.False(manager.GetNextPageProductsData(DataQueryType.category, onPage));
		Assert.Null(pages[2]);
		Assert.Equal(4, manager.GetSizeOfDataList(DataQueryType.category));
	}

	[Fact]
	public void ACoverIsReportedDownloadedOnlyOnceItIsSaved()
	{
		BootShop();
		var answers = new List<string>();
		Action<DownloadedBookEntity, bool, string, string> done = (book, success, error, name) =>
			answers.Add(name + " " + success + " " + error + " " + System.IO.File.Exists(com.dradanor.utils.FileUtils.GetFullPathToFile("TempCache", name)));

		// the same cover asked for again while it comes in
		ImageDownloader.Instance.Download(server + "/images/robot_pancakes_cover.png", "png", "robot_pancakes_cover.png", done);
		ImageDownloader.Instance.Download(server + "/images/robot_pancakes_cover.png", "png", "robot_pancakes_cover.png", done);
		// a cover the server does not have
		ImageDownloader.Instance.Download(server + "/images/no_such_cover.png", "png", "no_such_cover.png", done);

		Until(() => answers.Count == 3, 10f, "three answers");
		answers.Sort();
		Assert.Equal(new[] { "no_such_cover.png False 404 Not Found False", "robot_pancakes_cover.png True  True", "robot_pancakes_cover.png True  True" }, answers);
		Assert.False(ImageCacheManager.Instance.IsImageCached("no_such_cover.png"));
	}

	[Fact]
	public void ARecordMergedIntoItselfKeepsItsLists()
	{
		// the product page merges the book it shows into itself before it lists the slide images
		var book = new BookShopData { appStoreID = "fox_forest", imageURLs = new[] { "cover.png", "page.png" }, categories = new[] { "Animals" } };
		book.Copy(book);
		Assert.Equal(new[] { "cover.png", "page.png" }, book.imageURLs);
		Assert.Equal(new[] { "Animals" }, book.categories);
	}

	// ---- helpers ----

	/// <summary>Starts the app as a new user and waits for the shop's data from the back end.</summary>
	void BootShop()
	{
		Boot("Main");
		Until(() => AmazonRDSManager.Instance != null && AmazonRDSManager.Instance.IsInitialised && AmazonRDSManager.Instance.IsReady
			&& ShopController.instance != null && ShopController.instance.IsReady, 30f, "the shop's data");
	}

	void Do(string line)
	{
		string answer = Command(line);
		Assert.False(answer.StartsWith("Error"), line + ": " + answer);
		Player.Wait(0.2f);
	}

	/// <summary>Taps a book's price on Home; the store's sheet sends the app to the background and
	/// back, and the store stand-in declines.</summary>
	void BuyFromHomeAndComeBack()
	{
		Assert.StartsWith("Clicked", Command("click \"[BOOKCELL ]animals_collection_1/BookCell1/BookButton\""));
		Command("pause");
		Command("resume");
		Shows("[dialog] " + T("Text/TitlePurchaseFailed"));
		Do("dialog ok");
	}

	/// <summary>Waits for the screen's list to show these titles, top to bottom, and no others.</summary>
	void ShowsTitles(string screen, params string[] titles)
	{
		Until(() => Titles(screen).SequenceEqual(titles), 10f, screen + " to list " + string.Join(", ", titles));
	}

	/// <summary>Drags the list up by screen heights until its last row is in view.</summary>
	void ScrollToEnd(string scroller)
	{
		for (int i = 0; i < 3; i++)
		{
			Do("drag " + scroller + " 540 100 540 1800");
		}
		Player.Wait(0.5f);
	}

	/// <summary>The side menu's labels, top to bottom.</summary>
	string[] MenuLabels()
	{
		return Regex.Matches(Command("screen"), @"DynamicButton\(Clone\)/Text(?:#\d+)?: Text ""(.*)""").Select(m => m.Groups[1].Value).ToArray();
	}

	/// <summary>The book titles the screen's list shows, top to bottom.</summary>
	string[] Titles(string screen)
	{
		return Regex.Matches(Command("screen"), screen + @"/Scroller/Container/[^\n]*/BookCell\d/Title(?:#\d+)?: Text ""(.*)""").Select(m => m.Groups[1].Value).ToArray();
	}

	/// <summary>A term's Arabic text as the screen holds it (made ready for display right to left).</summary>
	static string Arabic(string term)
	{
		string text = I2.Loc.LocalizationManager.Sources[0].GetTermData(term, false).Languages[1];
		return I2.Loc.LocalizationManager.ApplyRTLfix(text);
	}

	/// <summary>A relay in front of the back end stand-in that asks it for pages of two, as a back end
	/// with a small page size would answer, so the sample catalogue spans several pages; it can also
	/// fail the requests a test names.</summary>
	sealed class SmallPages : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly HttpClient client = new HttpClient();
		readonly string target;
		public readonly string Url;
		public readonly List<string> Pages = new List<string>();
		/// <summary>Requests whose path holds it fail.</summary>
		public volatile string Failing;
		/// <summary>Requests whose path starts with it fail the first time each, as a back end with a hiccup does.</summary>
		public volatile string FailingOnce;
		readonly HashSet<string> asked = new HashSet<string>();

		readonly bool resize;

		/// <summary>With resize false, the listings keep the app's own page size.</summary>
		public SmallPages(string target, bool resize = true)
		{
			this.target = target;
			this.resize = resize;
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			Task.Run(Serve);
		}

		async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Relay(context));
			}
		}

		async Task Relay(HttpListenerContext context)
		{
			string path = context.Request.RawUrl;
			string listing = context.Request.Url.AbsolutePath;
			if (resize && (listing == "/api/products" || listing == "/api/collections"))
			{
				string query = Regex.Replace(context.Request.Url.Query.TrimStart('?'), @"(^|&)items=[^&]*", string.Empty).TrimStart('&');
				path = listing + "?" + (query.Length > 0 ? query + "&" : string.Empty) + "items=2";
				lock (Pages) Pages.Add(path);
			}
			string failing = Failing, failingOnce = FailingOnce;
			bool failOnce = false;
			if (failingOnce != null && path.StartsWith(failingOnce))
				lock (asked) failOnce = asked.Add(path);
			if ((failing != null && path.Contains(failing)) || failOnce)
			{
				context.Response.StatusCode = 503;
				context.Response.Close();
				return;
			}
			try
			{
				var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), target + path);
				if (context.Request.HasEntityBody)
				{
					request.Content = new StreamContent(context.Request.InputStream);
				}
				foreach (string name in context.Request.Headers.AllKeys.Where(k => k == "token" || k == "Content-Type"))
				{
					if (!request.Headers.TryAddWithoutValidation(name, context.Request.Headers[name]) && request.Content != null)
						request.Content.Headers.TryAddWithoutValidation(name, context.Request.Headers[name]);
				}
				using (HttpResponseMessage response = await client.SendAsync(request))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync();
					context.Response.StatusCode = (int)response.StatusCode;
					context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
					foreach (var header in response.Headers.Where(h => h.Key == "token"))
						context.Response.Headers[header.Key] = header.Value.First();
					await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
				}
			}
			catch (Exception)
			{
				context.Response.StatusCode = 502;
			}
			context.Response.Close();
		}

		public void Dispose()
		{
			listener.Close();
			client.Dispose();
		}
	}
}
