/*
 * Downloads an image by URL, re-encodes it and saves it into the temporary folder of
 * ImageCacheManager, then reports the outcome through a callback. The callback receives the
 * optional book entity, a success flag, the error text and the image name. downloadList holds the
 * names being fetched and acts as a per-name lock: a second request for the same name waits frame
 * by frame until the first finishes, then reports success from the cache manager's list.
 * Downloaded bytes sit in refBookToBytes only between the request and SaveImageToDevice, which
 * removes the entry. Unlike the cache manager, this singleton is not kept across scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


/// <summary>
/// Simple class to download Images into persistent data path  
/// </summary>
public class ImageDownloader : MonoBehaviour {

    //  SINGLETON ACCESS: UnityScene - AccessAsSingleton
    public static ImageDownloader Instance { get; private set; }

    /// <summary>
    /// Names with a download in progress; an entry is removed when its coroutine ends, or earlier
    /// by RemoveHandlerCallBack.
    /// </summary>
    public List<string> downloadList;

    public Dictionary<string,byte[]> refBookToBytes;

    private bool debugEnable;

    
    #region  Init calls


    void Awake() {

        // Singleton class instantiatio for global access through UnityEventSystem
        if (Instance == null) {

            Instance = this;

            this.refBookToBytes = new Dictionary<string, byte[]>( );
            this.downloadList = new List<string> ( );

        } else {

            Destroy(this.gameObject);
        }
    }

    void Start () {
	}

    #endregion


    public void Download ( DownloadedBookEntity downloadedBookEntity,
                           string sourceURL, 
                           string coverImageFileType, 
                           string coverImageName, 
                           System.Action<DownloadedBookEntity, bool, string, string> callbackOnComplete ) {

        StartCoroutine ( PollDownloadImage ( downloadedBookEntity, sourceURL, coverImageFileType, coverImageName, callbackOnComplete ) );

    }

    /// <summary>
    /// Same as the other overload, but passes a null entity, so the callback receives null as its
    /// first argument.
    /// </summary>
    public void Download ( string sourceURL, 
                           string coverImageFileType, 
                           string coverImageName, 
                           System.Action<DownloadedBookEntity, bool, string, string> callbackOnComplete ) {

        StartCoroutine ( PollDownloadImage ( null, sourceURL, coverImageFileType, coverImageName, callbackOnComplete ) );

    }


    /// <summary>
    /// Dropping a name early releases any coroutines waiting on it; they then read the cache list
    /// as it is at that moment. The downloading coroutine later only logs a warning when it finds
    /// the name gone.
    /// </summary>
    public void RemoveHandlerCallBack ( string imageName ) {

        if ( this.downloadList.Contains ( imageName ) ) {
            if ( Debug.isDebugBuild && debugEnable  ) {
                Debug.LogWarning  ( this.name + "RemoveHandlerCallBack:  downloadList: " + imageName );
            }
            this.downloadList.Remove ( imageName );
        }

    }



    IEnumerator PollDownloadImage( DownloadedBookEntity downloadedBookEntity,
                                   string sourceURL, 
                                   string imageFileType, 
                                   string imageName, 
                                   System.Action<DownloadedBookEntity, bool, string, string> callbackOnComplete ) {

        bool success = false;
        string errorMsg = string.Empty;
        byte[] bytes = null;


        if ( this.downloadList.Contains ( imageName ) ) {

            if ( Debug.isDebugBuild && debugEnable  ) {
                Debug.Log ( this.name + "PollDownloadImage:  downloadList is downloading: " + imageName );
            }
            // Polls once per frame; the wait ends when the name leaves the list, whether that
            // download succeeded or not.
            while ( this.downloadList.Contains ( imageName ) ) {
                yield return null;
            }
            // No error message is set on this path; success just means the name is in the cache
            // list now.
            success = ImageCacheManager.Instance.IsImageCached ( imageName );

        } else if ( com.dradanor.utils.ServerUtils.IsConnectedToInternet ( ) &&
                    !string.IsNullOrEmpty ( sourceURL ) &&
                    !string.IsNullOrEmpty ( imageName ) &&
                    !string.IsNullOrEmpty ( imageFileType ) ) {

            if ( Debug.isDebugBuild && debugEnable  ) {
                Debug.Log ( this.name + "PollDownloadImage:  downloadList adding: " + imageName );
            }

            // Claiming the name before the first yield makes any later request for the same name
            // take the waiting branch.
            this.downloadList.Add ( imageName );
            

            if ( Debug.isDebugBuild && debugEnable  ) {
                Debug.Log ( this.name + "PollDownloadImage: sourceURL: " + sourceURL );
            }

            yield return null;

            UnityWebRequest imageLoader = UnityWebRequest.Get(sourceURL);	  
            yield return imageLoader.Send();

            // HTTP status codes of 400 and above count as failures even when the transport reports
            // no error, for example a 404 response.
            if (imageLoader.isError || imageLoader.responseCode >= 400) {
                errorMsg = imageLoader.error;
                success = false;
                if ( Debug.isDebugBuild && debugEnable  ) {
                    Debug.LogError ( this.name + "PollDownloadImage: ERROR: " + imageLoader.error + " : " + sourceURL );
                }

            } else {
                success = true;
            }

            if ( Debug.isDebugBuild && debugEnable  ) {
                Debug.Log ( this.name + " : PollDownloadImage: success: " + success + " ," + "sourceURL: " + sourceURL );
            }

            // Attempt to save image to file.
            if ( success ) {

                    bytes = imageLoader.downloadHandler.data;
                    this.refBookToBytes [ imageName ] = bytes;   // Dictionary will replace identical key entry.
                    success = SaveImageToDevice ( imageName, imageFileType );

            }

            if ( imageLoader != null ) {
                imageLoader.Dispose ();
                imageLoader = null;
            }
            bytes = null;

        } else {
            // Reached when offline or when the URL, name or type is empty; the callback still
            // runs, with success false and an empty error message.
            if ( Debug.isDebugBuild  ) {
                Debug.LogError ( this.name + "PollDownloadImage: ERROR: " );
            }

        }

        if ( this.downloadList.Contains ( imageName ) ) {
            if ( Debug.isDebugBuild && debugEnable  ) {
                Debug.Log ( this.name + "PollDownloadImage:  downloadList: " + imageName );
            }
            this.downloadList.Remove ( imageName );
        } else {
            if ( Debug.isDebugBuild && debugEnable  ) {
                Debug.LogWarning ( this.name + "PollDownloadImage:  downloadList does NOT Contains: " + imageName );
            }
        }

        if ( callbackOnComplete != null ) {
            callbackOnComplete.Invoke ( downloadedBookEntity, success, errorMsg, imageName );
        }



    }

    /// <summary>
    /// Decodes the stored bytes, then re-encodes them as PNG when the type contains "png" in any
    /// case, otherwise as JPG. Success needs both a successful decode and a successful save.
    /// LoadImage replaces the 100x100 size, and the texture is destroyed on every path.
    /// </summary>
    private bool SaveImageToDevice ( string imageName, string imageFileType ) {
        bool success = false;

        Texture2D newTexture = new Texture2D (100, 100);

        if ( this.refBookToBytes != null ) {

            bool decoded = newTexture.LoadImage(this.refBookToBytes [ imageName ]);

            byte[] bytes = this.refBookToBytes [ imageName ];
            if ( newTexture != null ) {

                if ( imageFileType.ToLower().Contains( "png"  ) ) {
                    bytes = newTexture.EncodeToPNG();
                } else {
                    bytes = newTexture.EncodeToJPG();
                }


                success = decoded && com.dradanor.utils.FileUtils.SaveFile ( ImageCacheManager.TEMP_CACHE_SUBFOLDER, imageName, bytes );
                if ( success ) {
                    ImageCacheManager.Instance.AddImageToCache ( imageName );
                }
                this.refBookToBytes.Remove ( imageName );
            }
            bytes = null;
        }
        Destroy ( newTexture );

        return success;

    }

} // EOF
