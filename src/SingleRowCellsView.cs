/*
 * Lays out one row of BookCell views in a GridLayoutGroup, taking a slice of a BookShopData list
 * that begins at a given index. Both data methods size the grid cells so the given column count
 * fills the row width. They align the grid right to left when the localization needs it and set
 * the row's minimum height. Then they fill the first columnCount cells that have data and clean up
 * the rest. SetData skips entries marked as internal buttons and loads covers from their URL,
 * while SetDataForStoredProduct uses a local thumbnail when the download manager reports one.
 * Update tracks whether the first cell lies outside the area between the top and bottom panels.
 */
using System.Collections.Generic;
using com.dradanor.utils;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
public class SingleRowCellsView : BaseCellView
{
	public int numberOfColumns;

	[SerializeField]
	private float numberOfColumnsFloat;

	public int maxNumberOfRows = 1;

	public bool enforceMaxRows = true;

	private GridLayoutGroup grid;

	[SerializeField]
	private RectTransform rt;

	private LayoutElement layoutEl;

	[SerializeField]
	private BookCell[] cells;

	/// <summary>
	/// This fixed height is used both for grid.cellSize.y and for the row's minimum height.
	/// </summary>
	private float cellHeight = 550f;

	/// <summary>
	/// Read once in Setup and compared against in Update every frame.
	/// </summary>
	private Vector2 panelTopPos;

	private Vector2 panelBottomPos;

	/// <summary>
	/// These flags are recomputed each frame by Update from cells[0] and cleared in OnEnable.
	/// </summary>
	public bool topOutsideOfView;

	public bool centreOutsideOfView;

	public bool bottomOutsideOfView;

	[SerializeField]
	private float rectWidth;

	private List<BookShopData> bookShopDataList;

	/// <summary>
	/// Gives the position in bookShopDataList of the entry shown by cells[0]; cell i shows entry
	/// bookDataIndex + i.
	/// </summary>
	[SerializeField]
	private int bookDataIndex;

	private BookCell currentCell;

	private bool debugEnable;

	public int NumberOfCellsInRow
	{
		get
		{
			return numberOfColumns;
		}
	}

	private void OnEnable()
	{
		topOutsideOfView = false;
		bottomOutsideOfView = false;
		centreOutsideOfView = false;
	}

	private void OnDisable()
	{
	}

