/*
 * Runs a button cell that forwards taps to ShopController.instance.MenuButtonTapped, skipping the
 * call when there is no controller. Awake finds the RectTransform and LayoutElement if they are
 * unassigned and sets the minimum height to BUTTON_HEIGHT_LONG.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonShowMeMoreCellView : BaseCellView
{
	public LayoutElement layout;

	[SerializeField]
	private RectTransform rt;

	public const int BUTTON_HEIGHT_LONG = 300;

	private bool debugEnable;

	public void ButtonAction()
	{
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(": ButtonShowMeMoreCellView: ButtonAction: ");
		}
		if (ShopController.instance != null)
		{
			ShopController.instance.MenuButtonTapped();
		}
	}

	/// <summary>
	/// Relies on layout being set, which Setup does from this object when it is unassigned.
	/// </summary>
	public void SetLayoutMinHeight(int minHeight)
	{
		layout.minHeight = minHeight;
	}

	public override void SetData(int cellIndex)
	{
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(": ButtonShowMeMoreCellView: SetData: ");
		}
		// Only records the index; nothing shown in the cell depends on it.
		this.cellIndex = cellIndex;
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
		Setup();
	}

	private void Start()
	{
	}

	private void Setup()
	{
		if (rt == null)
		{
			rt = GetComponent<RectTransform>();
		}
		if (layout == null)
		{
			layout = GetComponent<LayoutElement>();
		}
		SetLayoutMinHeight(BUTTON_HEIGHT_LONG);
	}
}
