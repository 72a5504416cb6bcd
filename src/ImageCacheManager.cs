/*
 * Downloads images by URL and stores them as files under a temporary or a permanent cache
 * subfolder, tracking in memory which file names this session treats as cached. A single instance
 * survives scene loads, and the temporary folder and the in-memory list are wiped in Awake and
 * again on quit. DownloadImageAndCache starts a coroutine that derives a file name from the URL
 * and skips the download when that file is already on disk. Otherwise it fetches the image,
 * re-encodes it and saves it into the temporary folder, then registers the name. Files can later
 * be copied or moved from the temporary folder to the permanent one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;


/// <summary>
/// Simple class to download and cache Images into persistent data path, or Temp Cache
/// 
/// </summary>
public class ImageCacheManager : MonoBehaviour {

    //  SINGLETON ACCESS: UnityScene - AccessAsSingleton
    public static ImageCacheManager Instance { get; private set; }
    
    public const string TEMP_CACHE_SUBFOLDER = "TempCache";
    public const string PERMANENT_CACHE_SUBFOLDER = "PermCache";

    /// <summary>
    /// File names registered during this session; lookups are linear, and AddImageToCache keeps
    /// duplicates out.
    /// </summary>
    [SerializeField]
    private List<string> listOfCachedImages;

    private bool debugEnable;


    #region  Init and Uninit calls

    void Awake() {

        // Singleton class instantiatio for global access through UnityEventSystem
        if (Instance == null) {

            Instance = this;
            this.listOfCachedImages = new List<string>( );

            // Only reset cache, ie temp cache, to ensure all cached images are up to date with version
            GameObject.DontDestroyOnLoad ( this );

            // Runs only for the instance that becomes the singleton, so a destroyed duplicate
            // never wipes the cache.
            DeleteTempCache ();

        } else {

            Destroy(this.gameObject);
        }
    }

    void Start () {
	}

    public bool IsImageInTempCache ( string fileName, out string fullPathAndFilename ) {
        fullPathAndFilename = string.Empty;
        bool exists = com.dradanor.utils.FileUtils.CheckFileExists( TEMP_CACHE_SUBFOLDER, fileName );
        if ( exists ) {
            fullPathAndFilename = com.dradanor.utils.FileUtils.GetFullPathToFile ( TEMP_CACHE_SUBFOLDER, fileName );
        }
        return exists;
    }

    public bool IsImageInPermanentCache ( string fileName, out string fullPathAndFilename ) {
        fullPathAndFilename = string.Empty;
        bool exists = com.dradanor.utils.FileUtils.CheckFileExists( PERMANENT_CACHE_SUBFOLDER, fileName );
        if ( exists ) {
            fullPathAndFilename = com.dradanor.utils.FileUtils.GetFullPathToFile ( PERMANENT_CACHE_SUBFOLDER, fileName );
        }
        return exists;
    }

    /// <summary>
    /// Returns true only when a file is found on disk, checking the temporary folder first and then
    /// the permanent one. A name that is listed but whose file is gone still yields false, because
    /// the empty path resets both flags. For example, if the temp file was removed from disk, a
    /// listed name returns false and the image is downloaded again.
    /// </summary>
    public bool IsImageCachedOrStored ( string fileName, out string fullPathAndFilename ) {

        bool isFilenameCached = IsImageCached ( fileName );
        bool isPersistent = false;
        fullPathAndFilename = string.Empty;

        // Check whether file exists before adding it to cache
        isPersistent = IsImageInTempCache( fileName, out fullPathAndFilename );
        if (!isPersistent) {
            isPersistent = IsImageInPermanentCache( fileName, out fullPathAndFilename );
        }

        // Ensure path is not null or empty as this means not a valid file, ie cancelled, etc
        if ( string.IsNullOrEmpty ( fullPathAndFilename ) ) {
            isFilenameCached = false;
            isPersistent = false;
        }

        return ( isFilenameCached || isPersistent );
    }

    #endregion


    /// <summary>
    /// Copies only when the source is present in the temporary folder, writing it under
    /// targetFilename in the permanent folder; the in-memory list is not changed.
    /// </summary>
    public bool CopyImageFromTempToPermanentCache ( string sourceFilename, string targetFilename ) {
        bool success = false;

        string fullpathAndFile = string.Empty;
        if ( IsImageInTempCache ( sourceFilename, out fullpathAndFile ) ) {
            success = com.dradanor.utils.FileUtils.CopyFile ( TEMP_CACHE_SUBFOLDER, sourceFilename, PERMANENT_CACHE_SUBFOLDER, targetFilename, false ) ;
        }

        return success;
    }


    /// <summary>
    /// Has the same precondition as the copy, but relocates the file through FileUtils.RenameFile;
    /// the in-memory list is left as it is.
    /// </summary>
    public bool MoveImageFromTempToPermanentCache ( string sourceFilename, string targetFilename ) {
        bool success = false;

        string fullpathAndFile = string.Empty;
        if ( IsImageInTempCache ( sourceFilename, out fullpathAndFile ) ) {
            success = com.dradanor.utils.FileUtils.RenameFile ( TEMP_CACHE_SUBFOLDER, sourceFilename, PERMANENT_CACHE_SUBFOLDER, targetFilename ) ;
        }

        return success;
    }


    public void AddImageToCache ( string imageFilename ) {
        if ( !this.listOfCachedImages.Contains ( imageFilename ) ) {
            this.listOfCachedImages.Add ( imageFilename );
        }
    }

    public bool IsImageCached ( string imageFilename ) {
       return this.listOfCachedImages.Contains ( imageFilename );
    }

    /// <summary>
    /// Empties the temporary folder and clears the whole name list, including names that were
    /// registered for files found in the permanent folder.
    /// </summary>
    public void DeleteTempCache () {
        string cacheFolder = com.dradanor.utils.FileUtils.GetFullPathToFile ( TEMP_CACHE_SUBFOLDER, string.Empty );
        if ( debugEnable && Debug.isDebugBuild ) {
            Debug.Log ( this.gameObject.name + " : DeleteCache: " + cacheFolder );
        }
        com.dradanor.utils.FileUtils.DirectoryDeleteContents ( cacheFolder );
        this.listOfCachedImages.Clear ();
    }


    public void DownloadImageAndCache ( string url, System.Action callBackOnComplete = null ) {
        StartCoroutine ( PollDownloadImageAndCache ( url, callBackOnComplete ) );
    }


    void OnApplicationFocus(bool hasFocus) {  // called before OnApplicationPause () = true
		
    }

    void OnApplicationPause(bool appPaused) { // called after OnApplicationFocus () = true

    }

    /// <summary>
    /// Wipes the temporary folder on quit, so with the wipe in Awake, temporary images last for a
    /// single run.
    /// </summary>
    void OnApplicationQuit () {
        DeleteTempCache ();
    }




    /// <summary>
    /// Always invokes the callback, whether the image was already present, was saved, or the
    /// download or save failed. Callers get no success flag and can check IsImageCached afterwards.
    /// </summary>
    IEnumerator PollDownloadImageAndCache( string sourceURL, 
                                           System.Action callBackOnComplete = null ) {


        string imageType = string.Empty;
        // The type derived from the URL only chooses the encoder used when saving.
        string filename = com.dradanor.utils.FileUtils.GetFilenameFromURL ( sourceURL, out imageType );

        if ( debugEnable && Debug.isDebugBuild ) {
            Debug.Log ( this.gameObject.name + " : PollDownloadImageAndCache: fileName: " + filename );
        }

        string fullPathAndFilename = string.Empty;

        // Check cache status
        if ( !IsImageCachedOrStored ( filename, out fullPathAndFilename ) ) {

            WWW imageLoader = new WWW ( sourceURL );
            bool success = true;

            yield return imageLoader;

            // Check if no error in downloading from source
            if ( !string.IsNullOrEmpty ( imageLoader.error ) ) {
                success = false;
            }

            if ( debugEnable && Debug.isDebugBuild ) {
                Debug.Log ( this.gameObject.name + " : PollDownloadImageAndCache: success: " + success + " ," + "sourceURL: " + sourceURL );
            }

            // Attempt to save image to file.
            if ( success ) {


                Texture2D newTexture = new Texture2D (100, 100); // dummy parameters
                imageLoader.LoadImageIntoTexture(newTexture);

                byte[] bytes;
                // Re-encodes the decoded pixels rather than saving the raw download. A type
                // containing "png" in any case, such as "PNG", gives PNG; anything else gives JPG.
                if ( imageType.ToLower().Contains( "png"  ) ) {
                    bytes = newTexture.EncodeToPNG();
                } else {
                    bytes = newTexture.EncodeToJPG();
                }

                success = com.dradanor.utils.FileUtils.SaveFile ( TEMP_CACHE_SUBFOLDER, filename, bytes );
                if ( success ) {
                    AddImageToCache ( filename );
                }
                bytes = null;
                Destroy ( newTexture );
            }

            if ( imageLoader != null ) {
                imageLoader.Dispose ();
                imageLoader = null;
            }

        } else {
            // The file was found on disk, so only its name is registered; AddImageToCache ignores
            // a name that is already listed.
            AddImageToCache ( filename );
        }

        if ( callBackOnComplete != null ) {
            callBackOnComplete.Invoke ( );
        }

    }




} // EOF
