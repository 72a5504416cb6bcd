/*
 * Runs the shop's account section: sign-up, login, logout, password-reset requests, purchase
 * restore and the terms panel. Button handlers check the email and password stored on
 * UserEntityManager, connectivity and terms agreement, then start one of four coroutines that post
 * to the account server, each guarded by its own in-flight flag. Replies update the user entity
 * (session token, device counts, expiry dates) and pick a localised native message.
 * lastButtonPressed records the action in progress so that native dialog confirm and cancel
 * events, subscribed in LoadData and removed in OnDisable, can continue the right flow.
 * SwitchSubMenu toggles the six panel objects and records which one is current.
 */
using I2.Loc;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using com.dradanor.utils;
using com.dradanor.nativeMedia;


/// <summary>
/// Singleton shop screen. The first Awake claims Instance, and any later copy removes its own
/// AccountScreen component.
/// </summary>
public class AccountScreen : AbstractShopScreen
{
    /// <summary>
    /// Values stored in lastButtonPressed to mark the action in progress.
    /// HandleEvent_DialogConfirmed switches on it to decide what a dialog's OK does, and none means
    /// nothing is pending.
    /// </summary>
    public enum ButtonType
    {
        none,
        emailAddress,
        password,
        resetPassword,
        confirmedPassword,
        resetCode,
        forgot,
        forgotConfirm,
        requestResetCode,
        login,
        logout,
        register,
        restore,
        support,
        legal,
    }

    /// <summary>
    /// Panels that SwitchSubMenu can show. main and logout share one branch there, and the branch
    /// records whichever of the two matches the login state.
    /// </summary>
    public enum SubMenuType
    {
        main,
        createAccount,
        login,
        logout,
        termsAndConditions,
        resetPassword,
    }

    /// <summary>
    /// Panel roots for each sub menu. When left unassigned in the inspector, Awake finds them by
    /// child name, and SwitchSubMenu turns them on and off.
    /// </summary>
    public GameObject signUpMenu;
    public GameObject createAccountMenu;
    public GameObject loginScreenMenu;
    public GameObject loggedInScreenMenu;
    public GameObject termsAndConditionsSubMenu;
    public GameObject resetPasswordSubMenu;

    /// <summary>
    /// Components taken from the panels in Awake. loginScreen has its password field cleared after
    /// logout, resetPasswordScreen is initialised each time its panel opens, and legalScreen is
    /// told which panel opened the terms.
    /// </summary>
    LoginScreen loginScreen;
    ResetPasswordScreen resetPasswordScreen;
    LegalScreen legalScreen;

    const int MAX_EMAIL_CHAR_LENGTH = 30;
    const int MAX_PASSWORD_CHAR_LENGTH = 24;
    public const int MAX_RESET_CODE_CHAR_LENGTH = 24;

    /// <summary>
    /// currentSubMenu is the panel now showing. lastSubMenu remembers the panel the terms were
    /// opened from, which ShouldReturnToAccountsMenu uses to choose between returning to create
    /// account or to login.
    /// </summary>
    [SerializeField] SubMenuType currentSubMenu;
    [SerializeField] SubMenuType lastSubMenu;
    const float DELAY_BEFORE_NEXT_RESET = 5.0f; 
    /// <summary>
    /// Set by a button handler before any check or request, and reset to none when a flow ends,
    /// fails or is cancelled. The dialog handlers and SwitchSubMenu's login case read it to decide
    /// what to do next.
    /// </summary>
    [SerializeField] ButtonType lastButtonPressed;

    /// <summary>
    /// Outcome of the latest request. Each request coroutine replaces it with a fresh instance
    /// after the response arrives, then fills in the status text, counts, token or error text.
    /// </summary>
    [SerializeField] ErrorJSONReport returnedStatus;
    /// <summary>
    /// In-flight guard for registration. Like the three flags below it, it is set when its
    /// coroutine starts and cleared when the coroutine finishes, and OnDisable clears all four
    /// after stopping coroutines.
    /// </summary>
    [SerializeField] bool registeringAccount = false;
    [SerializeField] bool loggingInAccount = false;
    [SerializeField] bool loggingOutAccount = false;
    [SerializeField] bool requestingResetCode = false;
    /// <summary>
    /// Set by the login coroutine when the email error carries the reset-password code. While it is
    /// true, the coroutine leaves lastButtonPressed and the busy indicator in place, and the dialog
    /// confirm handler clears it and opens the reset panel.
    /// </summary>
    [SerializeField] bool newPasswordRequired = false;
    /// <summary>
    /// True when the raw response text contains "error", "code" and the email-taken code. Only the
    /// login coroutine reads it, to choose the email-taken message.
    /// </summary>
    [SerializeField] bool registeredEmailAlreadyUsed = false;
    /// <summary>
    /// True when the transport reported an error. It decides whether a response body is read as
    /// success data or as an error object.
    /// </summary>
    [SerializeField] bool requestErrorReturned = false;
    /// <summary>
    /// Target for back navigation, written by ShouldReturnToAccountsMenu and read by
    /// SwitchToReturnSubMenu. Call ShouldReturnToAccountsMenu first, or the target is whatever an
    /// earlier call left.
    /// </summary>
    [SerializeField] SubMenuType returnToSubMenu;

    /// <summary>
    /// Game time before which restore taps are ignored. It starts at 0, so the first tap after game
    /// time passes zero goes through.
    /// </summary>
    float timeBeforeAttemptingRestore;

    #region HELPERS

    public bool IsShowingTermsAndConditions
    {
        get
        {
            // True only while the terms panel is the recorded current sub menu. It does not check
            // whether the panel object is actually active.
            return (currentSubMenu == SubMenuType.termsAndConditions);
        }
    }

    #endregion

    #region INITIALISATION

    /// <summary>
    /// Null until the first Awake runs, and then it points at that instance.
    /// </summary>
    public static AccountScreen Instance { get; private set; }

	// Use this for initialization
	void Awake ()
    {
		// Only the first instance resolves its panels. A duplicate destroys just its own
		// AccountScreen component and leaves its GameObject in the scene.
		if(Instance == null)
        {
            Instance = this;

            // create default screens
            if (signUpMenu == null)
            {
                // transform.Find resolves a child path under this object. If the child is absent,
                // Find returns null and reading gameObject from it throws, so these names must
                // exist in the hierarchy whenever the field is left empty.
                signUpMenu = transform.Find("AccountSignUpScreen").gameObject;
            }
            if (createAccountMenu == null)
            {
                createAccountMenu = transform.Find("CreateAccountScreen").gameObject;
            }
            if (loginScreenMenu == null)
            {
                loginScreenMenu = transform.Find("LogInScreen").gameObject;
            }
            if (loggedInScreenMenu == null)
            {
                loggedInScreenMenu = transform.Find("LoggedInScreenIAP").gameObject;
            }
            if (termsAndConditionsSubMenu == null)
            {
                termsAndConditionsSubMenu = transform.Find("PanelT&Cs").gameObject;
            }
            if (resetPasswordSubMenu == null)
            {
                resetPasswordSubMenu = transform.Find("ResetPasswordScreen").gameObject;
            }
            // The component lookups run after the panel lookups so they can use panels that were
            // just found by name. A panel without the matching component leaves the field null.
            if (loginScreen == null && loginScreenMenu != null)
            {
                loginScreen = loginScreenMenu.GetComponent<LoginScreen>();
            }
            if (resetPasswordScreen == null && resetPasswordSubMenu != null)
            {
                resetPasswordScreen = resetPasswordSubMenu.GetComponent<ResetPasswordScreen>();
            }
            if (legalScreen == null && termsAndConditionsSubMenu != null)
            {
                legalScreen = termsAndConditionsSubMenu.GetComponent<LegalScreen>();
            }
        }
        else
        {
            Destroy(this);
        }
	}

    void Start ()
    {
        // Sets the shared shop title from a localisation key once, when the screen first starts.
        ShopController.instance.SetScreenTitleFromStringRef("Text/TitleAccount");
    }
    #endregion

    #region LOCALISE

    /// <summary>
    /// Apply localisation to all texts in this menu
    /// </summary>
    public void OnLocalisationEvent()
    {
        // Runs whenever I2 localisation raises its language-change event; OnEnable subscribes this
        // method and OnDisable removes it.
        LocaliseLabels();
    }

