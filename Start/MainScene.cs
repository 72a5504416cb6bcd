// The start: stands in for the app's Unity scene "Main": the persistent managers and the shop's
// MenuCanvas with its screens. Only what the code finds by name, path or tag, the prefabs and
// references the inspector would hold, the objects that start inactive and the controls a person
// taps (with the calls the scene saves on them) are made here; the engine stand-in wires the
// remaining engine components and art.
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using EnhancedUI.EnhancedScroller;
using com.dradanor.utils;
using com.dradanor.nativeMedia;
using static AppStart.SceneKit;

namespace AppStart
{
	public static class MainScene
	{
		public static void Build()
		{
			// AppManager and ShopController find the camera by this name; Camera.main by its tag.
			GameObject cam = Obj("Main Camera");
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			cam.AddComponent<GlobalMainCamera>();

			GameObject events = Obj("EventSystem");
			events.AddComponent<EventSystem>();
			events.AddComponent<GlobalEventSystem>();

			Obj("AppManager").AddComponent<AppManager>();
			Obj("UserEntityManager").AddComponent<UserEntityManager>();
			Obj("AccountManager").AddComponent<AccountManager>();
			Obj("AmazonRDSManager").AddComponent<AmazonRDSManager>();
			Obj("IAPManager").AddComponent<IAPManager>();
			Obj("BookDownloadManager").AddComponent<BookDownloadManager>();
			// ImageDownloader keeps nothing alive itself: it lives on the cache's persistent object.
			GameObject images = Obj("ImageCacheManager");
			images.AddComponent<ImageCacheManager>();
			images.AddComponent<ImageDownloader>();
			Obj("BookTitleLookup").AddComponent<BookTitleLookup>();
			Obj("NewsletterManager").AddComponent<NewsletterManager>();
			// ServerUtils likewise rides on DeviceUtils' persistent object.
			GameObject utils = Obj("DeviceUtils");
			utils.AddComponent<DeviceUtils>();
			utils.AddComponent<ServerUtils>();
			Obj("LocalisationFonts").AddComponent<LocalisationFonts>();
			BuildSoundManager();
			// The Java plugins answer UnitySendMessage to objects of these names.
			Obj("NativeDialogs").AddComponent<NativeDialogs>();
			Obj("NativeMediaPlayer").AddComponent<NativeMediaPlayer>();
			Obj("NativePermissions").AddComponent<NativePermissions>();
			BuildLoadingScreen();
			BuildMenuCanvas();
			Finish();
		}

		static void BuildSoundManager()
		{
			GameObject go = Obj("SoundManager");
			// Awake takes the first AudioSource for hotspots and the second for effects.
			go.AddComponent<AudioSource>();
			go.AddComponent<AudioSource>();
			// PlayPageTurnSound indexes the page-turn clips.
			go.AddComponent<SoundManager>().pageTurnSounds = new AudioClip[] { AudioClip.Create("PageTurn", 4410, 1, 44100, false) };
		}

		static void BuildLoadingScreen()
		{
			GameObject go = Obj("LoadingActivityController");
			go.AddComponent<Canvas>();
			LoadingActivityController loading = go.AddComponent<LoadingActivityController>();
			GameObject background = Obj("Loading", go);
			loading.backgroundImage = background.AddComponent<Image>();
			// Awake would find these two as Loading and Loading/Spinner.
			GameObject spinner = Obj("Spinner", background);
			Image spinnerImage = spinner.AddComponent<Image>();
			spinner.AddComponent<SpinUIImage>().overlayImage = spinnerImage;
			loading.spinner = spinner;
		}

