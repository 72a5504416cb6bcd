/*
 * The account screen's reset password panel (AccountScreen's child "ResetPasswordScreen"). The
 * user enters the reset code the back end e-mailed (see ForgotPassword on AccountScreen), a new
 * password and its confirmation; ButtonResetPassword sends the three as JSON to
 * AccountManager.resetPasswordURL. The back end answers with the account's e-mail address, or
 * with a 422 and the failing field's error codes (wrong code, short or unmatched password). On
 * success the new password is stored and the user is logged in with it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

using com.dradanor.utils;
using com.dradanor.nativeMedia;

public class ResetPasswordScreen : MonoBehaviour
{
	public InputField inputResetCode;
	public InputField inputPassword;
	public InputField inputConfirmedPassword;

	[SerializeField] private AccountScreen.ButtonType lastButtonPressed = AccountScreen.ButtonType.none;
	[SerializeField] private bool resettingPassword = false;

	private string resetCode = string.Empty;
	private string password = string.Empty;
	private string confirmedPassword = string.Empty;
	private bool debugEnable = false;

	/// <summary>
	/// Called by AccountScreen each time it shows this panel: starts with empty fields.
	/// </summary>
	public void Initialise()
	{
		lastButtonPressed = AccountScreen.ButtonType.none;
		resetCode = password = confirmedPassword = string.Empty;
		inputResetCode.text = string.Empty;
		inputPassword.text = string.Empty;
		inputConfirmedPassword.text = string.Empty;

		if (ShopController.instance != null)
		{
			ShopController.instance.SetScreenTitle(TranslationManager.GetTranslation("Text/TitleResetCode", true));
		}
		if (MenuBar.Instance != null)
		{
			MenuBar.Instance.DisableLocalMenuButtons();
		}
	}

	void OnEnable()
	{
		inputResetCode.onEndEdit.AddListener(OnResetCodeEndEdit);
		inputPassword.onEndEdit.AddListener(OnPasswordEndEdit);
		inputConfirmedPassword.onEndEdit.AddListener(OnConfirmedPasswordEndEdit);
	}

	void OnDisable()
	{
		inputResetCode.onEndEdit.RemoveAllListeners();
		inputPassword.onEndEdit.RemoveAllListeners();
		inputConfirmedPassword.onEndEdit.RemoveAllListeners();

		resettingPassword = false;
	}

	#region InputField functions
	public void OnResetCodeEndEdit(string textInput)
	{
		CallbackFromUserInput(AccountScreen.ButtonType.resetCode, textInput);
	}

	public void OnPasswordEndEdit(string textInput)
	{
		CallbackFromUserInput(AccountScreen.ButtonType.password, textInput);
	}

	public void OnConfirmedPasswordEndEdit(string textInput)
	{
		CallbackFromUserInput(AccountScreen.ButtonType.confirmedPassword, textInput);
	}

	private void CallbackFromUserInput(AccountScreen.ButtonType inputType, string userText)
	{
		if (debugEnable && Debug.isDebugBuild) Debug.Log(gameObject.name + ": CallbackFromUserInput: " + inputType.ToString());

		lastButtonPressed = inputType;
		string text = (userText == null) ? string.Empty : userText;

		switch (inputType)
		{
			case AccountScreen.ButtonType.resetCode:
				text = text.Trim();
				if (text.Length > AccountScreen.MAX_RESET_CODE_CHAR_LENGTH)
				{
					text = text.Substring(0, AccountScreen.MAX_RESET_CODE_CHAR_LENGTH);
					inputResetCode.text = text;
				}
				resetCode = text;
				break;
			case AccountScreen.ButtonType.password:
				password = text;
				break;
			case AccountScreen.ButtonType.confirmedPassword:
				confirmedPassword = text;
				break;
			default:
				break;
		}
	}
	#endregion

	public void ButtonResetPassword()
	{
		if (Debug.isDebugBuild && debugEnable) Debug.Log(gameObject.name + ": ButtonResetPassword: ");

		if (string.IsNullOrEmpty(resetCode) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(confirmedPassword))
		{
			lastButtonPressed = AccountScreen.ButtonType.none;
			NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgMissingField"));
		}
		else if (ServerUtils.IsConnectedToInternet())
		{
			lastButtonPressed = AccountScreen.ButtonType.resetPassword;
			if (!resettingPassword)
			{
				StartCoroutine(PollPostResetPassword(resetCode, password, confirmedPassword));
			}
		}
		else
		{
			lastButtonPressed = AccountScreen.ButtonType.none;
			NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired"));
		}
	}

	// Sends the reset code with the new password; the back end sets it when the code is one it made
	IEnumerator PollPostResetPassword(string code, string newPassword, string newPasswordConfirmation)
	{
		resettingPassword = true;
		if (ShopController.instance != null)
		{
			ShopController.instance.ShowBusyIndicator(true);
		}

		ResetPasswordJSONClass newResetObject = new ResetPasswordJSONClass();
		newResetObject.code = code;
		newResetObject.password = newPassword;
		newResetObject.password_confirmation = newPasswordConfirmation;
		string jsonString = JsonUtility.ToJson(newResetObject);

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/json");
		byte[] encodedJSONAsBytes = System.Text.Encoding.UTF8.GetBytes(jsonString);

		if (Debug.isDebugBuild) Debug.Log(gameObject.name + ": PollPostResetPassword: resetPasswordURL: " + AccountManager.resetPasswordURL);

		var www = new WWW(AccountManager.resetPasswordURL, encodedJSONAsBytes, headers);
		yield return www;
		string requestedData = www.text;
		JSONNode rootNode = string.IsNullOrEmpty(requestedData) ? null : JSON.Parse(requestedData);

		if (www.error == null)
		{
			if (Debug.isDebugBuild) Debug.Log(gameObject.name + ": PollPostResetPassword: request success: " + requestedData);

			// the reply names the account whose password was reset
			if (rootNode != null && rootNode["email"] != null && !string.IsNullOrEmpty(rootNode["email"].Value))
			{
				UserEntityManager.Instance.EmailAddress = rootNode["email"].Value;
			}
			UserEntityManager.Instance.Password = newPassword;
			Initialise();

			// log in with the new password from the log-in screen, as its log-in button does
			AccountScreen.Instance.GotoLoginScreen();
			AccountScreen.Instance.ButtonLogin();
		}
		else
		{
			if (Debug.isDebugBuild) Debug.Log(gameObject.name + ": PollPostResetPassword: request error: " + www.error + " , " + requestedData);

			lastButtonPressed = AccountScreen.ButtonType.none;
			string errorMessage = string.Empty;
			JSONNode dataNode = (rootNode != null) ? rootNode["error"] : null;
			if (dataNode != null)
			{
				if (dataNode["general"] != null && AmazonRDSManager.Instance.ParseErrorResponseJSON("general", dataNode["general"].AsArray))
				{
					errorMessage = AmazonRDSManager.Instance.GetLastLocalisedGeneralErrorMsg();
				}
				else if (dataNode["password"] != null && AmazonRDSManager.Instance.ParseErrorResponseJSON("password", dataNode["password"].AsArray))
				{
					errorMessage = AmazonRDSManager.Instance.GetLastLocalisedPasswordErrorMsg();
				}
			}
			if (string.IsNullOrEmpty(errorMessage))
			{
				errorMessage = TranslationManager.GetTranslation("Text/MsgUnknownAccountError");
			}
			NativeDialogs.ShowDialogMessage(TranslationManager.GetTranslation("Text/TitleResetCode"), errorMessage,
				TranslationManager.GetTranslation("Text/MsgOk"));
		}

		encodedJSONAsBytes = null;
		if (www != null)
		{
			www.Dispose();
			www = null;
		}
		if (ShopController.instance != null)
		{
			ShopController.instance.ShowBusyIndicator(false);
		}
		resettingPassword = false;
	}
}
