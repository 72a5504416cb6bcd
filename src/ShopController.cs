using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using com.dradanor.nativeMedia;
using com.dradanor.utils;

/*
 * Controller script for the entire Shop Canvas. Mananges all of the
 * menu screens and contents, including global and local menu buttons, screen 
 * switching, show/hide, menu title, book resource management, etc.
 * 
 * This script is placed on the uppermost Canvas GameObject of the Shop screen. 
 * 
 * HierarchyStructor
 * - MenuCanvas
 * 		- ShopTransform
 * 			- Screens
 * 				- DynamicSideMenu
 * 				- HambugerButton
 * 				- MenuBar
 * 				- MainShopScreen
 * 				- SearchScreen
 * 				- CategoriesScreen
 * 				- CategoryResultsScreen
 * 				- DownloadBooksScreen
 * 				- PurchasedBooksScreen
 * 				- ProductScreen
 * 				- SettingsScreen
*/

public class ShopController : MonoBehaviour
{
	//--------------------------------------------------------------
	#region Public Data

	// Screens
	public Canvas canvas			= null;
	public DynamicSideMenu sideMenu = null;
	public RectTransform shopTransform 	= null;
	public HambugerButton shopMenuButton 	= null;
	public Button editBooksButton = null;
	public MenuBar menuBar 			= null;

	// MenuBar buttons
	public GameObject goMenuPurchased	= null;

	// Screen Transforms
	public AbstractShopScreen mainShopScreen			= null;
	public AbstractShopScreen searchScreen				= null;
	public AbstractShopScreen categoriesResultsScreen	= null;
	public AbstractShopScreen downloadedBooksScreen		= null;
	public AbstractShopScreen purchasedBooksScreen		= null;
	public AbstractShopScreen accountBooksScreen		= null;
	public AbstractShopScreen productScreen				= null;

	// Blocking screen
	public GameObject blockingScreen		= null;
	public GameObject blockingScreenDarken	= null;

	// Busy indicator
	public GameObject busyIndicator			= null;

	// Loading
	public RectTransform loadingRT			= null;

    //Events
    #pragma warning disable 0067
    public event Action OnEditModeChanged;
    public event Action<ShopScreenType> OnScreenChanged;
    
    #pragma warning restore

	#endregion

	//--------------------------------------------------------------
	#region Class vars

	// Shop screen states
	[SerializeField]
	private ShopScreenType _currentShopScreen 	= ShopScreenType.None;
	[SerializeField]
	private ShopScreenType _prevShopScreen 		= ShopScreenType.None;
	[SerializeField]
	private bool _isVisible 					= false;

	private bool debugEnable					= false;

	// Book deleting
	private bool _isDeleting 					= false;
	#endregion

	//--------------------------------------------------------------
	#region Singleton

	// Singleton instance
	public static ShopController instance { get; private set; }
	public bool IsReady { get; private set;}

    #endregion

	#region Unity callbacks
	void OnApplicationFocus(bool hasFocus)
	{
	}

	void OnApplicationPause(bool appPaused)
	{
	}

	void OnApplicationQuit()
	{
	}
	#endregion

	#region Data load sync

