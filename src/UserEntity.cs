using UnityEngine;

[System.Serializable]
public class UserEntity
{
    /// <summary>
    /// The email is used when logging in to retrieve from the server
    /// </summary>
    public string emailAddress;

    /// <summary>
    /// The password is used when logging in to retrieve from the server
    /// </summary>
    public string password;

    /// <summary>
    /// This playerUUID is sent to HELP DESK
    /// </summary>
    public string playerUUID;

    /// <summary>
    /// Has the user registered their email
    /// </summary>
    public bool hasRegisteredEmailAddress;

    /// <summary>
    /// is the user who has registered their email, is this email activated yet
    /// </summary>
    public bool isActivated;

    /// <summary>
    /// Whether the user agreed to terms and conditions
    /// </summary>
    public bool agreedToTermsAndConditions;

    /// <summary>
    /// The date that the user was registered
    /// </summary>
    public string registrationDate;

    /// <summary>
    /// This app's start time
    /// </summary>
    public string appOriginalDateTime;

    /// <summary>
    /// This last login time
    /// </summary>
    public string lastLoginDateTime;

    /// <summary>
    /// The time the subscription expires
    /// </summary>
    public string subscriptionExpiryDate;

    /// <summary>
    /// The time the trial expires
    /// </summary>
    public string trialExpiryDate;

    /// <summary>
    /// The number of devices the users is currently logged in on
    /// </summary>
    public int deviceCount;

    /// <summary>
    /// The maximum number of devices that can be logged in at a time
    /// </summary>
    public int maxDeviceCount;

    /// <summary>
    /// This is the session unique number to enabling access to the login between app sessions
    /// </summary>
    public string sessionToken;

    /// <summary>
    /// Whether this account is a trial account or has subscription and which one
    /// </summary>
    public AccountTypes accountType;

    public bool subscribed;
    public string emailMemberID;

    public string slot1;
    public string slot2;
    public string slot3;
    public string slot4;
    public string slot5;
    public string slot6;

    public UserEntity()
    {
        emailAddress = string.Empty;
        password = string.Empty;
        playerUUID = string.Empty;
        hasRegisteredEmailAddress = false;
        isActivated = false;
        agreedToTermsAndConditions = false;
        registrationDate = string.Empty;
        appOriginalDateTime = string.Empty;
        lastLoginDateTime = string.Empty;
        subscriptionExpiryDate = string.Empty;
        trialExpiryDate = string.Empty;
        deviceCount = 0;
        maxDeviceCount = 0;
        sessionToken = string.Empty;
        accountType = AccountTypes.aLaCarte; 
        subscribed = true;
        emailMemberID = string.Empty;
        slot1 = string.Empty;
        slot2 = string.Empty;
        slot3 = string.Empty;
        slot4 = string.Empty;
        slot5 = string.Empty;
        slot6 = string.Empty;
    }

    public UserEntity(UserEntity source)
    {
        emailAddress = source.emailAddress;
        password = source.password;
        playerUUID = source.playerUUID;
        hasRegisteredEmailAddress = source.hasRegisteredEmailAddress;
        isActivated = source.isActivated;
        agreedToTermsAndConditions = source.agreedToTermsAndConditions;
        registrationDate = source.registrationDate;
        appOriginalDateTime = source.appOriginalDateTime;
        lastLoginDateTime = source.lastLoginDateTime;
        subscriptionExpiryDate = source.subscriptionExpiryDate;
        trialExpiryDate = source.trialExpiryDate;
        deviceCount = source.deviceCount;
        maxDeviceCount = source.maxDeviceCount;
        sessionToken = source.sessionToken;
        accountType = source.accountType;
        subscribed = source.subscribed;
        emailMemberID = source.emailMemberID;
        slot1 = source.slot1;
        slot2 = source.slot2;
        slot3 = source.slot3;
        slot4 = source.slot4;
        slot5 = source.slot5;
        slot6 = source.slot6;
    }
}
