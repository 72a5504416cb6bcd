/*
 * Shows the legal terms screen. Setup records which account submenu opened it, sets the agree
 * label and screen title, and leaves the agree button enabled only if the user has not yet agreed.
 * Agreeing records the choice, disables the button and continues into the create-account or login
 * flow. Each time the screen is enabled, the next Update scrolls it to the top once.
 */
using UnityEngine;

using UnityEngine.UI;

using com.dradanor.analytics;
using com.dradanor.utils;
using com.dradanor.nativeMedia;

public class LegalScreen : MonoBehaviour 
{	
	public Button buttonAgreeToTermsAndConditions;
	public Text textLabelAgree;
	
	public ScrollRect scrollRect;

	public Transform content;

	private bool refreshUpdate = false;

	[SerializeField] private AccountScreen.SubMenuType calledFromSubMenu;

	private bool debugEnable = false;

	public void Setup(AccountScreen.SubMenuType calledFromSubMenu)
	{
		this.calledFromSubMenu = calledFromSubMenu;

		textLabelAgree.text = TranslationManager.GetTranslation("Button/ButtonAgree");
		
		ShopController.instance.SetScreenTitleFromStringRef("Text/TitleLegal");

		buttonAgreeToTermsAndConditions.interactable = !UserEntityManager.Instance.HasAgreedToTermsAndConditions();
	}

	public void ButtonAgreedToTermsAndConditions()
	{
		if(debugEnable && Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + ": ButtonAgreedToTermsAndConditions: calledFromSubMenu: " + calledFromSubMenu);
		}
		
		UserEntityManager.Instance.SetAgreedToTermsAndConditions();

		if(buttonAgreeToTermsAndConditions != null)
		{
			buttonAgreeToTermsAndConditions.interactable = false;				
		}

		// Only createAccount and login lead onward; any other submenu value leaves the user on
		// this screen.
		switch(calledFromSubMenu)
		{
			case AccountScreen.SubMenuType.createAccount:
			{
				AccountScreen.Instance.ButtonCreateAccount(true);
			}
			break;

			case AccountScreen.SubMenuType.login:
			{
				AccountScreen.Instance.GotoLoginScreen();
			}
			break;
		}	   
	}

	void OnEnable()
	{
		if(scrollRect == null)
		{
			scrollRect = GetComponent<ScrollRect>();
		}

		refreshUpdate = true;
	}
	
	void OnDisable()
	{
		refreshUpdate = false;
	}

	void Awake()
	{
		// Replaces any inspector-set button with the child at PanelBottom/ButtonAgree, and takes
		// the label from that button's first child Text.
		buttonAgreeToTermsAndConditions = transform.Find("PanelBottom/ButtonAgree").gameObject.GetComponent<Button>();
		
		if(buttonAgreeToTermsAndConditions != null)
		{
			textLabelAgree = buttonAgreeToTermsAndConditions.gameObject.GetComponentInChildren<Text>();
		}
	}
	
	void Start () 
	{
		
	}
	
	void Update () 
	{
		// Canvases are updated before and after setting the position, so the content layout is
		// current when the scroll rect moves to the top.
		if(refreshUpdate == true)
		{
			Canvas.ForceUpdateCanvases();
			
			if(scrollRect != null)
			{
				scrollRect.verticalNormalizedPosition = 1.0f;
			}

			Canvas.ForceUpdateCanvases();
			
			refreshUpdate = false;
		}	
	}
}
