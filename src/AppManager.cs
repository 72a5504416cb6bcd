/*
 * Keeps one persistent app controller that loads the saved app data record, or creates and saves a
 * new one, and writes it back whenever the app loses focus, pauses or quits. When the products
 * folder is missing at startup, it copies book and comic folders from the folder reported by the
 * native plugin into products, and then, when every copy succeeded, has the plugin delete the
 * external folder. Start picks the first shop screen. GotoShop and GotoBook then move between the
 * shop and the BookReader scene.
 * The loadingShop and loadingBookReader flags make sure only one scene switch of each kind runs at
 * a time.
 */
using UnityEngine;

using UnityEngine.UI;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using com.dradanor.audio;
using com.dradanor.utils;
using UnityEngine.SceneManagement;

public class AppManager : MonoBehaviour
{
	/// <summary>
	/// Passed by ref to FileUtils.LoadEntity in Awake. If that load returns false,
	/// CreateNewAppEntity replaces it with a fresh record before anything else reads it.
	/// </summary>
	[SerializeField]
	private AppEntity appEntity = null;

	/// <summary>
	/// Changed only through SetAppState. PollBookReaderLoaded reads it to skip LoadBook when the
	/// state is already Book.
	/// </summary>
	private AppState currentAppState;

	/// <summary>
	/// Set by the first AppManager whose Awake runs. Any later copy destroys its own GameObject, so
	/// this always points at the one kept across scene loads.
	/// </summary>
	public static AppManager instance
	{
		get;
		private set;
	}
	
	public bool IsInReader
	{
		get { return (currentAppState == AppState.Book); }
	}
	
	public RectTransform debugText;
	
	public Image backgroundImage;
	public Canvas bookCellCanvas;
	
	private string _booksLocalDir = string.Empty;
	/// <summary>
	/// Stays empty until Awake fills it, so code that reads it before this object's Awake sees an
	/// empty path.
	/// </summary>
	public string BooksDirectory
	{
		get { return _booksLocalDir; }
	}
	
	/// <summary>
	/// Square screens count as landscape because the comparison is &gt;=.
	/// </summary>
	public static bool IsLandscape
	{
		get
		{
			return (Screen.width >= Screen.height);
		}
	}

#region PRIVATE_MEMBERS
	
	private bool debugEnable = false;
	
	/// <summary>
	/// appJustLaunched is set in Start. goingToBook is set true by GotoBook and false by GotoShop.
	/// returningFromBook is set true by PollShopLoaded and false by GotoBook.
	/// </summary>
	public bool appJustLaunched = false;
	public bool goingToBook = false;
	public bool returningFromBook = false;
	private Camera canvasWorldCamera;
	
	/// <summary>
	/// Folder and file names handed to FileUtils for every load and save of the app data record.
	/// </summary>
	private const string strAppEntityFolder = "AppEntityDat";
	private const string strAppEntity = "AppEntityDat.dat";

#endregion
	

	/// <summary>
	/// Focus loss, pause and quit all save the record, so the latest values are written whichever
	/// of these callbacks arrives.
	/// </summary>
	void OnApplicationFocus(bool hasFocus)
	{
		if(hasFocus == false)
		{
			SaveAppEntity();
		}
		else
		{
			
		}
	}
	
	void OnApplicationPause(bool appPaused)
	{
		if(appPaused == true)
		{
			SaveAppEntity();
		}
		else
		{
			
		}
	}
	
	void OnApplicationQuit()
	{
		SaveAppEntity();
	}
	