    void LocaliseLabels()
    {
    }
    #endregion

    #region REGISTRATION & LOGIN

    /// <summary>
    /// Only logs, and only with debugEnable on; it changes no state.
    /// </summary>
    public void HandleUserAccountCreationSuccess()
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + ": HandleUserAccountCreationSuccess: ");
        }
    }

    public void HandleUserAccountCreationFailure()
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + ": HandleUserAccountCreationFailure: ");
        }
        // Clears the registered flag that ButtonCreateAccount and ButtonLogin set before their
        // requests. ButtonRestore reads this flag to choose between the login prompt and the
        // register prompt.
        UserEntityManager.Instance.HasRegisteredEmailAddress = false;
    }

    public void ButtonSubscribe()
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + ": ButtonSubscribe: ");
        }
        // Acts only when a session token is stored; without one the tap does nothing.
        if (UserEntityManager.Instance.HasSessionToken())
        {
            // launch web page for subscribing
            string sessionID = UserEntityManager.Instance.SessionToken;
            string subscriptionURL = "https://app.storyshelf.example/subscription/[sessionToken]";
            // Puts the session token in place of the placeholder in the subscription page address,
            // then opens the result in the system browser.
            subscriptionURL = subscriptionURL.Replace("[sessionToken]", sessionID);
            Application.OpenURL(subscriptionURL);
            return;
        }
    }

    public void GotoCreateAccountScreen()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": GotoCreateAccountScreen: ");
        }
        // The form is opened only when online. Offline, the pending action is cleared and a
        // connection message is shown instead.
        if (ServerUtils.IsConnectedToInternet())
        {
            // switch to create account screen
            SwitchSubMenu(SubMenuType.createAccount);
        }
        else
        {
            lastButtonPressed = ButtonType.none;
            NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired"));
        }
    }

    /// <summary>
    /// Checks run in order: stored email and password, then terms agreement, then connectivity, and
    /// registration starts only if all pass. Passing true also switches to the create-account panel
    /// before the connectivity check. If the terms are not agreed, the terms panel opens instead.
    /// </summary>
    public void ButtonCreateAccount(bool createAccount = false)
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": ButtonCreateAccount: ");
        }
        if (!string.IsNullOrEmpty(UserEntityManager.Instance.EmailAddress) && 
            !string.IsNullOrEmpty(UserEntityManager.Instance.Password))
        {
            // Recorded before the terms and connectivity checks; the offline branch puts it back
            // to none.
            lastButtonPressed = ButtonType.register;

            // check agreed to Ts&Cs
            if (UserEntityManager.Instance.HasAgreedToTermsAndConditions())
            {

                if (createAccount)
                {
                    SwitchSubMenu(SubMenuType.createAccount);
                }

                if (ServerUtils.IsConnectedToInternet())
                {
                    // The registered flag and a local-time date string in year/month/day
                    // hour:minute:second form are stored before the server answers.
                    // HandleUserAccountCreationFailure is the shown method that clears the flag
                    // again.
                    UserEntityManager.Instance.HasRegisteredEmailAddress = true;
                    UserEntityManager.Instance.RegistrationDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    // A second tap while registration is running starts nothing; the coroutine
                    // checks the same flag again itself.
                    if (!registeringAccount)
                    {
                        StartCoroutine(PollPostRegisterAccount(UserEntityManager.Instance.EmailAddress, UserEntityManager.Instance.Password));
                    }
                }
                else
                {
                    lastButtonPressed = ButtonType.none;
                    NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired"));
                }
            }
            else
            {
                // Opens the terms panel. ButtonTermsAndConditions stores the current panel in
                // lastSubMenu so that back can return to it.
                ButtonTermsAndConditions();
            }
        }
        else
        {
            // The email is tested first, so with both fields empty the user sees only the email
            // prompt.
            lastButtonPressed = ButtonType.none;

            if (string.IsNullOrEmpty(UserEntityManager.Instance.EmailAddress))
            {
                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgEmailAddressRequired"));
            }
            else
            {
                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgMissingPassword"));
            }
        }
    }

    public void GotoLoginScreen()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": GotoLoginScreen: ");
        }
        // Offline, the login panel is not opened; the pending action is cleared and a connection
        // message is shown.
        if (ServerUtils.IsConnectedToInternet())
        {
            // switch to login screen
            SwitchSubMenu(SubMenuType.login);
        }
        else
        {
            lastButtonPressed = ButtonType.none;
            NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired"));
        }
    }

    /// <summary>
    /// Performs the same checks as ButtonCreateAccount but posts to login. SwitchSubMenu also calls
    /// it when the login panel opens while lastButtonPressed is still login, which resends a login
    /// recorded earlier.
    /// </summary>
    public void ButtonLogin()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": ButtonLogin: ");
        }
        if (!string.IsNullOrEmpty(UserEntityManager.Instance.EmailAddress) &&
            !string.IsNullOrEmpty(UserEntityManager.Instance.Password))
        {
            lastButtonPressed = ButtonType.login;

            // check agreed to Ts&Cs
            if (UserEntityManager.Instance.HasAgreedToTermsAndConditions())
            {
                if (ServerUtils.IsConnectedToInternet())
                {
                    // As with registration, the registered flag and date are written before the
                    // reply, whatever the outcome.
                    UserEntityManager.Instance.HasRegisteredEmailAddress = true;
                    UserEntityManager.Instance.RegistrationDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    if (!registeringAccount)
                    {
                        // The coroutine skips its body while loggingInAccount is set, so
                        // overlapping logins do not send twice.
                        StartCoroutine(PollPostLoginAccount(UserEntityManager.Instance.EmailAddress, UserEntityManager.Instance.Password));
                    }
                }
                else
                {
                    lastButtonPressed = ButtonType.none;
                    NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired"));
                }
            }
            else
            {
                ButtonTermsAndConditions();
            }
        }
        else
        {
            lastButtonPressed = ButtonType.none;

            if (string.IsNullOrEmpty(UserEntityManager.Instance.EmailAddress))
            {
                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgEmailAddressRequired"));
            }
            else
            {
                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgMissingPassword"));
            }
        }
    }

    /// <summary>
    /// Logs out at once instead of opening a separate panel.
    /// </summary>
    public void GotoLogoutScreen()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": GotoLogoutScreen: ");
        }
        ButtonLogOut();
    }

    public void ButtonLogOut()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": ButtonLogOut: ");
        }
        // Logout needs a stored email. The session token sent to the server is read at the moment
        // the coroutine starts.
        if (!string.IsNullOrEmpty(UserEntityManager.Instance.EmailAddress))
        {
            lastButtonPressed = ButtonType.logout;

            if (ServerUtils.IsConnectedToInternet())
            {
                // A second tap while a logout request is running is ignored.
                if (!loggingOutAccount)
                {
                    StartCoroutine(PollPostLogoutAccount(UserEntityManager.Instance.SessionToken));
                }
            }
            else
            {
                lastButtonPressed = ButtonType.none;
                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired"));
            }
        }
        else
        {
            lastButtonPressed = ButtonType.none;
            NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgEmailAddressRequired"));
        }
    }

    public void ButtonSupport()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": ButtonSupport: ");
        }
        // Opens the support page in the system browser only when online.
        if (ServerUtils.IsConnectedToInternet())
        {
            Application.OpenURL("http://www.storyshelf.example/blogs/support");
        }
        else
        {
            lastButtonPressed = ButtonType.none;
            NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired"));
        }
    }
    /// <summary>
    /// Restore runs only when online, with an IAPManager present and a session token stored, and it
    /// ignores taps within three seconds of the last accepted one. When online but IAPManager is
    /// missing, nothing happens. Without a token, the message depends on whether an email was
    /// registered on this device.
    /// </summary>
    public void ButtonRestore()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": ButtonRestore: ");
        }

        if (ServerUtils.IsConnectedToInternet())
        {
            if (IAPManager.Instance != null)
            {
                // check if logged in
                if (UserEntityManager.Instance.HasSessionToken())
                {
                    if (timeBeforeAttemptingRestore < Time.time)
                    {
                        // Worked example: a tap at Time.time 10.0 sets the gate to 13.0, so taps
                        // before 13.0 are dropped and a tap at 13.5 goes through.
                        timeBeforeAttemptingRestore = Time.time + 3.0f;
                        // show busy indicator (to prevent extra clicks on the window while saving)
                        ShopController.instance.ShowBusyIndicator(true);
                        // The same handler is passed for both callbacks of GetRegisteredPurchases,
                        // so the merge below runs after either callback fires.
                        AmazonRDSManager.Instance.GetRegisteredPurchases(HandleEvent_RetrievedRegisteredPurchasesFromAccount, HandleEvent_RetrievedRegisteredPurchasesFromAccount);
                    }
                }
                else
                {
                    if (UserEntityManager.Instance.HasRegisteredEmailAddress)
                    {
                        NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgLoginRequired"));
                    }
                    else
                    {
                        NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgRegisterForAccess"));
                    }
                }
            }
        }
        else
        {
            lastButtonPressed = ButtonType.none;
            NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired"));
        }
    }

    /// <summary>
    /// Marks each purchased book and collection that has a store id as downloadable, then asks
    /// IAPManager to restore store purchases. HandleEvent_CallBackOnCompleteRestorePurchases then
    /// registers purchases back to the account. Without a BookDownloadManager, it only hides the
    /// busy indicator that ButtonRestore showed.
    /// </summary>
    public void HandleEvent_RetrievedRegisteredPurchasesFromAccount()
    {

        if (BookDownloadManager.Instance != null)
        {
            List<BookShopData> mergedBookshopData = null;
            List<BookShopData> mergedCollectionsShopData = null;
            // Both lists start as null and are filled through ref by AmazonRDSManager from its
            // purchases query.
            AmazonRDSManager.Instance.GetBookDataList(DataQueryType.purchases, ref mergedBookshopData);
            AmazonRDSManager.Instance.GetCollectionsBookDataList(DataQueryType.purchases, ref mergedCollectionsShopData);

            for (int i = 0; i < mergedBookshopData.Count; ++i)
            {
                string appStoreID = mergedBookshopData[i].appStoreID;
                // Entries with an empty or null store id are skipped and not added to the
                // downloadable set.
                if (!string.IsNullOrEmpty(appStoreID))
                {
                    BookDownloadManager.Instance.AddPurchasedProductToDownloadable(appStoreID);
                }
            }
            for (int i = 0; i < mergedCollectionsShopData.Count; ++i)
            {
                string appStoreID = mergedCollectionsShopData[i].appStoreID;
                if (!string.IsNullOrEmpty(appStoreID))
                {
                    BookDownloadManager.Instance.AddPurchasedProductToDownloadable(appStoreID);
                }
            }
            // update UI and download status to register downloaded books
            IAPManager.Instance.RestorePurchases(HandleEvent_CallBackOnCompleteRestorePurchases, null);
        }
        else
        {
            ShopController.instance.ShowBusyIndicator(false);
        }
    }

    public void ButtonResetPasswordSubMenu()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": ButtonResetPasswordSubMenu: ");
        }
        // Marks the reset action and opens the reset panel. The confirm handler's resetPassword
        // case also routes here.
        lastButtonPressed = ButtonType.resetPassword;
        SwitchSubMenu(SubMenuType.resetPassword);
    }

    /// <summary>
    /// First step of a reset-code request. With an email stored and a connection, it darkens the
    /// screen and shows a confirm dialog. Confirm reaches HandleEvent_DialogConfirmed, whose forgot
    /// case calls ButtonForgotConfirm; cancel reaches HandleEvent_DialogCancelled, which removes
    /// the overlay.
    /// </summary>
    public void ButtonForgot()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": ButtonForgot: ");
        }
        if (UserEntityManager.Instance.HasEmailAddress())
        {
            lastButtonPressed = ButtonType.forgot;

            if (ServerUtils.IsConnectedToInternet())
            {
                // The darkening overlay stays up until one of the two dialog handlers hides it.
                ShopController.instance.ShowDarkenBlockingOverlay(true);
                NativeDialogs.ShowDialogConfirm(TranslationManager.GetTranslation("Text/TitleRequestResetCode"),
                    TranslationManager.GetTranslation("Text/MsgRequestResetPassword"),
                    TranslationManager.GetTranslation("Text/MsgConfirm"), TranslationManager.GetTranslation("Text/MsgCancel"));
            }
            else
            {
                lastButtonPressed = ButtonType.none;
                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired"));
            }
        }
        else
        {
            if (debugEnable)
            {
                Debug.LogWarning(gameObject.name + ": ButtonEnterPassword: no email address");
            }

            lastButtonPressed = ButtonType.none;
            NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgEnterEmailFirst"));
        }
    }
    public void ButtonForgotCancel()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": ButtonForgotCancel: ");
        }
        // Drops the pending action and returns to the top-level account panel.
        lastButtonPressed = ButtonType.none;
        SwitchSubMenu(SubMenuType.main);
    }
    /// <summary>
    /// Sends the reset-code request. The forgot confirm path reaches it with lastButtonPressed
    /// already cleared, and it records forgotConfirm itself before the connectivity check.
    /// </summary>
    public void ButtonForgotConfirm()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": ButtonForgotConfirm: ");
        }

        if (!string.IsNullOrEmpty(UserEntityManager.Instance.EmailAddress))
        {
            lastButtonPressed = ButtonType.forgotConfirm;

            if (ServerUtils.IsConnectedToInternet())
            {
                // Skipped while a reset-code request is already running.
                if (!requestingResetCode)
                {
                    StartCoroutine(PollPostRequestResetCode(UserEntityManager.Instance.EmailAddress));
                }
            }
            else
            {
                lastButtonPressed = ButtonType.none;
                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired"));
            }
        }
        else
        {
            if (debugEnable)
            {
                Debug.LogWarning(gameObject.name + ": ButtonForgotConfirm: no email address");
            }

            lastButtonPressed = ButtonType.none;
            NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgEnterEmailFirst"));
        }
    }

    /// <summary>
    /// Saves the current panel before switching, so lastSubMenu tells the terms panel and
    /// ShouldReturnToAccountsMenu where back should go.
    /// </summary>
    public void ButtonTermsAndConditions()
    {
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": ButtonTermsAndConditions: ");
        }
        lastSubMenu = currentSubMenu;
        SwitchSubMenu(SubMenuType.termsAndConditions);
    }
    #endregion

    #region NAVIGATION

    // switch to accounts menu
    public bool ShouldReturnToAccountsMenu()
    {
        // Reports whether back should go to another account panel rather than leave the screen,
        // and writes the target into returnToSubMenu. Create account, login and reset password
        // return to main. The terms panel returns to the panel it was opened from. main and logout
        // report false.
        bool switchingMenu = false;
        returnToSubMenu = SubMenuType.main;
        switch (currentSubMenu)
        {
            case SubMenuType.main:
                break;
            case SubMenuType.createAccount:
                switchingMenu = true;
                break;
            case SubMenuType.login:
                switchingMenu = true;
                break;
            case SubMenuType.logout:
                break;
            case SubMenuType.termsAndConditions:
                // Worked example: terms opened from create account give createAccount. Opened from
                // login, main or anything else, they give login.
                returnToSubMenu = (lastSubMenu == SubMenuType.createAccount) ? SubMenuType.createAccount : SubMenuType.login;
                switchingMenu = true;
                break;
            case SubMenuType.resetPassword:
                switchingMenu = true;
                break;
            default:
                break;
        }
        return(switchingMenu);
    }

    // switch to account wrap-around screen
    public void SwitchToReturnSubMenu()
    {
        // Cleared first so that returning to the login panel does not trigger SwitchSubMenu's
        // resend of a pending login.
        lastButtonPressed = ButtonType.none;
        SwitchSubMenu(returnToSubMenu);
    }
    /// <summary>
    /// Turns on the panel for the requested sub menu and off the others each case lists. It also
    /// sets the back button and menu bar buttons and records currentSubMenu. Every call ends by
    /// hiding the side menu.
    /// </summary>
    public void SwitchSubMenu(SubMenuType newMenu = SubMenuType.main)
    {
        // Read once at entry, so every branch below sees the same login state.
        bool userLoggedIn = UserEntityManager.Instance.IsUserLoggedIn();

        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": SwitchSubMenu: newMenu: " + newMenu.ToString() + ", userLoggedIn: " + userLoggedIn.ToString());
        }

        // update text for navigation
        LocaliseLabels();

        switch (newMenu)
        {
            // Worked example: SwitchSubMenu() when IsUserLoggedIn returns true shows the logged-in
            // panel, enables the menu bar logout button and records logout. When it returns false,
            // it shows the sign-up panel, enables the login button and records main.
            case SubMenuType.main:
            case SubMenuType.logout:
                ShopController.instance.ShowBackButton(false);

                if (userLoggedIn)
                {
                    if (MenuBar.Instance != null)
                    {
                        MenuBar.Instance.EnableLogOutButton(true);
                    }
                }
                else
                {
                    if (MenuBar.Instance != null)
                    {
                        MenuBar.Instance.EnableLoginButton(true);
                    }
                }
                signUpMenu.SetActive(!userLoggedIn);
                createAccountMenu.SetActive(false);
                loginScreenMenu.SetActive(false);
                loggedInScreenMenu.SetActive(userLoggedIn);
                termsAndConditionsSubMenu.SetActive(false);
                resetPasswordSubMenu.SetActive(false);
                ShopController.instance.SetScreenTitle(ShopScreenType.Account);
                currentSubMenu = userLoggedIn ? SubMenuType.logout : SubMenuType.main;
                break;
            case SubMenuType.createAccount:
                ShopController.instance.ShowBackButton(true);

                createAccountMenu.SetActive(true);
                signUpMenu.SetActive(false);
                loginScreenMenu.SetActive(false);
                loggedInScreenMenu.SetActive(false);
                termsAndConditionsSubMenu.SetActive(false);
                resetPasswordSubMenu.SetActive(false);
                if (MenuBar.Instance != null)
                {
                    MenuBar.Instance.DisableLocalMenuButtons();
                }
                // Both fields are set here, so a later visit to the terms panel returns to this
                // form.
                currentSubMenu = lastSubMenu = SubMenuType.createAccount;
                break;
            case SubMenuType.login:
                ShopController.instance.ShowBackButton(true);

                signUpMenu.SetActive(false);
                createAccountMenu.SetActive(false);
                loginScreenMenu.SetActive(true);
                loggedInScreenMenu.SetActive(false);
                termsAndConditionsSubMenu.SetActive(false);
                resetPasswordSubMenu.SetActive(false);
                if (MenuBar.Instance != null)
                {
                    MenuBar.Instance.DisableLocalMenuButtons();
                }
                currentSubMenu = SubMenuType.login;

                // Resends the login if it was recorded before this panel opened.
                // SwitchToReturnSubMenu clears the field first, so that path never triggers it.
                if (lastButtonPressed == ButtonType.login)
                {
                    ButtonLogin();
                }
                break;
            case SubMenuType.termsAndConditions:
                ShopController.instance.ShowBackButton(true);

                createAccountMenu.SetActive(false);
                loginScreenMenu.SetActive(false);
                loggedInScreenMenu.SetActive(false);
                termsAndConditionsSubMenu.SetActive(true);
                resetPasswordSubMenu.SetActive(false);
                // legalScreen must have been found in Awake. It receives the panel the terms were
                // opened from.
                legalScreen.Setup(lastSubMenu);
                currentSubMenu = SubMenuType.termsAndConditions;
                break;
            case SubMenuType.resetPassword:
                ShopController.instance.ShowBackButton(true);

                createAccountMenu.SetActive(false);
                loginScreenMenu.SetActive(false);
                loggedInScreenMenu.SetActive(false);
                termsAndConditionsSubMenu.SetActive(false);
                resetPasswordSubMenu.SetActive(true);
                // Initialise runs every time the reset panel opens, not only the first time.
                resetPasswordScreen.Initialise();
                currentSubMenu = SubMenuType.resetPassword;
                break;
            default:
                break;
        }
        // Runs for every value, including ones no case handles, which change nothing else.
        DynamicSideMenu.Instance.ShowMenu(false, true);
    }
    #endregion

    /// <summary>
    /// Entry point from the shop. It reports the screen ready through the callback straight away,
    /// opens the top-level panel and subscribes to native dialog events, which OnDisable removes.
    /// It also turns debugEnable off, so the logs gated on it stay silent from then on.
    /// </summary>
    public override void LoadData(string url, ShopScreenType previousScreen, Action completeCallback)
    {
        if(debugEnable)
        {
            Debug.Log(gameObject.name + ": LoadData: ");
        }
        screenReadyCallback = completeCallback;
        // The callback runs before the panels are switched and before the dialog events are
        // subscribed.
        screenReadyCallback();
        // update labels
        LocaliseLabels();
        // start on main menu
        SwitchSubMenu();

        NativeDialogs.Event_DialogConfirmed += HandleEvent_DialogConfirmed;
        NativeDialogs.Event_DialogCancelled += HandleEvent_DialogCancelled;
        lastButtonPressed = ButtonType.none;
        debugEnable = false;
    }

    #region UNITY
    /// <summary>
    /// Each time the screen becomes active, it subscribes to localisation changes and enables the
    /// menu bar login button.
    /// </summary>
    protected override void OnEnable()
    {
        LocalizationManager.OnLocalizeEvent += OnLocalisationEvent;
        
        if (MenuBar.Instance != null)
        {
            MenuBar.Instance.EnableLoginButton(true);
        }
        LocaliseLabels();

    }

    /// <summary>
    /// Undoes the subscriptions made in OnEnable and LoadData and cancels any running request.
    /// StopAllCoroutines skips the cleanup at the end of each coroutine, so the in-flight flags and
    /// busy indicator are reset here instead.
    /// </summary>
    protected override void OnDisable()
    {
        lastButtonPressed = ButtonType.none;
        LocalizationManager.OnLocalizeEvent -= OnLocalisationEvent;
        StopAllCoroutines();
        registeringAccount = loggingInAccount = loggingOutAccount = requestingResetCode = false;
        NativeDialogs.Event_DialogConfirmed -= HandleEvent_DialogConfirmed;
        NativeDialogs.Event_DialogCancelled -= HandleEvent_DialogCancelled;

        if (ShopController.instance != null)
        {
            ShopController.instance.ShowBusyIndicator(false);
        }
    }

    #endregion

    /// <summary>
    /// Continues whichever flow set lastButtonPressed when its native dialog is confirmed. login
    /// with newPasswordRequired opens the reset panel. forgot sends the reset-code request.
    /// forgotConfirm and requestResetCode open the reset panel unless it is already showing.
    /// resetPassword reopens it through ButtonResetPasswordSubMenu. Any other value, such as
    /// register after the max-devices dialog, is cleared.
    /// </summary>
    public void HandleEvent_DialogConfirmed()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + ": HandleEvent_DialogConfirmed: lastButtonPressed: " + lastButtonPressed.ToString());
        }
        if (Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + ": HandleEvent_DialogConfirmed: currentSubMenu: " + currentSubMenu.ToString());
        }
        if (ShopController.instance != null)
        {
            // Hidden before the switch, so every confirmed dialog removes the overlay from
            // ButtonForgot and the busy indicator that the login and reset-code coroutines leave
            // on.
            ShopController.instance.ShowDarkenBlockingOverlay(false);
            ShopController.instance.ShowBusyIndicator(false);
        }

        switch (lastButtonPressed)
        {
            case ButtonType.login:
                if (newPasswordRequired)
                {
                    // Cleared here so a later password error from login is shown normally again.
                    newPasswordRequired = false;

                    if (currentSubMenu != SubMenuType.resetPassword)
                    {
                        SwitchSubMenu(SubMenuType.resetPassword);
                    }
                }
                break;
            case ButtonType.forgot:
                // Cleared before the call, so a failing check inside ButtonForgotConfirm leaves
                // none, while its success path records forgotConfirm.
                lastButtonPressed = ButtonType.none;
                ButtonForgotConfirm();
                break;
            case ButtonType.forgotConfirm:
                if (currentSubMenu != SubMenuType.resetPassword)
                {
                    SwitchSubMenu(SubMenuType.resetPassword);
                }
                break;
            case ButtonType.requestResetCode:
                if (currentSubMenu != SubMenuType.resetPassword)
                {
                    SwitchSubMenu(SubMenuType.resetPassword);
                }
                break;
            case ButtonType.resetPassword:
                ButtonResetPasswordSubMenu();
                break;
            default:
                lastButtonPressed = ButtonType.none;
                break;
        }
    }

    /// <summary>
    /// A cancelled dialog always ends the pending flow and removes the overlay and busy indicator.
    /// </summary>
    public void HandleEvent_DialogCancelled()
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + ": HandleEvent_DialogCancelled: lastButtonPressed: " + lastButtonPressed.ToString());
        }

        if (ShopController.instance != null)
        {
            ShopController.instance.ShowDarkenBlockingOverlay(false);
            ShopController.instance.ShowBusyIndicator(false);
        }
        lastButtonPressed = ButtonType.none;
    }


    // Register Account method on the server, returns a session token in the response headers
    IEnumerator PollPostRegisterAccount(string emailAddress, string password)
    {
        // Guards against overlapping registrations. The flag is cleared at the end of the body, or
        // in OnDisable if the coroutine is stopped.
        if (!registeringAccount)
        {
            registeringAccount = true;
            if (ShopController.instance != null)
            {
                ShopController.instance.ShowBusyIndicator(true);
            }
            string playerUUID = UserEntityManager.Instance.GetPlayerUUID();
            int deviceOS = 2; // 1 = iOS, 2 = android

            // construct JSON to be sent for registration
            RegisterJSONClass newRegistrationObject = new RegisterJSONClass();
            // The password is sent twice, the second time as the confirmation field. The device
            // block carries the OS code, the player id and an empty token.
            newRegistrationObject.email = emailAddress;
            newRegistrationObject.password = password;
            newRegistrationObject.password_confirmation = password;
            newRegistrationObject.device = new DeviceJSONClass();
            newRegistrationObject.device.os = deviceOS;
            newRegistrationObject.device.uuid = playerUUID;
            newRegistrationObject.device.token = string.Empty;  // device specific security token, to be returned by server. leave empty
            // JsonUtility serialises the public serialisable fields of the request classes into
            // the body string.
            string jsonString = JsonUtility.ToJson(newRegistrationObject);

            // define the JSON for the body and the headers
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");
            // The body is sent as UTF-8 bytes. Passing post data to WWW makes it a POST carrying
            // the JSON content-type header above.
            byte[] encodedJSONAsBytes = System.Text.Encoding.UTF8.GetBytes(jsonString);

            if (Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(gameObject.name + ": PostRegisterAccount: emailAddress: " + emailAddress);
            }

            // send the JSON for registration
            var www = new WWW("https://app.storyshelf.example/api/user/register", encodedJSONAsBytes, headers);

            // call post, wait until completed 
            yield return www;
            // The body is read even when the request failed, because error details are parsed from
            // it below.
            string requestedData = www.text;

            // The outcome flags and returnedStatus are reset after the wait, so each response is
            // judged on its own.
            registeredEmailAlreadyUsed = false;
            requestErrorReturned = false;

            // reset return values
            returnedStatus = new ErrorJSONReport();

            // check for error after completion
            if (www.error == null)
            {
                if (Debug.isDebugBuild && debugEnable)
                {
                    Debug.Log(gameObject.name + ": PostRegisterAccount: request success: " + requestedData);
                }
            }
            else
            {
                if (Debug.isDebugBuild && debugEnable)
                {
                    Debug.Log(gameObject.name + ": PostRegisterAccount: request data: " + requestedData);
                }
                if (Debug.isDebugBuild && debugEnable)
                {
                    Debug.Log(gameObject.name + ": PostRegisterAccount: request error: " + www.error);
                }
                requestErrorReturned = true;
                // The transport error text is kept in returnedStatus.status.
                returnedStatus.status = www.error;
            }

            // check if any data has been returned, whether an error or a login confirm
            if (!string.IsNullOrEmpty(requestedData))
            {
                // All three substrings must appear in the lowercased text for the email-taken flag
                // to be set.
                string requestedDataLowerCase = requestedData.ToLower();
                if (requestedDataLowerCase.Contains("error") && requestedDataLowerCase.ToLower().Contains("code") &&
                    requestedDataLowerCase.ToLower().Contains(OnlineServiceAPI.strErrorCode_EmailAlreadyTaken))
                {
                    registeredEmailAlreadyUsed = true;
                }

                // Parsed once. The success branch reads device and expiry keys from this root, and
                // the error branch reads its "error" object.
                var rootPageDataNode = JSON.Parse(requestedData);
                if (!requestErrorReturned)
                {
                    if (Debug.isDebugBuild && debugEnable)
                    {
                        Debug.Log(gameObject.name + ": PostRegisterAccount: SUCCESS rootPageDataNode: " + rootPageDataNode.ToString());
                    }
                    JSONNode dataDevicesNode = rootPageDataNode["devices"];
                    if (dataDevicesNode != null)
                    {
                        if (Debug.isDebugBuild && debugEnable)
                        {
                            Debug.Log(gameObject.name + ": PostRegisterAccount: dataDevicesNode: " + dataDevicesNode.ToString());
                        }
                        // The node's printed form is stripped before parsing, so a quoted "3"
                        // becomes 3. If int.TryParse fails it writes 0, and that 0 is still stored
                        // as the device count.
                        string deviceCount = dataDevicesNode.ToString().StripNonAlphanumeric();
                        int.TryParse(deviceCount, out returnedStatus.devices);
                        UserEntityManager.Instance.DeviceCount = returnedStatus.devices;
                    }
                    JSONNode dataMaxDevicesNode = rootPageDataNode["max_devices"];
                    if (dataMaxDevicesNode != null)
                    {
                        if (Debug.isDebugBuild && debugEnable)
                        {
                            Debug.Log(gameObject.name + ": PostRegisterAccount: dataMaxDevicesNode: " + dataMaxDevicesNode.ToString());
                        }
                        string maxDeviceAllocation = dataMaxDevicesNode.ToString().StripNonAlphanumeric();
                        int.TryParse(maxDeviceAllocation, out returnedStatus.max_devices);
                        UserEntityManager.Instance.MaxDeviceCount = returnedStatus.max_devices;
                    }
                    JSONNode dataSubscriptionNode = rootPageDataNode["subscriptionExpiration"];
                    if (dataSubscriptionNode != null)
                    {
                        if (Debug.isDebugBuild && debugEnable)
                        {
                            Debug.Log(gameObject.name + ": PollPostLoginAccount: dataSubscriptionNode: " + dataSubscriptionNode.ToString());
                        }
                        // Dashes become slashes, so YYYY-MM-DD is stored as YYYY/MM/DD. Any value
                        // whose text contains null is stored as an empty string.
                        string expiryDate = dataSubscriptionNode.Value.Replace("-", "/");
                        if (expiryDate.Contains("null"))
                        {
                            expiryDate = string.Empty;
                        }
                        UserEntityManager.Instance.SubscriptionExpiryDate = expiryDate;
                    }
                    JSONNode dataTrialNode = rootPageDataNode["trialExpiration"];
                    if (dataTrialNode != null)
                    {
                        if (Debug.isDebugBuild && debugEnable)
                        {
                            Debug.Log(gameObject.name + ": PollPostLoginAccount: dataTrialNode: " + dataTrialNode.ToString());
                        }
                        string expiryDate = dataTrialNode.Value.Replace("-", "/");
                        if (expiryDate.Contains("null"))
                        {
                            expiryDate = string.Empty;
                        }
                        UserEntityManager.Instance.TrialExpiryDate = expiryDate;
                    }

                    // Only a token response header completes the sign-in: login time, session
                    // token, activation, newsletter registration, purchase upload and the periodic
                    // session check all happen inside this block. Without the header, the counts
                    // and dates above are still stored and the panel still switches.
                    if(www.responseHeaders.ContainsKey("token"))
                    {
                        // stamp login time
                        UserEntityManager.Instance.LastLoginDateTime = TimeUtils.GetUniversalTime().ToString();
                        // now save session token
                        string rawToken = www.responseHeaders["token"]; 
                        // The same token string is stored on the user entity and in
                        // returnedStatus.
                        UserEntityManager.Instance.SessionToken = returnedStatus.device.token = rawToken;
                        NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgCreateAccountSuccessful"));

                        // save activation to account -> prevents account login on a second device
                        UserEntityManager.Instance.IsActivated = true;

                        // allow newsletter updates
                        if (NewsletterManager.Instance != null)
                        {
                            NewsletterManager.Instance.RegisterUser(UserEntityManager.Instance.EmailAddress,
                                UserEntityManager.Instance.SubscribedToMailingList, null, null);
                        }
                        // download any already purchased books to the account
                        yield return new WaitForSeconds(0.5f);
                        UploadUserAcquiredProducts();

                        // Start checking login at regular interval to ensure sessions don't expire in background
                        AccountManager.Instance.StartAutoLoginCheck();

                        if (Debug.isDebugBuild && debugEnable)
                        {
                            Debug.Log(gameObject.name + ": PostRegisterAccount: returnedStatus.device.token received");
                        }
                    }
                    // switch to screen with logout menu
                    SwitchSubMenu();
                }
                else
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log(gameObject.name + ": PostRegisterAccount: ERROR rootPageDataNode: " + rootPageDataNode.ToString());
                    }
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log(gameObject.name + ": PostRegisterAccount: rootPageDataNode[\"error\"].Value: " + rootPageDataNode["error"].Value);
                    }

                    // Error bodies are expected to hold an "error" object keyed by general, email,
                    // password or device.
                    JSONNode dataNode = rootPageDataNode["error"];
                    if (dataNode != null)
                    {
                        if (Debug.isDebugBuild && debugEnable)
                        {
                            Debug.Log(gameObject.name + ": PostRegisterAccount: dataNode: " + dataNode.ToString());
                        }

                        if (Debug.isDebugBuild && debugEnable)
                        {
                            Debug.Log(gameObject.name + ": PostRegisterAccount: dataNode[\"email\"]: " + dataNode["email"].ToString());
                        }
                        // The first of general, email, password and device that is present decides
                        // the message, in that order. For example, a body with both email and
                        // password errors shows only the email message.
                        JSONNode generalNode = dataNode["general"];
                        JSONNode emailNode = dataNode["email"];
                        JSONNode passwordNode = dataNode["password"];
                        JSONNode deviceNode = dataNode["device"];

                        string errorMessage = string.Empty;
                        // check for errors based on different ways the API returns their values
                        if (generalNode != null)
                        {
                            JSONArray generalArray = generalNode.AsArray;
                            // ParseErrorResponseJSON reads the category and its array; when it
                            // returns true, the localised text for that category is shown.
                            if (AmazonRDSManager.Instance.ParseErrorResponseJSON("general", generalArray))
                            {
                                errorMessage = AmazonRDSManager.Instance.GetLastLocalisedGeneralErrorMsg();
                            }
                            NativeDialogs.ShowMessage(errorMessage);
                        }
                        else if (emailNode != null)
                        {
                            if (Debug.isDebugBuild)
                            {
                                Debug.Log(gameObject.name + ": PostRegisterAccount: emailNode: " + emailNode.ToString());
                            }
                            returnedStatus.email = emailNode.ToString();

                            // retrieve error message from standard list
                            JSONArray emailArray = emailNode.AsArray;
                            if (AmazonRDSManager.Instance.ParseErrorResponseJSON("email", emailArray))
                            {
                                errorMessage = AmazonRDSManager.Instance.GetLastLocalisedEmailErrorMsg();
                            }
                            NativeDialogs.ShowMessage(errorMessage);
                        }
                        else if (passwordNode != null)
                        {
                            returnedStatus.password = passwordNode.ToString();

                            // retrieve error message from standard list
                            JSONArray passwordArray = passwordNode.AsArray;
                            if (AmazonRDSManager.Instance.ParseErrorResponseJSON("password", passwordArray))
                            {
                                errorMessage = AmazonRDSManager.Instance.GetLastLocalisedPasswordErrorMsg();
                            }
                            NativeDialogs.ShowMessage(errorMessage);
                        }
                        // check if max device count reached
                        else if (deviceNode != null)
                        {
                            if (Debug.isDebugBuild)
                            {
                                Debug.Log(gameObject.name + ": PollPostLoginAccount: deviceNode: " + deviceNode.ToString());
                            }
                            // Only the max-devices code gets the titled dialog. Any other device
                            // error shows the unknown-account message.
                            if (deviceNode.ToString().ToLower().Contains(OnlineServiceAPI.strErrorCode_MaxDevicesReached))
                            {
                                // register stays recorded while the dialog is up, and the confirm
                                // handler's default case clears it.
                                lastButtonPressed = ButtonType.register;
                                NativeDialogs.ShowDialogMessage(TranslationManager.GetTranslation("Text/TitleAccountError"),
                                    TranslationManager.GetTranslation("Text/MsgMaxDevicesReached"),
                                    TranslationManager.GetTranslation("Text/MsgOk"));
                            }
                            else
                            {
                                if (Debug.isDebugBuild)
                                {
                                    Debug.Log(gameObject.name + ": PollPostLoginAccount: ERROR unknown: " + dataNode.ToString());
                                }
                                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgUnknownAccountError"));
                            }
                        }
                        else
                        {
                            if (Debug.isDebugBuild)
                            {
                                Debug.Log(gameObject.name + ": PollPostLoginAccount: ERROR unknown: " + "");
                            }
                            NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgServerError500"));
                        }
                    }
                    else
                    {
                        if (Debug.isDebugBuild)
                        {
                            Debug.LogWarning(gameObject.name + ": PostRegisterAccount: dataNode NULL ");
                        }
                        NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgServerError500"));
                    }
                    // Every error response to registration stops the periodic session check.
                    AccountManager.Instance.StopAutoLoginCheck();
                }
            }
            else
            {
                // server could not be reached at all
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning(gameObject.name + ": PostRegisterAccount: requestedData NULL ");
                }
                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgServerError500"));
            }
            // Cleanup runs on every path that reaches here. It disposes the request, clears the
            // pending action, hides the busy indicator and releases the guard last.
            encodedJSONAsBytes = null;
            if (www != null)
            {
                www.Dispose();
                www = null;
            }
            lastButtonPressed = ButtonType.none;
            if (ShopController.instance != null)
            {
                ShopController.instance.ShowBusyIndicator(false);
            }
            // lock to change mode
            registeringAccount = false;
        }
    }

    /// <summary>
    /// Registers purchases made before sign-in to the account through AmazonRDSManager. Both the
    /// registration and login coroutines call it once a token is stored.
    /// </summary>
    public void UploadUserAcquiredProducts()
    {
        if (Debug.isDebugBuild)
        {
            Debug.LogWarning(gameObject.name + ": UploadUserAcquiredProducts: ");
        }
        // register purchases to account that were previously acquired but not registered
        //  (eg. authorised sales)
        AmazonRDSManager.Instance.RegisterAllPurchases();
    }

    /// <summary>
    /// IAPManager calls this when a restore finishes, after the account's purchases were marked
    /// downloadable. It registers all purchases back to the account.
    /// </summary>
    void HandleEvent_CallBackOnCompleteRestorePurchases()
    {
        if (Debug.isDebugBuild)
        {
            Debug.LogWarning(gameObject.name + ": HandleEvent_CallBackOnCompleteRestorePurchases: ");
        }
        AmazonRDSManager.Instance.RegisterAllPurchases();
    }


    // log in to account method on the server, returns a session token in the response headers
    IEnumerator PollPostLoginAccount(string emailAddress, string password)
    {
        // Login uses the same request shape as registration but without a password confirmation.
        // It differs in its error handling and in how a reset-required answer keeps state for the
        // dialog.
        if (!loggingInAccount)
        {
            loggingInAccount = true;
            if (ShopController.instance != null)
            {
                ShopController.instance.ShowBusyIndicator(true);
            }

            string playerUUID = UserEntityManager.Instance.GetPlayerUUID();

            int deviceOS = 2; // 1 = iOS, 2 = android

            // construct JSON to be sent for login
            LoginJSONClass newLoginObject = new LoginJSONClass();
            newLoginObject.email = emailAddress;
            newLoginObject.password = password;
            newLoginObject.device = new DeviceJSONClass();
            newLoginObject.device.os = deviceOS;
            newLoginObject.device.uuid = playerUUID;
            newLoginObject.device.token = string.Empty;  // device specific security token, to be returned by server. leave empty
            string jsonString = JsonUtility.ToJson(newLoginObject);

            // define the JSON for the body and the headers
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");
            byte[] encodedJSONAsBytes = System.Text.Encoding.UTF8.GetBytes(jsonString);

            if (Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(gameObject.name + ": PollPostLoginAccount: emailAddress: " + emailAddress);
            }
            // send the JSON for login
            var www = new WWW("https://app.storyshelf.example/api/user/login", encodedJSONAsBytes, headers);

            // call post, wait until completed 
            yield return www;
            // As with registration, the body is kept for error parsing even when the transport
            // failed.
            string requestedData = www.text;

            registeredEmailAlreadyUsed = false;
            requestErrorReturned = false;

            // reset return values
            returnedStatus = new ErrorJSONReport();

            // check for error after completion
            if (www.error == null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log(gameObject.name + ": PollPostLoginAccount: request success: " + requestedData);
                }
            }
            else
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log(gameObject.name + ": PollPostLoginAccount: request data: " + requestedData);
                }
                if (Debug.isDebugBuild)
                {
                    Debug.Log(gameObject.name + ": PollPostLoginAccount: request error: " + www.error);
                }
                requestErrorReturned = true;
                returnedStatus.status = www.error;
            }

            // check if any data has been returned, whether an error or a login confirm
            if (!string.IsNullOrEmpty(requestedData))
            {
                // The email-taken flag set here is read later in the email error branch.
                string requestedDataLowerCase = requestedData.ToLower();
                if (requestedDataLowerCase.Contains("error") && requestedDataLowerCase.ToLower().Contains("code") &&
                    requestedDataLowerCase.ToLower().Contains(OnlineServiceAPI.strErrorCode_EmailAlreadyTaken))
                {
                    registeredEmailAlreadyUsed = true;
                }

                var rootPageDataNode = JSON.Parse(requestedData);
                if (!requestErrorReturned)
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log(gameObject.name + ": PollPostLoginAccount: SUCCESS rootPageDataNode: " + rootPageDataNode.ToString());
                    }
                    JSONNode dataDevicesNode = rootPageDataNode["devices"];
                    if (dataDevicesNode != null)
                    {
                        if (Debug.isDebugBuild)
                        {
                            Debug.Log(gameObject.name + ": PollPostLoginAccount: dataDevicesNode: " + dataDevicesNode.ToString());
                        }
                        string deviceCount = dataDevicesNode.ToString().StripNonAlphanumeric();
                        int.TryParse(deviceCount, out returnedStatus.devices);
                        UserEntityManager.Instance.DeviceCount = returnedStatus.devices;
                    }
                    JSONNode dataMaxDevicesNode = rootPageDataNode["max_devices"];
                    if (dataMaxDevicesNode != null)
                    {
                        if (Debug.isDebugBuild)
                        {
                            Debug.Log(gameObject.name + ": PostRegisterAccount: dataMaxDevicesNode: " + dataMaxDevicesNode.ToString());
                        }
                        string maxDeviceAllocation = dataMaxDevicesNode.ToString().StripNonAlphanumeric();
                        int.TryParse(maxDeviceAllocation, out returnedStatus.max_devices);
                        UserEntityManager.Instance.MaxDeviceCount = returnedStatus.max_devices;
                    }
                    JSONNode dataSubscriptionNode = rootPageDataNode["subscriptionExpiration"];
                    if (dataSubscriptionNode != null)
                    {
                        if (Debug.isDebugBuild && debugEnable)
                        {
                            Debug.Log(gameObject.name + ": PollPostLoginAccount: dataSubscriptionNode: " + dataSubscriptionNode.ToString());
                        }
                        string expiryDate = dataSubscriptionNode.Value.Replace("-", "/");
                        if (expiryDate.Contains("null"))
                        {
                            expiryDate = string.Empty;
                        }
                        UserEntityManager.Instance.SubscriptionExpiryDate = expiryDate;
                    }
                    JSONNode dataTrialNode = rootPageDataNode["trialExpiration"];
                    if (dataTrialNode != null)
                    {
                        if (Debug.isDebugBuild && debugEnable)
                        {
                            Debug.Log(gameObject.name + ": PollPostLoginAccount: dataTrialNode: " + dataTrialNode.ToString());
                        }
                        string expiryDate = dataTrialNode.Value.Replace("-", "/");
                        if (expiryDate.Contains("null"))
                        {
                            expiryDate = string.Empty;
                        }
                        UserEntityManager.Instance.TrialExpiryDate = expiryDate;
                    }

                    // Unlike registration, login stores the token and uploads purchases with no
                    // wait and no newsletter registration.
                    if(www.responseHeaders.ContainsKey("token"))
                    {
                        // stamp login time
                        UserEntityManager.Instance.LastLoginDateTime = TimeUtils.GetUniversalTime().ToString();
                        // now save session token
                        string rawToken = www.responseHeaders["token"];
                        UserEntityManager.Instance.SessionToken = returnedStatus.device.token = rawToken;

                        NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgLoginAccountSuccessful"));

                        // save activation to account -> prevents account login on a second device
                        UserEntityManager.Instance.IsActivated = true;

                        // download any already purchased books to the account
                        UploadUserAcquiredProducts();

                        // Start checking login at regular interval to ensure sessions don't expire in background
                        AccountManager.Instance.StartAutoLoginCheck();

                        if (Debug.isDebugBuild && debugEnable)
                        {
                            Debug.Log(gameObject.name + ": PollPostLoginAccount: returnedStatus.device.token received");
                        }
                    }
                    // switch to screen with logout menu
                    SwitchSubMenu();
                }
                else
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log(gameObject.name + ": PollPostLoginAccount: ERROR rootPageDataNode: " + rootPageDataNode.ToString());
                    }
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log(gameObject.name + ": PollPostLoginAccount: rootPageDataNode[\"error\"].Value: " + rootPageDataNode["error"].Value);
                    }

                    string errorMessage = string.Empty;
                    JSONNode dataNode = rootPageDataNode["error"];
                    if (dataNode != null)
                    {
                        if (Debug.isDebugBuild && debugEnable)
                        {
                            Debug.Log(gameObject.name + ": PollPostLoginAccount: dataNode: " + dataNode.ToString());
                        }
                        JSONNode emailNode = dataNode["email"];
                        JSONNode generalNode = dataNode["general"];
                        JSONNode deviceNode = dataNode["device"];
                        JSONNode passwordNode = dataNode["password"];

                        // In the login error object the order is general, email, device, password;
                        // the first present key wins.
                        if (generalNode != null)
                        {
                            if (Debug.isDebugBuild)
                            {
                                Debug.Log(gameObject.name + ": PollPostLoginAccount: generalNode.Value: " + generalNode.Value);
                            }
                            if (Debug.isDebugBuild)
                            {
                                Debug.Log(gameObject.name + ": PollPostLoginAccount: generalNode: " + generalNode.ToString());
                            }

                            // retrieve error message from standard list
                            JSONArray generalArray = generalNode.AsArray;
                            if (AmazonRDSManager.Instance.ParseErrorResponseJSON("general", generalArray))
                            {
                                errorMessage = AmazonRDSManager.Instance.GetLastLocalisedGeneralErrorMsg();
                            }
                            NativeDialogs.ShowMessage(errorMessage);
                        }
                        else if (emailNode != null)
                        {
                            if (Debug.isDebugBuild)
                            {
                                Debug.Log(gameObject.name + ": PollPostLoginAccount: dataNode[\"email\"]: " + dataNode["email"].ToString());
                            }

                            // retrieve error message from standard list
                            JSONArray emailArray = emailNode.AsArray;
                            if (AmazonRDSManager.Instance.ParseErrorResponseJSON("email", emailArray))
                            {
                                errorMessage = AmazonRDSManager.Instance.GetLastLocalisedEmailErrorMsg();
                            }

                            returnedStatus.email = emailNode.ToString();
                            // Email errors split three ways. The email-taken flag comes first.
                            // Next, text containing "code" and the reset-password code sets
                            // newPasswordRequired and keeps login recorded, so the dialog's OK
                            // opens the reset panel. Anything else counts as an unrecognised
                            // email.
                            if (registeredEmailAlreadyUsed)
                            {
                                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgEmailAddressTaken"));
                            }
                            else if (returnedStatus.email.Contains("code") && returnedStatus.email.Contains(OnlineServiceAPI.strErrorCode_NeedToResetPassword))
                            {
                                // invite to reset account as password was probably changed via Rails website
                                newPasswordRequired = true;
                                lastButtonPressed = ButtonType.login;
                                NativeDialogs.ShowDialogMessage(TranslationManager.GetTranslation("Text/TitleAccountUpdate"),
                                    TranslationManager.GetTranslation("Text/MsgNewAppVersionResetPassword"),
                                    TranslationManager.GetTranslation("Text/MsgOk"));
                            }
                            else
                            {
                                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgEmailAddressNotRecognised"));
                            }
                        }
                        // check if max device count reached
                        else if (deviceNode != null)
                        {
                            if (Debug.isDebugBuild)
                            {
                                Debug.Log(gameObject.name + ": PollPostLoginAccount: deviceNode: " + deviceNode.ToString());
                            }
                            // The max-devices code shows the titled dialog and keeps login
                            // recorded until the confirm handler runs. Any other device error
                            // shows its own error message.
                            if (deviceNode.ToString().ToLower().Contains(OnlineServiceAPI.strErrorCode_MaxDevicesReached))
                            {
                                lastButtonPressed = ButtonType.login;
                                NativeDialogs.ShowDialogMessage(TranslationManager.GetTranslation("Text/TitleAccountError"),
                                    TranslationManager.GetTranslation("Text/MsgMaxDevicesReached"),
                                    TranslationManager.GetTranslation("Text/MsgOk"));
                            }
                            else
                            {
                                // known fault -> sessions token error if user installed app on an old version
                                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgErrorF109A"));
                            }
                        }
                        else if (passwordNode != null)
                        {
                            if (Debug.isDebugBuild)
                            {
                                Debug.Log(gameObject.name + ": PollPostLoginAccount: passwordNode: " + passwordNode.ToString());
                            }
                            returnedStatus.password = passwordNode.ToString();
                            // due to security, should show generic error message if password not accepted
                            if (!newPasswordRequired)
                            {
                                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgPasswordNotRecognised"));
                            }
                        }
                        // general failure condition
                        else
                        {
                            if (Debug.isDebugBuild)
                            {
                                Debug.Log(gameObject.name + ": PollPostLoginAccount: ERROR unknown: " + dataNode.ToString());
                            }
                            NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgUnknownAccountError"));
                        }
                    }
                    else
                    {
                        if (Debug.isDebugBuild)
                        {
                            Debug.LogWarning(gameObject.name + ": PollPostLoginAccount: dataNode NULL ");
                        }
                        NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgServerNoErrorReturned"));
                    }
                    // Every error body stops the periodic session check.
                    AccountManager.Instance.StopAutoLoginCheck();
                }
            }
            else if(requestErrorReturned)
            {
                // response was empty, but our request did return a www.error
                if (returnedStatus.status.Contains("401 Unauthorized"))
                {
                    NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgAccountNotAuthorised"));
                }
                else
                {
                    NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgFailedToSignIn"));
                }
                AccountManager.Instance.StopAutoLoginCheck();
            }


            encodedJSONAsBytes = null;
            if (www != null)
            {
                www.Dispose();
                www = null;
            }
            // While a reset is pending, the busy indicator and lastButtonPressed are left as they
            // are. HandleEvent_DialogConfirmed hides the indicator and opens the reset panel.
            if (!newPasswordRequired)
            {
                lastButtonPressed = ButtonType.none;
                if (ShopController.instance != null)
                {
                    ShopController.instance.ShowBusyIndicator(false);
                }
            }
            // lock to change mode
            loggingInAccount = false;
        }
    }


    // log out method on the server, clears the local session regardless of the response
    IEnumerator PollPostLogoutAccount(string token)
    {
        // Sends a DELETE with the session token header. Whatever the result, the local token and
        // password are cleared, the password field is emptied and the top-level panel is shown. No
        // busy indicator is shown for this request.
        if (!loggingOutAccount)
        {
            loggingOutAccount = true;
            if (Debug.isDebugBuild)
            {
                Debug.Log(gameObject.name + ": PollPostLogoutAccount: logoutURL: https://app.storyshelf.example/api/user/logout");
            }

            UnityWebRequest www = UnityWebRequest.Delete("https://app.storyshelf.example/api/user/logout");
            www.SetRequestHeader("token", token);
            // Waits until the request completes or fails.
            yield return www.Send();

            // isError reflects transport failures; any HTTP status code that arrives is only
            // logged.
            if (www.isError)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log(gameObject.name + ": PollPostLogoutAccount: error: " + www.error);
                }
            }
            else
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log(gameObject.name + ": PollPostLogoutAccount: responseCode: " + www.responseCode);
                }
            }
            www.Dispose();

            // stop autologin check in background
            AccountManager.Instance.StopAutoLoginCheck();

            // regardless of response, log out 
            UserEntityManager.Instance.SessionToken = string.Empty;
            UserEntityManager.Instance.Password = string.Empty;
            // loginScreen must have been found in Awake from the login panel.
            loginScreen.ClearPasswordInput();

            // switch to main menu
            SwitchSubMenu();

            loggingOutAccount = false;
        }
    }

    // Request reset code method that has the server email the user a reset code
    IEnumerator PollPostRequestResetCode(string emailAddress)
    {
        // Posts the stored email. A transport success records requestResetCode, so the dialog's OK
        // opens the reset panel. Any error clears the pending action and shows either a server
        // error or an unrecognised-email message.
        if (!requestingResetCode)
        {
            requestingResetCode = true;
            if (ShopController.instance != null)
            {
                // This busy indicator is not hidden at the end of the coroutine. The confirm or
                // cancel handler of the result dialog hides it.
                ShopController.instance.ShowBusyIndicator(true);
            }

            // prepare email address for Javascript Object Notation (JSON) query
            EmailJSONClass newResetObject = new EmailJSONClass();
            newResetObject.email = emailAddress;

            string jsonString = JsonUtility.ToJson(newResetObject);

            // define the JSON for the body and the headers
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");
            byte[] encodedJSONAsBytes = System.Text.Encoding.UTF8.GetBytes(jsonString);

            if (Debug.isDebugBuild)
            {
                Debug.Log(gameObject.name + ": PollPostRequestResetCode: jsonString: " + jsonString);
                Debug.Log(gameObject.name + ": PollPostRequestResetCode: forgotPasswordURL: https://app.storyshelf.example/api/user/forgot-password");
            }

            // send the JSON with the email address
            var www = new WWW("https://app.storyshelf.example/api/user/forgot-password", encodedJSONAsBytes, headers);

            // call post, wait until completed 
            yield return www;
            string requestedData = www.text;
            requestErrorReturned = false;

            // reset return values
            returnedStatus = new ErrorJSONReport();

            // check for error after completion
            if (www.error == null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log(gameObject.name + ": PollPostRequestResetCode: request success: " + requestedData);
                }
                // Recorded before the dialog opens, so the confirm handler's requestResetCode case
                // switches to the reset panel.
                lastButtonPressed = ButtonType.requestResetCode;

                NativeDialogs.ShowDialogMessage(TranslationManager.GetTranslation("Text/TitleResetCode"),
                    TranslationManager.GetTranslation("Text/MsgResetCodeSent"),
                    TranslationManager.GetTranslation("Text/MsgOk"));
            }
            else
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log(gameObject.name + ": PollPostRequestResetCode: request data: " + requestedData);
                }
                if (Debug.isDebugBuild)
                {
                    Debug.Log(gameObject.name + ": PollPostRequestResetCode: request error: " + www.error);
                }
                requestErrorReturned = true;
                returnedStatus.status = www.error;
                lastButtonPressed = ButtonType.none;

                // Worked example: a status mentioning 500 Internal Server Error shows the server
                // error. Any other failure, such as a 404, is reported as an unrecognised email.
                if (returnedStatus.status.Contains("500 Internal Server Error"))
                {
                    NativeDialogs.ShowDialogMessage(TranslationManager.GetTranslation("Text/TitleResetCode"),
                    TranslationManager.GetTranslation("Text/MsgServerError500"),
                    TranslationManager.GetTranslation("Text/MsgOk"));
                }
                else
                {
                    NativeDialogs.ShowDialogMessage(TranslationManager.GetTranslation("Text/TitleResetCode"),
                        TranslationManager.GetTranslation("Text/MsgEmailAddressNotRecognised"),
                        TranslationManager.GetTranslation("Text/MsgOk"));
                }
            }
            // Disposes the request and then releases the guard, so a new reset-code request can
            // start.
            encodedJSONAsBytes = null;
            if (www != null)
            {
                www.Dispose();
                www = null;
            }
            // lock to change mode
            requestingResetCode = false;
        }
    }
}
