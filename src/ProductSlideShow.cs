/*
 * Shows a row of product images as a carousel that advances by itself and can be swiped.
 * Initialise reuses or instantiates one slide holder per URL. A coroutine then fetches each image
 * from a disk cache or the network, and lays out the carousel around the first image before
 * loading the rest. Slides that load are appended to imgRTList, and currentSlide indexes that list
 * both for the three-second autoplay loop and for swipes; each move parks the incoming slide just
 * off one edge and tweens both slides with Go. Autoplay is started and stopped by name so
 * StopCoroutine can reach it, and the progressingSlideShow flag both blocks a second loop and ends
 * the running one.
 */
using UnityEngine;
using UnityEngine.UI;
using com.dradanor.utils;
using System.Collections.Generic;
using UnityEngine.EventSystems;

/// <summary>
/// The LayoutElement's minHeight is what sizes the carousel to its first image, so the component is
/// required.
/// </summary>
[RequireComponent(typeof(LayoutElement))]
public class ProductSlideShow : MonoBehaviour
{
    /// <summary>
    /// Fetched in Setup if left unassigned; its minHeight receives the clamped height of the first
    /// image.
    /// </summary>
    public LayoutElement layoutElement;
    /// <summary>
    /// Parent that every slide holder is moved under in CreateSlideImageHolders.
    /// </summary>
    public RectTransform slideRT;
    public GameObject slidePrefab;
    public GameObject dotPrefab;
    /// <summary>
    /// This object's own RectTransform; its width is the distance a slide travels and the base of
    /// every off-screen position.
    /// </summary>
    private RectTransform rt;
    /// <summary>
    /// Set once the first image attempt finishes; until then size changes are ignored.
    /// </summary>
    private bool _isLoaded;
    private Image imageBackground;
    /// <summary>
    /// Slide holders, reused across Initialise calls and only ever grown, so this list can hold
    /// more entries than the current URL list; the load loop cleans up the extra ones.
    /// </summary>
    [SerializeField]
    private List<ProductSlide> slideImageList = new List<ProductSlide>();
    [SerializeField]
    private List<Image> dotList = new List<Image>();
    /// <summary>
    /// RectTransforms of the slides whose images loaded, in load order; currentSlide, autoplay and
    /// swipes all index this list, not slideImageList.
    /// </summary>
    [SerializeField]
    private List<RectTransform> imgRTList = new List<RectTransform>();
    /// <summary>
    /// The list passed to Initialise, kept by reference rather than copied.
    /// </summary>
    [SerializeField]
    private List<string> productImageNameList;
    /// <summary>
    /// Output of the last _LoadSlideImage call, filled by either the network path or the cache
    /// path.
    /// </summary>
    private Sprite spriteToLoad;
    /// <summary>
    /// Guard that makes _LoadSlideImage do nothing while another load is in progress; suspend and
    /// Initialise clear it.
    /// </summary>
    [SerializeField]
    private bool imageLoading = false;
    [SerializeField]
    private bool imageLoaded = false;
    [SerializeField]
    private int currentSlide = 0;
    private const float MIN_SLIDE_HEIGHT_LONG = 300f;
    private const float MAX_SLIDE_HEIGHT_LONG = 800f;
    private const float MIN_SLIDE_HEIGHT_SHORT = 200f;
    private const float MAX_SLIDE_HEIGHT_SHORT = 600f;
    /// <summary>
    /// Height bounds for the layout; they start at the portrait values and are switched in
    /// OnRectTransformDimensionsChange.
    /// </summary>
    private float slideMinHeight = 300f;
    private float slideMaxHeight = 800f;
    [SerializeField]
    private DeviceUtils.ScreenRatioTypes currentScreenRatio = DeviceUtils.ScreenRatioTypes.unknown;
    private float slideWidth;
    private Color semiTransparentColor = new Color(1f, 1f, 1f, 0.5f);
    private const float MAX_WAIT_TIME = 60f;
    /// <summary>
    /// Overwritten in Awake; added beyond the rect width whenever a slide is parked off-screen.
    /// </summary>
    [SerializeField]
    private int BANNER_EDGE_OFFSET = 30;
    private Vector2 StartDragPosition;
    /// <summary>
    /// Horizontal travel, in screen pixels, that a drag needs before it counts as a swipe.
    /// </summary>
    private float minSwipeDistance = 10f;
    private const int MAX_SLIDES = 10;
    /// <summary>
    /// True while the autoplay loop runs; a second ProgressSlideShow exits at once while it is set,
    /// and clearing it ends the running loop after its current wait.
    /// </summary>
    [SerializeField]
    private bool progressingSlideShow = false;
    private const float TIME_BETWEEN_REFRESHES = 0.5f;
    private float timeBeforeNextRefresh;
    private const float TWEEN_TIME = 0.4f;
    private bool appSuspended;
    private bool debugEnable = false;
    /// <summary>
    /// Limits each drag to one slide change.
    /// </summary>
    private bool swipeDone = false;