		static void BuildMenuCanvas()
		{
			GameObject canvasGO = Obj("MenuCanvas");
			Canvas canvas = canvasGO.AddComponent<Canvas>();
			canvasGO.AddComponent<CanvasScaler>();
			// First on the canvas, so its Awake runs before the screens' OnEnable ask for it.
			ShopController shop = canvasGO.AddComponent<ShopController>();
			shop.canvas = canvas;

			// The panels mark the top and bottom of the visible shop area (book cells load their
			// covers only between them); their parent is kept across scene loads.
			RectTransform top = Obj("PanelTop", canvasGO).GetComponent<RectTransform>();
			top.anchorMin = new Vector2(0f, 1f);
			top.anchorMax = Vector2.one;
			// A thin strip at the top edge (a zero height would stretch it over the screen).
			top.sizeDelta = new Vector2(0f, 1f);
			top.gameObject.AddComponent<PanelTop>();
			RectTransform bottom = Obj("PanelBottom", canvasGO).GetComponent<RectTransform>();
			bottom.anchorMin = Vector2.zero;
			bottom.anchorMax = new Vector2(1f, 0f);
			bottom.gameObject.AddComponent<PanelBottom>();

			// AppManager gives this canvas its camera after a scene reload.
			GameObject cellCanvas = Obj("BookCellCanvas", canvasGO);
			cellCanvas.tag = "BookCellCanvas";
			cellCanvas.AddComponent<Canvas>();

			GameObject shopTransform = Obj("ShopTransform", canvasGO);
			shop.shopTransform = shopTransform.GetComponent<RectTransform>();
			GameObject screens = Obj("Screens", shopTransform);

			BuildSideMenu(shopTransform, screens, shop);
			BuildMenuBar(screens, shop);
			Button hamburger = MakeButton("HambugerButton", screens);
			shop.shopMenuButton = hamburger.gameObject.AddComponent<HambugerButton>();
			shop.shopMenuButton.menuButton = hamburger.GetComponent<Image>();
			SceneCall.On(hamburger, shop, "MenuButtonTapped");

			GameObject rowPrefab = SingleRowCellsViewPrefab();

			MainShopScreen main = Obj("MainShopScreen", screens).AddComponent<MainShopScreen>();
			Scroller(main, true);
			main.singleRowCellsViewPrefab = rowPrefab.GetComponent<SingleRowCellsView>();
			main.bannerPrefab = BannerCellViewPrefab();
			main.buttonShowMeMoreCellViewPrefab = ButtonShowMeMorePrefab();

			SearchScreen search = Inactive("SearchScreen", screens).AddComponent<SearchScreen>();
			Scroller(search, false);
			search.singleRowCellsViewPrefab = rowPrefab.GetComponent<SingleRowCellsView>();

			CategoryResultsScreen results = Inactive("CategoryResultsScreen", screens).AddComponent<CategoryResultsScreen>();
			Scroller(results, false);
			results.singleRowCellsViewPrefab = rowPrefab.GetComponent<SingleRowCellsView>();

			DownloadedBooksScreen myBooks = Inactive("DownloadedBooksScreen", screens).AddComponent<DownloadedBooksScreen>();
			Scroller(myBooks, false);
			myBooks.singleRowCellsViewPrefab = rowPrefab.GetComponent<SingleRowCellsView>();
			// ShopController finds the other screens itself; these two only the inspector sets.
			shop.downloadedBooksScreen = myBooks;
			shop.purchasedBooksScreen = Inactive("PurchasedScreen", screens).AddComponent<PurchasedBooksScreen>();

			BuildAccountScreen(screens);
			BuildProductScreen(screens);

			shop.blockingScreen = Obj("SideMenuScreenBlocker", screens);
			shop.blockingScreen.AddComponent<Image>();
			shop.busyIndicator = Obj("BusyIndicator", screens);
			shop.busyIndicator.AddComponent<Image>();
			shop.blockingScreenDarken = Obj("BlockingDarken", screens);
			shop.blockingScreenDarken.AddComponent<Image>();
		}

		static void BuildSideMenu(GameObject shopTransform, GameObject screens, ShopController shop)
		{
			DynamicSideMenu menu = Obj("DynamicSideMenu", shopTransform).AddComponent<DynamicSideMenu>();
			menu.backButton = MakeButton("BackButton", menu.gameObject);
			SceneCall.On(menu.backButton, menu, "BackButton");
			// A tap beside the open menu closes it.
			menu.blockingButton = MakeButton("BlockingButton", menu.gameObject);
			SceneCall.On(menu.blockingButton, shop, "ToggleSideMenu");
			SceneCall.On(MakeButton("LanguageButton", menu.gameObject, out menu.textToggleLanguage), menu, "ToggleLanguage");
			SceneCall.On(MakeButton("SearchButton", menu.gameObject), menu, "ButtonSearch");
			GameObject scrollerGO = Obj("Scroller", menu.gameObject);
			menu.scrollRect = scrollerGO.AddComponent<ScrollRect>();
			menu.myScroller = scrollerGO.AddComponent<EnhancedScroller>();
			// Opening the menu slides the screens aside.
			menu.screensParent = screens.GetComponent<RectTransform>();
			menu.subCategoryItemPrefab = DynamicButtonPrefab();
		}