	private void OnScreenDataLoaded()
	{
        if (Debug.isDebugBuild && debugEnable)
            Debug.Log(gameObject.name + ": OnScreenDataLoaded ");

        if (Debug.isDebugBuild && debugEnable)
            Debug.Log(gameObject.name + ": OnScreenDataLoaded: AppManager.instance.returningFromBook: " + AppManager.instance.returningFromBook);

        if (Debug.isDebugBuild && debugEnable)
            Debug.Log(gameObject.name + ": OnScreenDataLoaded: AppManager.instance.goingToBook: " + AppManager.instance.goingToBook);

        if (Debug.isDebugBuild && debugEnable)
            Debug.Log(gameObject.name + ": OnScreenDataLoaded: AppManager.instance.appJustLaunched: " + AppManager.instance.appJustLaunched);
			
		if( AppManager.instance.returningFromBook )
		{
			// Animation will hide the loading screen so as to happen exactly after this screen is displayed
			// The following screen to be displayed is the downloaded book screen.
			// Note this delay should match the animation delay
			LoadingActivityController.Instance.DelayDisableLoadingScreen(2.0f);
			AppManager.instance.returningFromBook = false;
		}       
		else if( AppManager.instance.goingToBook )
		{
			// Let's leave the loading screen up until the book screen is ready
			AppManager.instance.goingToBook = false;
		}      
		else if( AppManager.instance.appJustLaunched )
		{
			// kick off the content transition animation
			LoadingActivityController.Instance.DelayDisableLoadingScreen(2.0f);
			AppManager.instance.appJustLaunched = false;
		}
		else
		{
			LoadingActivityController.Instance.ShowLoadingScreen(false);
		}
	}
	#endregion

	#region Show/Hide
	public void Show(bool show, ShopScreenType shopScreenType=ShopScreenType.Main)
	{
		if( Debug.isDebugBuild && debugEnable )
			Debug.Log(gameObject.name +": Show( " +show +" , " +shopScreenType +" )");
		
		if( _isVisible == show )
		{
			if( Debug.isDebugBuild && debugEnable )
				Debug.Log(gameObject.name +": Show: _isVisible: " +_isVisible);

			// Need so that the LoadingActivityController wants fight with ReaderManager 
			LoadingActivityController.Instance.DelayDisableLoadingScreen(2.0f);
			return;
		}
		
		shopTransform.gameObject.SetActive(show);
		
		// Hide side menu
		DynamicSideMenu.Instance.ShowMenu(false, false);
		
		// Show target default screen
		if( show )
		{
			SetScreen(shopScreenType);
		}
		
		_isVisible = show;
	}

	public bool IsVisible
	{
		get { return _isVisible; }
	}

	private void ShowLoadingScreen(bool show)
	{
		if( Debug.isDebugBuild && debugEnable )
			Debug.Log(gameObject.name +": ShowLoadingScreen( " +show +" )");
		
		loadingRT.gameObject.SetActive(show);
	}
	
	public void ShowBackButton(bool show)
	{
		shopMenuButton.ShowBackButton(show, true);
	}	
	
	public void OnLocaliseEvent()
	{
	}
	#endregion

	#region Blocking and busy screens
	public void ShowDarkenBlockingOverlay(bool show)
	{
		blockingScreenDarken.SetActive(show);
	}
	public void ShowBusyIndicator(bool show)
	{
		busyIndicator.SetActive(show);
	}
	#endregion

	//--------------------------------------------------------------
	#region User interactions
	public void MenuButtonTapped()
	{
		if( Debug.isDebugBuild )
			Debug.Log(gameObject.name +": MenuButtonTapped: ");
	
		// Back shown
		if( shopMenuButton.IsBackButtonVisible )
		{
			if( Debug.isDebugBuild)
				Debug.Log(gameObject.name +": MenuButtonTapped: _currentShopScreen: " +_currentShopScreen);		

			// If account screen we need a special precaution of detracting password reset/register
			if( _currentShopScreen == ShopScreenType.Account )
			{
				AccountScreen accountScreen = (AccountScreen)accountBooksScreen;
				
				if( accountScreen != null)
				{
					if( accountScreen.ShouldReturnToAccountsMenu() == true)
					{
						// Go to accounts screen
						accountScreen.SwitchToReturnSubMenu();
					}
					else
					{
						// Go to previous screen
						if( _prevShopScreen != ShopScreenType.None)
							SetScreen( _prevShopScreen );
					}
				}
			}
			else
			{
				if( Debug.isDebugBuild)
					Debug.Log(gameObject.name +": MenuButtonTapped: _prevShopScreen: " +_prevShopScreen);

				// Back to the previous screen
				if( _prevShopScreen != ShopScreenType.None )
					SetScreen(_prevShopScreen);
				else
				if( Debug.isDebugBuild)
					Debug.Log(gameObject.name +": MenuButtonTapped: _prevShopScreen: NULL");
			}

			// Close the side menu
			if( DynamicSideMenu.Instance != null )
				DynamicSideMenu.Instance.ShowMenu(false, true);
		}
		// Side menu
		else
		{
			if( Debug.isDebugBuild)
				Debug.Log(gameObject.name +": MenuButtonTapped: calling ToggleSideMenu()");
		
			if( DynamicSideMenu.Instance != null )
				DynamicSideMenu.Instance.ToggleMenu();
		}
	}

