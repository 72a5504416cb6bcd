/*
 * A side-menu cell for a scrolling list. It shows a localized label, tints its background while
 * pressed and colours its text when the shop screen changes. SetData stores the button's routing
 * values and builds the label, prefixing or suffixing an age title for "age" submenus.
 * SetButtonLabel then picks the font and size range, and GetNumberOfRows wraps the text and counts
 * its lines. After each enable, Update calls GetNumberOfRows once and grows the row height to fit.
 * A click hands the stored values to DynamicSideMenu.SwitchToMenuLevel.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;

public class DynamicButton : EnhancedScrollerCellView, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    public Text txtButtonLabel;
    public Button button;
    public Image buttonImage;
    public DefaultMenuButtonType defaultMenuButtonType;
    public GameObject panelLineTop;
    public GameObject panelLineBottom;
    [SerializeField]
    private ShopScreenType buttonType = ShopScreenType.Categories;
    public LayoutElement layoutElement;
    [SerializeField]
    private int buttonIndex;
    [SerializeField]
    private string subCategoryFilter = string.Empty;
    [SerializeField]
    private string submenuType = string.Empty;
    [SerializeField]
    private string strButtonLabel;
    [SerializeField]
    private int buttonLevelIndex = -1;
    const int FONT_SIZE_DEFAULT_NARROW_MAX = 59;
    const int FONT_SIZE_RTL_NARROW_MAX = 65;
    const int FONT_SIZE_DEFAULT_MAX = 72;
    const int FONT_SIZE_RTL_MAX = 79;
    /// <summary>
    /// Each min size is the max minus its delta, so a label can shrink by at most 10 points, e.g.
    /// 72 down to 62.
    /// </summary>
    const int FONT_SIZE_DEFAULT_MIN_DELTA = 10;
    const int FONT_SIZE_RTL_MIN_DELTA = 10;
    const int MAX_CHARACTERS = 15;
    [SerializeField]
    private int lineCount;
    /// <summary>
    /// Height per text line. A label wrapped into 3 lines gets a minHeight of 450.
    /// </summary>
    const int MULTIPLE_MENU_ITEM_HEIGHT = 150;
    [SerializeField]
    private bool refreshUpdate = false;
    [SerializeField]
    private bool isAgeLabel;
    [SerializeField]
    private bool isRTL;
    [SerializeField]
    private int maxCharsPerLine = 20;
    private bool debugEnable = false;

    public void EnablePanelLineTop(bool enable)
    {
        if (debugEnable && Debug.isDebugBuild)
            Debug.Log(gameObject.name + " : EnablePanelLineTop: " + enable);

        panelLineTop.SetActive(enable);
    }
    public void EnablePanelLineBottom(bool enable)
    {
        panelLineBottom.SetActive(enable);
    }
    public void OnModifyLocalization()
    {
        // Right-to-left locales anchor the label to the right edge, others to the left.
        txtButtonLabel.alignment = LocalizationManager.IsRight2Left ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
    }
    void SetButtonLabel(string buttonLabel, bool isAge)
    {
        // Read from the label text itself, not from the current locale.
        isRTL = buttonLabel.IsRightToLeftLanguage();
        isAgeLabel = isAge;

        // The trimmed label is kept in strButtonLabel because GetNumberOfRows rewraps from it
        // later.
        string checkedForRTL = strButtonLabel = buttonLabel.RemoveEndCarriageReturn();
        if (txtButtonLabel != null)
        {
            if(debugEnable && Debug.isDebugBuild)
                Debug.Log(gameObject.name + " : SetButtonLabel: " + buttonLabel + " ,checkedForRTL: " + checkedForRTL + " ,isRTL: " + isRTL);

            // Overflow stops Unity from wrapping; line breaks come only from the newlines that
            // GetNumberOfRows inserts.
            txtButtonLabel.horizontalOverflow = HorizontalWrapMode.Overflow;

            if (isRTL)
            {
                txtButtonLabel.font = LocalisationFonts.Instance.defaultRTLMenuFont;
                 

                // A narrow menu lowers the cap, for example to 65 with a minimum of 55 for
                // right-to-left text, against 79 and 69 when wide.
                if (DynamicSideMenu.Instance.isNarrowMenuWidth)
                {
                    txtButtonLabel.resizeTextMaxSize = FONT_SIZE_RTL_NARROW_MAX;
                    txtButtonLabel.resizeTextMinSize = FONT_SIZE_RTL_NARROW_MAX - FONT_SIZE_RTL_MIN_DELTA;
                    txtButtonLabel.fontSize = FONT_SIZE_RTL_NARROW_MAX;
                }
                else
                {

                    txtButtonLabel.resizeTextMaxSize = FONT_SIZE_RTL_MAX;
                    txtButtonLabel.resizeTextMinSize = FONT_SIZE_RTL_MAX - FONT_SIZE_RTL_MIN_DELTA;
                    txtButtonLabel.fontSize = FONT_SIZE_RTL_MAX;
                }
            }
            else
            {
                txtButtonLabel.font = LocalisationFonts.Instance.defaultMenuFont;
                if (DynamicSideMenu.Instance.isNarrowMenuWidth)
                {
                    txtButtonLabel.resizeTextMaxSize = FONT_SIZE_DEFAULT_NARROW_MAX;
                    txtButtonLabel.resizeTextMinSize = FONT_SIZE_DEFAULT_NARROW_MAX - FONT_SIZE_DEFAULT_MIN_DELTA;
                    txtButtonLabel.fontSize = FONT_SIZE_DEFAULT_NARROW_MAX;
                }
                else
                {
                    txtButtonLabel.resizeTextMaxSize = FONT_SIZE_DEFAULT_MAX;
                    txtButtonLabel.resizeTextMinSize = FONT_SIZE_DEFAULT_MAX - FONT_SIZE_DEFAULT_MIN_DELTA;
                    txtButtonLabel.fontSize = FONT_SIZE_DEFAULT_MAX;
                }
            }


            txtButtonLabel.text = checkedForRTL;

            GetNumberOfRows();
        }

 
    }


    public void SetData(string subCategoryFilter, string submenuType, int buttonLevelIndex, int buttonIndex)
    {
        this.subCategoryFilter = subCategoryFilter;
        this.submenuType = submenuType;
        this.buttonLevelIndex = buttonLevelIndex;
        this.buttonIndex = buttonIndex;

        string buttonLabel = subCategoryFilter.CapitaliseEachWord();
        bool buttonLabelIsRTL = buttonLabel.IsRightToLeftLanguage();

        // The comparison ignores case. An age label in a right-to-left locale is reversed with the
        // translated title after it; otherwise the title comes first.
        if (submenuType.ToLower().Equals("age"))
        {
            if (LocalizationManager.IsRight2Left)
            {
                buttonLabelIsRTL = true;
                buttonLabel = buttonLabel.Reverse() + TranslationManager.GetTranslation("Text/TitleAge");
            }
            else
            {
                buttonLabel = TranslationManager.GetTranslation("Text/TitleAge") + buttonLabel;
            }
        }

        if (debugEnable && Debug.isDebugBuild)
            Debug.Log(gameObject.name + ": SetData: buttonLabelIsRTL: " + buttonLabelIsRTL);

        // isAge is true only for "age" submenus whose label is right-to-left or whose locale is
        // right-to-left. Only those labels skip the rewrap in GetNumberOfRows.
        SetButtonLabel(buttonLabel, buttonLabelIsRTL && submenuType.ToLower().Equals("age"));
    }
    /// <summary>
    /// Sets the button's image color for selected or not.
    /// </summary>
    /// <param name="enable"></param>
    public void Selected(bool enable)
    {
        // Pink while pressed, blue otherwise. OnPointerDown and OnPointerUp switch between them.
        buttonImage.color = enable ? AppColours.pink : AppColours.blue;
    }

    private void OnEnable()
    {
        if (ShopController.instance != null)
        {
            // Subscription happens only if ShopController exists when the cell is enabled.
            ShopController.instance.OnScreenChanged += OnScreenChanged;
        }

        Selected(false);
        // Defers the line count to Update, after the label and layout have been set.
        refreshUpdate = true;
    }

    private void OnDisable()
    {
        if (ShopController.instance != null)
        {
            ShopController.instance.OnScreenChanged -= OnScreenChanged;
        }

        refreshUpdate = false;
    }

    private void OnDestroy()
    {
        if (ShopController.instance != null)
        {
            // Unsubscribing here as well as in OnDisable keeps the controller from holding a
            // destroyed cell.
            ShopController.instance.OnScreenChanged -= OnScreenChanged;
        }

        refreshUpdate = false;
    }

    void Awake()
    {
        if (txtButtonLabel != null)
        {
            // Gives the label its default colour before any screen-change event arrives.
            txtButtonLabel.color = AppColours.colorMenuTitle;
        }
    }

    void Start()
    {

    }

    private void Update()
    {
        if (refreshUpdate)
        {
            GetNumberOfRows();

            // Only multi-line labels raise minHeight. A single line leaves the existing value
            // unchanged.
            if (lineCount > 1)
            {
                layoutElement.minHeight = MULTIPLE_MENU_ITEM_HEIGHT * lineCount;
            }

            refreshUpdate = false;
        }
    }

    int GetNumberOfRows()
    {
        Canvas.ForceUpdateCanvases();
        TextGenerator textGen = new TextGenerator();
        // Age labels keep this count, because the branch below that recounts is skipped for them.
        lineCount = textGen.lineCount;

        if (debugEnable && Debug.isDebugBuild)
            Debug.Log(gameObject.name + ": GetNumberOfRows: lineCount: " + lineCount);

        if (!isAgeLabel)
        {
            if (isRTL)
            {
                // Wrapping width is 15 + 4 = 19 characters per line.
                maxCharsPerLine = MAX_CHARACTERS + 4;
                bool lastTransformIsRTL;
                string checkedForRTL = strButtonLabel.GetRTL(maxCharsPerLine, true, out lastTransformIsRTL, true).RemoveEndCarriageReturn();
                txtButtonLabel.text = checkedForRTL;
                // The count is the number of newlines plus one, so a label wrapped once counts as
                // 2 lines.
                lineCount = checkedForRTL.GetNewLineCount();
                lineCount++;

                txtButtonLabel.horizontalOverflow = HorizontalWrapMode.Overflow;
            }
            else
            {
                maxCharsPerLine = MAX_CHARACTERS + 4;

                bool lastTransformIsRTL;
                // Left-to-right labels are also run through GetRTL, but only to count lines. The
                // text shown comes from InsertNewline below.
                string checkedForRTL = strButtonLabel.GetRTL(maxCharsPerLine, true, out lastTransformIsRTL, true).RemoveEndCarriageReturn();

                lineCount = checkedForRTL.GetNewLineCount();
                lineCount++;

                int deltaAdded = 0;

                // deltaAdded receives the number of characters inserted and is not used
                // afterwards.
                txtButtonLabel.text = strButtonLabel.InsertNewline(maxCharsPerLine, out deltaAdded);

                txtButtonLabel.horizontalOverflow = HorizontalWrapMode.Overflow;
            }
        }

        return lineCount;
    }


    /// <summary>
    /// Updates the color of the button label selected and default colours.
    /// </summary>
    /// <param name="shopScreenType"></param>
    private void OnScreenChanged(ShopScreenType shopScreenType)
    {
        if (txtButtonLabel != null)
        {
            // The label takes the selected colour only when the new screen equals buttonType;
            // every other screen restores the default title colour.
            txtButtonLabel.color = shopScreenType == buttonType ? AppColours.selectedColor : AppColours.colorMenuTitle;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Selected(true);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Selected(false);
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        // Sends the values stored by SetData, so SetData must run before the cell is clicked.
        DynamicSideMenu.Instance.SwitchToMenuLevel(defaultMenuButtonType, buttonLevelIndex, buttonIndex, subCategoryFilter, submenuType);
    }

}