		static void BuildMenuBar(GameObject screens, ShopController shop)
		{
			GameObject go = Obj("MenuBar", screens);
			go.AddComponent<Image>();
			MenuBar bar = go.AddComponent<MenuBar>();
			Text label;
			bar.textMenuTitle = Label("TextMenuTitle", go);
			// The title's Localize component sets the screen's title again in the new language.
			LocalizeCall.On(bar.textMenuTitle.gameObject, shop, "OnLocalisationEvent");
			bar.buttonMyBooks = MakeButton("MyBooksButton", go);
			SceneCall.On(bar.buttonMyBooks, shop, "GotoMyBooks");
			bar.buttonLogin = MakeButton("LoginButton", go, out label);
			bar.textLogInLabel = label;
			SceneCall.On(bar.buttonLogin, shop, "GotoAccountLogin");
			bar.buttonLogout = MakeButton("LogoutButton", go, out label);
			bar.textLogOutLabel = label;
			SceneCall.On(bar.buttonLogout, shop, "GotoAccountLogout");
			shop.editBooksButton = MakeButton("EditButton", go);
			SceneCall.On(shop.editBooksButton, shop, "ToggleEditMode");
			shop.menuBar = bar;
		}

		/// <summary>A vertical scroller as the shop screens hold it: a ScrollRect with the EnhancedScroller.</summary>
		static void Scroller(AbstractShopScreen screen, bool bannerDrag)
		{
			GameObject go = Obj("Scroller", screen.gameObject);
			screen.scrollRect = go.AddComponent<ScrollRect>();
			if (bannerDrag)
			{
				go.AddComponent<ShopScrollRectHelper>();
			}
			go.AddComponent<EnhancedScroller>();
		}