	public void ToggleEditMode()
	{
		SetDeletingBooks(IsDeletingBooks ? false : true);
	}

	public void ResetDeletingBooks()
	{
		_isDeleting = false;
	}

	public void SetDeletingBooks(bool isDeletingBooks)
	{
		_isDeleting = isDeletingBooks;
		
		// Notify listeners
		if( OnEditModeChanged != null )
			OnEditModeChanged();
	}
	public bool IsDeletingBooks
	{
		get { return _isDeleting; }
	}
	public bool IsDownloadedBookScreen()
	{
		return (CurrentShopScreenType == ShopScreenType.DownloadedBooks);
	}
	public bool IsDownloadedBookScreenAndInEditMode()
	{
		return (CurrentShopScreenType == ShopScreenType.DownloadedBooks && IsDeletingBooks);
	}

	public void ShowMenubarEditButton(bool show)
	{
		if( editBooksButton != null)
			editBooksButton.gameObject.SetActive(show);
	}
	public void ToggleSideMenu()
	{
		if( Debug.isDebugBuild && debugEnable)
			Debug.Log(gameObject.name +": ToggleSideMenu: ");
		
		if( DynamicSideMenu.Instance != null)
			DynamicSideMenu.Instance.ToggleMenu();
	}

	public void ToggleAccountScreen()
	{
		if(_currentShopScreen != ShopScreenType.Account)
		{
			SetScreen(ShopScreenType.Account);
		}
		else
		{
			SetScreen(_prevShopScreen);
		}
		
		DynamicSideMenu.Instance.ShowMenu(false, true);
	}
	
	public void GotoAlternativeScreenWhenNoInternetConnection()
	{
		if( Debug.isDebugBuild && debugEnable)
			Debug.Log(gameObject.name +" : GotoValidScreenWhenNoInternetConnection: ");

		NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired", false));
		
		DynamicSideMenu.Instance.ShowMenu(false, true);

		GotoMyBooks();
	}
	public void GotoMyBooks()
	{
		// The subscription model only has an accounts screen, so need
		// to select it instead of showing an empty MyBooks screen
		if(AppBranding.isSubscriptionModel == false || UserEntityManager.Instance.IsAuthorised() == true)
		{
			SetScreen(ShopScreenType.DownloadedBooks);
			
			DynamicSideMenu.Instance.ShowMenu(false, true);
		}
		else
		{
			NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgDialogAccountExpired", false));
		}
	}
	public void GotoHome()
	{
		if( ServerUtils.IsConnectedToInternet() == true )
		{
			SetScreen(ShopScreenType.Main);
			
			DynamicSideMenu.Instance.ShowMenu(false, true);
		}
		else
		{
			NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired", false));
		}
	}
	public void GotoSearch()
	{
		if( Debug.isDebugBuild && debugEnable)
			Debug.Log(gameObject.name +" : GotoSearch: ");
		
		// CAVE: We should have an internet connection to activate
		// a network search facility
		if( ServerUtils.IsConnectedToInternet() == true )
		{
			SetScreen(ShopScreenType.Search);
			
			DynamicSideMenu.Instance.ShowMenu(false, true);
		}
		else
		{
			NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired", false));
		}
	}