	/// <summary>
	/// Expects Awake to have set grid, and cellWidth and columnCount to be non-zero, otherwise the
	/// float divisions below give infinity or NaN.
	/// </summary>
	public void SetDataForStoredProduct(List<BookShopData> bookShopDataList, int startingIndex, int columnCount, float cellWidth, float rectWidth)
	{
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(gameObject.name + ": SingleRowCellsView: SetData: ");
		}
		this.bookShopDataList = bookShopDataList;
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(gameObject.name + " SingleRowCellsLayout: SetData: rectWidth: " + rectWidth + " ,cellWidth: " + cellWidth);
		}
		float cellsAcross = rectWidth / cellWidth;
		numberOfColumnsFloat = columnCount;
		numberOfColumns = columnCount;
		// Spreads the leftover width over the columns. For example, rectWidth 1000, cellWidth 300
		// and 3 columns give cellsAcross 3.333, extra (0.333×300)/3 ≈ 33.3, and a cell width of
		// about 333.3.
		float extraCellWidth = (cellsAcross - numberOfColumnsFloat) * cellWidth / numberOfColumnsFloat;
		grid.cellSize = new Vector2(cellWidth + extraCellWidth, cellHeight);
		grid.childAlignment = ((!LocalizationManager.IsRight2Left) ? TextAnchor.UpperLeft : TextAnchor.UpperRight);
		if (!enforceMaxRows)
		{
			// With 6 cells and 4 columns this gives CeilToInt(1.5) = 2 rows, so minHeight becomes
			// (550 + spacing.y) × 2.
			maxNumberOfRows = Mathf.CeilToInt(cells.Length / numberOfColumnsFloat);
		}
		if (layoutEl != null)
		{
			layoutEl.minHeight = (cellHeight + grid.spacing.y) * maxNumberOfRows;
		}
		bookDataIndex = startingIndex;
		for (int i = 0; i < cells.Length; i++)
		{
			int dataIndex = bookDataIndex + i;
			// Only the first columnCount cells can be filled even when more cells exist, and cells
			// past the end of the data are cleaned up.
			if (i < numberOfColumns && dataIndex < bookShopDataList.Count)
			{
				cells[i].gameObject.SetActive(true);
				// The image here is 50 units narrower than the grid cell, against 20 in SetData.
				cells[i].SetImageWidth(cellWidth + extraCellWidth - 50f);
				cells[i].ResetZ();
				PopulateCellUsingStoredProduct(cells[i], bookShopDataList[dataIndex]);
			}
			else
			{
				if (Debug.isDebugBuild && debugEnable)
				{
					Debug.Log(gameObject.name + " SingleRowCellsLayout: SetData: A - SetActive( false )");
				}
				cells[i].CleanUp();
			}
		}
	}

	/// <summary>
	/// Runs the same layout steps as SetDataForStoredProduct and differs only in marker filtering,
	/// the image margin and how covers are loaded.
	/// </summary>
	public override void SetData(List<BookShopData> bookShopDataList, int startingIndex, int columnCount, float cellWidth, float rectWidth)
	{
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(gameObject.name + ": SingleRowCellsView: SetData: ");
		}
		this.bookShopDataList = bookShopDataList;
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(gameObject.name + " SingleRowCellsLayout: SetData: rectWidth: " + rectWidth + " ,cellWidth: " + cellWidth);
		}
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(gameObject.name + " SingleRowCellsLayout: SetData: this.bookShopDataList.Count: " + this.bookShopDataList.Count);
		}
		float cellsAcross = rectWidth / cellWidth;
		numberOfColumnsFloat = columnCount;
		numberOfColumns = columnCount;
		float extraCellWidth = (cellsAcross - numberOfColumnsFloat) * cellWidth / numberOfColumnsFloat;
		grid.cellSize = new Vector2(cellWidth + extraCellWidth, cellHeight);
		grid.childAlignment = ((!LocalizationManager.IsRight2Left) ? TextAnchor.UpperLeft : TextAnchor.UpperRight);
		if (!enforceMaxRows)
		{
			maxNumberOfRows = Mathf.CeilToInt(cells.Length / numberOfColumnsFloat);
		}
		if (layoutEl != null)
		{
			layoutEl.minHeight = (cellHeight + grid.spacing.y) * maxNumberOfRows;
		}
		bookDataIndex = startingIndex;
		for (int i = 0; i < cells.Length; i++)
		{
			int dataIndex = bookDataIndex + i;
			// An entry whose title equals INTERNAL_BUTTON_MARKER leaves its cell cleaned up, so
			// that slot shows no book.
			if (i < numberOfColumns && dataIndex < bookShopDataList.Count && !bookShopDataList[dataIndex].title.Equals(MainShopScreen.INTERNAL_BUTTON_MARKER))
			{
				cells[i].gameObject.SetActive(true);
				cells[i].SetImageWidth(cellWidth + extraCellWidth - 20f);
				cells[i].ResetZ();
				PopulateCell(cells[i], bookShopDataList[dataIndex]);
			}
			else
			{
				if (Debug.isDebugBuild && debugEnable)
				{
					Debug.Log(gameObject.name + " SingleRowCellsLayout: SetData: A - SetActive( false )");
				}
				cells[i].CleanUp();
			}
		}
	}

	public RectTransform GetRectTransform()
	{
		if (rt == null)
		{
			rt = GetComponent<RectTransform>();
		}
		return rt;
	}

	private void Awake()
	{
		// Serialized cells win; otherwise it collects every BookCell below this object, inactive
		// ones included, in hierarchy order.
		if (cells == null || cells.Length == 0)
		{
			cells = gameObject.GetComponentsInChildren<BookCell>(true);
		}
		Setup();
	}

	private void Start()
	{
	}

	private void Update()
	{
		if (cells != null && cells[0].isActiveAndEnabled)
		{
			// Only cells[0] is checked, and only on y. A y at or below zero counts as outside,
			// just as a y beyond the panel position does.
			topOutsideOfView = cells[0].topLeftPos.y >= panelTopPos.y || cells[0].topLeftPos.y <= 0f;
			bottomOutsideOfView = cells[0].bottomRightPos.y <= 0f || cells[0].bottomRightPos.y > panelBottomPos.y;
			centreOutsideOfView = cells[0].centrePos.y > panelBottomPos.y || cells[0].centrePos.y <= 0f;
		}
	}

	private void Setup()
	{
		if (grid == null)
		{
			grid = GetComponent<GridLayoutGroup>();
		}
		if (grid != null)
		{
			grid.childAlignment = ((!LocalizationManager.IsRight2Left) ? TextAnchor.UpperLeft : TextAnchor.UpperRight);
		}
		if (rt == null)
		{
			rt = GetComponent<RectTransform>();
		}
		if (layoutEl == null)
		{
			layoutEl = GetComponent<LayoutElement>();
		}
		// PanelTop and PanelBottom instances must exist when Awake runs, and these positions are
		// never refreshed afterwards.
		panelTopPos = PanelTop.Instance.GetPanelTopPosition();
		panelBottomPos = PanelBottom.Instance.GetPanelBottomPosition();
	}

	private void PopulateCellUsingStoredProduct(BookCell cell, BookShopData bookData)
	{
		cell.SetData(bookData);
		cell.SetAppStoreID(bookData.appStoreID);
		cell.SetTitle(bookData.title);
		string thumbnailPathAndFilename = string.Empty;
		// A thumbnail path found locally wins over loading the cover from imageThumbnailURL.
		bool thumbnailFound = BookDownloadManager.Instance.GetBookThumbnailPathAndFilename(bookData.appStoreID, out thumbnailPathAndFilename);
		if (thumbnailFound)
		{
			cell.LoadThumbnailFromPath(thumbnailPathAndFilename);
		}
		else
		{
			cell.LoadCover(bookData.appStoreID, bookData.imageThumbnailURL);
		}
		cell.UpdateState();
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(gameObject.name + ": PopulateCellUsingStoredProduct: " + bookData.appStoreID + " , " + thumbnailPathAndFilename);
		}
	}

	private void PopulateCell(BookCell cell, BookShopData bookData)
	{
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(gameObject.name + ": PopulateCell: " + bookData.appStoreID + " , " + bookData.imageThumbnailURL);
		}
		cell.SetData(bookData);
		cell.SetAppStoreID(bookData.appStoreID);
		cell.SetTitle(bookData.title);
		cell.LoadCover(bookData.appStoreID, bookData.imageThumbnailURL);
		// Runs once for every filled cell, before that cell's UpdateState is called.
		ShopController.instance.ResetDeletingBooks();
		cell.UpdateState();
	}
}