		static void BuildAccountScreen(GameObject screens)
		{
			GameObject go = Inactive("AccountScreen", screens);
			AccountScreen account = go.AddComponent<AccountScreen>();
			// AccountScreen finds its sub-panels by these names; SwitchSubMenu shows one at a time.
			GameObject signUpGO = Obj("AccountSignUpScreen", go);
			AccountSignUpScreen signUp = signUpGO.AddComponent<AccountSignUpScreen>();
			SceneCall.On(MakeButton("CreateButton", signUpGO, out signUp.textLabelCreate), account, "GotoCreateAccountScreen");
			SceneCall.On(MakeButton("RestoreButton", signUpGO, out signUp.textLabelRestore), account, "ButtonRestore");

			GameObject createGO = Inactive("CreateAccountScreen", go);
			CreateAccountScreen create = createGO.AddComponent<CreateAccountScreen>();
			SceneCall.On(MakeButton("CreateButton", createGO, out create.textLabelCreate), create, "ButtonCreateAccount");
			Button yes = MakeButton("YesPleaseButton", createGO, out create.textLabelYesPlease);
			create.imageYesPlease = yes.GetComponent<Image>();
			SceneCall.On(yes, create, "ButtonYesPlease");
			Button no = MakeButton("NoThanksButton", createGO, out create.textLabelNoThanks);
			create.imageNoThanks = no.GetComponent<Image>();
			SceneCall.On(no, create, "ButtonNoThanks");

			GameObject logInGO = Inactive("LogInScreen", go);
			LoginScreen logIn = logInGO.AddComponent<LoginScreen>();
			SceneCall.On(MakeButton("LoginButton", logInGO, out logIn.textLabelLogin), account, "ButtonLogin");
			SceneCall.On(MakeButton("ForgotButton", logInGO), account, "ButtonForgot");
			SceneCall.On(MakeButton("LegalButton", logInGO, out logIn.textLabelLegal), account, "ButtonTermsAndConditions");

			GameObject loggedInGO = Inactive("LoggedInScreenIAP", go);
			LoggedInScreen loggedIn = loggedInGO.AddComponent<LoggedInScreen>();
			SceneCall.On(MakeButton("LogoutButton", loggedInGO, out loggedIn.textLabelLogout), account, "ButtonLogOut");
			SceneCall.On(MakeButton("ForgotButton", loggedInGO, out loggedIn.textLabelResetPassword), account, "ButtonForgot");
			SceneCall.On(MakeButton("SupportButton", loggedInGO, out loggedIn.textLabelSupport), account, "ButtonSupport");
			SceneCall.On(MakeButton("RestoreButton", loggedInGO, out loggedIn.textLabelRestore), account, "ButtonRestore");
			SceneCall.On(MakeButton("SubscribeButton", loggedInGO), account, "ButtonSubscribe");
			SceneCall.On(MakeButton("LegalButton", loggedInGO, out loggedIn.textLabelLegal), account, "ButtonTermsAndConditions");
			SceneCall.On(MakeButton("ResetCodeButton", loggedInGO), account, "ButtonResetPasswordSubMenu");
			loggedIn.buttonSubscribeURL = MakeButton("SubscribeInfoButton", loggedInGO);
			SceneCall.On(loggedIn.buttonSubscribeURL, loggedIn, "OpenSubscribeInfoURL");
			GameObject legal = Inactive("PanelT&Cs", go);
			ScrollRect legalScroll = legal.AddComponent<ScrollRect>();
			LegalScreen legalScreen = legal.AddComponent<LegalScreen>();
			legalScreen.scrollRect = legalScroll;
			// LegalScreen finds its agree button and the button's label.
			legalScreen.buttonAgreeToTermsAndConditions = MakeButton("ButtonAgree", Obj("PanelBottom", legal), out legalScreen.textLabelAgree);
			SceneCall.On(legalScreen.buttonAgreeToTermsAndConditions, legalScreen, "ButtonAgreedToTermsAndConditions");
			GameObject resetGO = Inactive("ResetPasswordScreen", go);
			ResetPasswordScreen reset = resetGO.AddComponent<ResetPasswordScreen>();
			SceneCall.On(MakeButton("ResetButton", resetGO), reset, "ButtonResetPassword");
		}

		static void BuildProductScreen(GameObject screens)
		{
			GameObject go = Inactive("ProductScreen", screens);
			go.AddComponent<Image>();
			ProductScreen product = go.AddComponent<ProductScreen>();
			GameObject view = Obj("ScrollView", go);
			product.scrollRect = view.AddComponent<ScrollRect>();
			view.AddComponent<ProductSlideShowScrollHelper>();

			GameObject slidesGO = Obj("ProductSlideShow", view);
			LayoutElement layout = slidesGO.AddComponent<LayoutElement>();
			ProductSlideShow slides = slidesGO.AddComponent<ProductSlideShow>();
			slides.layoutElement = layout;
			slides.slideRT = Obj("Slides", slidesGO).GetComponent<RectTransform>();
			slides.slidePrefab = Prefab("ProductSlide");
			slides.slidePrefab.AddComponent<Image>();
			slides.slidePrefab.AddComponent<ProductSlide>();

			// Narration and publisher hide with their rows.
			GameObject narration = Obj("NarrationRow", view);
			product.narrationLayoutRow = narration.GetComponent<RectTransform>();
			product.narrationText = Label("NarrationText", narration);
			GameObject publisher = Obj("PublisherRow", view);
			product.publisherLayoutRow = publisher.GetComponent<RectTransform>();
			product.publisherText = Label("PublisherText", publisher);

			// The action button: ProductScreen and its BookCellButtonControl share the label and colour.
			Text label;
			Button button = MakeButton("ActionButton", view, out label);
			BookCellButtonControl control = button.gameObject.AddComponent<BookCellButtonControl>();
			control.buttonText = product.buttonText = label;
			control.buttonBackground = product.buttonBackground = button.GetComponent<Image>();
			SceneCall.On(button, product, "ButtonTapped");
		}