	private string lastCategory 				= string.Empty;
	[SerializeField]
	private string lastReferenceToLocalisedString = string.Empty;
	
	public void GotoCategories()
	{
		// Deprecated
	}
	
	public void GotoCategoriesResults(string /*BookCategory*/ localisedTitleRef="", bool newSearch=true )
	{
		// Check if we have just returned back to the screen from an earlier view or has the book category changed
		if( String.IsNullOrEmpty(lastCategory) || lastCategory.Equals(localisedTitleRef) )
		{
			int size = AmazonRDSManager.Instance.GetSizeOfDataList(DataQueryType.category);
			if( size > 0)
			{
				newSearch = false;
			}
		}
		
		if ( localisedTitleRef.Equals( TranslationManager.GetTranslation("Menu/MenuAllBooks", false) ) )
		{
			if( AmazonRDSManager.Instance.GetSizeOfDataList(DataQueryType.allBooks) > 0)
			{
				newSearch = false;
			}
		}

		lastCategory = localisedTitleRef;
		
		if( newSearch == true )
		{
			// Get rid of old data structures
			AmazonRDSManager.Instance.ClearBookDataCollectionsList(DataQueryType.category);
			AmazonRDSManager.Instance.ClearBookDataList(DataQueryType.category);
				
		}
		
		// Set the new state
		SetScreen(ShopScreenType.CategoriesResults);
		
		// Hide the side menu
		DynamicSideMenu.Instance.ShowMenu(false, true);
		
		// Save the string reference ( and hence its value )
		lastReferenceToLocalisedString = localisedTitleRef;
	}

	public void GotoSupport()
	{
		Application.OpenURL("http://www.shop.example/blogs/support");
	}

	public void GotoAccount()
	{
		SetScreen(ShopScreenType.Account);
		
		DynamicSideMenu.Instance.ShowMenu(false, true);
	}
	
	public void GotoAccountLogin()
	{
		AccountScreen.Instance.GotoLoginScreen();
	}

	public void GotoAccountLogout()
	{
		AccountScreen.Instance.GotoLogoutScreen();
	}

	public void GotoProduct(BookShopData bookData=null)
	{	
		if( Debug.isDebugBuild && bookData != null)
			Debug.Log(gameObject.name +" : GotoProduct: bookData: " +bookData.bookID +" appStoreID: " +bookData.appStoreID);
		
		if( ServerUtils.IsConnectedToInternet() == true )
		{
			SetScreen(ShopScreenType.Product, false, bookData);
			DynamicSideMenu.Instance.ShowMenu(false, true);
		}
		else
		{
			NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired", false));
		}
	}

	public void GotoPrevScreen()
	{
		SetScreen( _prevShopScreen );
		DynamicSideMenu.Instance.ShowMenu(false, true);
	}
	public void AnimateBackToSearchScreen()
	{
		searchScreen.AnimateFromTo( shopTransform.rect.width, 0, null );
		DynamicSideMenu.Instance.ShowMenu(false, true);
	}
	public void AnimateBackToMainScreen()
	{
		mainShopScreen.AnimateFromTo( shopTransform.rect.width, 0, null );
		
		// Close the side menu
		DynamicSideMenu.Instance.ShowMenu(false, true);
	}

