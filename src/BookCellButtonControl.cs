/*
 * Maps a product's store status onto a cell button's caption, background colour and the
 * CellButtonState it returns, and offers smaller setters for a waiting caption, a queue colour and
 * plain text. UpdateState picks a translation key and a colour for each status, then writes both
 * through SetButtonText. For the purchasable case it asks IAPManager for the product's price
 * string. Awake fills any unassigned Text or Image reference from this object or its children, and
 * the setters do nothing for a reference that is still null.
 */
using UnityEngine;
using UnityEngine.UI;

public class BookCellButtonControl : MonoBehaviour
{
	public Text buttonText;

	public Image buttonBackground;

	public bool isCollection;

	/// <summary>
	/// Holds the last state chosen by UpdateState and is None until the first call.
	/// </summary>
	private CellButtonState buttonState = CellButtonState.None;

	private bool debugEnable;

	/// <summary>
	/// Returns the same state it stores in buttonState. The isCollection argument overwrites the
	/// field, and makeSemiTransparent only matters in the non-collection availableToDownload case.
	/// </summary>
	public CellButtonState UpdateState(ProductIDState status, string appStoreID, bool isCollection, bool makeSemiTransparent = false)
	{
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log("BookCellButtonControl: UpdateState");
		}
		string text = string.Empty;
		this.isCollection = isCollection;
		// Cases that assign no colour keep this default, namely availableToPurchase and
		// subscriptionExpired.
		Color color = AppColours.colorButtonDownload;
		switch (status)
		{
		case ProductIDState.storeUnavailable:
			buttonState = CellButtonState.StoreUnavailable;
			text = TranslationManager.GetTranslation("Button/ButtonUnavailable", true);
			color = AppColours.colorButtonUnavailable;
			break;
		case ProductIDState.fetchingStoreData:
			// While store data is being fetched it reports StoreUnavailable, but with the
			// price-unavailable caption and the download colour.
			buttonState = CellButtonState.StoreUnavailable;
			text = TranslationManager.GetTranslation("Button/ButtonPriceUnavailable", true);
			color = AppColours.colorButtonDownload;
			break;
		case ProductIDState.availableToDownload:
			if (isCollection)
			{
				buttonState = CellButtonState.View;
				text = TranslationManager.GetTranslation("Button/ButtonView", true);
				color = AppColours.colorButtonView;
			}
			else
			{
				buttonState = CellButtonState.AvailableToDownload;
				text = TranslationManager.GetTranslation("Button/ButtonDownload", true);
				color = AppColours.colorButtonDownload;
				if (makeSemiTransparent)
				{
					// Only alpha changes, so an opaque download colour is drawn at half opacity.
					color.a = 0.5f;
				}
			}
			break;
		case ProductIDState.free:
			buttonState = CellButtonState.AvailableToDownload;
			text = TranslationManager.GetTranslation("Button/ButtonDownload", true);
			color = AppColours.colorButtonDownload;
			break;
		case ProductIDState.availableToPurchase:
		{
			buttonState = CellButtonState.AvailableToBuy;
			string productPrice = IAPManager.Instance.GetProductPrice(appStoreID);
			// A null or empty price falls back to the price-unavailable caption.
			text = ((!string.IsNullOrEmpty(productPrice)) ? productPrice : TranslationManager.GetTranslation("Button/ButtonPriceUnavailable", true));
			break;
		}
		case ProductIDState.purchased:
			if (isCollection)
			{
				// A purchased collection shows the View caption and colour but reports
				// AvailableToDownload, whereas the availableToDownload collection case reports
				// View.
				buttonState = CellButtonState.AvailableToDownload;
				text = TranslationManager.GetTranslation("Button/ButtonView", true);
				color = AppColours.colorButtonView;
			}
			else
			{
				buttonState = CellButtonState.AvailableToDownload;
				text = TranslationManager.GetTranslation("Button/ButtonDownload", true);
				color = AppColours.colorButtonDownload;
			}
			break;
		case ProductIDState.downloaded:
			buttonState = CellButtonState.Downloaded;
			text = TranslationManager.GetTranslation("Button/ButtonRead", true);
			color = AppColours.colorButtonRead;
			break;
		case ProductIDState.subscriptionExpired:
			buttonState = CellButtonState.SubscriptionExpired;
			text = TranslationManager.GetTranslation("Button/ButtonSubscribe", true);
			break;
		case ProductIDState.editMode:
			buttonState = CellButtonState.Deleting;
			text = TranslationManager.GetTranslation("Button/ButtonDelete", true);
			color = AppColours.colorButtonDelete;
			break;
		case ProductIDState.error:
			buttonState = CellButtonState.Error;
			text = TranslationManager.GetTranslation("Button/ButtonError", true);
			color = AppColours.colorButtonError;
			break;
		// Any status not listed above is handled exactly like error.
		default:
			buttonState = CellButtonState.Error;
			text = TranslationManager.GetTranslation("Button/ButtonError", true);
			color = AppColours.colorButtonError;
			break;
		}
		SetButtonText(text, color);
		return buttonState;
	}

	/// <summary>
	/// Shows the waiting caption in the download-queue colour, at half alpha when isEditMode is
	/// true.
	/// </summary>
	public void SetButtonWaiting(bool isEditMode)
	{
		SetButtonText(TranslationManager.GetTranslation("Button/ButtonWaiting", true));
		SetButtonDownloadColour(isEditMode);
	}

	public void SetButtonDownloadColour(bool isEditMode)
	{
		if (buttonBackground != null)
		{
			Color color = AppColours.colorButtonDownloadQueue;
			if (isEditMode)
			{
				color.a = 0.5f;
			}
			buttonBackground.color = color;
		}
	}

	public void SetButtonText(string buttonTxt)
	{
		if (buttonText != null)
		{
			buttonText.text = buttonTxt;
		}
	}

	public void SetButtonText(string buttonTxt, Color buttonColor)
	{
		SetButtonText(buttonTxt);
		if (buttonBackground != null)
		{
			buttonBackground.color = buttonColor;
		}
	}

	/// <summary>
	/// Inspector assignments win; otherwise it uses the Image on this object and the first Text
	/// found on it or its children.
	/// </summary>
	private void Awake()
	{
		if (buttonBackground == null)
		{
			buttonBackground = GetComponent<Image>();
		}
		if (buttonText == null)
		{
			buttonText = GetComponentInChildren<Text>();
		}
	}

	private void Start()
	{
	}
}