		// ---- prefabs the screens hold ----

		/// <summary>A row of book cells; six are enough for the widest screen (a cell is 400 wide).</summary>
		static GameObject SingleRowCellsViewPrefab()
		{
			GameObject row = Prefab("SingleRowCellsView");
			row.AddComponent<GridLayoutGroup>();
			row.AddComponent<LayoutElement>();
			row.AddComponent<SingleRowCellsView>();
			for (int i = 0; i < 6; i++)
			{
				BookCellIn(row, i);
			}
			return row;
		}

		static void BookCellIn(GameObject row, int index)
		{
			GameObject go = Obj("BookCell" + index, row);
			BookCell cell = go.AddComponent<BookCell>();
			GameObject cover = Obj("Cover", go);
			cell.img = cover.AddComponent<Image>();
			// A tap on the cover opens the book's page (or reads it in My Books).
			SceneCall.On(cover.AddComponent<Button>(), cell, "OnCellTap");
			cell.titleText = Label("Title", go);
			// Update reads where these corners are on screen.
			cell.topLeftMarker = Obj("TopLeftMarker", go);
			cell.bottomRightMarker = Obj("BottomRightMarker", go);
			Text label;
			cell.buttonDelete = MakeButton("ButtonDelete", go);
			SceneCall.On(cell.buttonDelete, cell, "OnButtonDeleteTap");
			// The cell's Localize sets its button's word again in the new language.
			LocalizeCall.On(go, cell, "OnModifyLocalization");
			Button button = MakeButton("BookButton", go, out label);
			BookCellButtonControl control = button.gameObject.AddComponent<BookCellButtonControl>();
			control.buttonText = cell.buttonText = label;
			control.buttonBackground = cell.buttonBackground = button.GetComponent<Image>();
			cell.buttonRecT = button.GetComponent<RectTransform>();
			SceneCall.On(button, cell, "OnBookButtonTap");
		}

		static EnhancedScrollerCellView BannerCellViewPrefab()
		{
			GameObject go = Prefab("BannerCellView");
			BannerCellView view = go.AddComponent<BannerCellView>();
			view.layout = go.AddComponent<LayoutElement>();
			view.panelHeadingLayoutElement = Obj("PanelHeading", go).AddComponent<LayoutElement>();
			GameObject bannerGO = Obj("ShopBanner", go);
			LayoutElement layout = bannerGO.AddComponent<LayoutElement>();
			ShopBanner banner = bannerGO.AddComponent<ShopBanner>();
			banner.layoutElement = layout;
			banner.slideRT = Obj("Slides", bannerGO).GetComponent<RectTransform>();
			banner.dotParentRT = Obj("Dots", bannerGO).GetComponent<RectTransform>();
			banner.slidePrefab = Prefab("BannerImage");
			banner.slidePrefab.AddComponent<Image>();
			banner.slidePrefab.AddComponent<BannerImage>();
			view.shopBannerGO = bannerGO;
			return view;
		}

		static EnhancedScrollerCellView ButtonShowMeMorePrefab()
		{
			GameObject go = Prefab("ButtonShowMeMoreCellView");
			LayoutElement layout = go.AddComponent<LayoutElement>();
			go.AddComponent<Image>();
			ButtonShowMeMoreCellView view = go.AddComponent<ButtonShowMeMoreCellView>();
			view.layout = layout;
			SceneCall.On(go.AddComponent<Button>(), view, "ButtonAction");
			return view;
		}

		static DynamicButton DynamicButtonPrefab()
		{
			GameObject go = Prefab("DynamicButton");
			DynamicButton button = go.AddComponent<DynamicButton>();
			button.buttonImage = go.AddComponent<Image>();
			button.button = go.AddComponent<Button>();
			button.layoutElement = go.AddComponent<LayoutElement>();
			button.txtButtonLabel = Label("Text", go);
			button.panelLineTop = Obj("PanelLineTop", go);
			button.panelLineBottom = Obj("PanelLineBottom", go);
			LocalizeCall.On(go, button, "OnModifyLocalization");
			return button;
		}
	}
}