	void Awake()
	{
		if(instance == null) 
		{
			instance = this;
			
			// Keeps this object alive through the single-mode scene loads in PollShopLoaded and
			// PollBookReaderLoaded, which would otherwise destroy it.
			DontDestroyOnLoad(this.gameObject);
			
			Application.targetFrameRate = 60;

			// A failed load, including the very first launch, falls back to a new record that is
			// saved at once.
			if(LoadAppEntity() == false)
			{
				CreateNewAppEntity();
			}

			_booksLocalDir = FileUtils.GetFullPathToFile("/products", string.Empty);
			// Copying runs only when the products folder does not exist yet. Products is then made
			// in every case, whether the plugin's folder holds books, holds none or is missing.
			if(!Directory.Exists(_booksLocalDir))
			{
				AndroidJavaClass javaClass = new AndroidJavaClass("com.dradanor.nativemedia.NativeAudioPlayer");
				// The returned path is used as-is for books and with "comics" appended for comics,
				// so it must end with a separator for the comics path to point inside it.
				string installFolder = javaClass.CallStatic<string>("GetInstallFolder", false);
				// JAVA: getInstallFolder(final boolean isPublic)
				
				string originalV2appInstallFolder = installFolder;
				string originalV2appBookFolder = originalV2appInstallFolder;
				string originalV2appComicsFolder = originalV2appInstallFolder + "comics";
				
				if(Debug.isDebugBuild) Debug.Log("AppManager: originalV2appBookFolder: " + originalV2appBookFolder);
				if(Directory.Exists(originalV2appBookFolder) == true)
				{
					if(Debug.isDebugBuild) Debug.Log("AppManager: EXISTS originalV2appBookFolder: " + originalV2appBookFolder);
					
					// Each immediate subfolder counts as one book. Paths that contain "comics"
					// anywhere are skipped here and handled by the comics loop below.
					bool copyFailed = false;
					string[] bookFolderNames = Directory.GetDirectories( originalV2appBookFolder );	
					for(int x = 0 ; x < bookFolderNames.Length ; ++x)
					{
						// The last segment after splitting on '/' is the folder name. For example,
						// a path ending in /book42 gives "book42", and the copy goes to
						// BooksDirectory/book42/.
						string[] folderPath = bookFolderNames[x].Split("/".ToCharArray());
						if(folderPath.Length > 0 && bookFolderNames[x].Contains("comics") == false)
						{
							string bookfolderName = folderPath[folderPath.Length-1];
							
							//---------
							// For Reading Apps, target folder does not have a booklist folder.
							// Just products...
							//---------
							string targetBookFolder = AppManager.instance.BooksDirectory + "/" + bookfolderName + "/";
							//---------
							
							if(Debug.isDebugBuild) Debug.Log("AppManager: bookFolderNames[ " + x + " ]: " + bookFolderNames[x]);		
							if(Debug.isDebugBuild) Debug.Log("AppManager: bookfolderName: " + bookfolderName);	
							if(Debug.isDebugBuild) Debug.Log("AppManager: targetBookFolder: " + targetBookFolder);	

							// A folder that vanished after the listing is logged and skipped
							// rather than copied.
							if(Directory.Exists(bookFolderNames[x]) == false)
							{
								if(Debug.isDebugBuild) Debug.Log("AppManager: DOES NOT EXIST bookFolderNames[ " + x + " ]: " + bookFolderNames[x]);		
								continue;
							}
							else if(FileUtils.DirectoryCopy(bookFolderNames[x], targetBookFolder, true) == true)
							{
								//---------
								// For Reading Apps, the old target folder stored the own_book_plist inside a content folder.
								// We need to move it to outside to comply.
								//---------
								string bookContentFolder = targetBookFolder + "content/";
								
								// After a successful copy, the book's content/<name>.plist is
								// copied over content/own_book.plist in the same folder, replacing
								// any existing file. The source plist is left in place.
								string originalContentPlistFile = bookContentFolder + "own_book.plist";
								string ownerContentPlistFile = bookContentFolder + bookfolderName + ".plist";
								
								if(FileUtils.CheckFileExists(ownerContentPlistFile))
								{
									// An IOException is logged in debug builds only, and the loop
									// carries on with the next book.
									try
									{
										File.Copy(ownerContentPlistFile, originalContentPlistFile, true);
									}
									catch (IOException iox)
									{
										if(Debug.isDebugBuild) Debug.LogError("AppManager: Could not move: " + ownerContentPlistFile + "  to  " + originalContentPlistFile);
										if(Debug.isDebugBuild) Debug.LogError("AppManager: : " + iox.Message);
									}
								}
							}
							else
							{
								if(Debug.isDebugBuild) Debug.Log("AppManager: failed to move bookFolderNames[ " + x + " ]: " + bookFolderNames[x]);	
								copyFailed = true;
							}
						}
					}
					
					
					// Comics are only looked at inside the branch where the plugin's folder
					// exists.
					if(Directory.Exists(originalV2appComicsFolder) == true)
					{
						if(Debug.isDebugBuild) Debug.Log("AppManager: EXIST originalV2appComicsFolder: " + originalV2appComicsFolder);
						
						// Every comic subfolder is copied whole to BooksDirectory/<name>/, with no
						// content-folder or plist step.
						string[] comicsFolderNames = Directory.GetDirectories( originalV2appComicsFolder );	
						for(int x = 0 ; x < comicsFolderNames.Length ; ++x)
						{
							string[] folderPath = comicsFolderNames[x].Split("/".ToCharArray());
							if(folderPath.Length > 0)
							{
								string comicfolderName = folderPath[folderPath.Length-1];
								
								//---------
								// For Reading Apps, target folder does not have a booklist folder.
								// Just products...
								//---------
								 string targetComicFolder = AppManager.instance.BooksDirectory + "/" + comicfolderName + "/";
								//---------

								//---------
								// For Reading Apps, the old target folder stored the own_book_plist/own_comic plist inside a content folder.
								// We need to move it to outside to comply.
								//---------
								 string comicContentFolder = targetComicFolder + "content/";
								//---------

								if(Debug.isDebugBuild) Debug.Log("AppManager: comicFolderNames[ " + x + " ]: " + comicsFolderNames[x]);		
								if(Debug.isDebugBuild) Debug.Log("AppManager: comicfolderName: " + comicfolderName);	
								if(Debug.isDebugBuild) Debug.Log("AppManager: targetComicFolder: " + targetComicFolder);	

								if(FileUtils.DirectoryCopy(comicsFolderNames[x], targetComicFolder, true) == true)
								{
									continue;
								}
								else
								{
									if(Debug.isDebugBuild) Debug.Log("AppManager: failed to move comicFolderNames[ " + x + " ]: " + comicsFolderNames[x]);	
									copyFailed = true;

								}
							}
						}
						
						// Runs once after the comic loop, only when every book and comic was copied,
						// so a folder that failed to copy is kept. It runs only when the comics
						// folder exists.
						if(copyFailed == false)
						{
							javaClass.CallStatic("DeleteExternalFolder", ".SolmeRix");
						}
						// JAVA: deleteExternalFolder(final String bookID)

					}
					else
					{
						if(Debug.isDebugBuild) Debug.Log("AppManager: DOES NOT EXIST originalV2appComicsFolder: " + originalV2appComicsFolder);		

					}
				}
				if(Debug.isDebugBuild) Debug.Log("AppManager: creating _booksLocalDir: " + _booksLocalDir);		
				Directory.CreateDirectory(_booksLocalDir);
			}
		}
		else
		{
			// A second AppManager, for example from reloading a scene that contains one, removes
			// itself so the singleton is kept.
			Destroy(this.gameObject);
		}
	}
	
