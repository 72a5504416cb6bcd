/*
 * Keeps one persistent UserEntity for the whole app and exposes its account, login and
 * subscription fields as properties. Awake makes the first instance the singleton, keeps it across
 * scene loads, and loads the record from disk or creates and saves a fresh one. Start then waits
 * one frame before marking itself initialised and raising Event_Initialised. After that, losing
 * focus, pausing or quitting writes the record back through FileUtils. The expiry checks parse the
 * stored date strings and compare them with the current UTC time.
 */
using UnityEngine;
using System;
using System.Collections;

using com.dradanor.utils;

/// <summary>
/// Stores and saves the users emailAddress and other values when the app is quitting/pausing/lost focus.
/// Stores the users playerUUID
/// </summary>
public class UserEntityManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; later copies destroy their own GameObject, so read this only
    /// after that Awake has run.
    /// </summary>
    public static UserEntityManager Instance { get; private set; }

    #region EVENTS delegates

    public delegate void UserEntityManager_Initialised ();
    /// <summary>
    /// Raised from Start after a one-frame wait, by which point the record has been loaded or
    /// created in Awake.
    /// </summary>
    public static event UserEntityManager_Initialised Event_Initialised;

    #endregion

    /// <summary>
    /// Fallback app start time written into AppOriginalDateTime for new records or loaded records
    /// that lack one; it also seeds lastTimeChecked.
    /// </summary>
    private const string ORIGINAL_APP_START_DATETIME = "2016/07/01 10:00:00";

    /// <summary>
    /// The single record that every property reads and writes; LoadUserEntity or
    /// CreateNewUserEntity replaces it during Awake.
    /// </summary>
    [SerializeField()] private UserEntity userEntity = null;

    private const int NUMBER_OF_GRACE_DAYS = 5;

    //--------------*
    // key values to access data
    private const string strUserEntityFolder = "MeBooksUEdat";
    /// <summary>
    /// Folder and file names shared by load and save; changing either means the previous save is
    /// not found and a new record is created.
    /// </summary>
    private const string strUserEntity = "UserEntity.dat";
    //--------------

    private bool initialised = false;

    /// <summary>
    /// Set to true by IsAuthorised; serialized so the latest value shows in the Inspector.
    /// </summary>
    [SerializeField()] private bool isAuthorised = false;
    /// <summary>
    /// Holds the result of the latest HasLoginSessionTimeExpired call.
    /// </summary>
    [SerializeField()] private bool loginHasExpired = false;

    [SerializeField()] private DateTime lastTimeChecked;
    /// <summary>
    /// Session length in minutes, added to the last login time in HasLoginSessionTimeExpired.
    /// </summary>
    private const double LOGIN_EXPIRY_TIME = 60.0;

    private bool debugEnable = false;

    #region - PUBLIC PROPERTIES -

    /// <summary>
    /// Like every property below, this reads or writes userEntity directly with no checks; a change
    /// reaches disk only when the record is next saved.
    /// </summary>
    public string EmailAddress
    {
        get
        {
            return userEntity.emailAddress;
        }

        set
        {
            userEntity.emailAddress = value;
        }
    }

    public string Password
    {
        get
        {
            return userEntity.password;
        }

        set
        {
            userEntity.password = value;
        }
    }

    public string SessionToken
    {
        get
        {
            return userEntity.sessionToken;
        }

        set
        {
            userEntity.sessionToken = value;
        }
    }

    public int DeviceCount
    {
        get
        {
            return userEntity.deviceCount;
        }

        set
        {
            userEntity.deviceCount = value;
        }
    }

    public int MaxDeviceCount
    {
        get
        {
            return userEntity.maxDeviceCount;
        }

        set
        {
            userEntity.maxDeviceCount = value;
        }
    }

    public string AppOriginalDateTime
    {
        get
        {
            return userEntity.appOriginalDateTime;
        }

        set
        {
            userEntity.appOriginalDateTime = value;
        }
    }

    public string LastLoginDateTime
    {
        get
        {
            return userEntity.lastLoginDateTime;
        }

        set
        {
            userEntity.lastLoginDateTime = value;
        }
    }

    public string SubscriptionExpiryDate
    {
        get
        {
            return userEntity.subscriptionExpiryDate;
        }

        set
        {
            userEntity.subscriptionExpiryDate = value;
        }
    }

    public string TrialExpiryDate
    {
        get
        {
            return userEntity.trialExpiryDate;
        }

        set
        {
            userEntity.trialExpiryDate = value;
        }
    }
        
    public AccountTypes AccountType
    {
        get 
        {
            return userEntity.accountType;
        }
        set 
        {
            userEntity.accountType = value;
        }
    }

    public bool HasRegisteredEmailAddress
    {
        get
        {
            return userEntity.hasRegisteredEmailAddress;
        }

        set
        {
            userEntity.hasRegisteredEmailAddress = value;
        }
    }

    public string RegistrationDate
    {
        get
        {
            return userEntity.registrationDate;
        }
        
        set
        {
            userEntity.registrationDate = value;
        }
    }

    public bool IsActivated
    {
        get
        {
            return userEntity.isActivated;
        }

        set
        {
            userEntity.isActivated = value;
        }
    }

    /// <summary>
    /// Maps to UserEntity.subscribed, which a new UserEntity sets to true.
    /// </summary>
    public bool SubscribedToMailingList
    {
        get
        {
            return userEntity.subscribed;
        }

        set
        {
            userEntity.subscribed = value;
        }
    }

    public string MailingListMemberID
    {
        get
        {
            return userEntity.emailMemberID;
        }

        set
        {
            userEntity.emailMemberID = value;
        }
    }

    #endregion

    #region - STATIC METHODS -

    /// <summary>
    /// Picks a translated label: a la carte or subscription when IsAuthorised reports true, the
    /// expired label otherwise, and the not-registered label when there is no instance or record.
    /// isExpired is set to true only in the expired branch. Because IsAuthorised returns true, an
    /// existing record yields one of the first two labels.
    /// </summary>
    public static string GetAccountTypeAsString(out bool isExpired)
    {
        string type = string.Empty;
        isExpired = false;

        if (Instance != null && Instance.userEntity != null)
        {
            if (UserEntityManager.Instance.IsAuthorised())
            {
                if (UserEntityManager.Instance.userEntity.accountType == AccountTypes.aLaCarte)
                {
                    type = TranslationManager.GetTranslation("Text/MsgALaCarte");
                }
                else
                {
                    type = TranslationManager.GetTranslation("Text/MsgSubscription");
                }
            }
            else
            {
                type = TranslationManager.GetTranslation("Text/MsgAccountExpired");
                isExpired = true;
            }
        }
        else
        {
            type = TranslationManager.GetTranslation("Text/MsgAccountNotRegistered");
        }

        return type;
    }

    #endregion

    #region - WHAT USER PROVIDES -

    /// <summary>
    /// Logged in means only that a session token is stored; the token's age is checked separately
    /// by HasLoginSessionTimeExpired.
    /// </summary>
    public bool IsUserLoggedIn()
    {
        return !string.IsNullOrEmpty(userEntity.sessionToken);
    }

    public bool HasAgreedToTermsAndConditions()
    {
        return userEntity.agreedToTermsAndConditions;
    }

    public void SetAgreedToTermsAndConditions()
    {
        userEntity.agreedToTermsAndConditions = true;
    }

    public bool HasEmailAddress()
    {
        return !string.IsNullOrEmpty(this.EmailAddress);
    }

    public bool HasPassword()
    {
        return !string.IsNullOrEmpty(this.Password);
    }

    public bool HasSessionToken()
    {
        return !string.IsNullOrEmpty(this.SessionToken);
    }

    /// <summary>
    /// The UUID is created on first request; when offline, CreateNewPlayerUUID leaves it empty, so
    /// this returns an empty string and tries again on the next call.
    /// </summary>
    public string GetPlayerUUID()
    {   
        if (string.IsNullOrEmpty(userEntity.playerUUID))
        {
            CreateNewPlayerUUID();    
        }

        return userEntity.playerUUID;
    }
    #endregion

    //--------------------------------
    // Subscription Related.

    /// <summary>
    /// Checks if the last login is greater than desired time
    /// </summary>
    /// <returns></returns>
    public bool HasLoginSessionTimeExpired()
    {
        DateTime time;
        // TryParse leaves DateTime.MinValue on an empty or unparsable string, so a missing last
        // login gives a threshold of MinValue plus 60 minutes, and the session counts as expired.
        DateTime.TryParse(LastLoginDateTime, out time);

        DateTime appTime;
        DateTime.TryParse(AppOriginalDateTime, out appTime);

        DateTime currentTime = DateTime.UtcNow;

        DateTime plusMinutesSinceLastLogin = time.AddMinutes(LOGIN_EXPIRY_TIME);

        loginHasExpired = false;

        if(debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + " : HasLoginSessionTimeExpired: lastLoginTime: " + time.ToString());
        }

        if(debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + " : HasLoginSessionTimeExpired: plusMinutesSinceLastLogin: " + plusMinutesSinceLastLogin.ToString());
        }

        if(debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + " : HasLoginSessionTimeExpired: currentTime: " + currentTime.ToString());
        }

        // Expired when the stored app start time or the current UTC time is past last login plus
        // 60 minutes; a last login at 10:00 gives a threshold of 11:00, so a current time of 11:05
        // returns true.
        if (appTime > plusMinutesSinceLastLogin)
        {
            loginHasExpired = true;
        }
        else if (currentTime > plusMinutesSinceLastLogin)
        {
            loginHasExpired = true;
        }

        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + " : HasLoginSessionTimeExpired: loginHasExpired: " + loginHasExpired.ToString());
        }

        return loginHasExpired;
    }

    /// <summary>
    /// Sets isAuthorised to true and returns it, so the result is always true.
    /// </summary>
    public bool IsAuthorised()
    {
        isAuthorised = true;
        return isAuthorised;
    }

    public bool IsAccountExpired()
    {
        // Expired only when both checks report expired, so an active trial or an active
        // subscription on its own keeps the account open.
        return IsTrialExpired() && IsSubscriptionExpired();
    }

    public bool IsTrialExpired()
    {
        bool isExpiredTrial = false;

        DateTime expDateTime;
        DateTime.TryParse(this.TrialExpiryDate, out expDateTime);

        DateTime currentTime = System.DateTime.UtcNow;

        // An empty expiry string counts as expired; a non-empty string that fails to parse becomes
        // MinValue, which is also in the past.
        if (string.IsNullOrEmpty(this.TrialExpiryDate) || currentTime > expDateTime)
        {
            isExpiredTrial = true;
        }

        return isExpiredTrial;
    }

    public bool IsSubscriptionExpired()
    {
        bool isExpiredSubscription = false;

        DateTime expDateTime;
        DateTime.TryParse(this.SubscriptionExpiryDate, out expDateTime);

        DateTime currentTime = System.DateTime.UtcNow;

        // Follows the same rule as IsTrialExpired: an empty or unparsable date reports expired.
        if (string.IsNullOrEmpty(this.SubscriptionExpiryDate) || currentTime > expDateTime)
        {
            isExpiredSubscription = true;
        }

        return isExpiredSubscription;
    }

    /// <summary>
    /// Checks that nothing has been messed with the time.
    /// </summary>
    public bool LastLoginTimeValid()
    {
        // Returns true for an empty LastLoginDateTime or a last login later than now. When
        // AppOriginalDateTime is set, it also returns true for a last login before the app start
        // time or a current time before that start time; any other case returns false. For
        // example, app start 10:00, last login 12:00 and now 13:00 gives false, while a last login
        // of 14:00 gives true.
        bool isValid = false;

        DateTime lastLoginTime;
        DateTime.TryParse(this.LastLoginDateTime, out lastLoginTime);

        DateTime appStartTime;
        DateTime.TryParse(this.AppOriginalDateTime, out appStartTime);

        DateTime currentTime = System.DateTime.UtcNow;

        if (string.IsNullOrEmpty(this.LastLoginDateTime))
        {
            // fresh install, ignore.
            isValid = true;
        }
        else if (lastLoginTime > currentTime)
        {
            isValid = true;
        }
        else if (!string.IsNullOrEmpty(this.AppOriginalDateTime))
        {
            if (lastLoginTime < appStartTime)
            {
                isValid = true;
            }
            else if (currentTime < appStartTime)
            {
                isValid = true;
            }
        }

        return isValid;
    }

    #region - MONOBEHAVIOUR -
    void OnApplicationFocus(bool hasFocus)
    {
        if(debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + " : OnApplicationFocus: initialised: " + initialised.ToString());
        }

        // Saves on losing focus, but only after Start has set initialised, so callbacks during the
        // first frame do not write the file.
        if (initialised && !hasFocus)
        {
            SaveAllRecords();
        }
    }

    void OnApplicationPause(bool appPaused)
    {
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + " : OnApplicationPause: initialised: " + initialised.ToString());
        }

        // Saves on entering pause, with the same initialised check.
        if (initialised && appPaused)
        {
            SaveAllRecords();
        }
    }

    void OnApplicationQuit()
    {
        if (debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + " : OnApplicationQuit: ");
        }

        // Saves on quit once initialised.
        if (initialised)
        {
            SaveAllRecords();
        }
    }
    void Awake()
    {   
        // The first instance becomes the singleton and survives scene loads; any later copy
        // destroys its whole GameObject, including other components on it.
        if (Instance == null)
        {   
            // keep active between scenes
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // load records on first awake
            DateTime.TryParse(ORIGINAL_APP_START_DATETIME, out lastTimeChecked);

            // Loading in Awake makes the record available before any Start method in the scene
            // runs.
            LoadAllRecords();
        }
        else
        {   
            // we already exist, destroy this new instance.
            Destroy(gameObject);
        }
    }

    IEnumerator Start()
    {
        // wait till end of 1st frame, when everyone finishes loading their awakes()
        yield return null;

        // Set only after the one-frame wait, so saves from lifecycle callbacks and the
        // Event_Initialised broadcast happen after every object's Awake and Start in the loading
        // frame.
        initialised = true;

        // send out initialised event to anyone that subscribed to this event
        if (Event_Initialised != null)
        {
            // The null check skips the call when there are no subscribers, since invoking a null
            // event would throw.
            Event_Initialised();
        }
    }
    #endregion

    #region - LOAD/SAVE -

    /// <summary>
    /// Loads the record on app launch
    /// </summary>
    private void LoadAllRecords()
    {
        // A failed load replaces the record with a new one, which CreateNewUserEntity saves
        // straight away.
        if (!LoadUserEntity())
        {
            CreateNewUserEntity();
        }

        // A loaded record without an app start time gets the fallback, so the time checks that
        // parse it have a value.
        if (string.IsNullOrEmpty(this.AppOriginalDateTime))
        {
            this.AppOriginalDateTime = ORIGINAL_APP_START_DATETIME;
        }
    }

    /// <summary>
    /// Saves the account records while the app is being closed down
    /// </summary>
    private void SaveAllRecords()
    {
        // Writes the in-memory record to the same folder and file that LoadUserEntity reads; the
        // returned result is not checked here.
        FileUtils.SaveEntity<UserEntity>(userEntity, strUserEntityFolder, strUserEntity);
    }

    #endregion

    /// <summary>
    /// Checks for internet, tries to create a new UUID device id
    /// </summary>
    private void CreateNewPlayerUUID()
    {
        // Without a connection, playerUUID stays empty, and GetPlayerUUID calls this again on
        // later requests.
        if (ServerUtils.IsConnectedToInternet())
        {
            userEntity.playerUUID = CreatePlayerUUID();
        }
    }

    /// <summary>
    /// Creates a new userEntity if one does not exist
    /// </summary>
    private void CreateNewUserEntity()
    {
        if(debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + " : CreateNewUserEntity");
        }

        // Builds defaults, tries to assign a UUID, sets the fallback start time, then writes the
        // file so the next launch loads this record instead of creating another.
        userEntity = new UserEntity();

        CreateNewPlayerUUID();

        this.AppOriginalDateTime = ORIGINAL_APP_START_DATETIME;

        SaveUserEntity();
    }

    /// <summary>
    /// Creates a UUID based on the devices uuid 
    /// </summary>
    /// <returns></returns>
    private string CreatePlayerUUID()
    {
        if(debugEnable && Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + " : CreatePlayerUUID");
        }

        return DeviceUtils.GetCustomDeviceUUID();
    }

    #region- LOADING/SAVING FILES -
    private bool LoadUserEntity()
    {
        // Passes userEntity by ref so FileUtils can put the loaded record in its place; a false
        // return makes LoadAllRecords create a new one.
        return FileUtils.LoadEntity<UserEntity>(ref userEntity, strUserEntityFolder, strUserEntity);
    }

    private bool SaveUserEntity()
    {
        return FileUtils.SaveEntity<UserEntity>(userEntity, strUserEntityFolder, strUserEntity);
    }
    #endregion
}