	#endregion
	#region Screen Setting
	//--------------------------------------------------------------
	private void SetScreen(ShopScreenType screenType, bool immediately=true, BookShopData bookdata=null )
	{
		if( Debug.isDebugBuild)
			Debug.Log(gameObject.name +": SetScreen: " +screenType);
	
		if( screenType != ShopScreenType.Product)
		{
			LoadingActivityController.Instance.ShowLoadingScreen(true);
		}

		ResetDeletingBooks();
		
		ShowMenubarEditButton(screenType == ShopScreenType.DownloadedBooks);
		
		AbstractShopScreen target = GetShopScreen(screenType);
		
		// This remove unused asset that may reference or point to old report files or other
		// unused resources.
		Resources.UnloadUnusedAssets();
		GC.Collect();

		if(target != null)
		{
			// Turn on the target screen
			target.gameObject.SetActive(true);

			bool wasProductScreen = (_currentShopScreen == ShopScreenType.Product);
			ShopScreenType screenBefore = _currentShopScreen;
			
			// Only save the screen if the target screen is not the product screen
			// This is important so that once leaving the product screen the correct 
			// previous screen is kept. 
			if( wasProductScreen == false )
			{
				_prevShopScreen = _currentShopScreen;
			}

			// Save current screen
			_currentShopScreen = screenType;
			
			// HACK: We need to make immediate screen changes instantly when switching to the product screen
			// but we should animate if we are backing out of that screen. As we should never land on the product
			// screen while deciding on items to buy.
			if(_currentShopScreen == ShopScreenType.Product)
			{
				shopMenuButton.ShowBackButton(true, immediately);
				productScreen.AnimateFromTo( shopTransform.rect.width, 0, UpdateScreens);
			}
			else
			if(wasProductScreen)
			{
				shopMenuButton.ShowBackButton(false, immediately);
				productScreen.AnimateFromTo( 0, shopTransform.rect.width, UpdateScreens );
			}
			// Fall back to internal logic
			else
			{
				// Hide back button
				shopMenuButton.ShowBackButton(false, immediately);

				UpdateScreens();
			}
			
			// Not necessary in the MyBooks screen, but for the remaining screens
			if( _currentShopScreen == ShopScreenType.DownloadedBooks )
			{
				menuBar.DisableLocalMenuButtons();
			}
			else
			{
				menuBar.EnableMyBooksButton(true);
			}
			
			switch(_currentShopScreen)
			{
				case ShopScreenType.Product :
					target.PopulateWithBookData(bookdata, OnScreenDataLoaded);
				break;

				case ShopScreenType.Main	:
				{
					// This is the first shop screen loaded on configuration
					target.LoadData(String.Empty, screenBefore, OnScreenDataLoaded);	
				}
				break;
				
				case ShopScreenType.PurchasedBooks:
					if(AppBranding.isSubscriptionModel == false)
					{
						string purchasedJson = "file://"+Application.streamingAssetsPath + "/purchased.json";
						target.LoadData(purchasedJson, screenBefore, OnScreenDataLoaded);
					}
				break;
			
				case ShopScreenType.DownloadedBooks:
				{
					if( Debug.isDebugBuild && debugEnable )
						Debug.Log(gameObject.name +" : SetScreen: ShopSceenType.DownloadedBooks:");
						
					string title = TranslationManager.GetTranslation("Menu/MenuMyBooks", true);
					SetScreenTitle(title);
					((DownloadedBooksScreen)downloadedBooksScreen).LoadData(string.Empty, screenBefore, OnScreenDataLoaded);
				}
				break;
			
				// Search is local
				case ShopScreenType.Search:
				{
					SetScreenTitle(TranslationManager.GetTranslation("Menu/MenuSearch", true));
					
					target.LoadData(String.Empty, screenBefore, OnScreenDataLoaded);
				}
				break;
			
				case ShopScreenType.CategoriesResults:
				case ShopScreenType.Account:
					target.LoadData(String.Empty, screenBefore, OnScreenDataLoaded);
				break;
			}
			
			// Notify screen change
			if( OnScreenChanged != null)
				OnScreenChanged(_currentShopScreen);
		}
	}

	public void OnLocalisationEvent()
	{
		// Update menu text
		SetScreenTitleFromStringRef();
	}
	public void SetScreenTitleFromStringRef(string localisedTitle="")
	{
		if( Debug.isDebugBuild && debugEnable)
			Debug.Log(gameObject.name +" : SetScreenTitleFromStringRef: localisedTitle: " +localisedTitle);

		string title = string.Empty;
		if( String.IsNullOrEmpty(localisedTitle) )
		{
			title = TranslationManager.GetTranslation(lastReferenceToLocalisedString, true);
		}
		else
		{
			// Update the last reference
			lastReferenceToLocalisedString = localisedTitle;
			title = TranslationManager.GetTranslation(localisedTitle, true);
		}
		
		if( menuBar != null && !string.IsNullOrEmpty(title))
		{
			menuBar.SetTitle(title.ToUpper());
		}
	}
	