	/// <summary>
	/// Shows the loading screen and waits one frame before choosing the first shop screen.
	/// </summary>
	IEnumerator Start()
	{
		appJustLaunched = true;
		LoadingActivityController.Instance.ShowLoadingScreen(true);

		yield return null;

		// A registered user goes to DownloadedBooks, but only when a BookDownloadManager exists.
		// Every other case opens the Account screen.
		if(UserEntityManager.Instance.HasRegisteredEmailAddress == true)
		{
			// if user is registered, assume they might have welcome books. So show those.
			if(BookDownloadManager.Instance != null)
			{
				GotoShop(ShopScreenType.DownloadedBooks);
			}
			else
			{
				GotoShop(ShopScreenType.Account);
			}
		}
		else
		{
			GotoShop(ShopScreenType.Account);
		}

		// The handler is subscribed only when online. It unsubscribes itself on the first event,
		// so it runs at most once per subscription.
		if(ServerUtils.IsConnectedToInternet() == true)
		{
			AmazonRDSManager.Event_Initialised += HandleAmazonRDSInitialised;
		}
		else
		{
			yield return null;
		}
	}

	public void HandleAmazonRDSInitialised()
	{
		AmazonRDSManager.Event_Initialised -= HandleAmazonRDSInitialised;
	}

