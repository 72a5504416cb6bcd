/*
 * Controls a single menu bar: it styles the title by text direction and menu width, and switches
 * between three header buttons (my books, login, logout). Awake registers the first instance as
 * Instance, fills unset references from named children, applies the colours and shows the my-books
 * button. Later copies destroy their own GameObject. Turning any button on through its Enable
 * method turns the other two off.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuBar : MonoBehaviour
{
    public Text textMenuTitle;

	public Button buttonMyBooks;
	public Button buttonLogin;
	public Button buttonLogout;
	Image imageMenuBar;
	public Text textLogInLabel;
	public Text textLogOutLabel;

	const int FONT_SIZE_DEFAULT_NARROW = 65;

	const int FONT_SIZE_RTL_NARROW = 85;

	const int FONT_SIZE_DEFAULT = 65;

	const int FONT_SIZE_RTL = 85;

	bool debugEnable = false;

	public static MenuBar Instance { get; private set; }

	public void SetTitle( string title )
	{
		if (debugEnable && Debug.isDebugBuild) {
			Debug.Log (this.gameObject.name + " : SetTitle: " + title);
		}

		if (debugEnable && Debug.isDebugBuild) {
			Debug.Log (this.gameObject.name + " : English  title: " + title + " ,title.IsRightToLeftLanguage(): " + title.IsRightToLeftLanguage ());
		}

		// Right-to-left titles get the RTL menu font and size 85, and other titles get size 65.
		// The narrow and normal widths currently share the same size for each direction. The font
		// is changed only when LocalisationFonts exists.
		if (title.IsRightToLeftLanguage())
		{//right-to-left language
			if (LocalisationFonts.Instance != null)
				textMenuTitle.font = LocalisationFonts.Instance.defaultRTLMenuFont;

			// A missing DynamicSideMenu counts as normal width.
			if (DynamicSideMenu.Instance != null && DynamicSideMenu.Instance.isNarrowMenuWidth)
			{
				// Setting resizeTextMaxSize as well stops best-fit from growing the text past the
				// chosen size.
				textMenuTitle.resizeTextMaxSize = FONT_SIZE_RTL_NARROW;
				textMenuTitle.fontSize = FONT_SIZE_RTL_NARROW;
			}
			else
			{
				textMenuTitle.resizeTextMaxSize = FONT_SIZE_RTL;
				textMenuTitle.fontSize = FONT_SIZE_RTL;
			}



		}
		else
		{//left-to-right language
			if (LocalisationFonts.Instance != null)
				textMenuTitle.font = LocalisationFonts.Instance.defaultMenuFont;

			if (DynamicSideMenu.Instance != null && DynamicSideMenu.Instance.isNarrowMenuWidth)
			{
				textMenuTitle.resizeTextMaxSize = FONT_SIZE_DEFAULT_NARROW;
				textMenuTitle.fontSize = FONT_SIZE_DEFAULT_NARROW;
			}
			else
			{
				textMenuTitle.resizeTextMaxSize = FONT_SIZE_DEFAULT;
				textMenuTitle.fontSize = FONT_SIZE_DEFAULT;
			}

		}

		textMenuTitle.text = title;
	}

    public void DisableLocalMenuButtons()
    {
		// Each call passes false, so none of them hides anything else.
		EnableMyBooksButton (false);
		EnableLoginButton (false);
		EnableLogOutButton (false);
    }

	public void EnableMyBooksButton(bool enable)
	{
		buttonMyBooks.gameObject.SetActive (enable);
		// Only true cascades, and the cascaded calls pass false, so the mutual calls stop after
		// one level. For example, EnableLoginButton(true) calls EnableMyBooksButton(false) and
		// EnableLogOutButton(false).
		if (enable) {
			EnableLoginButton (false);
			EnableLogOutButton (false);
		}
	}

	public void EnableLoginButton(bool enable)
	{
		buttonLogin.gameObject.SetActive (enable);
		// The label is translated again on every call, even when hiding.
		LocaliseLoginButton ();

		if (enable) {
			EnableMyBooksButton (false);
			EnableLogOutButton (false);
		}
	}

	public void EnableLogOutButton(bool enable)
	{
		buttonLogout.gameObject.SetActive (enable);
		LocaliseLogoutButton ();

		if (enable) {
			EnableMyBooksButton (false);
			EnableLoginButton (false);
		}
	}

	public void LocaliseLogoutButton()
	{
		// Skipped when no label was found.
		if (textLogOutLabel != null)
		{
			textLogOutLabel.text = TranslationManager.GetTranslation("Button/ButtonLogout", true);
		}
	}

	public void LocaliseLoginButton()
	{
		if (textLogInLabel != null) 
		{
			textLogInLabel.text = TranslationManager.GetTranslation("Button/ButtonLogin", true);
		}
	}

	void OnEnable()
	{
	}


	void OnDisable()
	{
	}

	void Awake() {

        // Only the first instance becomes Instance.
        if (Instance == null)
        {
            Instance = this;

            //find Game objects in the child hierarchy
           
            if (textMenuTitle == null)
                textMenuTitle = this.transform.Find("TextMenuTitle").GetComponent<Text>();

			if (buttonMyBooks == null)
				buttonMyBooks = this.transform.Find("MyBooksButton").GetComponent<Button>();

			if (buttonLogin == null)
				buttonLogin = this.transform.Find("LoginButton").GetComponent<Button>();

			if (buttonLogout == null)
				buttonLogout = this.transform.Find("LogoutButton").GetComponent<Button>();

			// Runs after the button lookups, so labels come from whichever buttons were found.
			if (textLogInLabel == null && buttonLogin != null)
				textLogInLabel = buttonLogin.gameObject.GetComponentInChildren<Text> ();

			if (textLogOutLabel == null && buttonLogout != null)
				textLogOutLabel = buttonLogout.gameObject.GetComponentInChildren<Text> ();

			// Needs an Image on this same GameObject.
			imageMenuBar = this.gameObject.GetComponent<Image> ();
			imageMenuBar.color = AppColours.colorMenuBar;

			if (textMenuTitle != null)
				textMenuTitle.color = AppColours.colorMenuTitle;

			// The menu bar starts with only the my-books button shown.
			EnableMyBooksButton (true);

        }
        else
        {
            // Instance keeps pointing at the first menu bar.
            GameObject.Destroy(this.gameObject);
        }

    }

	/// <summary>
	/// Setup happens in Awake, so Instance exists before other scripts' Start runs.
	/// </summary>
	void Start()
	{
		
	}
}
