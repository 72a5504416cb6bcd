/*
 * Scroller cell that shows the shop's featured-books banner. Awake fills in the RectTransform and
 * LayoutElement from the same GameObject when they are not set in the Inspector.
 * SetLayoutMinHeight sizes the cell and its heading by screen orientation. SetData records the
 * cell index and shows the banner only when featured books exist.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

public class BannerCellView : BaseCellView
{
    public GameObject shopBannerGO;
    public LayoutElement layout;

    public LayoutElement panelHeadingLayoutElement;


    [SerializeField]
    private RectTransform rt;
    [SerializeField]
    private float rectWidth;
    private bool debugEnable = false;

    public const int PANEL_HEADING_HEIGHT_WIDE = 150;
    public const int PANEL_HEADING_HEIGHT_LONG = 180;

    public int panelHeadingHeight = PANEL_HEADING_HEIGHT_LONG;


    public void SetLayoutMinHeight(int minHeight)
    {
        layout.minHeight = minHeight;

        //Adjust the heading height.
        if (panelHeadingLayoutElement != null)
        {
            // The height is re-read from the screen on every call, so calling this again after a
            // rotation updates the heading.
            panelHeadingHeight = GetPanelHeadingHeight();
            panelHeadingLayoutElement.minHeight = panelHeadingHeight;
        }
    }

    public static int GetPanelHeadingHeight()
    {
        // Width strictly greater than height gives 150, anything else gives 180. So 1920x1080
        // gives 150, while 1080x1920 or a square screen gives 180.
        return Screen.width > Screen.height ? PANEL_HEADING_HEIGHT_WIDE : PANEL_HEADING_HEIGHT_LONG;
    }

    public override void SetData(int cellIndex)
    {
        if (Debug.isDebugBuild && debugEnable)
        { Debug.Log(this.gameObject.name + ": SingleRowCellsView: SetData: "); }

        this.cellIndex = cellIndex;

        if (shopBannerGO != null)
        {
            // With a FeaturedCount of 0, the banner object is deactivated.
            shopBannerGO.SetActive(AmazonRDSManager.Instance.FeaturedCount > 0);
        }
    }


    /// <summary>
    /// Looks the component up once and caches it in rt for later calls.
    /// </summary>
    public RectTransform GetRectTransform()
    {
        if (rt == null)
        {
            rt = this.GetComponent<RectTransform>();
        }
        return rt;
    }


    // Use this for initialization
    void Awake()
    {
        Setup();
    }

    // Use this for initialization
    void Start()
    {

    }

    private void Setup()
    {
        if (rt == null)
        {
            rt = this.GetComponent<RectTransform>();
        }


        if (layout == null)
        {
            layout = this.GetComponent<LayoutElement>();
        } 
    }
}