	private void SetAppState(AppState state)
	{
		currentAppState = state;
	}

	/// <summary>
	/// Prefers the GlobalMainCamera singleton's camera and falls back to a GameObject named "Main
	/// Camera". If neither is found, canvasWorldCamera keeps its previous value.
	/// </summary>
	void GetMainCamera()
	{
		if (GlobalMainCamera.Instance == null) 
		{
			GameObject mainCamGO = GameObject.Find ("Main Camera");
			if (mainCamGO != null)
			{
				canvasWorldCamera = mainCamGO.GetComponent<Camera> ();
			}
		}
		else 
		{
			canvasWorldCamera = GlobalMainCamera.Instance.GlobalCamera;
		}
	}
	/// <summary>
	/// Searches by tag only when the field is null, and gives a world camera only to a newly found
	/// canvas that has none. Call GetMainCamera first so canvasWorldCamera is current.
	/// </summary>
	void GetBookCellCanvas()
	{
		if (bookCellCanvas == null) 
		{
			GameObject bookCellCanvasGO = GameObject.FindGameObjectWithTag ("BookCellCanvas");
			if (bookCellCanvasGO != null)
			{
				bookCellCanvas = bookCellCanvasGO.GetComponent<Canvas> ();
			}

			if (bookCellCanvas != null && bookCellCanvas.worldCamera == null) 
			{
				bookCellCanvas.worldCamera = canvasWorldCamera;
			}
		}
	}

	public void ReturnFromReaderToDownloadedBooks()
	{
		if(Debug.isDebugBuild) Debug.Log(gameObject.name + "FromReaderToDownloadedBooks: ");

		// While a shop reload is running, further calls are ignored.
		if(!loadingShop)
		{
			StartCoroutine(PollShopLoaded());
		}
	}

	[SerializeField]
	bool		loadingShop = false;
	/// <summary>
	/// Loads an empty scene, unloads unused assets and forces a collection, so the reader scene's
	/// assets can be released before Main loads.
	/// </summary>
	IEnumerator PollShopLoaded()
	{
		if(!loadingShop)
		{
			loadingShop = true;
			returningFromBook = true;
			LoadingActivityController.Instance.ShowLoadingScreen(true);

			SceneManager.LoadScene("SceneEmpty", LoadSceneMode.Single);
			Resources.UnloadUnusedAssets();
			System.GC.Collect();

			SceneManager.LoadSceneAsync("Main", LoadSceneMode.Single);

			// The loop waits at least one frame, and keeps waiting while ShopController is missing
			// or not ready. If it never becomes ready, the coroutine never ends and loadingShop
			// stays true.
			do
			{
				yield return null;
			}
			while(ShopController.instance == null || ShopController.instance.IsReady == false);

			// need to do this again as the canvas' worldCamera is lost after unloading all scene assets. Might require more testing though.
			GetMainCamera();
			GetBookCellCanvas();

			// The new scene's controller gets the camera found just above, which is why
			// GetMainCamera and GetBookCellCanvas run first.
			ShopController.instance.InitialiseOnSceneReload (canvasWorldCamera);

			// One more frame passes after initialisation before the DownloadedBooks screen is
			// shown.
			yield return null;

			SetAppState(AppState.Shop);
			ShopController.instance.Show(true, ShopScreenType.DownloadedBooks);

			loadingShop = false;
		}
	}
	
