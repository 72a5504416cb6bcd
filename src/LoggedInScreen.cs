/*
 * Shows the account panel for a logged-in user. On every enable, and again whenever the
 * localisation manager raises its event, it rewrites each present label with translated text. It
 * also shows the account status in red when urgent and white otherwise, fills in the logged-in
 * email, sets the screen title and enables the menu bar's logout button. The subscribe button is
 * hidden in Start.
 */
using UnityEngine;

using UnityEngine.UI;

using com.dradanor.analytics;
using com.dradanor.utils;
using com.dradanor.nativeMedia;
using com.dradanor.platform;

public class LoggedInScreen : MonoBehaviour 
{	
	public Text textLoggedIn;
	public Text textLoggedInEmailAddress;

	public Text textLabelLogout;

	public Text textLabelAccountStatus;
	
	public Text textLabelResetPassword;
	public Text textLabelSupport;
	
	public Text textLabelRestoreInfo;
	public Text textLabelRestore;
	
	public Text textLabelLegal;
	
	public Text textRequiredValidSubscription;
	public Text textLabelActivatedDevices;
	
	public Button buttonSubscribeURL;

	/// <summary>
	/// Opens a fixed external page in the system browser through Application.OpenURL.
	/// </summary>
	public void OpenSubscribeInfoURL()
	{
		Application.OpenURL("http://subscribe-info.example");	
	}

	void OnLocalisationEvent()
	{
		LocaliseLabels();
	}

	void OnEnable()
	{
		// Paired with the unsubscribe in OnDisable, so only an active screen reacts to language
		// changes.
		I2.Loc.LocalizationManager.OnLocalizeEvent += OnLocalisationEvent;

		LocaliseLabels();
	}
	
	void OnDisable()
	{
		I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalisationEvent;
	}
	
	void Awake()
	{
	}
	
	void Start () 
	{
		if(buttonSubscribeURL != null)
		{
			buttonSubscribeURL.gameObject.SetActive(false);
		}
	}

	
	
	private void LocaliseLabels()
	{
		// Filled by GetAccountTypeAsString. When the status label is missing, both the text and
		// colour steps are skipped.
		bool accountIsUrgent = false;
		
		if(textLabelAccountStatus != null)
		{
			textLabelAccountStatus.text = UserEntityManager.GetAccountTypeAsString(out accountIsUrgent);
		}
		
		if(textLabelAccountStatus != null)
		{
			textLabelAccountStatus.color = accountIsUrgent == true ? AppColours.red : AppColours.white;
		}
		
		if(textLabelLogout != null)
		{
			textLabelLogout.text = TranslationManager.GetTranslation("Button/ButtonLogout");
		}
				
		if(textLabelResetPassword != null)
		{
			textLabelResetPassword.text = TranslationManager.GetTranslation("Button/ButtonForgot");
		}
		
		if(textLabelSupport != null)
		{
			textLabelSupport.text = TranslationManager.GetTranslation("Button/ButtonSupport");
		}

		if(textRequiredValidSubscription != null)
		{
			textRequiredValidSubscription.text = TranslationManager.GetTranslation("Text/MsgValidSubscriptionRequired");
		}
	
		if(textLabelRestoreInfo != null)
		{
			textLabelRestoreInfo.text = TranslationManager.GetTranslation("Text/MsgLoggedInRestore");
		}
		
		if(textLabelRestore != null)
		{
			textLabelRestore.text = TranslationManager.GetTranslation("Button/ButtonRestore");
		}

		if(textLabelLegal != null)
		{
			textLabelLegal.text = TranslationManager.GetTranslation("Button/ButtonLegal");
		}
		
		bool isUserLoggedIn = UserEntityManager.Instance.IsUserLoggedIn();
		
		// If the user is not logged in, these two labels keep whatever text they already had.
		if(isUserLoggedIn == true)
		{
			textLoggedIn.text = TranslationManager.GetTranslation("Text/MsgLoggedInAs");
			textLoggedInEmailAddress.text = UserEntityManager.Instance.EmailAddress;
		}		

		if(ShopController.instance != null)
		{
			ShopController.instance.SetScreenTitle(TranslationManager.GetTranslation("Menu/MenuAccount"));
		}

		if(MenuBar.Instance != null)
		{
			MenuBar.Instance.EnableLogOutButton(true);
		}
	}
}