	public void SetScreenTitle(ShopScreenType screen)
	{
		if( Debug.isDebugBuild && debugEnable)
			Debug.Log(gameObject.name +" : SetScreenTitle: ShopScreenType: " +screen);
		
		string title = String.Empty;
		switch( screen )
		{
			case ShopScreenType.Account				:
			{
				bool isUserLoggedIn = UserEntityManager.Instance.IsUserLoggedIn();
				lastReferenceToLocalisedString = isUserLoggedIn ? "Text/TitleMyAccount" : "Text/TitleAccount";
				title = TranslationManager.GetTranslation(lastReferenceToLocalisedString, true);
			}
			break;
			case ShopScreenType.Categories			:
				
			break;
			case ShopScreenType.CategoriesResults	:
				title = TranslationManager.GetTranslation(lastReferenceToLocalisedString, true);
			break;
			case ShopScreenType.DownloadedBooks		:
				lastReferenceToLocalisedString = "Menu/MenuMyBooks";
				title = TranslationManager.GetTranslation(lastReferenceToLocalisedString, true);
			break;
			case ShopScreenType.Main				:
				lastReferenceToLocalisedString = "Menu/MenuHome";
				title = TranslationManager.GetTranslation(lastReferenceToLocalisedString, true);
			break;
			case ShopScreenType.Product				:
				
			break;
			case ShopScreenType.PurchasedBooks		:
				
			break;
			case ShopScreenType.Search				:
				
			break;
		}
		
		if( menuBar != null && !string.IsNullOrEmpty(title))
		{
			menuBar.SetTitle(title.ToUpper());
		}
	}

	public void SetScreenTitle(string titleText="")
	{
		if( Debug.isDebugBuild && debugEnable)
			Debug.Log(gameObject.name +" : SetScreenTitle: titleText: " +titleText);	
		
		if( menuBar != null)
		{
			lastReferenceToLocalisedString = string.Empty;
			menuBar.SetTitle(titleText.ToUpper());
		}
	}
	#endregion

	#region Screens
	private void UpdateScreens()
	{
		mainShopScreen.gameObject.SetActive(_currentShopScreen == ShopScreenType.Main);
		searchScreen.gameObject.SetActive(_currentShopScreen == ShopScreenType.Search);
		categoriesResultsScreen.gameObject.SetActive(_currentShopScreen == ShopScreenType.CategoriesResults);
		downloadedBooksScreen.gameObject.SetActive(_currentShopScreen == ShopScreenType.DownloadedBooks);
		purchasedBooksScreen.gameObject.SetActive(_currentShopScreen == ShopScreenType.PurchasedBooks);
		accountBooksScreen.gameObject.SetActive(_currentShopScreen == ShopScreenType.Account);
		productScreen.gameObject.SetActive(_currentShopScreen == ShopScreenType.Product);
	}

	public AbstractShopScreen GetShopScreen(ShopScreenType screenType)
	{
		AbstractShopScreen screenTarget = null;

		switch(screenType)
		{
			case ShopScreenType.Account				: screenTarget = accountBooksScreen;			break;
			case ShopScreenType.Search				: screenTarget = searchScreen;					break;
			case ShopScreenType.Categories			: 												break; // Deprecated
			case ShopScreenType.CategoriesResults	: screenTarget = categoriesResultsScreen;		break;
			case ShopScreenType.DownloadedBooks		: screenTarget = downloadedBooksScreen;			break;
			case ShopScreenType.Main				: screenTarget = mainShopScreen;				break;
			case ShopScreenType.PurchasedBooks		: 												break; // Deprecated
			case ShopScreenType.Product				: screenTarget = productScreen;					break;
			default									:												break;
		}	
		
		if( Debug.isDebugBuild && debugEnable)
		{
				if( screenTarget != null)
					Debug.Log(gameObject.name +" : GetShopScreen: screenType: " +screenType +" , screenTarget: " +screenTarget);
				else
					Debug.Log(gameObject.name +" : GetShopScreen: screenType: " +screenType +" , screenTarget: NULL");
		}
		
		return screenTarget;
	}