	/// <summary>
	/// Shows the shop directly, with no scene load, so ShopController.instance must already exist.
	/// The reader is hidden only if one is present.
	/// </summary>
	public void GotoShop(ShopScreenType shopScreen)
	{
		if(Debug.isDebugBuild) Debug.Log(gameObject.name + "AppManager: GotoShop: " + shopScreen.ToString());
		
		goingToBook = false;
		
		Resources.UnloadUnusedAssets();
		
		DeviceUtils.SetPortraitOrientationOnly(false);
		
		if(debugEnable == true && Debug.isDebugBuild) Debug.Log(gameObject.name + "GotoBook: " + Screen.orientation.ToString());
		
		SetAppState(AppState.Shop);
		
		ShopController.instance.Show(true, shopScreen);

		if (ReaderController.Instance != null) 
		{
			ReaderController.Instance.Show (false);
		}

	}

	public void GotoBook(string bookFolder)
	{
		if(Debug.isDebugBuild) Debug.Log(gameObject.name + "AppManager: GotoBook: " + bookFolder);

		goingToBook = true;
		returningFromBook = false;

		Resources.UnloadUnusedAssets();
		// Memory is cleared before the coroutine starts, even when a reader load is already
		// running and this call is ignored.
		System.GC.Collect();
		
		if(!loadingBookReader)
		{
			StartCoroutine(PollBookReaderLoaded(bookFolder));
		}
	}

	[SerializeField]
	bool		loadingBookReader = false;
	/// <summary>
	/// Switches the shop to its Account screen and then replaces the whole scene with BookReader.
	/// It waits until ReaderController reports ready, plus one more frame.
	/// </summary>
	IEnumerator PollBookReaderLoaded(string bookFolder)
	{	
		if(!loadingBookReader)
		{
			loadingBookReader = true;
			LoadingActivityController.Instance.ShowLoadingScreen(true);

			ShopController.instance.Show(true, ShopScreenType.Account);

			yield return SceneManager.LoadSceneAsync("BookReader", LoadSceneMode.Single);

			
			if(debugEnable == true && Debug.isDebugBuild) Debug.Log(gameObject.name + "PollBookReaderLoaded: " + Screen.orientation.ToString());
			
			if(Debug.isDebugBuild) Debug.Log(gameObject.name + "PollBookReaderLoaded: " + bookFolder);
			do
			{
				yield return null;
			}
			while(ReaderController.Instance == null || ReaderController.Instance.IsReady == false);
			
			yield return null;
			if(Debug.isDebugBuild) Debug.Log(gameObject.name + "PollBookReaderLoaded: " + bookFolder);
			
			// Once the state is Book, another GotoBook reloads the scene but does not call
			// LoadBook. Only GotoShop or PollShopLoaded set the state back to Shop.
			if(currentAppState != AppState.Book)
			{
				ReaderController.Instance.LoadBook( bookFolder, 0 );
			}
			
			SetAppState(AppState.Book);
			
			loadingBookReader = false;
		}
	}
	
#region LOAD_AND_SAVE_APP_ENTITY
	/// <summary>
	/// Returns FileUtils' result directly. Awake treats false as meaning there is no usable record.
	/// </summary>
	private bool LoadAppEntity()
	{
		return FileUtils.LoadEntity<AppEntity>(ref appEntity, strAppEntityFolder, strAppEntity, string.Empty, true, false);
	}

	private bool SaveAppEntity()
	{
		return FileUtils.SaveEntity<AppEntity>(appEntity, strAppEntityFolder, strAppEntity, string.Empty, true, false);
	}
	
	private void CreateNewAppEntity()
	{
		if(debugEnable == true && Debug.isDebugBuild) Debug.Log(name + " : CreateNewAppEntity");

		appEntity = new AppEntity();
		
		// The chained assignment gives uuid and version the same value. The previous version and
		// build are set equal to the current ones.
		appEntity.uuid = appEntity.version = "36";
		appEntity.buildNumber = "8";
		
		appEntity.previousVersion = "36";
		appEntity.previousBuildNumber = "8";
		
		SaveAppEntity();
	}
#endregion
}