    /// <summary>
    /// Raised after every holder has been processed in _LoadSlideImages.
    /// </summary>
    public event System.Action OnSlideImageLoaded;

    /// <summary>
    /// Resets the loading state and prepares one holder per URL before loading. An empty list still
    /// runs CreateSlideImageHolders but starts no load. imageLoading is cleared here so that a load
    /// interrupted earlier does not block the new one.
    /// </summary>
    public void Initialise(ref List<string> imageURLs)
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + " : Initialise: imageURLs.Count: " + imageURLs.Count);
        }

        productImageNameList = imageURLs;
        imgRTList.Clear();
        imageLoading = false;
        CreateSlideImageHolders(imageURLs.Count);
        if (productImageNameList.Count > 0)
        {
            StartCoroutine(_LoadSlideImages());
        }
    }

    /// <summary>
    /// Losing focus stops loading and autoplay; regaining it restarts the whole load, which can
    /// then find saved images in the disk cache.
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

    /// <summary>
    /// Handled the same way as focus changes; if both callbacks report a resume, the second restart
    /// stops the first one and begins again.
    /// </summary>
    void OnApplicationPause(bool appPaused)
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
    /// Stops coroutines, parks every slide except the first, resets each holder's transform to fill
    /// its parent and calls CleanUp on each, so that holders start from a known layout.
    /// </summary>
    void OnDisable()
    {
        SuspendModeCleanUp();
        SetSlideHoldersInitialPosition();
        for (int index = 0; index < slideImageList.Count; index++)
        {
            if (slideImageList[index] != null)
            {
                RectTransform slideImg = slideImageList[index].GetComponent<RectTransform>();
                slideImg.anchoredPosition3D = Vector3.zero;
                slideImg.localScale = Vector3.one;
                slideImg.offsetMin = new Vector2(0f, 0f);
                slideImg.offsetMax = new Vector2(0f, 0f);
            }
        }
        for (int index = 0; index < slideImageList.Count; index++)
        {
            ProductSlide slide = slideImageList[index];
            if (slide != null)
            {
                slide.CleanUp();
            }
        }
    }

    /// <summary>
    /// Clears both guard flags here because stopped coroutines never reach the lines that reset
    /// them.
    /// </summary>
    private void SuspendModeCleanUp()
    {
        progressingSlideShow = false;
        imageLoading = false;
        StopAllCoroutines();
    }

    /// <summary>
    /// Restarts loading from the first image; does nothing when the URL list is empty.
    /// </summary>
    private void ResumeAfterSuspend()
    {
        if (productImageNameList.Count > 0)
        {
            // The reload rebuilds imgRTList, so it must be emptied first or slides would be added
            // twice.
            imgRTList.Clear();
            imageLoading = false;
            progressingSlideShow = false;
            StopAllCoroutines();

            StartCoroutine(_LoadSlideImages());
        }
    }

    void Awake()
    {
        // Uses half the larger screen side, e.g. 1080 x 1920 gives 960, and replaces any
        // serialized value.
        BANNER_EDGE_OFFSET = Screen.width > Screen.height ? Screen.width / 2 : Screen.height / 2;
    }

    void Start()
    {
        Setup();
    }

    /// <summary>
    /// Recomputes the carousel height whenever this rect changes size, then restarts autoplay from
    /// the first slide; _LoadSlideImages also calls it directly after the first image.
    /// </summary>
    void OnRectTransformDimensionsChange()
    {
        if(!_isLoaded)
        {
            return;
        }

        progressingSlideShow = false;
        // Stopping by name only reaches coroutines that were started by name, which is why every
        // StartCoroutine for ProgressSlideShow uses the string form.
        StopCoroutine("ProgressSlideShow");

        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + " : OnRectTransformDimensionsChange: ");
        }

        timeBeforeNextRefresh = Time.time + TIME_BETWEEN_REFRESHES;

        currentScreenRatio = DeviceUtils.GetDeviceScreenRatio();
      
        // Every branch gives the same result whatever the ratio type: landscape screens get 200 to
        // 600, portrait screens get 300 to 800.
        switch (currentScreenRatio)
        {
            case DeviceUtils.ScreenRatioTypes.FourThree:
                {
                    if (Screen.width > Screen.height)
                    {
                        slideMinHeight = MIN_SLIDE_HEIGHT_SHORT;
                        slideMaxHeight = MAX_SLIDE_HEIGHT_SHORT;
                    }
                    else
                    {
                        slideMinHeight = MIN_SLIDE_HEIGHT_LONG;
                        slideMaxHeight = MAX_SLIDE_HEIGHT_LONG;
                    }
                }
                break;
            case DeviceUtils.ScreenRatioTypes.Square:
                {
                    if (Screen.width > Screen.height)
                    {
                        slideMinHeight = MIN_SLIDE_HEIGHT_SHORT;
                        slideMaxHeight = MAX_SLIDE_HEIGHT_SHORT;
                    }
                    else
                    {
                        slideMinHeight = MIN_SLIDE_HEIGHT_LONG;
                        slideMaxHeight = MAX_SLIDE_HEIGHT_LONG;
                    }
                }
                break;
            default:
                {
                    if (Screen.width > Screen.height)
                    {
                        slideMinHeight = MIN_SLIDE_HEIGHT_SHORT;
                        slideMaxHeight = MAX_SLIDE_HEIGHT_SHORT;
                    }
                    else
                    {
                        slideMinHeight = MIN_SLIDE_HEIGHT_LONG;
                        slideMaxHeight = MAX_SLIDE_HEIGHT_LONG;
                    }
                }
                break;
        }

        
        if (slideImageList != null)
        {
            // Restores each holder to stretch over its parent with no offsets.
            for (int index = 0; index < slideImageList.Count; index++)
            {
                if (slideImageList[index] != null)
                {
                    RectTransform slideImg = slideImageList[index].GetComponent<RectTransform>();
                    slideImg.localScale = Vector3.one;
                    slideImg.offsetMin = new Vector2(0f, 0f);
                    slideImg.offsetMax = new Vector2(0f, 0f);
                }
            }
        }

        // The height follows the first image scaled to this rect's width. With a 1080-wide rect
        // and a 1200 x 900 texture, the scale is 0.9 and the height is 810, clamped to 800 in
        // portrait or 600 in landscape. Nothing changes if the first sprite is missing.
        if (slideImageList != null && slideImageList.Count > 0 && slideImageList[0] != null && slideImageList[0].ProductImageSprite != null)
        {
            slideWidth = slideImageList[0].ProductImageSprite.texture.width;
            float productImgAspectRatio = rt.rect.width / slideWidth;
            layoutElement.minHeight = Mathf.Clamp(slideImageList[0].ProductImageSprite.texture.height * productImgAspectRatio, slideMinHeight, slideMaxHeight);
        }

        // Positions the slides without changing which ones are active, so slides already revealed
        // stay visible.
        SetSlideHoldersInitialPosition(false);

        // Resets to the first slide to match the positions just set.
        currentSlide = 0;
        // Coroutines cannot be started on an inactive object, hence the check.
        if (isActiveAndEnabled)
        {
            StartCoroutine("ProgressSlideShow");
        }
    }

    /// <summary>
    /// Fills any component references left empty, then tints the optional background Image with the
    /// app's product-screen colour while keeping its current alpha.
    /// </summary>
    private void Setup()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": Setup: ");
        }
        
        if (layoutElement == null)
        {
            layoutElement = GetComponent<LayoutElement>();
        }
        if (rt == null)
        {
            rt = GetComponent<RectTransform>();
        }
        if (imageBackground == null)
        {
            imageBackground = GetComponent<Image>();
        }
        if (imageBackground != null)
        {
            Color bgColour = AppColours.productScreenBackground;
            bgColour.a = imageBackground.color.a;
            imageBackground.color = bgColour;
        }
    }

    /// <summary>
    /// Makes slideImageList hold at least maxSlides holders, reusing existing ones and
    /// instantiating slidePrefab for the rest. It then parents each holder to slideRT, stretches it
    /// to fill and disables its ProductSlide component. Holders beyond maxSlides are left untouched
    /// here; the load loop cleans them up.
    /// </summary>
    private void CreateSlideImageHolders(int maxSlides)
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": CreateSlideImageHolders: maxSlides: " + maxSlides);
        }

        dotList.Clear();
        imgRTList.Clear();

        layoutElement.ignoreLayout = false;

        for (int index = 0; index < maxSlides; index++)
        {
            ProductSlide proSlide = null;
            if (index < slideImageList.Count)
            {
                proSlide = slideImageList[index];
            }
            else
            {
                GameObject slideImgInstance = Instantiate(slidePrefab);
                proSlide = slideImgInstance.GetComponent<ProductSlide>();
                slideImageList.Add(proSlide);
            }
            RectTransform slideImg = proSlide.GetComponent<RectTransform>();
            slideImg.SetParent(slideRT);

            slideImg.anchoredPosition3D = Vector3.zero;
            slideImg.localScale = Vector3.one;
            slideImg.offsetMin = new Vector2(0f, 0f);
            slideImg.offsetMax = new Vector2(0f, 0f);
            proSlide.enabled = false;
        }
    }

    /// <summary>
    /// Loads the first image, lays out the carousel around it, then loads the remaining images one
    /// by one. Nothing happens unless AmazonRDSManager is initialised and ready; in that case
    /// _isLoaded stays false and the event is not raised.
    /// </summary>
    private System.Collections.IEnumerator _LoadSlideImages()
    {
        if (AmazonRDSManager.Instance.IsInitialised && AmazonRDSManager.Instance.IsReady)
        {
            int maxSlideImages = productImageNameList.Count;
#region LoadImageOne

            if (maxSlideImages > 0)
            {
                string slideImageURL = productImageNameList[0];
                if (Debug.isDebugBuild)
                {
                    Debug.Log(this.gameObject.name + ": _LoadSlideImages: " + slideImageURL);
                }
                if (!string.IsNullOrEmpty(slideImageURL))
                {
                    // Waiting on the nested coroutine keeps the layout step below from running
                    // before the first sprite is set.
                    yield return _LoadSlideImage(slideImageURL, 0);
                }
            }
            else if(slideImageList.Count > 0 && slideImageList[0] != null)
            {
                slideImageList[0].CleanUp();
            }
            // Must be set before the next call, which returns early while _isLoaded is false.
            _isLoaded = true;
            OnRectTransformDimensionsChange();
            currentSlide = 0;
            ClampCurrentSlide(0);
            // Brings the first slide to the front, drawing it over the others, when more than one
            // slide has loaded.
            if (currentSlide < imgRTList.Count && imgRTList.Count > 1)
            {
                imgRTList[currentSlide].SetAsLastSibling();
            }
            SetSlideHoldersInitialPosition();
            yield return new WaitForSeconds(0.25f);
#endregion

#region LoadMoreImages
            int index = 1;
            // Walks every holder, not just the URL count, so leftover holders from a longer
            // earlier list get cleaned up.
            while (index < slideImageList.Count)
            {
                // Waits one frame per holder before handling it.
                yield return null;
                if (index < maxSlideImages)
                {
                    string slideImageURL = productImageNameList[index];
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log(this.gameObject.name + ": _LoadSlideImages: " + slideImageURL);
                    }
                    if (!string.IsNullOrEmpty(slideImageURL))
                    {
                        yield return new WaitForSeconds(0.25f);
                        // Because of the imageLoading guard, this load is skipped entirely if
                        // another one is still running.
                        yield return _LoadSlideImage(slideImageURL, index);

                        slideImageList[index].gameObject.SetActive(true);
                        slideImageList[index].enabled = true;
                        if(imgRTList != null && imgRTList.Count > index)
                        {
                            // Parks the new slide beyond the right edge, ready to slide in.
                            imgRTList[index].anchoredPosition = new Vector2(rt.rect.width + BANNER_EDGE_OFFSET, slideMinHeight);
                        }

                        if (imgRTList != null && imgRTList.Count > 1 && !appSuspended)
                        {
                            // Started for each loaded slide; because of the progressingSlideShow
                            // guard, only the first call that finds two or more slides actually
                            // begins a loop.
                            StartCoroutine("ProgressSlideShow");
                        }
                    }
                }
                else if(index < slideImageList.Count && slideImageList[index] != null)
                {
                    slideImageList[index].CleanUp();
                    if (imgRTList != null && imgRTList.Count > index)
                    {
                        imgRTList[index].anchoredPosition = new Vector2(rt.rect.width + BANNER_EDGE_OFFSET, slideMinHeight);
                    }
                }
                index++;
            }
            #endregion

            if(OnSlideImageLoaded != null)
            {
                OnSlideImageLoaded();
            }
        }
    }

    /// <summary>
    /// Shows slide 0 at the origin and parks the others one width plus the edge offset to the
    /// right. With the default argument it also makes slide 0 the only active slide. It covers only
    /// indices present in both the URL list and slideImageList, and skips any index missing from
    /// imgRTList.
    /// </summary>
    private void SetSlideHoldersInitialPosition(bool setOnlyFirstSlideActive = true)
    {
        if (productImageNameList != null && slideImageList != null)
        {
            for (int index = 0; index < productImageNameList.Count && slideImageList.Count > index; index++)
            {
                if (setOnlyFirstSlideActive)
                {
                    slideImageList[index].gameObject.SetActive(index == 0);
                    slideImageList[index].enabled = index == 0;
                }
                if (index == 0)
                {
                    if (imgRTList != null && imgRTList.Count > 0)
                    {
                        imgRTList[index].anchoredPosition = Vector3.zero;
                    }
                }
                else
                {
                    if (imgRTList != null && imgRTList.Count > index)
                    {
                        imgRTList[index].anchoredPosition = new Vector2(rt.rect.width + BANNER_EDGE_OFFSET, 0f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads one image into spriteToLoad. It reads from the TempCache folder if a file with the
    /// URL's name exists; otherwise it downloads the image and saves it there. On success the
    /// sprite goes to slideImageList[imageIndex] and that slide's RectTransform is appended to
    /// imgRTList. A call made while imageLoading is set returns without doing anything.
    /// </summary>
    private System.Collections.IEnumerator _LoadSlideImage(string slideImageURL, int imageIndex)
    {
        if (!imageLoading)
        {
            imageLoading = true;
            imageLoaded = false;
            string imageType = string.Empty;
            string fileName = FileUtils.GetFilenameFromURL(slideImageURL, out imageType);
            if (Debug.isDebugBuild)
            {
                Debug.Log(gameObject.name + " : _LoadSlideImage: fileName: " + fileName);
            }

            // The cache key is the file name taken from the URL, so two URLs with the same file
            // name share one cached file.
            if (!FileUtils.CheckFileExists("TempCache", fileName))
            {
                if (!slideImageURL.Contains("http") && Debug.isDebugBuild)
                {
                    Debug.LogWarning(gameObject.name + " : _LoadSlideImage: NOT URL - slideImageURL: " + slideImageURL);
                }
                WWW imageLoader = new WWW(slideImageURL);

                bool success = true;
                yield return imageLoader;
                if (!string.IsNullOrEmpty(imageLoader.error))
                {
                    success = false;
                }
                
                if (Debug.isDebugBuild)
                {
                    Debug.Log(gameObject.name + " : _LoadSlideImage: success: " + success.ToString() + " ,slideImageURL: " + slideImageURL);
                }

                if (success)
                {
                    // The 100 x 100 size is temporary; LoadImageIntoTexture resizes the texture to
                    // match the downloaded image.
                    Texture2D tex = new Texture2D(100, 100);
                    imageLoader.LoadImageIntoTexture(tex);

                    byte[] pngBytes;
                    // Re-encodes to match the URL's type: PNG when the type contains png, JPG for
                    // anything else.
                    if (imageType.ToLower().Contains("png"))
                    {
                        pngBytes = tex.EncodeToPNG();
                    }
                    else
                    {
                        pngBytes = tex.EncodeToJPG();
                    }

                    success = FileUtils.SaveFile("TempCache", fileName, pngBytes);
                    ImageCacheManager.Instance.AddImageToCache(fileName);
                    // The sprite covers the whole texture with a centre pivot.
                    spriteToLoad = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    imageLoaded = true;
                }
                imageLoader.Dispose();
            }
            else
            {
                string cachedImagePath = FileUtils.GetFullPathToFile("TempCache", fileName);
                // Cache hit: the file is read back into spriteToLoad, and imageLoaded stays false
                // if that read fails.
                if (ImageUtils.LoadImageAsSpriteFromFile(string.Empty, cachedImagePath, ref spriteToLoad))
                {
                    ImageCacheManager.Instance.AddImageToCache(fileName);
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log(gameObject.name + " : _LoadSlideImage: Cached image loaded");
                    }
                    imageLoaded = true;
                }
            }

            // A failed download or cache read leaves this slide out of imgRTList, so later slides
            // take lower positions in imgRTList than in slideImageList.
            if (imageLoaded)
            {
                if (slideImageList.Count > imageIndex)
                {
                    slideImageList[imageIndex].ProductImageSprite = spriteToLoad;
                    imgRTList.Add(slideImageList[imageIndex].GetComponent<RectTransform>());
                    // Starts one width to the right, without the edge offset.
                    imgRTList[imgRTList.Count - 1].anchoredPosition = new Vector2(rt.rect.width, 0);

                    if (Debug.isDebugBuild)
                    {
                        Debug.Log(gameObject.name + " : _LoadSlideImage: anchoredPosition rt.rect.width: " + rt.rect.width);
                    }
                }
           }
            imageLoading = false;
        }
    }

    /// <summary>
    /// Autoplay loop. Every 3 seconds it moves to the next slide, wrapping to 0, parks that slide
    /// off the right edge and brings it to the front. It then tweens the slide to the centre over
    /// 0.4 s while the previous slide tweens off the left. It exits at once when fewer than two
    /// slides have loaded; otherwise it runs until progressingSlideShow is cleared or the coroutine
    /// is stopped.
    /// </summary>
    private System.Collections.IEnumerator ProgressSlideShow()
    {
        if (!progressingSlideShow)
        {
            progressingSlideShow = true;
            int previousSlideIndex = 0;

            if (imgRTList.Count > 1)
            {
                do
                {
                    yield return new WaitForSeconds(3f);
                    if (progressingSlideShow)
                    {
                        previousSlideIndex = currentSlide;
                        ClampCurrentSlide(++currentSlide);
                        // The active check reads slideImageList with an imgRTList index; a slide
                        // the load loop has not yet activated is skipped for that tick.
                        if (imgRTList.Count > currentSlide && slideImageList[currentSlide].gameObject.activeSelf)
                        {
                            imgRTList[currentSlide].anchoredPosition = new Vector2(rt.rect.width + BANNER_EDGE_OFFSET, 0f);
                            imgRTList[currentSlide].SetAsLastSibling();

                            Go.to(imgRTList[previousSlideIndex], TWEEN_TIME, new GoTweenConfig()
                                .anchoredPosition(new Vector2((-rt.rect.width -BANNER_EDGE_OFFSET), 0f), false)
                                .setEaseType(GoEaseType.QuadInOut));

                            Go.to(imgRTList[currentSlide], TWEEN_TIME, new GoTweenConfig()
                                .anchoredPosition(new Vector2(0f, 0f), false)
                                .setEaseType(GoEaseType.QuadInOut));
                        }
                    }
                }
                while (progressingSlideShow);
            }
            // Reached only when the loop ends normally; stopping the coroutine skips this line, so
            // code that stops it clears the flag itself.
            progressingSlideShow = false;
        }
    }

    public bool IsLoaded
    {
        get { return _isLoaded; }
    }

    /// <summary>
    /// Drag start: halts autoplay and records where the pointer began.
    /// </summary>
    public void OnSlideImageBeginDrag(PointerEventData eventData)
    {
        StopCoroutine("ProgressSlideShow"); 
        progressingSlideShow = false;
        StartDragPosition = eventData.position;
        swipeDone = false;
    }

    /// <summary>
    /// Changes slide at most once per drag, as soon as horizontal travel exceeds minSwipeDistance.
    /// With start x 500 and current x 480, drag is 20, a leftward swipe, so the next slide enters
    /// from the right.
    /// </summary>
    public void OnSlideImageDrag(PointerEventData eventData)
    {
        if (imgRTList.Count <= 1)
        {
            return;
        }
        if(swipeDone)
        {
            return;
        }

        float drag = StartDragPosition.x - eventData.position.x;
        if (Mathf.Abs(drag) > minSwipeDistance)
        {
            swipeDone = true;
            if (drag > 0f)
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
    /// Clears the flag first so the restarted loop is not turned away by its own guard.
    /// </summary>
    public void OnSlideImageEndDrag(PointerEventData eventData)
    {
        if (imgRTList.Count > 1)
        {
            progressingSlideShow = false;
            StartCoroutine("ProgressSlideShow"); 
        }
	}

    /// <summary>
    /// Steps back one slide, wrapping from 0 to the last, places it off the left edge and tweens
    /// the old slide out to the right.
    /// </summary>
    private void SlideFromLeft()
    {
        if (imgRTList.Count <= 1)
        {
            return;
        }
        int previousSlideIndex = currentSlide;
        ClampCurrentSlide(--currentSlide);
        imgRTList[currentSlide].anchoredPosition = new Vector2(-rt.rect.width - BANNER_EDGE_OFFSET, 0f);
        imgRTList[currentSlide].SetAsLastSibling();

        Go.to(imgRTList[previousSlideIndex], TWEEN_TIME, new GoTweenConfig()
            .anchoredPosition(new Vector2((rt.rect.width + BANNER_EDGE_OFFSET), 0f), false)
            .setEaseType(GoEaseType.QuadInOut));

        Go.to(imgRTList[currentSlide], TWEEN_TIME, new GoTweenConfig()
            .anchoredPosition(new Vector2(0f, 0f), false)
            .setEaseType(GoEaseType.QuadInOut));
	}

    /// <summary>
    /// Steps forward with wrap, places the new slide off the right edge and moves the old one out
    /// to the left, the same motion as an autoplay step.
    /// </summary>
    private void SlideFromRight()
    {
        if (imgRTList.Count <= 1)
        {
            return;
        }
        int previousSlideIndex = currentSlide;
        ClampCurrentSlide(++currentSlide);
        imgRTList[currentSlide].anchoredPosition = new Vector2(rt.rect.width + BANNER_EDGE_OFFSET, 0);
        imgRTList[currentSlide].SetAsLastSibling(); 

        Go.to(imgRTList[previousSlideIndex], TWEEN_TIME, new GoTweenConfig()
            .anchoredPosition(new Vector2((-rt.rect.width - BANNER_EDGE_OFFSET), 0), false)
            .setEaseType(GoEaseType.QuadInOut));
        
        Go.to(imgRTList[currentSlide], TWEEN_TIME, new GoTweenConfig()
            .anchoredPosition(new Vector2(0f, 0f), false)
            .setEaseType(GoEaseType.QuadInOut));
	}

    /// <summary>
    /// Wraps currentSlide into the range of imgRTList and refreshes the dot colours. It tests
    /// currentSlide, not slideNum, so callers change currentSlide first. For example, with 3
    /// slides, ++currentSlide turns 2 into 3, which wraps to 0, while -1 wraps to 2.
    /// </summary>
    private void ClampCurrentSlide(int slideNum)
    {
        if (currentSlide >= imgRTList.Count)
        {
            currentSlide = 0;
        }
        else if (currentSlide < 0)
        {
            currentSlide = imgRTList.Count - 1;
        }
        else
        {
            currentSlide = slideNum;
        }
        // The current dot is opaque white; the rest are half-transparent white.
        for (int index = 0; index < dotList.Count; index++)
        {
            dotList[index].color = index == currentSlide ? Color.white : semiTransparentColor;
        }
    }
}
