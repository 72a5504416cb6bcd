/*
 * Collects an email address, a password and a yes/no mailing-list choice for a new account, and
 * draws its own placeholder and blinking caret beside two InputFields. OnEnable attaches
 * value-changed and end-edit listeners. Each keystroke runs the text through ValidateTextInput,
 * which reorders right-to-left text with GetRTL, into a display buffer that LateUpdate redraws
 * with a toggling caret. On end edit the input is checked (email format, minimum password length)
 * and stored on UserEntityManager.Instance, and the fields are then refilled from whatever is
 * stored. LocaliseLabels refreshes the labels and reloads the stored values on enable and on each
 * localisation event.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using com.dradanor.nativeMedia;

public class CreateAccountScreen : MonoBehaviour
{
	public InputField inputEmail = null;
	public InputField inputPassword = null;

	public Text inputEmailFieldPlaceHolder = null;
	public Text inputPasswordFieldPlaceHolder = null;

	public Image imageYesPlease = null;
	public Image imageNoThanks = null;

	public Text textEmailAddress = null;
	public Text textPassword = null;

	public Text textLabelCreate = null;
	public Text textJoinMailingList = null;
	public Text textLabelYesPlease = null;
	public Text textLabelNoThanks = null;

	/// <summary>
	/// Set true in Start when the manager already holds a value, and updated by the two callbacks.
	/// </summary>
	public bool emailAddressValid = false;
	public bool passwordValid = false;

	/// <summary>
	/// Focus state from the previous frame; Update compares it with isFocused to detect the frame
	/// focus is gained or lost.
	/// </summary>
	[SerializeField] private bool inputEmailFieldInFocused = false;
	[SerializeField] private bool inputPasswordFieldInFocused = false;
	[SerializeField] private bool enableEmailAddressCaretDisplay = false;
	[SerializeField] private bool enablePasswordCaretDisplay = false;
	/// <summary>
	/// Shared by both fields and overwritten by whichever handler ran last; it decides which side
	/// of the text both caret methods put the caret on.
	/// </summary>
	[SerializeField] private bool isRTL = false;
	/// <summary>
	/// Blink interval in seconds, while blinkRate holds the Time.time of the next toggle: a toggle
	/// at Time.time 10.0 sets blinkRate to 10.75.
	/// </summary>
	[SerializeField] private float BLINK_RATE = 0.75f;
	[SerializeField] private float blinkRate = 0.0f;
	/// <summary>
	/// One caret phase shared by the email and password carets.
	/// </summary>
	[SerializeField] private bool caretOn = false;

	/// <summary>
	/// OnEnable calls ButtonYesPlease, so every enable starts with Yes selected whatever this was
	/// before.
	/// </summary>
	[SerializeField] private bool joinMailingList = true;

	/// <summary>
	/// Display buffers drawn by the caret methods; the password one holds asterisks, never the
	/// typed characters.
	/// </summary>
	private string validatedEmailAddressInput = string.Empty;
	private string validatedPasswordInput = string.Empty;

	private bool debugEnable = false;

	public void ButtonYesPlease()
	{
		joinMailingList = true;
		UpdateJoinNewsletterButtons();
	}

	public void ButtonNoThanks()
	{
		joinMailingList = false;
		UpdateJoinNewsletterButtons();
	}

	public void ButtonCreateAccount()
	{
		// Stored before AccountScreen is called so the choice is already on the manager when
		// account creation runs.
		UserEntityManager.Instance.SubscribedToMailingList = joinMailingList;
		AccountScreen.Instance.ButtonCreateAccount(true);
	}

	public void ClearPasswordInput()
	{
		inputPassword.text = string.Empty;
	}

	private void OnLocalisationEvent()
	{
		LocaliseLabels();
	}

	public void OnEmailInputChanged(string textInput)
	{
		if (debugEnable)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log(gameObject.name + " : OnEmailInputChanged: " + textInput);
			}
		}

		// Keeps LateUpdate blinking this caret, and the redraw below shows the new character at
		// once instead of at the next toggle.
		enableEmailAddressCaretDisplay = true;
		// Empty or null input leaves the buffer empty and isRTL false.
		ValidateTextInput(textInput, out validatedEmailAddressInput, out isRTL);
		UpdateEmailAddressCaret(caretOn);
	}

	public void OnEmailInputEndEdit(string textInput)
	{
		if (debugEnable)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log(gameObject.name + " : OnEmailInputEndEdit: " + textInput);
			}
		}

		// Remove the value listeners so that this end edit doesn't trigger another change event.
		inputEmail.onValueChanged.RemoveAllListeners();

		enableEmailAddressCaretDisplay = false;
		string emailAddress = string.Empty;
		validatedEmailAddressInput = string.Empty;
		// The GetRTL-processed text, not the raw input, is what the callback checks and stores;
		// empty input leaves the stored address untouched.
		ValidateTextInput(textInput, out emailAddress, out isRTL);
		CallbackFromUserEmailInput(emailAddress);

		// re-wire the input listeners.
		inputEmail.onValueChanged.AddListener(OnEmailInputChanged);
	}

	public void OnPasswordInputChanged(string textInput)
	{

		if (debugEnable)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log(gameObject.name + " : OnPasswordInputChanged: length " + (textInput == null ? 0 : textInput.Length));
			}
		}

		enablePasswordCaretDisplay = true;
		ValidateTextInput(textInput, out validatedPasswordInput, out isRTL);
		// One asterisk per processed character, e.g. "abc1" becomes "****".
		validatedPasswordInput = new string('*', validatedPasswordInput.Length);
		UpdatePasswordCaret(caretOn);
	}

	public void OnPasswordInputEndEdit(string textInput)
	{
		if (debugEnable)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log(gameObject.name + " : OnPasswordInputEndEdit: length " + (textInput == null ? 0 : textInput.Length));
			}
		}

		// Remove the value listeners so that this end edit doesn't trigger another change event.
		inputPassword.onValueChanged.RemoveAllListeners();

		enablePasswordCaretDisplay = false;
		validatedPasswordInput = string.Empty;
		// Unlike the email path, the raw text is passed on, so the stored password is what was
		// typed.
		CallbackFromPasswordInput(textInput);

		// re-wire the input listeners.
		inputPassword.onValueChanged.AddListener(OnPasswordInputChanged);
	}


	void OnEnable()
	{
		LocalizationManager.OnLocalizeEvent += OnLocalisationEvent;

		enableEmailAddressCaretDisplay = false;
		enablePasswordCaretDisplay = false;
		ButtonYesPlease();
		LocaliseLabels();
		// Listeners are attached after LocaliseLabels, so its writes to the input fields on enable
		// do not reach the change handlers.
		inputEmail.onValueChanged.AddListener(OnEmailInputChanged);
		inputEmail.onEndEdit.AddListener(OnEmailInputEndEdit);
		inputPassword.onValueChanged.AddListener(OnPasswordInputChanged);
		inputPassword.onEndEdit.AddListener(OnPasswordInputEndEdit);
	}

	void OnDisable()
	{
		LocalizationManager.OnLocalizeEvent -= OnLocalisationEvent;
		inputEmail.onValueChanged.RemoveAllListeners();
		inputEmail.onEndEdit.RemoveAllListeners();
		inputPassword.onValueChanged.RemoveAllListeners();
		inputPassword.onEndEdit.RemoveAllListeners();
	}

	void Awake()
	{

	}

	void Start()
	{
		// A value kept from an earlier visit to this screen counts as valid without re-entry.
		if (!string.IsNullOrEmpty(UserEntityManager.Instance.EmailAddress))
		{
			emailAddressValid = true;
		}

		if (!string.IsNullOrEmpty(UserEntityManager.Instance.Password))
		{
			passwordValid = true;
		}
	}

	void Update()
	{
		// The fields don't have placeholder fields, nor do they have a blinking caret, so I'm making my own.
		if (inputEmailFieldInFocused != inputEmail.isFocused)
		{
			// Runs only on the frame focus changes.
			inputEmailFieldInFocused = inputEmail.isFocused;
			if (inputEmailFieldInFocused) // Gained focus
			{
				// Disable the placeholder textfield
				if (inputEmailFieldPlaceHolder.enabled)
				{
					inputEmailFieldPlaceHolder.enabled = false;
				}

				// Editing always starts from an empty field; the stored address stays on the
				// manager until end edit replaces it.
				inputEmail.text = string.Empty;
				enableEmailAddressCaretDisplay = true;
			}
			else // Lost Focus
			{
				if (!inputEmailFieldPlaceHolder.enabled)
				{
					// The placeholder returns only when nothing has been stored.
					if (string.IsNullOrEmpty(UserEntityManager.Instance.EmailAddress))
					{
						inputEmailFieldPlaceHolder.enabled = true;
					}
				}
			}
		}

		if (inputPasswordFieldInFocused != inputPassword.isFocused)
		{
			inputPasswordFieldInFocused = inputPassword.isFocused;
			if (inputPasswordFieldInFocused) // Gained focus
			{
				// Disable the placeholder textfield
				if (inputPasswordFieldPlaceHolder.enabled)
				{
					inputPasswordFieldPlaceHolder.enabled = false;
				}

				inputPassword.text = string.Empty;
				enablePasswordCaretDisplay = true;
			}
			else // Lost Focus
			{
				if (!inputPasswordFieldPlaceHolder.enabled)
				{
					if (string.IsNullOrEmpty(UserEntityManager.Instance.Password))
					{
						inputPasswordFieldPlaceHolder.enabled = true;
					}
				}
			}
		}

		// Re-hidden every frame while focused, because a localisation event can run LocaliseLabels
		// mid-edit and re-enable it.
		if (inputEmailFieldInFocused)
		{
			if (inputEmailFieldPlaceHolder.enabled)
			{
				inputEmailFieldPlaceHolder.enabled = false;
			}
		}

		if (inputPasswordFieldInFocused)
		{
			if (inputPasswordFieldPlaceHolder.enabled)
			{
				inputPasswordFieldPlaceHolder.enabled = false;
			}
		}
	}

	void LateUpdate()
	{
		if (enableEmailAddressCaretDisplay)
		{
			// The two carets share blinkRate: after the email block toggles, the timer is in the
			// future, so the password block waits for the next interval.
			if (blinkRate < Time.time)
			{
				caretOn = !caretOn; // Blink the caret
				UpdateEmailAddressCaret(caretOn);
				blinkRate = BLINK_RATE + Time.time;
			}
		}

		if (enablePasswordCaretDisplay)
		{
			if (blinkRate < Time.time)
			{
				caretOn = !caretOn; // Blink the caret
				UpdatePasswordCaret(caretOn);
				blinkRate = BLINK_RATE + Time.time;
			}
		}
	}

	private void UpdateEmailAddressCaret(bool caretOn)
	{
		// A space stands in for the caret in the off phase; when isRTL the caret goes before the
		// text, e.g. "abc|" left to right and "|abc" right to left.
		string caret = caretOn ? "|" : " ";

		if (isRTL)
		{ 
			textEmailAddress.text = caret + validatedEmailAddressInput;
		}
		else
		{
			textEmailAddress.text = validatedEmailAddressInput + caret;
		}
	}

	private void UpdatePasswordCaret(bool caretOn)
	{
		string caret = caretOn ? "|" : " ";

		if (isRTL)
		{
			textPassword.text = caret + validatedPasswordInput;
		}
		else
		{
			textPassword.text = validatedPasswordInput + caret;
		}
	}

	private void LocaliseLabels()
	{
		// Besides labels, this reloads the stored email and password into the fields, so it also
		// resets any partly typed text.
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

		if (string.IsNullOrEmpty(UserEntityManager.Instance.Password))
		{
			textPassword.text = string.Empty;
			inputPasswordFieldPlaceHolder.enabled = true;
		}
		else
		{
			inputPasswordFieldPlaceHolder.enabled = false;
			// The input field holds the real password while textPassword shows only the masked
			// version.
			inputPassword.text = UserEntityManager.Instance.Password;

			// How many asterisks do we need?
			string obscurePasswordString = new string('*', UserEntityManager.Instance.Password.Length);
			textPassword.text = obscurePasswordString;
		}

		textLabelCreate.text = TranslationManager.GetTranslation("Button/ButtonCreate", true);
		textJoinMailingList.text = TranslationManager.GetTranslation("Text/MsgJoinMailingList", true);
		textLabelYesPlease.text = TranslationManager.GetTranslation("Button/ButtonYesPlease", true);
		textLabelNoThanks.text = TranslationManager.GetTranslation("Button/ButtonNoThanks", true);

		// Both checks let the screen run when no shop controller or menu bar exists.
		if (ShopController.instance != null)
		{
			ShopController.instance.SetScreenTitle(TranslationManager.GetTranslation("Menu/MenuJoinUs", true));
		}

		if (MenuBar.Instance != null)
		{
			MenuBar.Instance.DisableLocalMenuButtons();
		}
	}

	private void UpdateJoinNewsletterButtons()
	{
		// The selected option gets the green background and white label, the other dark grey with
		// grey text.
		if (joinMailingList)
		{
			imageYesPlease.color = AppColours.green;
			imageNoThanks.color = AppColours.colorDarkGrey;
			textLabelYesPlease.color = AppColours.white;
			textLabelNoThanks.color = AppColours.colorButtonTextGrey;
		}
		else
		{
			imageYesPlease.color = AppColours.colorDarkGrey;
			imageNoThanks.color = AppColours.green;
			textLabelYesPlease.color = AppColours.colorButtonTextGrey;
			textLabelNoThanks.color = AppColours.white;
		}
	}

	/// <summary>
	/// Outputs are reset first, so null or empty input returns false with an empty string and isRTL
	/// false; callers here ignore the return value.
	/// </summary>
	private bool ValidateTextInput(string textInput, out string validatedInput, out bool isRTL)
	{
		bool validInput = false;
		isRTL = false;
		validatedInput = string.Empty;

		if (!string.IsNullOrEmpty(textInput))
		{
			validatedInput = textInput.GetRTL(out isRTL, false);
			validInput = true;
		}

		return validInput;
	}

	public void CallbackFromUserEmailInput(string userText)
	{
		if (debugEnable)
		{
			Debug.Log(gameObject.name + ": CallbackFromUserEmailInput: () userText: " + userText);
		}

		// An invalid address only shows a message; any previously stored address is kept, and the
		// block below puts it back into the fields.
		if (!string.IsNullOrEmpty(userText))
		{
			if (userText.IsValidEmailAddressFormat())
			{
				UserEntityManager.Instance.EmailAddress = userText;
			}
			else
			{
				NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInvalidEmailAddressFormat", false));
			}

		}

		// Whatever path was taken, both fields end up mirroring the manager's stored address.
		if (string.IsNullOrEmpty(UserEntityManager.Instance.EmailAddress))
		{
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

	public void CallbackFromPasswordInput(string userText)
	{
		if (debugEnable)
		{
			Debug.Log(gameObject.name + ": CallbackFromPasswordInput: () userText length: " + (userText == null ? 0 : userText.Length));
		}

		bool isTextRTL = false;
		if (!string.IsNullOrEmpty(userText))
		{
			string obsfucatedPassword = string.Empty;
			ValidateTextInput(userText, out obsfucatedPassword, out isTextRTL);

			// The length check uses the raw text; a short entry clears the fields and shows a
			// message but leaves any earlier stored password, which the block below restores.
			if (userText.Length >= OnlineServiceAPI.MIN_PASSWORD_LENGTH)
			{
				UserEntityManager.Instance.Password = userText;

				// Overwritten below with asterisks, since the stored password is now non-empty.
				textPassword.text = obsfucatedPassword;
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
			string obsfucatedPassword = string.Empty;
			// The asterisk count comes from the GetRTL output of the stored password.
			ValidateTextInput(UserEntityManager.Instance.Password, out obsfucatedPassword, out isTextRTL);

			inputPassword.text = UserEntityManager.Instance.Password;

			// How many asterisks do we need?
			string obscurePasswordString = new string('*', obsfucatedPassword.Length);
			textPassword.text = obscurePasswordString;
			passwordValid = true;
		}
	}
}
