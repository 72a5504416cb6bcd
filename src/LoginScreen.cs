/*
 * Runs a login screen with an email field and a password field. The typed text is drawn into
 * separate Text labels with a blinking caret drawn by hand, and the password is masked with
 * asterisks. OnEnable subscribes to language changes and to the input events, and OnDisable
 * removes them. Value-changed handlers redraw the labels as the user types. End-edit handlers
 * validate the entry, store it in UserEntityManager.Instance and set the validity flags. Update
 * watches focus changes to toggle placeholders and clear fields, and LateUpdate blinks the caret
 * using one timer and one caret state shared by both fields.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using com.dradanor.nativeMedia;

public class LoginScreen : MonoBehaviour
{
    public InputField inputEmail;
    public InputField inputPassword;
    public Text inputEmailFieldPlaceHolder;
    public Text inputPasswordFieldPlaceHolder;
    public Text textEmailAddress;
    public Text textPassword;
    public Text textLabelLogin;
    public Text textLabelLegal;

    /// <summary>
    /// Start sets these to true when credentials are already stored, and the input callbacks update
    /// them after each edit.
    /// </summary>
    public bool emailAddressValid;
    public bool passwordValid;


    /// <summary>
    /// These hold the focus state from the previous frame, so Update can compare them with
    /// InputField.isFocused and act only when focus changes.
    /// </summary>
    [SerializeField] private bool inputEmailFieldInFocused;
    [SerializeField] private bool inputPasswordFieldInFocused;

    [SerializeField] private bool enableEmailAddressCaretDisplay;
    [SerializeField] private bool enablePasswordCaretDisplay;
    /// <summary>
    /// Both fields share this flag, so the handler that ran last decides which side the caret is
    /// drawn on for both labels.
    /// </summary>
    [SerializeField] private bool isRTL;

    /// <summary>
    /// BLINK_RATE is the toggle interval in seconds, and blinkRate holds the absolute Time.time of
    /// the next toggle. For example, a toggle at 10.0 schedules the next one at 10.75.
    /// </summary>
    [SerializeField] private float BLINK_RATE = 0.75f;
    [SerializeField] private float blinkRate;
    /// <summary>
    /// Both fields share one caret phase.
    /// </summary>
    [SerializeField] private bool caretOn;
    private bool debugEnable;
    private string validatedEmailAddressInput = string.Empty;
    private string validatedPasswordInput = string.Empty;

    public void ClearPasswordInput()
    {
        // While the change listener is attached, setting text also raises onValueChanged, so
        // OnPasswordInputChanged redraws the label.
        inputPassword.text = string.Empty;
    }

    #region Language Localisation

    // Triggered by LocalizationManager event OnLocalize
    void OnLocalisationEvent()
    {
        // This re-reads the stored credentials into the fields and re-translates the labels.
        LocaliseLabels();
    }
    #endregion


    #region InputField functions
    public void OnEmailInputChanged(string textInput)
    {
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + " : OnEmailInputChanged: " + textInput);
        }

        // Turning this on keeps LateUpdate blinking the caret for the email label.
        enableEmailAddressCaretDisplay = true;

        // Validate Input
        ValidateTextInput(textInput, out validatedEmailAddressInput, out isRTL);

        // Redraws at once with the current caret phase instead of waiting for the next blink.
        UpdateEmailAddressCaret(caretOn);
        
    }

    public void OnEmailInputEndEdit(string textInput)
    {
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + " : OnEmailInputEndEdit: " + textInput);
        }


        // Don't need constant updates to the caret so we prevent it
        inputEmail.onValueChanged.RemoveAllListeners();

        // validate and identify if it is an arabic or RTL input
        enableEmailAddressCaretDisplay = false;
        string validatedInput = string.Empty;
        validatedEmailAddressInput = string.Empty;
        // The callback receives the GetRTL-converted text rather than the raw input, and that
        // converted text is what gets stored.
        ValidateTextInput(textInput, out validatedInput, out isRTL);

        CallbackFromUserEmailInput(validatedInput);

        inputEmail.onValueChanged.AddListener(OnEmailInputChanged);

    }

    public void OnPasswordInputChanged(string textInput)
    {
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + " : OnPasswordInputChanged");
        }

        enablePasswordCaretDisplay = true;

        // Validate Input
        ValidateTextInput(textInput, out validatedPasswordInput, out isRTL);
        // The mask length equals the length of the converted string, so each character becomes one
        // asterisk.
        validatedPasswordInput = new string('*', validatedPasswordInput.Length);

        UpdatePasswordCaret(caretOn);

    }

    public void OnPasswordInputEndEdit(string textInput)
    {
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(this.gameObject.name + " : OnPasswordInputEndEdit");
        }

        // Don't need constant updates to the caret so we prevent it
        inputPassword.onValueChanged.RemoveAllListeners();

        enablePasswordCaretDisplay = false;
        validatedPasswordInput = string.Empty;

        // Unlike the email path, the raw text is passed on, and the callback converts it itself.
        CallbackFromPasswordInput(textInput);

        inputPassword.onValueChanged.AddListener(OnPasswordInputChanged);
    }

    #endregion




    void OnEnable()
    {
        // Listen for language change event
        LocalizationManager.OnLocalizeEvent += OnLocalisationEvent;


        // Carets start hidden. LocaliseLabels runs before the value-changed listeners are added,
        // so the text it writes into the fields does not reach the change handlers.
        enableEmailAddressCaretDisplay = false;
        enablePasswordCaretDisplay = false;

        // Localise Text Labels and Words
        LocaliseLabels();

        // Add listeners to input: allow more control over timings
        inputEmail.onValueChanged.AddListener(OnEmailInputChanged);
        inputEmail.onEndEdit.AddListener(OnEmailInputEndEdit);

        inputPassword.onValueChanged.AddListener(OnPasswordInputChanged);
        inputPassword.onEndEdit.AddListener(OnPasswordInputEndEdit);


    }

    void OnDisable()
    {
        // !Important: Remove listener to language event changed
        LocalizationManager.OnLocalizeEvent -= OnLocalisationEvent;


        // Remove listeners 
        inputEmail.onValueChanged.RemoveAllListeners();
        // RemoveAllListeners drops every listener added at runtime to these events, not only the
        // ones this script added.
        inputEmail.onEndEdit.RemoveAllListeners();

        inputPassword.onValueChanged.RemoveAllListeners();
        inputPassword.onEndEdit.RemoveAllListeners();
    }


    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        // These checks only ever set the flags to true, so a stored credential counts as valid
        // before the user touches the screen.
        if (!string.IsNullOrEmpty(UserEntityManager.Instance.EmailAddress))
        {
            emailAddressValid = true;
        }
        if (!string.IsNullOrEmpty(UserEntityManager.Instance.Password))
        {
            passwordValid = true;
        }
    }

    // Update is called once per frame
    void Update()
    {

        // Update Placeholders for Email Address and Password
        if (this.inputEmailFieldInFocused != this.inputEmail.isFocused)
        {
            this.inputEmailFieldInFocused = this.inputEmail.isFocused;
            // On gaining focus, the field is emptied even if a stored value was shown, so the user
            // retypes the whole entry. The stored value stays unchanged until a valid entry ends
            // editing.
            if (this.inputEmailFieldInFocused)
            {
                if (this.inputEmailFieldPlaceHolder.enabled) { this.inputEmailFieldPlaceHolder.enabled = false; }
                // Setting text here fires OnEmailInputChanged with an empty string, so the label
                // shows only the caret.
                this.inputEmail.text = string.Empty;
                this.enableEmailAddressCaretDisplay = true;
            }
            else
            {
                //! String is null: Input Field is empty, there not storage email address from previous
                if (!this.inputEmailFieldPlaceHolder.enabled && string.IsNullOrEmpty(UserEntityManager.Instance.EmailAddress))
                {
                    this.inputEmailFieldPlaceHolder.enabled = true;
                }
            }
        }

        if (this.inputPasswordFieldInFocused != this.inputPassword.isFocused)
        {
            this.inputPasswordFieldInFocused = this.inputPassword.isFocused;
            if (this.inputPasswordFieldInFocused)
            {
                if (this.inputPasswordFieldPlaceHolder.enabled) { this.inputPasswordFieldPlaceHolder.enabled = false; }
                // This fires OnPasswordInputChanged with an empty string, so the label shows only
                // the caret.
                this.inputPassword.text = string.Empty;
                this.enablePasswordCaretDisplay = true;
            }
            else
            {
                //! String is null: Input Field is empty, there is not stored password from previous
                if (!this.inputPasswordFieldPlaceHolder.enabled && string.IsNullOrEmpty(UserEntityManager.Instance.Password))
                {
                    this.inputPasswordFieldPlaceHolder.enabled = true;
                }
            }
        }

        // Turn off placeholder if one of the input fields is being used 
        if (inputEmailFieldInFocused && inputEmailFieldPlaceHolder.enabled)
        {
            inputEmailFieldPlaceHolder.enabled = false;
        }

        if (inputPasswordFieldInFocused && inputPasswordFieldPlaceHolder.enabled)
        {
            inputPasswordFieldPlaceHolder.enabled = false;
        }





    }

    void LateUpdate()
    {
        if (this.enableEmailAddressCaretDisplay)
        {
            // Both blocks share blinkRate and caretOn. If both displays are enabled, the first
            // block resets the timer, so the second block does not toggle in the same frame.
            if (this.blinkRate < UnityEngine.Time.time)
            {
                this.caretOn = !this.caretOn;
                UpdateEmailAddressCaret(caretOn);
                // For example, a toggle at Time.time 5.0 sets the next toggle for 5.75.
                this.blinkRate = this.BLINK_RATE + UnityEngine.Time.time;
            }
        }

        if (this.enablePasswordCaretDisplay)
        {
            if (this.blinkRate < UnityEngine.Time.time)
            {
                this.caretOn = !this.caretOn;
                UpdatePasswordCaret(caretOn);
                this.blinkRate = this.BLINK_RATE + UnityEngine.Time.time;
            }
        }


    }

    


    /// <summary>
    /// The caret goes after the text for left-to-right input and before it for right-to-left input.
    /// For example, "abc" shows as "abc|" when the caret is on and as "abc " when it is off. The
    /// space keeps the label length the same between blinks.
    /// </summary>
    private void UpdateEmailAddressCaret(bool caretOn)
    {
        string textWithCaretConversion;
        // Include caret for now
        string caretForDisplay = caretOn ? "|" : " ";
        if (this.isRTL)
        {
            textWithCaretConversion = caretForDisplay + validatedEmailAddressInput;
        }
        else
        {
            textWithCaretConversion = validatedEmailAddressInput + caretForDisplay;
        }

        this.textEmailAddress.text = textWithCaretConversion;
    }

    private void UpdatePasswordCaret(bool caretOn)
    {
        string textWithCaretConversion;
        // Include caret for now
        string caretForDisplay = caretOn ? "|" : " ";
        if (this.isRTL)
        {
            textWithCaretConversion = caretForDisplay + validatedPasswordInput;
        }
        else
        {
            textWithCaretConversion = validatedPasswordInput + caretForDisplay;
        }

        this.textPassword.text = textWithCaretConversion;
    }




    /// <summary>
    /// Besides translating the labels, this resets both fields from the stored credentials. Because
    /// it runs on every language change, any text typed so far is replaced by the stored values.
    /// </summary>
    private void LocaliseLabels()
    {
        // Email
        if (string.IsNullOrEmpty(UserEntityManager.Instance.EmailAddress))
        {
            inputEmail.text = string.Empty;
            inputEmailFieldPlaceHolder.enabled = true;
        }
        else
        {
            inputEmail.text = UserEntityManager.Instance.EmailAddress;
            textEmailAddress.text = UserEntityManager.Instance.EmailAddress;
        }

        // Password
        if (string.IsNullOrEmpty(UserEntityManager.Instance.Password))
        {
            textPassword.text = string.Empty;
            inputPasswordFieldPlaceHolder.enabled = true;
        }
        else
        {
            inputPasswordFieldPlaceHolder.enabled = false;
            inputPassword.text = UserEntityManager.Instance.Password;
            // One asterisk per stored character, so an 8-character password shows as eight
            // asterisks.
            string hiddenPassword = new string('*', UserEntityManager.Instance.Password.Length);
            textPassword.text = hiddenPassword;
        }



        textLabelLogin.text = TranslationManager.GetTranslation("Button/ButtonLogin", true);
        textLabelLegal.text = TranslationManager.GetTranslation("Button/ButtonLegal", true);

        // Set up Menu stuff
        if (MenuBar.Instance != null)
        {
            // Both singletons may be absent, so each is checked for null before use.
            MenuBar.Instance.DisableLocalMenuButtons();
        }

        if (ShopController.instance != null)
        {
            ShopController.instance.SetScreenTitle(TranslationManager.GetTranslation("Menu/MenuLogin", true));
        }        


    }

    #region Input Validation
    /// <summary>
    /// Returns true only for non-empty input. Empty or null input gives an empty string and isRTL
    /// set to false.
    /// </summary>
    private bool ValidateTextInput(string textInput, out string validatedInput, out bool isRTL)
    {
        // Initialise Validation Bool: Stop logic running any further
        bool validInput = false;
        isRTL = false;

        // the out validated string
        validatedInput = string.Empty;


        if (!string.IsNullOrEmpty(textInput))
        {

            #region identify if RTL
            // GetRTL returns the text prepared for display and reports through isRTL whether the
            // text is right-to-left.
            validatedInput = textInput.GetRTL(out isRTL, false);
            #endregion

            validInput = true;

        }

        return validInput;


    }



    /// <summary>
    /// An address is stored only when it passes the format check. Otherwise a native dialog appears
    /// and the stored value is left as it was. The code below then always redraws from the stored
    /// value, so an invalid entry reverts the fields to the previous address and emailAddressValid
    /// stays true.
    /// </summary>
    public void CallbackFromUserEmailInput(string userText)
    {
        if (debugEnable) Debug.Log(this.gameObject.name + ": CallbackFromUserEmailInput: () userText: " + userText);

        // If user tap input field and then hit 'done' keyboard accidently then !userText will cause error
        if (!string.IsNullOrEmpty(userText))
        {
            if (userText.IsValidEmailAddressFormat())
            {
                // Save email address
                UserEntityManager.Instance.EmailAddress = userText;
            }
            else
            {
                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInvalidEmailAddressFormat", false));
            }
        }


        // Note: Email address can be blank if player has not used this feature but its stored on device

        if (string.IsNullOrEmpty(UserEntityManager.Instance.EmailAddress))
        {
            // Nothing is stored, so both fields are cleared and the flag is set to false.
            inputEmail.text = string.Empty;
            textEmailAddress.text = string.Empty;
            emailAddressValid = false;
        }
        else
        {
            textEmailAddress.text = UserEntityManager.Instance.EmailAddress;
            
            inputEmail.text = UserEntityManager.Instance.EmailAddress;

            emailAddressValid = true;
        }
    }

    /// <summary>
    /// Entries shorter than OnlineServiceAPI.MIN_PASSWORD_LENGTH are rejected with a message. For
    /// example, with a minimum of 6, a 4-character entry clears the fields, and then the block
    /// below restores and masks any password already stored.
    /// </summary>
    public void CallbackFromPasswordInput(string userText)
    {
        if (debugEnable) Debug.Log(this.gameObject.name + ": CallbackFromPasswordInput: ()");

        bool isTextRTL = false;

        if (!string.IsNullOrEmpty(userText))
        {
            string validatedText = string.Empty;
            ValidateTextInput(userText, out validatedText, out isTextRTL);

            if (userText.Length >= OnlineServiceAPI.MIN_PASSWORD_LENGTH)
            {
                UserEntityManager.Instance.Password = userText;
                // This unmasked text is replaced below by asterisks, because the stored password
                // is now non-empty.
                textPassword.text = validatedText;

            }
            else
            {
                inputPassword.text = textPassword.text = string.Empty;
                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgPasswordMinLength", false));
            }
        }

        if (string.IsNullOrEmpty(UserEntityManager.Instance.Password))
        {
            inputPassword.text = string.Empty;
            textPassword.text = string.Empty;
            passwordValid = false;
        }
        else
        {
            string validatedText = string.Empty;
            // The mask length comes from the GetRTL-converted stored password.
            ValidateTextInput(UserEntityManager.Instance.Password, out validatedText, out isTextRTL);

            inputPassword.text = UserEntityManager.Instance.Password;

            string hiddenPassword = new string('*', validatedText.Length);
            textPassword.text = hiddenPassword;

            passwordValid = true;
        }
    }
    #endregion
}
