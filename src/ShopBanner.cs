/*
 * Runs a horizontally sliding image carousel for featured shop items. It waits up to a minute for
 * a featured-data singleton to become ready, creates one slide holder per featured entry, and then
 * loads each preview image in turn, either from a local TempCache file or by downloading it and
 * caching a copy. Once the images are loaded, it sizes the banner height from the first image and
 * the device's screen ratio, places the holders, and starts a coroutine that advances one slide
 * every three seconds. A horizontal drag stops that coroutine, tweens one slide in the swipe
 * direction, and then restarts it. With four or more slides a four-slot layout (left, centre,
 * right, off to the right) is used; otherwise slides swap between centre and one banner width to
 * the side. Shared boolean flags keep coroutines and swipes from overlapping, and losing focus,
 * pausing or disabling stops all coroutines and clears those flags so that a later resume or
 * re-enable can restart the unfinished stage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using com.dradanor.utils;
using UnityEngine.EventSystems;
using SimpleJSON;
using System.IO;

/// <summary>
/// The banner height is set through this LayoutElement's minHeight, so the component must be
/// present; SetupReferences fetches it when the field is unassigned.
/// </summary>
[RequireComponent(typeof(LayoutElement))]
public class ShopBanner : MonoBehaviour
{

    #region Variables

    // Number of pixels we want to the image to start and end past screen bounds
    private const int BANNER_EDGE_OFFSET = 30;

    // Number of pixels we want the screens to be away from each other on long side of device
    private const int BANNER_SPACING_OFFSET_LONG = 5;

    // Number of pixels we want the screens to be away from each other on short side of device
    private const int BANNER_SPACING_OFFSET_SHORT = 5;

    /// <summary>
    /// Seconds that Start keeps polling the featured-data singleton before it stops waiting and
    /// marks itself initialised.
    /// </summary>
    private const float MAX_WAIT_TIME = 60.0f;
    /// <summary>
    /// Clamp range for the banner height, chosen per screen ratio and orientation by
    /// GetBannerHeights; the LONG pair is the default and is kept for portrait screens that are not
    /// square or 4:3.
    /// </summary>
    private const float MIN_SLIDE_HEIGHT_LONG = 600.0f;
    private const float MAX_SLIDE_HEIGHT_LONG = 800.0f;

    private const float MIN_SLIDE_HEIGHT_SHORT = 300.0f;
    private const float MAX_SLIDE_HEIGHT_SHORT = 500.0f;

    /// <summary>
    /// Portrait range for square and 4:3 screens.
    /// </summary>
    private const float MIN_SLIDE_HEIGHT_LONG_IPAD = 400.0f;
    private const float MAX_SLIDE_HEIGHT_LONG_IPAD = 600.0f;

    private const float MIN_SLIDE_HEIGHT_SHORT_IPAD = 300.0f;
    private const float MAX_SLIDE_HEIGHT_SHORT_IPAD = 500.0f;

    // used to stop losing textures if we resize too often
    private const float TIME_BETWEEN_REFRESHES = 0.5f;
    /// <summary>
    /// Time.time after which OnRectTransformDimensionsChange may run SetupBanner again; size
    /// changes that arrive earlier are dropped, not queued.
    /// </summary>
    private float timeBeforeNextRefresh = 0.0f;

    //Length of time for slide tweens
    private const float TWEEN_TIME = 0.4f;

    // used to see if dragging has been done
    private Vector2 StartDragPosition;

    public LayoutElement layoutElement;

    /// <summary>
    /// Parent of every slide holder created in CreateBanners; all slide positions are anchored
    /// positions inside it.
    /// </summary>
    public RectTransform slideRT;
    public RectTransform dotParentRT;

    /// <summary>
    /// Instantiated once per featured entry; it must carry a BannerImage and a RectTransform, since
    /// both are fetched right after instantiation.
    /// </summary>
    public GameObject slidePrefab;
    public GameObject dotPrefab;

    /// <summary>
    /// Set true at the end of Start whether or not banners were created; RestartLoading uses it to
    /// choose between rerunning the image loading and rerunning Start.
    /// </summary>
    [SerializeField]
    private bool initialised = false;

    private RectTransform rt;

    private SimpleJSON.JSONNode rootNode;

    /// <summary>
    /// Set after every featured entry has been tried; SetupBanner only sizes from the first image
    /// once this is true.
    /// </summary>
    private bool _isLoaded = false;

    /// <summary>
    /// Together with Debug.isDebugBuild, this gates every log call in the class.
    /// </summary>
    private bool debugEnable = false;

    /// <summary>
    /// Guard and loop condition for ProgressSlideShow: a second start returns at once while this is
    /// true, and clearing it ends the loop after the current three-second wait.
    /// </summary>
    [SerializeField]
    private bool progressingSlideShow = false;

    /// <summary>
    /// One BannerImage per featured entry, in the same order and count as imgRTList; CreateBanners
    /// fills both together and Start clears both together.
    /// </summary>
    [SerializeField]
    private List<BannerImage> imagesList = new List<BannerImage>();

    /// <summary>
    /// Preview URL of each featured entry in index order, including empty ones, rebuilt on every
    /// _LoadFeaturedImages run.
    /// </summary>
    [SerializeField]
    private List<string> featuredImageNameList;
    private List<Image> dotList = new List<Image>();
    /// <summary>
    /// RectTransform of each slide holder; slide indexes such as currentSlide index this list and
    /// imagesList alike.
    /// </summary>
    private List<RectTransform> imgRTList = new List<RectTransform>();

    /// <summary>
    /// Keeps a second _LoadFeaturedImages run from starting while one is in progress.
    /// </summary>
    private bool loadingFeaturedImages = false;
    
    // Indexes of the slides around the current one
    [SerializeField]
    private int previousPreviousSlideIndex = 0;
    [SerializeField]
    private int previousSlideIndex = 0;
    /// <summary>
    /// Index of the slide at centre; -1 until _LoadFeaturedImages sets it.
    /// </summary>
    [SerializeField]
    private int currentSlide = -1;
    /// <summary>
    /// In four-slot mode, the slide brought in from the far-right staging position, or from the
    /// far-left one when swiping back.
    /// </summary>
    [SerializeField]
    private int nextNextSlideIndex = 0;
    
    /// <summary>
    /// Results handed from the download or cache branch of _LoadFeaturedImage to its assignment
    /// step; imageLoading also stops a second call from running at the same time.
    /// </summary>
    private Sprite spriteToLoad;
    private bool imageLoading = false;
    private bool imageLoaded = false;

    /// <summary>
    /// Holds the last focus or pause state so that finishing the image load does not start the
    /// slideshow while the app is in the background.
    /// </summary>
    private bool appSuspended = false;

    // Largest width and height of the loaded slide images
    [SerializeField]
    private int maxImageWidth = 0;
    /// <summary>
    /// maxImageWidth and maxImageHeight only grow across calls to CalculateSlidePositions and are
    /// never reset.
    /// </summary>
    [SerializeField]
    private int maxImageHeight = 0;

    // Used for calculations
    [SerializeField]
    private float heightRatio = 0;

    /// <summary>
    /// Slot x positions relative to centre, filled by CalculateSlidePositions: one scaled slide
    /// width plus spacing to the right, its negative, and twice it, which is the staging position
    /// in four-slot mode.
    /// </summary>
    [SerializeField]
    private float rightOfCentrePos = 0;
    [SerializeField]
    private float leftOfCentrePos = 0;
    [SerializeField]
    private float twiceRightOfCentrePos = 0;
    /// <summary>
    /// Gap between slides before scaling; GetBannerHeights replaces it on each SetupBanner call.
    /// </summary>
    [SerializeField]
    private float bannerSpacingOffset = BANNER_SPACING_OFFSET_LONG;

    /// <summary>
    /// Clamp range for layoutElement.minHeight, overwritten by GetBannerHeights on each SetupBanner
    /// call.
    /// </summary>
    private float slideMinHeight = MIN_SLIDE_HEIGHT_LONG;
    private float slideMaxHeight = MAX_SLIDE_HEIGHT_LONG;

    /// <summary>
    /// swipeDone lets one drag trigger at most one slide, slideInProgress blocks a new swipe until
    /// the centre tween completes, and minSwipeDistance is the horizontal drag in screen pixels
    /// before a swipe counts.
    /// </summary>
    private bool swipeDone = false;
	private bool slideInProgress = false;
	private float minSwipeDistance = 10f;

    #endregion

    /// <summary>
    /// Raised at the end of each completed _LoadFeaturedImages run, after the slides are sized and
    /// placed.
    /// </summary>
    public event System.Action OnBannerLoaded;

    #region Public functions
    
    /// <summary>
    /// Refreshes the height range and then, once loaded, scales the first sprite to the banner's
    /// current width and clamps the result. Example: a width of 1080 and a 1200x800 sprite give a
    /// ratio of 0.9 and a height of 720, which lies inside the 600–800 range, so minHeight becomes
    /// 720. Before loading, minHeight is 0 so the empty banner takes no height. Slot positions are
    /// recomputed afterwards because they depend on minHeight.
    /// </summary>
    public void SetupBanner()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": SetupBanner");
        }

        GetBannerHeights(out slideMinHeight, out slideMaxHeight, out bannerSpacingOffset);

        if (_isLoaded)
        {
            if (imagesList[0] != null && imagesList[0].BannerSprite != null)
            {
                float banner_width = rt.rect.width; // best fit to top of canvas
                float displayRatio = banner_width / imagesList[0].BannerSprite.rect.width; // width of texture divided by width of display
                float banner_height = imagesList[0].BannerSprite.rect.height * displayRatio;

                layoutElement.minHeight = Mathf.Clamp(banner_height, slideMinHeight, slideMaxHeight);
            }
        }
        else
        {
            layoutElement.minHeight = 0;
        }

        CalculateSlidePositions();
    }

    /// <summary>
    /// Chooses the height range and spacing from the device ratio and orientation, where landscape
    /// means Screen.width is greater than Screen.height. Square and 4:3 screens use 300–500 in
    /// landscape and 400–600 in portrait; every other ratio uses 300–500 in landscape and keeps the
    /// 600–800 default in portrait. Because it is static and also returns the ratio, it can be
    /// called without an instance.
    /// </summary>
    public static DeviceUtils.ScreenRatioTypes GetBannerHeights(out float slideMinHeight, out float slideMaxHeight, out float bannerSpacingOffset)
    {
        DeviceUtils.ScreenRatioTypes screenRatio = DeviceUtils.GetDeviceScreenRatio();

        slideMinHeight = MIN_SLIDE_HEIGHT_LONG;
        slideMaxHeight = MAX_SLIDE_HEIGHT_LONG;
        bannerSpacingOffset = BANNER_SPACING_OFFSET_LONG;

        switch (screenRatio)
        {
            case DeviceUtils.ScreenRatioTypes.Square:
            case DeviceUtils.ScreenRatioTypes.FourThree:
                //Device is an iPad/Android tablet and must have different size banners
                if (Screen.width > Screen.height)
                {
                    slideMinHeight = MIN_SLIDE_HEIGHT_SHORT;
                    slideMaxHeight = MAX_SLIDE_HEIGHT_SHORT;
                    bannerSpacingOffset = BANNER_SPACING_OFFSET_SHORT;
                }
                else
                {
                    slideMinHeight = MIN_SLIDE_HEIGHT_LONG_IPAD;
                    slideMaxHeight = MAX_SLIDE_HEIGHT_LONG_IPAD;
                    bannerSpacingOffset = BANNER_SPACING_OFFSET_SHORT;
                }
                break;
            default:
                if (Screen.width > Screen.height)
                {
                    slideMinHeight = MIN_SLIDE_HEIGHT_SHORT;
                    slideMaxHeight = MAX_SLIDE_HEIGHT_SHORT;
                    bannerSpacingOffset = BANNER_SPACING_OFFSET_SHORT;
                }
                break;
        }
        return screenRatio;
    }

    /// <summary>
    /// Stops coroutines and clears flags, then lets each BannerImage release its own resources; the
    /// holders themselves stay in the lists.
    /// </summary>
    public void CleanUp()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": CleanUp");
        }
        SuspendModeCleanUp();

        for (int loop = 0; loop < imagesList.Count; loop++)
        {
            BannerImage bannerImage = imagesList[loop];
            bannerImage.CleanUp();
        }
    }

    /// <summary>
    /// Unity calls this when this RectTransform's dimensions change; it reruns SetupBanner at most
    /// once per TIME_BETWEEN_REFRESHES seconds, and a change inside that window is ignored rather
    /// than deferred.
    /// </summary>
    void OnRectTransformDimensionsChange()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": OnRectTransformDimensionsChange A");
        }

		if(timeBeforeNextRefresh < Time.time)
		{
            if (Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(gameObject.name + ": OnRectTransformDimensionsChange B");
            }

            timeBeforeNextRefresh = Time.time + TIME_BETWEEN_REFRESHES;

            SetupBanner();
		}
	}

	/// <summary>
	/// Fills layoutElement and rt from this GameObject when they are unassigned; RestartLoading
	/// reads a non-null rt as a sign that Start has already run.
	/// </summary>
	private void SetupReferences()
	{
		if (layoutElement == null)
		{
			layoutElement = GetComponent<LayoutElement>();
		}

		if (rt == null)
		{
			rt = GetComponent<RectTransform>();
		}
	}
    
    /// <summary>
    /// Losing focus is handled like a pause: going to the background stops all work, and coming
    /// back restarts whatever had not finished.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        appSuspended = !hasFocus;
        if (appSuspended)
        {
            SuspendModeCleanUp();
        }
        else
        {
            ResumeAfterSuspend();
        }
    }

    private void OnApplicationPause(bool appPaused)
    {
        appSuspended = appPaused;
        if (appSuspended)
        {
            SuspendModeCleanUp();
        }
        else
        {
            ResumeAfterSuspend();
        }
    }

    /// <summary>
    /// On first activation Unity calls OnEnable before Start, while rt is still null and
    /// initialised is false, so RestartLoading does nothing and Unity's own Start call does the
    /// loading. On later re-enables, after OnDisable has stopped every coroutine, it restarts
    /// whichever stage was cut off.
    /// </summary>
    private void OnEnable()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": OnEnable");
        }

        RestartLoading();
    }

    /// <summary>Starts the image loading again, or Start when it was stopped while it waited for the featured data.</summary>
    private void RestartLoading()
    {
        if (initialised)
        {
            StartCoroutine(_LoadFeaturedImages());
        }
        else if (rt != null)
        {
            StartCoroutine(Start());
        }
    }

    /// <summary>
    /// Disabling stops all coroutines on this component, including Start and the image loading, so
    /// OnEnable has to restart them.
    /// </summary>
    private void OnDisable()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": OnDisable");
        }
        SuspendModeCleanUp();
    }

    /// <summary>
    /// Clears every busy flag before stopping the coroutines, because a stopped coroutine never
    /// reaches the lines that reset its flag, and the guards would then refuse to start it again.
    /// </summary>
    private void SuspendModeCleanUp()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": SuspendModeCleanUp");
        }
        progressingSlideShow = false;
        imageLoading = false;
        slideInProgress = false;
        loadingFeaturedImages = false;
        StopAllCoroutines();
    }

    /// <summary>
    /// If loading never finished, it is restarted; if the banner is loaded with at least two
    /// slides, the flags are cleared and the slideshow restarts. Stopping it by name first keeps a
    /// second copy from running, which works because every start of ProgressSlideShow also uses its
    /// name.
    /// </summary>
    private void ResumeAfterSuspend()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": ResumeAfterSuspend");
        }
        if (!_isLoaded)
        {
            // Start or the image loading was stopped before the images were in
            RestartLoading();
        }
        else if (imgRTList != null && imgRTList.Count > 1)
        {
            progressingSlideShow = false;
            slideInProgress = false;
            loadingFeaturedImages = false;
            StopCoroutine("ProgressSlideShow");
            StartCoroutine("ProgressSlideShow");
        }
    }

    /// <summary>
    /// Resets the guards when the component is created so that Start runs the full setup.
    /// </summary>
    void Awake()
	{
        initialised = false;
        loadingFeaturedImages = false;
    }

    /// <summary>
    /// Runs as a coroutine: it resets the lists and then polls at the end of each frame until the
    /// featured-data singleton reports initialised, ready and at least one entry, or until 60
    /// seconds pass. layoutElement.ignoreLayout stays true during the wait so the empty banner
    /// takes no part in the layout.
    /// </summary>
    IEnumerator Start()
	{
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(name + ": Start: ");
        }

        featuredImageNameList = new List<string>();
        dotList.Clear();
		imagesList.Clear();
		imgRTList.Clear();

        SetupReferences();

		layoutElement.ignoreLayout = true;

		// wait for a while if AmazonRDSManager has not retrieved data yet
		float maxTryTime = Time.time + MAX_WAIT_TIME;
		while (maxTryTime > Time.time && (!AmazonRDSManager.Instance.IsInitialised ||
			(AmazonRDSManager.Instance.IsInitialised && !AmazonRDSManager.Instance.IsReady) ||
			(AmazonRDSManager.Instance.FeaturedCount <= 0)))
		{
			yield return new WaitForEndOfFrame();
		}

        // Holders are built only when data exists and their count differs from the entry count;
        // after a timeout with no data nothing is built, yet initialised still becomes true below.
        if (AmazonRDSManager.Instance.FeaturedCount > 0 && imgRTList.Count != AmazonRDSManager.Instance.FeaturedCount)
		{
            //Create the image holders
			CreateBanners();
            // Holders are placed before any image arrives, and placed again after loading once the
            // slot offsets are computed from the image sizes.
            SetSlideHoldersInitialPosition();

            //Load in the images
            StartCoroutine(_LoadFeaturedImages());
        }
		initialised = true;
	}

	/// <summary>
	/// Loads every featured preview one after another: each yield waits for the nested coroutine to
	/// finish, and _LoadFeaturedImage does nothing while another call holds imageLoading. Entries
	/// with an empty URL are skipped and keep an empty slide. Afterwards it marks the banner
	/// loaded, chooses the centre slide, enables the slides, sizes and places them, starts the
	/// slideshow for two or more slides unless suspended, and raises OnBannerLoaded.
	/// </summary>
	IEnumerator _LoadFeaturedImages()
	{
        // Does nothing if the data is not ready or another run holds loadingFeaturedImages;
        // nothing here retries later.
        if (AmazonRDSManager.Instance.IsInitialised && AmazonRDSManager.Instance.IsReady && loadingFeaturedImages == false)
        {
            loadingFeaturedImages = true;

            int maxFeaturedData = AmazonRDSManager.Instance.FeaturedCount;

            featuredImageNameList.Clear();

            for (int loop = 0; loop < maxFeaturedData; loop++)
			{
				Featured featuredData = AmazonRDSManager.Instance.GetRetrievedFeaturedData(loop);
                string featuredURL = featuredData.preview;

				if (Debug.isDebugBuild && debugEnable)
				{
					Debug.Log(name + ": _LoadFeaturedImages: " + featuredURL);
				}

                featuredImageNameList.Add(featuredURL);
                if (featuredData != null && string.IsNullOrEmpty(featuredURL) == false)
				{
					yield return _LoadFeaturedImage(featuredData, loop);
                }
                
            }
            _isLoaded = true;
            // Four-slot mode places index 1 at centre with index 0 on its left, matching
            // SetSlideHoldersInitialPosition; with three or fewer slides index 0 is centre.
            currentSlide = imgRTList.Count > 3 ? 1 : 0;
            
            if (Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(name + ": _LoadFeaturedImages: imgRTList.Count: " + imgRTList.Count);
            }

            if (Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(name + ": _LoadFeaturedImages: currentSlide: " + currentSlide);
            }
            // Making the centre slide the last sibling draws it over its neighbours, because later
            // siblings render on top in a UI canvas.
            imgRTList[currentSlide].SetAsLastSibling();

            for (int loop = 0; loop < imagesList.Count; loop++)
            {
                imagesList[loop].enabled = true;
            }
            
            //Calculate the banner height after we have loaded the featured images
            SetupBanner();
            
            //Set the slides to the initial position
            SetSlideHoldersInitialPosition();

            //If we have more than one slide and we are not app suspended then run the slideshow coroutine
            if (imgRTList != null && imgRTList.Count > 1 && !appSuspended)
            {
                // Started by name so that StopCoroutine("ProgressSlideShow") in the drag and
                // resume handlers can stop it.
                StartCoroutine("ProgressSlideShow");
            }

            //Notify listeners that the banner can now be displayed
            if (OnBannerLoaded != null)
            {
                OnBannerLoaded();
            }

            loadingFeaturedImages = false;
        }
    }

    /// <summary>
    /// Creates one slide holder per featured entry under slideRT, stretched BANNER_EDGE_OFFSET
    /// pixels past each side of its parent, and adds each one to imagesList and imgRTList at the
    /// same index. Each BannerImage starts disabled and is enabled after loading. ignoreLayout is
    /// cleared so the banner now takes part in its parent's layout.
    /// </summary>
    private void CreateBanners()
	{
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": CreateBanners");
        }

        int numImagesToLoad = AmazonRDSManager.Instance.FeaturedCount;
        // create RT holder
        layoutElement.ignoreLayout = false;
        for (int loop = 0; loop < numImagesToLoad; loop++)
		{
            BannerImage bannerImage = Instantiate(slidePrefab).GetComponent<BannerImage>();
            RectTransform slideRectTransform = bannerImage.GetComponent<RectTransform>();
            slideRectTransform.SetParent(slideRT);
            // SetParent keeps world position and scale by default, so both are reset to put the
            // holder at the parent's origin.
            slideRectTransform.anchoredPosition3D = Vector3.zero;
            slideRectTransform.localScale = Vector3.one;
            slideRectTransform.offsetMin = new Vector2(-BANNER_EDGE_OFFSET, 0);
            slideRectTransform.offsetMax = new Vector2(BANNER_EDGE_OFFSET, 0);
            imagesList.Add(bannerImage);
            imgRTList.Add(slideRectTransform);
            bannerImage.enabled = false;
        }
	}

	/// <summary>
	/// Puts one preview into imagesList[imageIndex]. It reads from TempCache when a file with the
	/// URL's name exists; otherwise it downloads the image, re-encodes it and saves it to
	/// TempCache. Both branches leave their result in spriteToLoad and imageLoaded, which the final
	/// step reads. If imageLoading is already set, the call does nothing and that entry's image is
	/// not loaded.
	/// </summary>
	IEnumerator _LoadFeaturedImage(Featured featuredData, int imageIndex)
	{
        string featuredURL = featuredData.preview;

        if (imageLoading == false)
        {
            imageLoading = true;
            imageLoaded = false;

            string imageType = string.Empty;
            string fileName = FileUtils.GetFilenameFromURL(featuredURL, out imageType);

            if (Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(gameObject.name + " : _LoadFeaturedImage: fileName: " + fileName);
            }

            if (FileUtils.CheckFileExists("TempCache", fileName) == false)
            {
                //Create the WWW loader to get the image at the URL
                WWW imageLoader = new WWW(featuredURL);
                bool success = true;

                // Yielding the WWW waits until the request finishes or fails.
                yield return imageLoader;

                if (!string.IsNullOrEmpty(imageLoader.error))
                {
                    success = false;
                }

                if (Debug.isDebugBuild && debugEnable)
                {
                    Debug.Log(gameObject.name + " : _LoadFeaturedImage: success: " + success + " ,featuredURL: " + featuredURL);
                }

                if (success)
                {
                    // LoadImageIntoTexture replaces this texture's size and contents with the
                    // downloaded image, so the initial 100x100 does not limit it.
                    Texture2D texture = new Texture2D(100, 100);
                    imageLoader.LoadImageIntoTexture(texture);

                    // cache a copy of the image
                    byte[] bytesToSave;
                    // The saved format follows the type reported by GetFilenameFromURL: PNG when
                    // it contains "png" in any case, JPG otherwise.
                    if(imageType.ToLower().Contains("png"))
                    {
                        bytesToSave = texture.EncodeToPNG();
                    }
                    else
                    {
                        bytesToSave = texture.EncodeToJPG();
                    }

                    success = FileUtils.SaveFile("TempCache", fileName, bytesToSave);
                    ImageCacheManager.Instance.AddImageToCache(fileName);

                    //Create the sprite for the canvas
                    spriteToLoad = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    imageLoaded = true;
                }
                imageLoader.Dispose();
            }
            else
            {
                //Load the cached image from within the temp cache folder
                string completeFilePath = FileUtils.GetFullPathToFile("TempCache", fileName);
                // If the cache read fails, imageLoaded stays false and the slide keeps no sprite;
                // this call does not fall back to downloading.
                if (ImageUtils.LoadImageAsSpriteFromFile(string.Empty, completeFilePath, ref spriteToLoad))
                {
                    ImageCacheManager.Instance.AddImageToCache(fileName);

                    if (Debug.isDebugBuild && debugEnable)
                    {
                        Debug.Log(gameObject.name + " : _LoadFeaturedImage: Cached image loaded");
                    }
                    imageLoaded = true;
                }
            }

            // The count check skips the assignment when fewer holders exist than entries, for
            // example when CreateBanners was skipped or the entry count changed.
            if (imageLoaded && imagesList.Count > imageIndex)
            {
                imagesList[imageIndex].BannerSprite = spriteToLoad;
                imagesList[imageIndex].SetData(featuredData, spriteToLoad.texture.width, spriteToLoad.texture.height);

                //for the first image we load calculate the height(most of the time this is the biggest) of the banner
                if (imageIndex == 0)
				{
					// Sizes the banner as soon as the first image arrives, using the same width
					// fit and clamp as SetupBanner but from the texture size.
					float banner_width = rt.rect.width; // best fit to top of canvas
					float displayRatio = banner_width / imagesList[0].BannerSprite.texture.width; // width of texture divided by width of display
					float banner_height = imagesList[0].BannerSprite.texture.height * displayRatio;

					layoutElement.minHeight = Mathf.Clamp(banner_height, slideMinHeight, slideMaxHeight);
				}
            }

            // Cleared on every path through the guarded block so the next entry's call can run.
            imageLoading = false;
        }
    }

    /// <summary>
    /// Every three seconds this advances currentSlide by one, wrapping at the end, and tweens the
    /// slides left by one slot over 0.4 s. Example with five slides and currentSlide 1: slide 0
    /// moves to -2×slot, slide 1 moves to the left slot, slide 2 tweens to centre, and slide 3
    /// jumps to +2×slot and tweens into the right slot. With two or three slides, the outgoing
    /// slide leaves left by one banner width plus the edge offset while the new one enters from the
    /// right. These tweens do not set slideInProgress.
    /// </summary>
    IEnumerator ProgressSlideShow()
    {
        if (!progressingSlideShow)
        {
            progressingSlideShow = true;

            previousPreviousSlideIndex = 0;
            previousSlideIndex = 0;
            nextNextSlideIndex = 0;

            if (imgRTList.Count > 1)
            {
                //Run through the slides every x seconds
                do
                {
                    // Recomputed on each cycle so that a resize between steps affects the next
                    // move.
                    CalculateSlidePositions();

                    
                    yield return new WaitForSeconds(3f);
                    // Checked again after the wait because a drag or suspend may have cleared the
                    // flag in the meantime, which then also ends the loop.
                    if (progressingSlideShow)
					{
                        previousPreviousSlideIndex = GetPreviousSlide(currentSlide);
                        previousSlideIndex = currentSlide;
                        ClampCurrentSlide(++currentSlide);

                        // When the new slide's GameObject is inactive, the move is skipped but the
                        // advanced index is kept.
                        if (imgRTList.Count > currentSlide && imgRTList[currentSlide].gameObject.activeSelf)
						{
                            //Triple banner swipe
                            if (imagesList.Count > 3)
                            {
                                nextNextSlideIndex = GetNextSlide(currentSlide);

                                if (Debug.isDebugBuild && debugEnable)
                                {
                                    Debug.Log(name + " : ProgressSlideShow: previousPreviousSlideIndex: " + previousPreviousSlideIndex);
                                }
                                if (Debug.isDebugBuild && debugEnable)
                                {
                                        Debug.Log(name + " : ProgressSlideShow: previousSlideIndex: " + previousSlideIndex);
                                }
                                if (Debug.isDebugBuild && debugEnable)
                                {
                                    Debug.Log(name + " : ProgressSlideShow: currentSlide: " + currentSlide);
                                }
                                if (Debug.isDebugBuild && debugEnable)
                                {
                                    Debug.Log(name + " : ProgressSlideShow: nextNextSlideIndex: " + nextNextSlideIndex);
                                }
                                
                                imgRTList[nextNextSlideIndex].anchoredPosition = new Vector2(twiceRightOfCentrePos, 0);
                                imgRTList[currentSlide].SetAsLastSibling();
                                
                                //Tween the slides along
                                Go.to(imgRTList[previousPreviousSlideIndex], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(-twiceRightOfCentrePos, 0), false).setEaseType(GoEaseType.QuadInOut));
                                Go.to(imgRTList[previousSlideIndex], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(leftOfCentrePos, 0), false).setEaseType(GoEaseType.QuadInOut));
                                Go.to(imgRTList[currentSlide], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(0, 0), false).setEaseType(GoEaseType.QuadInOut));
                                Go.to(imgRTList[nextNextSlideIndex], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(rightOfCentrePos, 0), false).setEaseType(GoEaseType.QuadInOut));
                            }
                            //Double banner swipe
                            else
                            {
                                if (Debug.isDebugBuild && debugEnable)
                                {
                                    Debug.Log(name + " : ProgressSlideShow: B ");
                                }
                                
                                imgRTList[currentSlide].anchoredPosition = new Vector2(rt.rect.width + BANNER_EDGE_OFFSET, 0);
                                imgRTList[currentSlide].SetAsLastSibling();

                                Go.to(imgRTList[previousSlideIndex], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(-rt.rect.width - BANNER_EDGE_OFFSET, 0), false).setEaseType(GoEaseType.QuadInOut));
                                Go.to(imgRTList[currentSlide], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(0, 0), false).setEaseType(GoEaseType.QuadInOut));
                            }
                        }
                    }
                }
                while (progressingSlideShow);
            }
            progressingSlideShow = false;
        }
    }

    /// <summary>
    /// Places the holders without tweening. In four-slot mode index 0 goes left, 1 to centre, 2
    /// right, 3 at twice the right offset, and any further holders at four times it. Otherwise
    /// index 0 is centre, and every other holder waits one banner width plus the edge offset to the
    /// right, the position the two-slide swipe brings slides in from.
    /// </summary>
    private void SetSlideHoldersInitialPosition()
	{
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": SetSlideHoldersInitialPosition");
        }
        
        for (int loop = 0; imagesList.Count > loop; loop++)
        {
            //Position the four holders in their correct positions
            if (imagesList.Count > 3)
            {
                if (loop == 0)
				{
                    if(imgRTList != null && imgRTList.Count > 0)
                        imgRTList[loop].anchoredPosition = new Vector2(leftOfCentrePos, 0);
                }
				else if (loop == 1)
				{
					if (imgRTList != null && imgRTList.Count > 0)
						imgRTList[loop].anchoredPosition = Vector3.zero;
				}
				else if (loop == 2)
				{
                    if (imgRTList != null && imgRTList.Count > 0)
                        imgRTList[loop].anchoredPosition = new Vector2(rightOfCentrePos, 0);
                }
                else if (loop == 3)
				{
                    if (imgRTList != null && imgRTList.Count > 0)
                        imgRTList[loop].anchoredPosition = new Vector2(twiceRightOfCentrePos, 0);
                }
                else
                {
                    if (imgRTList != null && imgRTList.Count > loop)
                        imgRTList[loop].anchoredPosition = new Vector2(twiceRightOfCentrePos * 2, 0);
                }
            }
            else
            {
                if (loop == 0)
                {
                    if (imgRTList != null && imgRTList.Count > 0)
                        imgRTList[loop].anchoredPosition = Vector3.zero;
                }
                else
                {
                    if (imgRTList != null && imgRTList.Count > loop)
                        imgRTList[loop].anchoredPosition = new Vector2(rt.rect.width + BANNER_EDGE_OFFSET, 0);
                }
            }
        }
    }

    /// <summary>
    /// Enables every slide, records the largest image width and height seen, and derives the slot
    /// spacing by scaling those to the banner's minHeight.
    /// </summary>
    private void CalculateSlidePositions()
	{
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": CalculateSlidePositions");
        }
        
        //Get the maximum width and height of the slides
        for (int loop = 0; imagesList.Count > loop; loop++)
        {
            imagesList[loop].gameObject.SetActive(true);
            imagesList[loop].enabled = true;

            if (maxImageWidth < imagesList[loop].imageWidth)
            {
                maxImageWidth = imagesList[loop].imageWidth;
            }

            if (maxImageHeight < imagesList[loop].imageHeight)
            {
                maxImageHeight = imagesList[loop].imageHeight;
            }
		}

		// Example: a minHeight of 600 and a largest image of 1200x800 give heightRatio 0.75;
		// rightOfCentrePos = round(1200×0.75) + 5×0.75 = 900 + 3.75 = 903.75, leftOfCentrePos is
		// -903.75 and twiceRightOfCentrePos is 1807.5. Only the width term is rounded, so the
		// result can be fractional.
		if (layoutElement != null)
		{
            //Get the height ratio to be used defining slot positions
            heightRatio = layoutElement.minHeight / maxImageHeight;

            //Calculate the slide positions for the tween
            rightOfCentrePos = Mathf.RoundToInt(maxImageWidth * heightRatio) + (bannerSpacingOffset * heightRatio);
			leftOfCentrePos = -rightOfCentrePos;
			twiceRightOfCentrePos = rightOfCentrePos * 2;
		}
    }

    #endregion

    /// <summary>
    /// True once _LoadFeaturedImages has finished a run; nothing here sets it back to false.
    /// </summary>
    public bool IsLoaded
    {
        get
        {
            return _isLoaded;
        }
    }

	#region Event Catching

	/// <summary>
	/// Stops the automatic slideshow for the length of the drag and records where the drag began.
	/// </summary>
	public void OnBannerBeginDrag(PointerEventData eventData)
	{
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(name + " : OnBannerBeginDrag: ");
        }
        StopCoroutine("ProgressSlideShow");
        StartDragPosition = eventData.position;
        progressingSlideShow = false;
        swipeDone = false;
    }

    /// <summary>
    /// Measures from the drag's start, not from the last frame, so a slow drag fires once its total
    /// movement exceeds 10 pixels. Example: a start x of 500 and a current x of 480 give deltaX 20,
    /// so the finger moved left and the next slide comes in from the right. swipeDone then makes
    /// the rest of this drag ignored.
    /// </summary>
    public void OnBannerDrag(PointerEventData eventData)
	{
        if (swipeDone)
        {
            return;
        }

        float deltaX = StartDragPosition.x - eventData.position.x;

        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(name + " : OnBannerDrag: ");
        }

        if (Mathf.Abs(deltaX) > minSwipeDistance)
        {
            swipeDone = true;
            // direction of the swipe
            if (deltaX > 0)
            {
                SlideFromRight();
            }
            else
            {
                SlideFromLeft();
            }
        }
    }

    /// <summary>
    /// Restarts the slideshow when there are two or more slides; the flag is cleared first so the
    /// new coroutine's guard lets it run, and its first step comes three seconds later.
    /// </summary>
    public void OnBannerEndDrag(PointerEventData eventData)
	{
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(name + " : OnBannerEndDrag: ");
        }
        if (imgRTList.Count > 1)
        {
            progressingSlideShow = false;
            StartCoroutine("ProgressSlideShow");
        }
	}

    /// <summary>
    /// Steps back one slide, the reverse of SlideFromRight. In four-slot mode the slide right of
    /// centre leaves to +2×slot, the centre moves to the right slot, the previous slide tweens to
    /// centre, and the one before it jumps to -2×slot and tweens into the left slot. Example with
    /// five slides at 0: the centre wraps to 4, slide 1 leaves, and slide 3 enters from the left.
    /// Otherwise the previous slide jumps one banner width left and tweens in while the current
    /// slide leaves to the right.
    /// </summary>
    private void SlideFromLeft()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(name + " : SlideFromLeft: ");
        }

        if (imgRTList.Count <= 1)
        {
            return;
        }
        // Ignored while the previous swipe's centre tween is still running; HandleSlideComplete
        // clears the flag.
        if (slideInProgress)
        {
            return;
        }

        slideInProgress = true;

        if (imgRTList.Count > 3)
        {
            previousPreviousSlideIndex = GetNextSlide(currentSlide);
            previousSlideIndex = currentSlide;
            ClampCurrentSlide(--currentSlide);
            nextNextSlideIndex = GetPreviousSlide(currentSlide);

            if (Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(name + " : SlideFromLeft: previousPreviousSlideIndex: " + previousPreviousSlideIndex);
            }
            if (Debug.isDebugBuild && debugEnable)
            {
                    Debug.Log(name + " : SlideFromLeft: previousSlideIndex: " + previousSlideIndex);
            }
            if (Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(name + " : SlideFromLeft: currentSlide: " + currentSlide);
            }
            if (Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(name + " : SlideFromLeft: nextNextSlideIndex: " + nextNextSlideIndex);
            }

            imgRTList[nextNextSlideIndex].anchoredPosition = new Vector2(-twiceRightOfCentrePos, 0);
            imgRTList[currentSlide].SetAsLastSibling();

            Go.to(imgRTList[previousPreviousSlideIndex], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(twiceRightOfCentrePos, 0), false).setEaseType(GoEaseType.QuadInOut));
            Go.to(imgRTList[previousSlideIndex], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(rightOfCentrePos, 0), false).setEaseType(GoEaseType.QuadInOut));
            Go.to(imgRTList[currentSlide], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(0, 0), false).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler(HandleSlideComplete);
            Go.to(imgRTList[nextNextSlideIndex], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(leftOfCentrePos, 0), false).setEaseType(GoEaseType.QuadInOut));
        }
        else
        {
            if (Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(name + " : SlideFromLeft: B ");
            }
            
            int previousSlide = currentSlide;
            ClampCurrentSlide(--currentSlide);
            imgRTList[currentSlide].anchoredPosition = new Vector2(-rt.rect.width - BANNER_EDGE_OFFSET, 0);
            imgRTList[currentSlide].SetAsLastSibling();
            Go.to(imgRTList[previousSlide], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(rt.rect.width + BANNER_EDGE_OFFSET, 0), false).setEaseType(GoEaseType.QuadInOut));
            Go.to(imgRTList[currentSlide], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(0, 0), false).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler(HandleSlideComplete);
        }
    }

    /// <summary>
    /// Steps forward one slide with the same slot movement as a slideshow step, except that
    /// completion of the centre tween clears slideInProgress.
    /// </summary>
    private void SlideFromRight()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(name + " : SlideFromRight: ");
        }
        if (imgRTList.Count <= 1)
        {
            return;
        }
        if (slideInProgress)
        {
            return;
        }

        slideInProgress = true;

        if (imgRTList.Count > 3)
        {
            previousPreviousSlideIndex = GetPreviousSlide(currentSlide);
            previousSlideIndex = currentSlide;
            ClampCurrentSlide(++currentSlide);
            nextNextSlideIndex = GetNextSlide(currentSlide);

            if (Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(name + " : SlideFromRight: previousPreviousSlideIndex: " + previousPreviousSlideIndex);
            }
            if (Debug.isDebugBuild && debugEnable)
            {
                    Debug.Log(name + " : SlideFromRight: previousSlideIndex: " + previousSlideIndex);
            }
            if (Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(name + " : SlideFromRight: currentSlide: " + currentSlide);
            }
            if (Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(name + " : SlideFromRight: nextNextSlideIndex: " + nextNextSlideIndex);
            }

            imgRTList[nextNextSlideIndex].anchoredPosition = new Vector2(twiceRightOfCentrePos, 0);
            imgRTList[currentSlide].SetAsLastSibling();

            Go.to(imgRTList[previousPreviousSlideIndex], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(-twiceRightOfCentrePos, 0), false).setEaseType(GoEaseType.QuadInOut));
            Go.to(imgRTList[previousSlideIndex], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(leftOfCentrePos, 0), false).setEaseType(GoEaseType.QuadInOut));
            Go.to(imgRTList[currentSlide], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(0, 0), false).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler(HandleSlideComplete);
            Go.to(imgRTList[nextNextSlideIndex], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(rightOfCentrePos, 0), false).setEaseType(GoEaseType.QuadInOut));
        }
        else
        {
            if (Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(name + " : SlideFromRight: B ");
            }
            
            int previousSlide = currentSlide;
            ClampCurrentSlide(++currentSlide);
            imgRTList[currentSlide].anchoredPosition = new Vector2(rt.rect.width + BANNER_EDGE_OFFSET, 0);
            imgRTList[currentSlide].SetAsLastSibling();
            Go.to(imgRTList[previousSlide], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(-rt.rect.width - BANNER_EDGE_OFFSET, 0), false).setEaseType(GoEaseType.QuadInOut));
            Go.to(imgRTList[currentSlide], TWEEN_TIME, new GoTweenConfig().anchoredPosition(new Vector2(0, 0), false).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler(HandleSlideComplete);
        }
        
    }

    /// <summary>
    /// Attached only to the centre tween of a swipe, so a new swipe is allowed once the new slide
    /// has settled.
    /// </summary>
    private void HandleSlideComplete(AbstractGoTween go)
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(name + " : HandleSlideComplete: ");
        }
        slideInProgress = false;
    }

    /// <summary>
    /// Wraps currentSlide, which callers have already incremented or decremented inside the
    /// argument expression. A value past the end becomes 0 and a value below 0 becomes the last
    /// index; otherwise currentSlide is set to slideNum, which then equals it. Example with four
    /// slides: ++ from 3 gives 4, which becomes 0.
    /// </summary>
    private void ClampCurrentSlide(int slideNum)
	{
		if (currentSlide >= imagesList.Count)
		{
			currentSlide = 0;
		}
		else if (currentSlide < 0)
		{
			currentSlide = imagesList.Count - 1;
		}
        else
        {
            currentSlide = slideNum;
        }
    }

    /// <summary>
    /// Index after fromSlideNum, wrapping from the last index to 0.
    /// </summary>
    private int GetNextSlide(int fromSlideNum)
    {
        int newNextSlide = fromSlideNum + 1;

        if (newNextSlide >= imagesList.Count)
        {
            newNextSlide = 0;
        }

        return newNextSlide;
    }

    /// <summary>
    /// Index before fromSlideNum, wrapping from 0 to the last index.
    /// </summary>
    private int GetPreviousSlide(int fromSlideNum)
    {
        int newPreviousSlide = fromSlideNum - 1;

        if (newPreviousSlide < 0)
        {
            newPreviousSlide = imagesList.Count - 1;
        }

        return newPreviousSlide;
    }

    #endregion
}