	public ShopScreenType CurrentShopScreenType
	{
		get { return _currentShopScreen; }
	}
	
	public ShopScreenType PrevShopScreenType
	{
		get { return  _prevShopScreen; }
	}
	#endregion

	//--------------------------------------------------------------
	#region Scene
	public void InitialiseOnSceneReload(Camera camera)
	{
		// On a scene load case... want to keep using the new camera 
		// being bought onto the scene
		if( canvas != null && canvas.worldCamera == null )
			canvas.worldCamera = camera;
	}

	IEnumerator Start( )
	{
		// We need to finish the current frame before start static device detection
		// scheme which is used for ismobile() and current devices orientation detection
		yield return null;
		
		// Start the mobile and device orientation detection once the rendering
		// loop has stablised.
		if (DeviceUtils.Instance != null) {
			DeviceUtils.Instance.DeviceOrientationStartCheckingProcess (0.2f);
		}
		
		// Flag as ready to continue processing
		IsReady		= true;
	}
    #endregion

	#region Unity callbacks
	void Awake()
	{
		// Create singleton of controller or destroy this object
		if( instance == null)
		{
			instance = this;
			
			DontDestroyOnLoad(gameObject);
	
			IsReady		= false;

			// Update the menu button for the MyBooks button being purchased
			if( goMenuPurchased != null )
			{
				goMenuPurchased.SetActive(!AppBranding.isSubscriptionModel);
			}
	
			// Turn on the loading screen
			ShowLoadingScreen(true);
			
			// Blocking screen elements
			if( blockingScreenDarken == null)
				blockingScreenDarken = GameObject.Find("MenuCanvas/ShopTransform/Screens/BlockingDarken");

			blockingScreen.SetActive(true);
			
			// Get UI refs
			canvas		= GetComponent<Canvas>();
			GameObject go = GameObject.Find("Main Camera");
			if( go != null )
				canvas.worldCamera = go.GetComponent<Camera>();
				
			sideMenu = GetComponentInChildren<DynamicSideMenu>();

			// Use specific naming due to the toggle pack component
			shopTransform = transform.Find("ShopTransform").GetComponent<RectTransform>();	
			
			shopMenuButton = GetComponentInChildren<HambugerButton>();
			
			editBooksButton = transform.Find("ShopTransform/Screens/MenuBar/EditButton").GetComponent<Button>();
		
			menuBar 		= GetComponentInChildren<MenuBar>();					
			goMenuPurchased	= transform.Find("ShopTransform/Screens/PurchasedScreen").gameObject;

			mainShopScreen 				= GetComponentInChildren<MainShopScreen>();
			searchScreen 				= GetComponentInChildren<SearchScreen>(true);
			categoriesResultsScreen		= GetComponentInChildren<CategoryResultsScreen>(true);
			accountBooksScreen 			= GetComponentInChildren<AccountScreen>(true);
			productScreen				= GetComponentInChildren<ProductScreen>(true);
			
			blockingScreen		= transform.Find("ShopTransform/Screens/SideMenuScreenBlocker").gameObject;
			busyIndicator		= transform.Find("ShopTransform/Screens/BusyIndicator").gameObject;

			// These will be turned on when the loading process is complete
			ShowDarkenBlockingOverlay(false);
			ShowBusyIndicator(false);
		}
		else
		{
			// Only one singleton instance can exist
			Destroy(gameObject);
		}
	}
	#endregion
}
