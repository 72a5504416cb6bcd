/*
 * Defines the JSON bodies for account requests and a persistent AccountManager. Once the user
 * record raises its initialised event, AccountManager polls the session in the background. When
 * the session is unauthorised or expired and the stored credentials are complete, it posts a
 * login. A successful reply writes device counts, subscription and trial expiry strings, the login
 * time and the session token back into the user record. Focus and pause callbacks switch checking
 * on and off. Per-request flags stop a second login or logout from starting while one is in
 * flight.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

using SimpleJSON;

using com.dradanor.utils;

/// <summary>
/// JsonUtility uses the public field names as JSON keys. The device field starts as an empty
/// DeviceJSONClass, so it is never null when serialised.
/// </summary>
[Serializable]
public class RegisterJSONClass
{
	public string email;
	public string password;
	public string password_confirmation;
	public DeviceJSONClass device = new DeviceJSONClass (); 
}

[Serializable]
public class LoginJSONClass
{
	public string email;
	public string password;
	public DeviceJSONClass device = new DeviceJSONClass ();
}

/// <summary>
/// PollPostAutoLoginAccount fills os with a fixed number, uuid with the player UUID, and token with
/// an empty string.
/// </summary>
[Serializable]
public class DeviceJSONClass
{
	public int os; 
	public string uuid;
	public string token;
}

[Serializable]
public class ErrorJSONReport
{
	public string status;
	public string email;
	public string password;
	public string password_confirmation;
	public int devices;
	public int max_devices;

	public DeviceJSONClass device = new DeviceJSONClass ();
}

[Serializable]
public class EmailJSONClass
{
	public string email;
}

[Serializable]
public class LogoutJSONClass
{
	public string Token;
}
	
[Serializable]
public class ResetPasswordJSONClass
{
	public string code;
	public string password;
	public string password_confirmation;
}

public class AccountManager : MonoBehaviour 
{
	/// <summary>
	/// All endpoints share one base. logingURL receives the auto-login POST and logoutURL receives
	/// the logout DELETE.
	/// </summary>
	public const string baseApiURL = "https://app.bookservice.example/api/";
	public const string baseUserApiURL = "https://app.bookservice.example/api/user/";
	public const string featuredURL = "https://app.bookservice.example/api/featured";
	public const string getRegisteredPurchasesURL = "https://app.bookservice.example/api/purchases";
	
	public const string registerStorePurchaseURL = "https://app.bookservice.example/api/purchases/make";
	
	public const string registerFreePurchaseURL = "https://app.bookservice.example/api/purchases/free";
	
	public const string registerAcquiredProductsURL = "https://app.bookservice.example/api/purchases/redeem";
	public const string productsURL = "https://app.bookservice.example/api/products";
	public const string productByAppStoreIDURL = "https://app.bookservice.example/api/products/appstore";
	public const string collectionsURL = "https://app.bookservice.example/api/collections";
	public const string collectionByAppStoreURL = "https://app.bookservice.example/api/collections/appstore";
	
	public const string registerURL = "https://app.bookservice.example/api/user/register";
	public const string logingURL = "https://app.bookservice.example/api/user/login";
	public const string logoutURL = "https://app.bookservice.example/api/user/logout";
	public const string forgotPasswordURL = "https://app.bookservice.example/api/user/forgot-password";
	public const string resetPasswordURL = "https://app.bookservice.example/api/user/reset-password";
	
	/// <summary>
	/// Keys read from the login response body. The session token itself comes from a response
	/// header, not from these.
	/// </summary>
	public const string JSON_SUBSCRIPTION_EXPIRY = "subscriptionExpiration";
	public const string JSON_TRIAL_EXPIRY = "trialExpiration";
	public const string JSON_DEVICES = "devices";
	public const string JSON_MAX_DEVICES = "max_devices";
	
	public const string ERROR_BAD_REQUEST = "400 Bad Request";
	public const string ERROR_UNAUTHORIZED = "401 Unauthorized";
	public const string ERROR_500 = "500 Internal Server Error";
	
	/// <summary>
	/// Busy flag for PollPostAutoLoginAccount. It is true while a login request is in flight, so an
	/// overlapping call returns at once without sending.
	/// </summary>
	[SerializeField] 
	private bool autoLoginAccount = false;
	
	/// <summary>
	/// Same busy guard for PollPostAutoLogoutAccount.
	/// </summary>
	[SerializeField] 
	private bool autoLoggingOutAccount = false;
	
	

	/// <summary>
	/// The wait after a check that found a valid session (240 s). The next constant is the wait
	/// after a login attempt for an expired session (120 s), whatever the result.
	/// </summary>
	private const int	TIME_BETWEEN_VALID_LOGIN_SESSION_CHECKS = 60 * 4; // All times in seconds so 60 x 4 = 4 minutes
	private const int 	TIME_BETWEEN_EXPIRED_LOGIN_SESSION_CHECKS = 60 * 2; // 60 x 2 = 2 minutes
	
	
	public static AccountManager Instance 
	{
		get;
		private set;
	}

	/// <summary>
	/// Controls the inner loop of PollCheckIfLoginExpired. While it is false, the coroutine still
	/// wakes every 5 seconds but sends nothing.
	/// </summary>
	[SerializeField] 
	private bool needToCheckSession = false;
	
	/// <summary>
	/// Reset to false at the start of each login attempt. It becomes true only when the response
	/// carries a token header.
	/// </summary>
	[SerializeField] 
	private bool autoLoginSuccessful = false;

	public void StartAutoLoginCheck()
	{
		needToCheckSession = true;
	}
	
	public void StopAutoLoginCheck()
	{
		needToCheckSession = false;
	}
	
	private bool appSuspended = false;
	
	/// <summary>
	/// Gaining focus turns session checks on and losing focus turns them off. OnApplicationPause
	/// applies the same rule to pause and resume.
	/// </summary>
	void OnApplicationFocus(bool hasFocus)
	{
		appSuspended = !hasFocus;
		needToCheckSession = hasFocus;
		
		if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + " : OnApplicationFocus: appSuspended: " + appSuspended);
	}
	
	void OnApplicationPause(bool appPaused)
	{
		appSuspended = appPaused;
		needToCheckSession = !appPaused;
		
		if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + " : OnApplicationPause: appSuspended: " + appSuspended);
	}
	
	void OnApplicationQuit()
	{
		if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + " : OnApplicationQuit: ");
		
		needToCheckSession = false;
	}

#region PRIVATE_MEMBERS

	private UserEntityManager uemInstance;
	
	private bool debugEnable = false;

#endregion

	/// <summary>
	/// The event subscription exists only while this component is enabled. If the user record
	/// initialises while it is disabled, polling never starts.
	/// </summary>
	void OnEnable()
	{
		UserEntityManager.Event_Initialised += HandleEvent_UserEntityInitialised;
	}
	
	void OnDisable()
	{
		UserEntityManager.Event_Initialised -= HandleEvent_UserEntityInitialised;
	}

	void Awake()
	{
		if(Instance == null) 
		{
			Instance = this;
			
			DontDestroyOnLoad(this.gameObject);
		}
		else
		{
			Destroy(this.gameObject);
		}
	}

	void Start()
	{
	}

	/// <summary>
	/// Caches the user record and starts a polling coroutine. Each raise of the event starts
	/// another coroutine next to any that are already running.
	/// </summary>
	void HandleEvent_UserEntityInitialised ()
	{
		uemInstance = UserEntityManager.Instance;
		needToCheckSession = true;
		autoLoginSuccessful = false;

		StartCoroutine(PollCheckIfLoginExpired());
	}
	
	/// <summary>
	/// Trace of one pass: a valid session waits 240 s before it is checked again. An expired or
	/// unauthorised session with full credentials tries a login, if online, then waits 120 s. If
	/// any credential is missing, checking is switched off and the coroutine drops back to the
	/// outer 5 s loop until StartAutoLoginCheck or a focus change sets the flag again.
	/// </summary>
	IEnumerator PollCheckIfLoginExpired()
	{
		while(true)
		{
		
			yield return new WaitForSeconds(5);
	
			while(needToCheckSession == true)
			{	
				// Either condition leads to a login attempt. For example, an authorised account
				// whose session time has expired still logs in again.
				if(uemInstance.IsAuthorised() == false || uemInstance.HasLoginSessionTimeExpired() == true) // Check for expired login -> then update
				{
					if(uemInstance.IsActivated == true
					   && uemInstance.HasRegisteredEmailAddress == true
					   && uemInstance.HasPassword() == true
					   && uemInstance.HasSessionToken() == true)
					{
						// When offline, no request is sent, but the 120 s wait below still
						// applies.
						if(ServerUtils.IsConnectedToInternet() == true)
						{
							yield return StartCoroutine(PollPostAutoLoginAccount());
							
							if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollCheckIfLoginExpired: autoLoginSuccessful: " + autoLoginSuccessful);
						}
						
						yield return new WaitForSeconds(TIME_BETWEEN_EXPIRED_LOGIN_SESSION_CHECKS);
					}
					else
					{
						if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollCheckIfLoginExpired: uemInstance.IsActivated: " + uemInstance.IsActivated);
						if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollCheckIfLoginExpired: uemInstance.HasRegisteredEmailAddress: " + uemInstance.HasRegisteredEmailAddress);
						if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollCheckIfLoginExpired: uemInstance.HasPassword(): " + uemInstance.HasPassword());
						if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollCheckIfLoginExpired: uemInstance.HasSessionToken(): " + uemInstance.HasSessionToken());
						
						needToCheckSession = false;
					}
				}
				else
				{
					yield return new WaitForSeconds(TIME_BETWEEN_VALID_LOGIN_SESSION_CHECKS);
				}
			}
		}	
	}
	
	/// <summary>
	/// Posts the stored email, password and device UUID as JSON to the login endpoint. It copies
	/// the reply's fields into the user record, and always clears the busy flag when it finishes.
	/// </summary>
	IEnumerator PollPostAutoLoginAccount()
	{
		if(!autoLoginAccount)
		{
			autoLoginAccount = true;
			autoLoginSuccessful = false;
			
			string playerUUID = uemInstance.GetPlayerUUID();
			int deviceOS = 2;

			LoginJSONClass newLoginObject = new LoginJSONClass();
			
			newLoginObject.email = uemInstance.EmailAddress;
			newLoginObject.password = uemInstance.Password;
			newLoginObject.device = new DeviceJSONClass();
			newLoginObject.device.os = deviceOS;
			newLoginObject.device.uuid = playerUUID;
			newLoginObject.device.token = string.Empty;
			
			// Produces a body of the form
			// {"email":...,"password":...,"device":{"os":...,"uuid":...,"token":""}} from the
			// public fields.
			string jsonString = JsonUtility.ToJson(newLoginObject);
			
			var headers = new Dictionary<string, string>();
			headers.Add("Content-Type", "application/json");
			
			byte[] encodedJSONAsBytes = System.Text.Encoding.UTF8.GetBytes(jsonString);

			if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLoginAccount: sending login request");

			WWW www;
			
			// Passing post data makes WWW send a POST. The header marks the body as JSON.
			www = new WWW(AccountManager.logingURL, encodedJSONAsBytes, headers);

			yield return www; // wait until www finished
			
			string requestedData = www.text;
			
			if (www.error == null) 
			{
				if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLoginAccount: request success: " + requestedData);
			} 
			else 
			{
				if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLoginAccount: request data: " + requestedData);
				
				if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLoginAccount: request error: " + www.error);
			}
			
			if(string.IsNullOrEmpty(requestedData) == false)
			{
				var rootPageDataNode = JSON.Parse( requestedData );
				
				string requestedDataString = requestedData.ToLower();
				
				// Any occurrence of "error" in the lower-cased body, even inside a value, sends
				// the reply to the error branch and nothing is stored.
				if(requestedDataString.Contains("error") == false) // this would be better it server was more consistent with whether it gives error or not
				{
					if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLoginAccount: SUCCESS rootPageDataNode: " + rootPageDataNode);
					
					var dataDevicesNode = rootPageDataNode[JSON_DEVICES];
					if(dataDevicesNode != null)
					{
						if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLoginAccount: dataDevicesNode: " + dataDevicesNode);

						// After StripNonAlphanumeric, TryParse gives either the number or 0 when
						// parsing fails, and that value is stored either way.
						string strIntValue = dataDevicesNode.ToString().StripNonAlphanumeric();
						int intValue = 0;
						int.TryParse(strIntValue, out intValue);

						uemInstance.DeviceCount = intValue;
					}
					
					var dataMaxDevicesNode = rootPageDataNode[JSON_MAX_DEVICES];
					if(dataMaxDevicesNode != null)
					{
						if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLoginAccount: dataMaxDevicesNode: " + dataMaxDevicesNode);

						string strIntValue = dataMaxDevicesNode.ToString().StripNonAlphanumeric();
						int intValue = 0;
						int.TryParse(strIntValue, out intValue);

						uemInstance.MaxDeviceCount = intValue;
					}
					
					var dataSubscriptionNode = rootPageDataNode[JSON_SUBSCRIPTION_EXPIRY];
					if(dataSubscriptionNode != null)
					{
						if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLoginAccount: dataSubscriptionNode: " + dataSubscriptionNode);
						
						// Dashes become slashes, so "YYYY-MM-DD" becomes "YYYY/MM/DD". Any value
						// containing "null" is stored as an empty string.
						string subscriptionString = dataSubscriptionNode.Value.Replace("-", "/");
						if(subscriptionString.Contains("null"))
						{
							subscriptionString = string.Empty;
						}
						
						uemInstance.SubscriptionExpiryDate = subscriptionString;
					}
					
					var dataTrialNode = rootPageDataNode[JSON_TRIAL_EXPIRY];
					if(dataTrialNode != null)
					{
						if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLoginAccount: dataTrialNode: " + dataTrialNode);
						
						string trialString = dataTrialNode.Value.Replace("-", "/");
						if(trialString.Contains("null"))
						{
							trialString = string.Empty;
						}
						
						uemInstance.TrialExpiryDate = trialString;
					}
					
					// Without a token header, the device, subscription and trial values are still
					// stored, but the login time, token and activation are left unchanged and
					// autoLoginSuccessful stays false.
					Dictionary<string,string> headerDictionary = www.responseHeaders;
					if(headerDictionary.ContainsKey("token"))
					{
						uemInstance.LastLoginDateTime = TimeUtils.GetUniversalTime().ToString();

						uemInstance.SessionToken = headerDictionary["token"];
						uemInstance.IsActivated = true;

						autoLoginSuccessful = true;

						if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLoginAccount: session token received");
					}
				}
				else
				{
					if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLoginAccount: ERROR rootPageDataNode: " + rootPageDataNode);
					if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLoginAccount: rootPageDataNode[\"error\"].Value: " + rootPageDataNode["error"].Value);

					var dataNode = rootPageDataNode["error"];
					if(dataNode != null)
					{
						if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLoginAccount: dataNode: " + dataNode);
					}
				}
			}
			
			// The request is disposed and the busy flag is cleared on every path, whether the
			// request succeeded, failed or returned an empty body.
			if(www != null)
			{
				www.Dispose();
				www = null;
			}
			encodedJSONAsBytes = null;
			
			autoLoginAccount = false;
		}
	}
	
	/// <summary>
	/// Sends a DELETE carrying the current session token in a "token" header. It clears the stored
	/// token afterwards, whether the request failed or not.
	/// </summary>
	IEnumerator PollPostAutoLogoutAccount()
	{
		if(!autoLoggingOutAccount)
		{
			autoLoggingOutAccount = true;

			if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLogoutAccount: logoutURL: " + AccountManager.logoutURL);

			UnityWebRequest www = UnityWebRequest.Delete(AccountManager.logoutURL);
			www.SetRequestHeader("token", uemInstance.SessionToken);
			yield return www.Send();
			
			if(www.isError == true)
			{
				if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLogoutAccount: error: " + www.error);
			}
			else
			{
				if(debugEnable == true && Debug.isDebugBuild) Debug.Log (gameObject.name + ": PollPostAutoLogoutAccount: responseCode: " + www.responseCode);
			}
			www.Dispose();

			uemInstance.SessionToken = string.Empty;	
			
			autoLoggingOutAccount = false;
		}
	}	
}
