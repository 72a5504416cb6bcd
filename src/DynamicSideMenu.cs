/*
 * Drives a slide-in side menu whose rows come from the menu tree held by amInstance, shown in an
 * EnhancedScroller for which this class is the delegate. ShowMenu and ToggleMenu slide
 * screensParent by the menu width; they call Setup on show and CleanUp on hide. Setup either
 * rebuilds the top level or steps back into the saved history. SwitchToMenuLevel takes a chosen
 * row and does one of three things: it fills _data with a deeper level and reloads the scroller,
 * it opens a ShopController screen, or it starts a category search. Two parallel index stacks
 * record the path so BackButton can step back. Update forces canvas refreshes so the scroll
 * position is right after reloads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

using com.dradanor.nativeMedia;
using com.dradanor.utils;
using I2.Loc;
using System;

/// <summary>
/// The Inspector must assign myScroller, scrollRect, screensParent, backButton and
/// subCategoryItemPrefab, because they are used without null checks.
/// </summary>
public class DynamicSideMenu : MonoBehaviour, IEnhancedScrollerDelegate
{
    // const
    [SerializeField] private string arabicWordInArabic;
    /// <summary>
    /// Localisation key whose translation becomes the language button label while English is
    /// active; Start resolves it once into localisedArabicTerm.
    /// </summary>
    private const string arabicTerm = "Menu/MenuArabic";

    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject in Awake.
    /// </summary>
    public static DynamicSideMenu Instance { get; private set; }
    public Button backButton;
    public Image parentImage;
    public Image panelImage;
    public ScrollRect scrollRect;
    public EnhancedUI.EnhancedScroller.EnhancedScroller myScroller;
    public DynamicButton subCategoryItemPrefab;
    /// <summary>
    /// Moved to x = dynamicMenuWidth to reveal the menu and back to x = 0 to hide it.
    /// </summary>
    public RectTransform screensParent;
    public Button blockingButton;
    public Text textToggleLanguage;
    public bool isNarrowMenuWidth = false;
    /// <summary>
    /// Updated only at the end of ShowDynamicTopLevelMenu, so ToggleMenu flips from the last
    /// requested state even while a tween is still running.
    /// </summary>
    private bool isVisible = false;

    /// <summary>
    /// True means English is the active language; ToggleLanguage flips it and SetArabicLanguage
    /// clears it.
    /// </summary>
    [SerializeField] private bool toggleEnglish = false;
    /// <summary>
    /// Row labels for the scroller; its count is the cell count, and each index is the dataIndex
    /// passed to DynamicButton.SetData.
    /// </summary>
    [SerializeField] private List<string> _data;
    /// <summary>
    /// Every cell view handed out since the last InitialiseScroller; GetCellView appends on each
    /// call.
    /// </summary>
    [SerializeField] private List<DynamicButton> dynamicButtons;

    /// <summary>
    /// Scroll position captured on the first frame of a canvas refresh and reapplied on the
    /// following frames.
    /// </summary>
    private float verticalNormalisedPos;
    /// <summary>
    /// Set by Setup and cleared by CleanUp; Update only snaps the list to the top while it is set.
    /// </summary>
    [SerializeField] private bool refreshUpdate = false;
    /// <summary>
    /// Re-entry guard for InitialiseScroller.
    /// </summary>
    [SerializeField] private bool initialising = false;
    /// <summary>
    /// Cleared by InitialiseScroller, so the next Update with refreshUpdate set scrolls to the top
    /// once.
    /// </summary>
    [SerializeField] private bool initialisedOnFirstFrame = false;
    [SerializeField] private bool needToRefreshCanvas = false;
    /// <summary>
    /// Counts the frames of a canvas refresh in Update: at 0 the position is captured, and above 1
    /// the refresh ends.
    /// </summary>
    [SerializeField] private int frameCountDelay = 0;

    public bool runUpdateEveryFrame;

    public bool androidBackButtonEnabled = false;
    public bool androidBackButtonWasEnabled = false;

    /// <summary>
    /// Position of the menu being shown: the level is the parent menu index, or -1 for the top
    /// level, and the index is the row within it.
    /// </summary>
    [SerializeField] private int lastButtonLevelIndex;
    [SerializeField] private int lastButtonIndex;
    [SerializeField] private int currentButtonLevelIndex;
    [SerializeField] private int currentButtonIndex;
    /// <summary>
    /// Back-navigation stacks kept in parallel: each push and pop touches both, so the same
    /// position in each list describes one earlier menu. A level of -1 marks a top-level row.
    /// </summary>
    [SerializeField] private List<int> previousButtonLevelIndexList;
    [SerializeField] private List<int> previousButtonIndexList;
    private AmazonRDSManager amInstance;
    /// <summary>
    /// Resized by RescaleSideMenuWidth, which Awake calls right after fetching it.
    /// </summary>
    private RectTransform thisRT;
    /// <summary>
    /// Used for 4:3 and square screens; any other ratio gets MENU_WIDTH_DEFAULT.
    /// </summary>
    private const float MENU_WIDTH_NARROW = 650f;
    private const float MENU_WIDTH_DEFAULT = 800f;
    [SerializeField] private DeviceUtils.ScreenRatioTypes screenRatio;

    // dynamic header
    [SerializeField] private string currentMenuType = "";
    /// <summary>
    /// Last values passed to SwitchToMenuLevel; ShowSubLevelMenu reuses them when the chosen entry
    /// has no submenus to list.
    /// </summary>
    [SerializeField] private string selectedMenuType = "";
    [SerializeField] private string selectedMenuValue = "";
    /// <summary>
    /// -1 while the top-level list is shown; otherwise the index in
    /// amInstance.menuStructureDataList of the parent whose submenu is shown.
    /// </summary>
    [SerializeField] private int topLevelMenuIndex = -1;
    [SerializeField] private string menuTitleHome = "";
    [SerializeField] private string menuTitleMyBooks = "";
    [SerializeField] private string menuTitleAllBooks = "";
    [SerializeField] private string menuTitleAccount = "";
    [SerializeField] private string menuTitleSupport = "";
    /// <summary>
    /// Top-level row positions of the fixed entries. They are assigned while ShowTopLevelMenu
    /// builds _data and compared with the tapped row in SwitchToMenuLevel.
    /// </summary>
    [SerializeField] private int homeMenuIndex = -1;
    [SerializeField] private int myBooksMenuIndex = -1;
    [SerializeField] private int allBooksMenuIndex = -1;
    [SerializeField] private int accountMenuIndex = -1;
    [SerializeField] private int searchMenuIndex = -1;
    [SerializeField] private int supportMenuIndex = -1;
    /// <summary>
    /// Reset to empty by the paths here; BackButton passes it as the filter when it steps into a
    /// submenu.
    /// </summary>
    [SerializeField] private string lastCategoryFilterString = "";
    [SerializeField] private string lastSubmenuType = "";
    [SerializeField] private string currentSubmenuType = "";
    /// <summary>
    /// When true, BackButton first drops the stack entry for the menu being shown. GetMenuResults
    /// clears it, so the next Back keeps that entry.
    /// </summary>
    [SerializeField] private bool ignoreCurrentMenu = true;

    /// <summary>
    /// Slide distance and RectTransform width, set by RescaleSideMenuWidth from the screen ratio.
    /// </summary>
    [SerializeField] private float dynamicMenuWidth = 800f;

    /// <summary>
    /// DebugButton needs one tap more than this before it toggles the language.
    /// </summary>
    private const int DEBUG_BUTTON_MAX_TAP_COUNT = 20;
    [SerializeField] private int debugButtonTapCount = 0;
    private bool debugEnable = false;

    /// <summary>
    /// Number of top-level entries in amInstance at the last Setup.
    /// </summary>
    public int topLevelMenuItemCount;

    /// <summary>
    /// Most recent cell view created by GetCellView, returned again when _data is empty.
    /// </summary>
    public DynamicButton cellView;
    /// <summary>
    /// Guards LocaliseLabelsAndUpdateMenu against nested calls while it runs.
    /// </summary>
    private bool isLocalising = false;

    /// <summary>
    /// Filled in Start from arabicTerm and shown on the language button while English is active.
    /// </summary>
    [SerializeField] private string localisedArabicTerm = string.Empty;

    //---------------------------------------------------
    //---------------------------------------------------

    public enum SubCategoryType
    {
        /// <summary>
        /// Values count up from categories, so all is 1 and returnToSideMenu is 9.
        /// </summary>
        none = -1,
        categories = 0,
        all,
        popular,
        age,
        arabicBooks,
        englishBooks,
        ageRange1,
        ageRange2,
        ageRange3,
        returnToSideMenu,
    }

    //---------------------------------------------------
    //---------------------------------------------------

    public bool IsVisible
    {
        get { return isVisible; }
    }

    /// <summary>
    /// Event handler for the Search button
    /// </summary>
    public void ButtonSearch()
    {
        ShopController.instance.GotoSearch();
    }

    /// <summary>
    /// Each call flips the menu: showing runs Setup, and hiding runs CleanUp.
    /// </summary>
    public void ToggleMenu()
    {
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + " : ToggleMenu: ");
        }

        ShowDynamicTopLevelMenu(!isVisible);
    }

    /// <summary>
    /// With animate false the menu is placed at once instead of tweened.
    /// </summary>
    public void ShowMenu(bool show, bool animate = true)
    {
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + " : ShowMenu: show: " + show + " , animate: " + animate);
        }

        ShowDynamicTopLevelMenu(show, animate);
    }

    /// <summary>
    /// Setup runs before the slide, so the rows are rebuilt as the menu comes in. CleanUp runs
    /// after the tween has only been started, so backButton is hidden while the menu is still
    /// sliding out.
    /// </summary>
    private void ShowDynamicTopLevelMenu(bool show, bool animate = true)
    {
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + " : ShowDynamicTopLevelMenu: show: " + show);
        }

        if (show)
        {

            Setup();
        }

        // Example: on a 4:3 screen, showing moves screensParent to (650, 0); hiding always returns
        // it to (0, 0).
        Vector2 pos = show ? new Vector2(dynamicMenuWidth, 0) : Vector2.zero;     // x position

        if (animate)
        {
            if (debugEnable && Debug.isDebugBuild)
            {
                Debug.Log(this.gameObject.name + " : ShowDynamicTopLevelMenu: GoTween...");
            }

            // The 0.2 second tween keeps running after this call returns.
            Go.to(screensParent, 0.2f, new GoTweenConfig().anchoredPosition(pos).setEaseType(GoEaseType.QuadInOut));
        }
        else
        {
            screensParent.anchoredPosition = pos;
        }

        if (!show)
        {
            CleanUp();
        }

        isVisible = show;
    }

    /// <summary>
    /// Event handler for the Toggle English button.
    /// </summary>
    public void ToggleLanguage()
    {
        toggleEnglish = !toggleEnglish;
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + " : ToggleLanguage: toggleEnglish: " + toggleEnglish);
        }

        if (textToggleLanguage != null)
        {
            // The label shows the language a tap switches to: the translated Arabic word while in
            // English, or English while in Arabic. The alignment flips to match.
            textToggleLanguage.text = toggleEnglish ? localisedArabicTerm : "English";
            textToggleLanguage.alignment = toggleEnglish ? TextAnchor.UpperLeft : TextAnchor.UpperRight;
        }

        // Change Localization here

        LocalizationManager.CurrentLanguage = toggleEnglish ? "English" : "Arabic";
    }

    /// <summary>
    /// Forces Arabic whatever the current state; unlike ToggleLanguage it never switches to
    /// English.
    /// </summary>
    public void SetArabicLanguage()
    {
        toggleEnglish = false;
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + " : SetArabicLanguage: toggleEnglish: " + toggleEnglish);
        }

        if (textToggleLanguage != null)
        {
            textToggleLanguage.text = "English";
            textToggleLanguage.alignment = TextAnchor.UpperRight;
        }

        // Change Localization here

        LocalizationManager.CurrentLanguage = "Arabic";
    }

    public void DebugButton()
    {
        // Example: taps 1 to 20 only count; the 21st passes the limit of 20, resets the counter to
        // 0 and toggles the language. OnDisable also resets the count.
        debugButtonTapCount++;
        if (debugButtonTapCount > DEBUG_BUTTON_MAX_TAP_COUNT)
        {
            debugButtonTapCount = 0;
            ToggleLanguage();
        }
    }

    /// <summary>
    /// Event handler for the Back button.
    /// </summary>
    public void BackButton()
    {
        // A topLevelMenuIndex of 0 or more means a submenu is on screen, so Back walks the history
        // stacks. At the top level it closes the menu instead.
        if (topLevelMenuIndex >= 0)
        {
            if (debugEnable && Debug.isDebugBuild)
            {
                Debug.Log(this.gameObject.name + ": BackButton: A");
            }

            if (debugEnable && Debug.isDebugBuild)
            {
                Debug.Log(this.gameObject.name + ": BackButton: ignoreCurrentMenu: " + ignoreCurrentMenu);
            }

            // If the top stack entry is the menu now shown, it is dropped so the step goes to the
            // one before. The Count check keeps the index in range on an empty stack.
            if (ignoreCurrentMenu && previousButtonLevelIndexList.Count>0 && currentButtonLevelIndex == previousButtonLevelIndexList[previousButtonLevelIndexList.Count - 1])
            {
                previousButtonLevelIndexList.RemoveAt(previousButtonLevelIndexList.Count-1);
                previousButtonIndexList.RemoveAt(previousButtonIndexList.Count - 1);
            }

            if (previousButtonLevelIndexList.Count>0)
            {
                // Peeks rather than pops: the target stays on the stack and is only removed by the
                // check above on a later Back.
                lastButtonLevelIndex = previousButtonLevelIndexList[previousButtonLevelIndexList.Count - 1];
                lastButtonIndex = previousButtonIndexList[previousButtonIndexList.Count - 1];
                lastCategoryFilterString = string.Empty;
                lastSubmenuType = "submenu";

                if (debugEnable && Debug.isDebugBuild)
                {
                    Debug.Log(this.gameObject.name + ": BackButton: lastButtonLevelIndex: " + lastButtonLevelIndex + " , lastButtonIndex: " + lastButtonIndex);
                }

                // The previous flag is passed on as saveCurrentMenu, and the flag is reset to true
                // for the next Back.
                bool lastIgnoreCurrentMenu = ignoreCurrentMenu;
                ignoreCurrentMenu = true;

                SwitchToMenuLevel(DefaultMenuButtonType.none, lastButtonLevelIndex, lastButtonIndex, lastCategoryFilterString, lastSubmenuType, true, lastIgnoreCurrentMenu);

            }
            else
            {
                // No history is left, so the menu returns to the top-level list, which also clears
                // the stacks.
                ignoreCurrentMenu = true;

                ShowTopLevelMenu(true);
            }
        }
        else
        {
            if (debugEnable && Debug.isDebugBuild)
            {
                Debug.Log(this.gameObject.name + ": BackButton: B");
            }

            // Already at the top level, so Back hides the menu.
            ToggleMenu();
        }
    }

    public void Setup()
    {
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + ": Setup: ");
        }

        // Fetches the singleton again in case it did not exist yet when Start ran.
        if (amInstance == null)
        {
            amInstance = AmazonRDSManager.Instance;
        }

        if(amInstance != null && amInstance.menuStructureDataList!=null)
        {
            topLevelMenuItemCount = amInstance.menuStructureDataList.Count;
        }

        // Shown whenever the menu opens; BackButton then either steps back or closes the menu.
        backButton.gameObject.SetActive(true);

        refreshUpdate = true;
        needToRefreshCanvas = false;
        frameCountDelay = 0;

        // Reopening with saved history and a submenu last shown goes through BackButton, which
        // steps back through the history, instead of rebuilding the top level.
        if(previousButtonLevelIndexList.Count == 0 || topLevelMenuIndex<0)
        {
            ShowTopLevelMenu(true);
        }
        else
        {
            BackButton();
        }

    }

    /// <summary>
    /// Rows are identified by buttonLevelIndex (-1 for a top-level row, otherwise the parent menu
    /// index) and buttonIndex. Submenu types open a deeper list and other types start a category
    /// search. Top-level rows go to fixed screens, to All Books, or to their own submenu list.
    /// </summary>
    public void SwitchToMenuLevel(DefaultMenuButtonType defaultMenuButtonType, int buttonLevelIndex, int buttonIndex, string categoryFilterString, string submenuType, bool fromBackButton = false, bool saveCurrentMenu = true)
    {
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + ": SwitchToMenuLevel: A buttonLevelIndex: " + buttonLevelIndex + " ,buttonIndex: " + buttonIndex + " , " + categoryFilterString);
        }

        // Stored before any branch so ShowSubLevelMenu can fall back to these when there is
        // nothing to list.
        selectedMenuType = submenuType;
        selectedMenuValue = categoryFilterString;

        if (buttonLevelIndex != -1)
        {
            if (ServerUtils.IsConnectedToInternet())
            {
                // Case-insensitive substring test, so any type containing submenu, such as the
                // value BackButton passes, opens a list rather than a search.
                if (submenuType.ToLower().Contains("submenu"))
                {
                    if (saveCurrentMenu)
                    {
                        // The value pushed onto the level stack is currentButtonIndex. It is
                        // skipped when the top already holds that value, so back-to-back calls
                        // don't push it twice.
                        if (previousButtonLevelIndexList.Count == 0 || previousButtonLevelIndexList[previousButtonLevelIndexList.Count - 1] != currentButtonIndex)
                        {
                            if (debugEnable && Debug.isDebugBuild)
                            {
                                Debug.Log(this.gameObject.name + ": SwitchToMenuLevel: adding to previousButtonLevelIndexList: currentButtonIndex: " + currentButtonIndex + " , buttonIndex: "+ buttonIndex);
                            }

                            previousButtonLevelIndexList.Add(currentButtonIndex);
                            previousButtonIndexList.Add(buttonIndex);
                        }
                    }

                    currentButtonLevelIndex = buttonLevelIndex;
                    currentButtonIndex = buttonIndex;
                    currentSubmenuType = submenuType;

                    if (debugEnable && Debug.isDebugBuild)
                    {
                        Debug.Log(this.gameObject.name + ": SwitchToMenuLevel: C lastButtonLevelIndex: " + lastButtonLevelIndex + " ,lastButtonIndex: " + lastButtonIndex + " , " + categoryFilterString);
                    }

                    if (debugEnable && Debug.isDebugBuild)
                    {
                        Debug.Log(this.gameObject.name + ": SwitchToMenuLevel: currentSubmenuType: " + currentSubmenuType);
                    }

                    ShowSubLevelMenu(buttonLevelIndex, buttonIndex, true);
                }
                else
                {
                    GetMenuResults(categoryFilterString, submenuType);
                }
            }
            else
            {
                // Without a connection, neither lists nor searches are attempted.
                ShopController.instance.GotoAlternativeScreenWhenNoInternetConnection();
            }
        }
        else
        {
            lastButtonLevelIndex = currentButtonIndex = -1;
            lastCategoryFilterString = string.Empty;
            lastSubmenuType = currentSubmenuType = string.Empty;

            lastButtonIndex = currentButtonIndex = buttonIndex;
            currentMenuType = string.Empty;

            // Home only exists when there are more than two top-level rows, so with two rows, row
            // 0 is matched against My Books instead.
            if (_data.Count>2 && buttonIndex == homeMenuIndex)
            {
                ShopController.instance.GotoHome();
            }
            else if(buttonIndex == myBooksMenuIndex)
            {
                ShopController.instance.GotoMyBooks();
            }
            else if (buttonIndex == searchMenuIndex)
            {
                ShopController.instance.GotoSearch();
            }
            else if (buttonIndex == supportMenuIndex)
            {
                ShopController.instance.GotoSupport();
            }
            else if (buttonIndex == accountMenuIndex)
            {
                ShopController.instance.GotoAccount();
            }
            else
            {
                // The fixed screens above open offline; All Books and submenu lists need a
                // connection.
                if (ServerUtils.IsConnectedToInternet())
                {
                    if (buttonIndex == allBooksMenuIndex)
                    {
                        SetUpAllBooks();
                    }
                    else
                    {
                        lastButtonLevelIndex = currentButtonLevelIndex = -1;
                        lastButtonIndex = currentButtonIndex = buttonIndex;

                        if (debugEnable && Debug.isDebugBuild)
                        {
                            Debug.Log(this.gameObject.name + ": SwitchToMenuLevel: B lastButtonLevelIndex: " + lastButtonLevelIndex + " ,lastButtonIndex: " + lastButtonIndex + " , " + categoryFilterString);
                        }

                        // Back navigation must not push again. A -1 marker is only pushed when the
                        // top is not already -1, so consecutive top-level choices keep one marker
                        // holding the first row index pushed.
                        if (!fromBackButton)
                        {
                            if (previousButtonLevelIndexList.Count == 0 || previousButtonLevelIndexList[previousButtonLevelIndexList.Count - 1] != -1)
                            {
                                if (debugEnable && Debug.isDebugBuild)
                                {
                                    Debug.Log(this.gameObject.name + ": SwitchToMenuLevel: adding to previousButtonLevelIndexList:");
                                }

                                previousButtonLevelIndexList.Add(-1);
                                previousButtonIndexList.Add(buttonIndex);
                            }
                        }

                        // Lists the direct submenus of top-level row buttonIndex; submenu index 0
                        // only passes the range check in ShowSubLevelMenu.
                        ShowSubLevelMenu(buttonIndex, 0, false);
                    }
                }
                else
                {
                    NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired", false));
                }
            }
        }
    }

    //---------------------------------------------------
    //---------------------------------------------------
    // enhanced scroller delegate methods...
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        // Row count equals the number of labels; 0 gives an empty list.
        return _data.Count;
    }

    /// <summary>
    /// Every row uses this fixed height, whatever its data index.
    /// </summary>
    private const int CELL_VIEW_HEIGHT = 200;

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + ": GetCellViewSize: dataIndex: " + dataIndex);
        }

        return CELL_VIEW_HEIGHT;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // With no data, no view is fetched and the previous value of cellView is returned.
        if (_data.Count > 0)
        {
            cellView = scroller.GetCellView(subCategoryItemPrefab) as DynamicButton;
            // Each row receives the shared currentMenuType and topLevelMenuIndex of the current
            // list, plus its own dataIndex.
            cellView.SetData(_data[dataIndex], currentMenuType, topLevelMenuIndex, dataIndex);

            dynamicButtons.Add(cellView);

            // Enabled for the first row only.
            cellView.EnablePanelLineTop(dataIndex == 0);
        }

        return cellView;
    }

    //---------------------------------------------------
    //---------------------------------------------------

    public void CleanUp ()
    {
        // Counterpart of Setup: hides backButton and stops the scroll snapping in Update.
        backButton.gameObject.SetActive(false);

        refreshUpdate = false;
        needToRefreshCanvas = false;
        frameCountDelay = 0;
    }

    //---------------------------------------------------
    //---------------------------------------------------

    public void OnLocalisationEvent()
    {
        // Rebuilds the top-level list in the new language; a submenu on screen is left as is.
        LocaliseLabelsAndUpdateMenu(true);
    }

    private void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable so a disabled menu gets no language events.
        LocalizationManager.OnLocalizeEvent += OnLocalisationEvent;
    }

    private void OnDisable()
    {
        LocalizationManager.OnLocalizeEvent -= OnLocalisationEvent;
        debugButtonTapCount = 0;
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

            // Created here, so the stacks exist before Start runs.
            previousButtonLevelIndexList = new List<int>();
            previousButtonIndexList = new List<int>();

            thisRT = GetComponent<RectTransform>();

            RescaleSideMenuWidth();
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    private void Start()
    {
        // The scroller queries GetNumberOfCells, GetCellViewSize and GetCellView on this object.
        myScroller.Delegate = this;
        amInstance = AmazonRDSManager.Instance;

        // Starts empty; _data is filled when the menu is first shown.
        _data = new List<string>();

        // Resolved before ToggleLanguage below, which writes it into the label.
        localisedArabicTerm = arabicTerm.GetTranslationFromEnglish("Arabic ");

        debugButtonTapCount = 0;

        ToggleLanguage();    // Start off in English

        // Leaves the menu hidden with backButton off.
        CleanUp();
    }

    private void Update()
    {
        // Runs once after each InitialiseScroller while the menu is open. Forcing canvas updates
        // around setting the position to 1 shows the first row at the top.
        if (refreshUpdate && !initialisedOnFirstFrame)
        {
            initialisedOnFirstFrame = true;
            Canvas.ForceUpdateCanvases();
            scrollRect.verticalNormalizedPosition = 1.0f;
            Canvas.ForceUpdateCanvases();
        }
        else if (needToRefreshCanvas)
        {
            // The refresh lasts three frames: frame 0 captures the position, and frames 0 to 2
            // reapply it around forced canvas updates. On frame 2 (frameCountDelay > 1) the flag
            // is cleared.
            if (frameCountDelay == 0)
            {
                verticalNormalisedPos = scrollRect.verticalNormalizedPosition;
            }
            else if (frameCountDelay > 1)
            {
                needToRefreshCanvas = false;
            }

            Canvas.ForceUpdateCanvases();
            scrollRect.verticalNormalizedPosition = verticalNormalisedPos;
            Canvas.ForceUpdateCanvases();

            frameCountDelay++;
        }
    }

    private void InitialiseScroller()
    {
        // The flag blocks nested calls while the scroller reloads.
        if (!initialising)
        {
            initialising = true;

            // A fresh list, since the reload below creates every visible cell again.
            dynamicButtons = new List<DynamicButton>();

            myScroller.ClearAll();
            // A scroll factor of 0 starts the reload at the beginning of the list.
            myScroller.ReloadData(0f);

            frameCountDelay = 0;

            // Lets Update snap the list to the top on the next frame.
            initialisedOnFirstFrame = false;

            initialising = false;
        }
    }

    private void RescaleSideMenuWidth()
    {
        screenRatio = DeviceUtils.GetDeviceScreenRatio();

        switch (screenRatio)
        {
            case DeviceUtils.ScreenRatioTypes.FourThree:
            case DeviceUtils.ScreenRatioTypes.Square:
                dynamicMenuWidth = MENU_WIDTH_NARROW;
                isNarrowMenuWidth = true;
                break;
            case DeviceUtils.ScreenRatioTypes.SixteenNine:
            default:
                dynamicMenuWidth = MENU_WIDTH_DEFAULT;
                isNarrowMenuWidth = false;
                break;
        }
        // Sets the width; the height delta is 0.
        thisRT.sizeDelta = new Vector2(dynamicMenuWidth, 0f);
    }

    private void ShowTopLevelMenu(bool show)
    {
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + ": ShowTopLevelMenu: show: " + show);
        }

        // Returning to the top level always discards the back history, whether or not it is shown.
        previousButtonLevelIndexList.Clear();
        previousButtonIndexList.Clear();

        ignoreCurrentMenu = true;

        if (show)
        {
            _data.Clear();

            if (amInstance != null)
            {
                // Retranslate data...
                LocaliseLabels();

                // Worked example with 5 entries: rows read Home, My Books, All Books, Account,
                // Support. With 6 entries, row 3 takes its own name from the data. With 2 entries
                // the rows are My Books then Account; with 3, Home, My Books, Support. Index
                // fields not assigned in a pass keep their earlier values.
                int localMenuStructureDataListCnt = amInstance.menuStructureDataList.Count;

                for (int j = 0; j < localMenuStructureDataListCnt; j++)
                {
                    if(localMenuStructureDataListCnt>2 && j == 0)
                    {
                        homeMenuIndex = 0;
                        _data.Add(menuTitleHome);
                    }
                    else if (localMenuStructureDataListCnt == 2 && j == 0)
                    {
                        myBooksMenuIndex = 0;
                        _data.Add(menuTitleMyBooks);
                    }
                    else if (localMenuStructureDataListCnt > 2 && j == 1)
                    {
                        myBooksMenuIndex = 1;
                        _data.Add(menuTitleMyBooks);
                    }
                    else if (localMenuStructureDataListCnt == 2 && j == 1)
                    {
                        accountMenuIndex = j;
                        _data.Add(menuTitleAccount);
                    }
                    else if(j== localMenuStructureDataListCnt-2)
                    {
                        accountMenuIndex = j;
                        _data.Add(menuTitleAccount);
                    }
                    else if (j== localMenuStructureDataListCnt - 1)
                    {
                        supportMenuIndex = j;
                        _data.Add(menuTitleSupport);
                    }
                    else if(j== myBooksMenuIndex+1)
                    {
                        // Recorded as 2, the row it lands on when Home and My Books fill rows 0
                        // and 1; it is reached only with five or more entries.
                        allBooksMenuIndex = 2;
                        _data.Add(menuTitleAllBooks);
                    }
                    else
                    {
                        // Rows between the fixed entries use the name of the matching entry in the
                        // data.
                        string name = amInstance.menuStructureDataList[j].name;
                        _data.Add(name);
                    }
                }

                _data.TrimExcess();


                // Marks the top level as shown and resets the current position to row 0.
                topLevelMenuIndex = -1;
                lastButtonLevelIndex = currentButtonLevelIndex = topLevelMenuIndex;
                lastButtonIndex = currentButtonIndex = 0;
                lastCategoryFilterString = string.Empty;
                lastSubmenuType = currentSubmenuType = string.Empty;
                currentMenuType = string.Empty;

                // The first submenu type of the first entry is passed to every top-level row; with
                // no submenus it stays empty.
                if (amInstance.menuStructureDataList != null && amInstance.menuStructureDataList.Count > 0 && amInstance.menuStructureDataList[0].submenu.Count>0)
                {
                    currentMenuType = amInstance.menuStructureDataList[0].submenu[0].type;
                }

                InitialiseScroller();
            }
        }
        else
        {
            CleanUp();
        }
    }

    private void ShowSubLevelMenu(int parentMenuIndex, int submenuIndex, bool isSubmenu)
    {
        // The list is rebuilt from scratch, and on the fallback path below it stays empty.
        _data.Clear();
        currentMenuType = string.Empty;

        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + ": ShowSubLevelMenu: parentMenuIndex: " + parentMenuIndex + " ,submenuIndex: " + submenuIndex);
        }

        // Lists rows only when the parent index is valid and has submenus; otherwise the stored
        // selection becomes a category search.
        if (parentMenuIndex >= 0 && amInstance != null && amInstance.menuStructureDataList.Count>parentMenuIndex && amInstance.menuStructureDataList[parentMenuIndex].submenu != null && amInstance.menuStructureDataList[parentMenuIndex].submenu.Count>0)
        {
            if (amInstance.menuStructureDataList[parentMenuIndex].submenu.Count>0 && submenuIndex >= 0)
            {
                if (isSubmenu)
                {
                    if (debugEnable && Debug.isDebugBuild)
                    {
                        Debug.Log(this.gameObject.name + ": ShowSubLevelMenu: A parentMenuIndex: " + parentMenuIndex + " ,submenuIndex: " + submenuIndex + " , currentMenuType: " + currentMenuType);
                    }

                    // Second level: lists the children of submenu[submenuIndex] by value;
                    // currentMenuType ends as the type of the last child.
                    int localSubSubmenusCnt = amInstance.menuStructureDataList[parentMenuIndex].submenu[submenuIndex].submenu.Count;

                    for (int j = 0; j < localSubSubmenusCnt; j++)
                    {
                        string name = amInstance.menuStructureDataList[parentMenuIndex].submenu[submenuIndex].submenu[j].value;
                        currentMenuType = amInstance.menuStructureDataList[parentMenuIndex].submenu[submenuIndex].submenu[j].type;

                        _data.Add(name);
                    }
                }
                else
                {
                    if (debugEnable && Debug.isDebugBuild)
                    {
                        Debug.Log(this.gameObject.name + ": ShowSubLevelMenu: B parentMenuIndex: " + parentMenuIndex + " ,submenuIndex: " + submenuIndex + " , currentMenuType: " + currentMenuType);
                    }

                    if (amInstance.menuStructureDataList[parentMenuIndex].submenu.Count>0)
                    {
                        currentMenuType = amInstance.menuStructureDataList[parentMenuIndex].submenu[0].type;
                    }

                    // First level: lists the parent's submenus by value; the loop leaves
                    // currentMenuType as the type of the last submenu.
                    int localSubmenusCnt = amInstance.menuStructureDataList[parentMenuIndex].submenu.Count;

                    for (int j = 0; j < localSubmenusCnt; j++)
                    {
                        string name = amInstance.menuStructureDataList[parentMenuIndex].submenu[j].value;
                        currentMenuType = amInstance.menuStructureDataList[parentMenuIndex].submenu[j].type;

                        _data.Add(name);
                    }
                }
            }
            else
            {
                currentMenuType = amInstance.menuStructureDataList[parentMenuIndex].submenu[submenuIndex].type;

                if (debugEnable && Debug.isDebugBuild)
                {
                    Debug.Log(this.gameObject.name + ": ShowSubLevelMenu: C parentMenuIndex: " + parentMenuIndex + " ,submenuIndex: " + submenuIndex + " , currentMenuType: " + currentMenuType);
                }

                int localSubmenusCnt = amInstance.menuStructureDataList[parentMenuIndex].submenu.Count;

                for (int j = 0; j < localSubmenusCnt; j++)
                {
                    string name = amInstance.menuStructureDataList[parentMenuIndex].submenu[j].value;

                    _data.Add(name);
                }
            }

            _data.TrimExcess();

            // From here on, BackButton treats the menu as a submenu.
            topLevelMenuIndex = parentMenuIndex;

            InitialiseScroller();
        }
        else
        {
            if (debugEnable && Debug.isDebugBuild)
            {
                Debug.Log(this.gameObject.name + ": ShowSubLevelMenu: D parentMenuIndex: " + parentMenuIndex + " ,submenuIndex: " + submenuIndex);
            }

            // Uses the values SwitchToMenuLevel stored, since this method has no category of its
            // own.
            GetMenuResults(selectedMenuValue, selectedMenuType);
        }
    }

    private void SetUpAllBooks()
    {
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + ": SetUpAllBooks: ");
        }

        CategoryFilter filter = new CategoryFilter();
        filter.format = string.Empty;
        List<string> categoryList = new List<string>();

        if (ServerUtils.IsConnectedToInternet())
        {
            // Under the subscription model the user must be authorised; otherwise the call does
            // nothing.
            if (!AppBranding.isSubscriptionModel || UserEntityManager.Instance.IsAuthorised())
            {
                // Passes an empty category list with the All Books title.
                AmazonRDSManager.Instance.SetupCategoryList(categoryList, menuTitleAllBooks);
                ShopController.instance.GotoCategoriesResults(menuTitleAllBooks, true);
            }
        }
        else
        {
            NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired", false));
        }
    }

    private void GetMenuResults(string categoryFilterString, string submenuType)
    {
        // Cleared so the next BackButton keeps the history entry for the menu the results came
        // from.
        ignoreCurrentMenu = false;

        CategoryFilter filter = new CategoryFilter();
        filter.format = string.Empty;

        // The list gets the URL-escaped value, while the title and the age call get the raw
        // string.
        string escapedUrlEncodedString = WWW.EscapeURL(categoryFilterString);
        List<string> categoryList = new List<string> { escapedUrlEncodedString };

        // Only age differs, calling SetupCategoryAge with the raw value; category, product and any
        // other type take the same list path.
        switch (submenuType)
        {
            case "age":
                if (debugEnable && Debug.isDebugBuild)
                {
                    Debug.Log(this.gameObject.name + ": GetMenuResults: age: submenuType: " + submenuType);
                }

                AmazonRDSManager.Instance.SetupCategoryAge(categoryFilterString);
                break;

            case "category":
                if (debugEnable && Debug.isDebugBuild)
                {
                    Debug.Log(this.gameObject.name + ": GetMenuResults: category: submenuType: " + submenuType);
                }

                AmazonRDSManager.Instance.SetupCategoryList(categoryList, categoryFilterString);
                break;

            case "product":
                if (debugEnable && Debug.isDebugBuild)
                {
                    Debug.Log(this.gameObject.name + ": GetMenuResults: product: submenuType: " + submenuType);
                }

                AmazonRDSManager.Instance.SetupCategoryList(categoryList, categoryFilterString);
                break;

            default:
                if (debugEnable && Debug.isDebugBuild)
                {
                    Debug.Log(this.gameObject.name + ": GetMenuResults: default: submenuType: " + submenuType);
                }

                AmazonRDSManager.Instance.SetupCategoryList(categoryList, categoryFilterString);
                break;
        }

        // Opens the results with the raw value as the title, whichever branch ran.
        ShopController.instance.GotoCategoriesResults(categoryFilterString, true);
    }

    private void LocaliseLabelsAndUpdateMenu(bool refreshMenus = false)
    {
        if (!isLocalising)
        {
            isLocalising = true;

            LocaliseLabels();

            // Only the top-level list is rebuilt; submenu rows come from data values and are left
            // untouched.
            if (refreshMenus && topLevelMenuIndex < 0)
            {
                ShowTopLevelMenu(true);
            }

            isLocalising = false;
        }
    }

    private void LocaliseLabels()
    {
        // All five fixed titles are refreshed together for the current language before any
        // top-level rebuild uses them.
        menuTitleHome = TranslationManager.GetTranslation("Menu/MenuHome", false);
        menuTitleMyBooks = TranslationManager.GetTranslation("Menu/MenuMyBooks", false);
        menuTitleAllBooks = TranslationManager.GetTranslation("Menu/MenuAllBooks", false);
        menuTitleAccount = TranslationManager.GetTranslation("Menu/MenuAccount", false);
        menuTitleSupport = TranslationManager.GetTranslation("Menu/MenuSupport", false);
    }
}
