/*
 * Signs an email address up to a mailing list over HTTP and stores the member id the service
 * returns. A single persistent NewsletterManager is kept through Instance. RegisterUser checks
 * connectivity and then starts the PollRegisterUser coroutine, which posts the form, parses the
 * reply into registeredEntity, writes its id to UserEntityManager and finally calls exactly one of
 * the two callbacks.
 */
using UnityEngine;
using System.Collections;
using System;
using com.dradanor.utils;



public class NewsletterManager : MonoBehaviour {

    private static string OCTOPUS_LIST_ID = "YOUR_LIST_ID";

    private static string OCTOPUS_API_KEY = "YOUR_API_KEY";

    /// <summary>
    /// Static field initializers run in textual order, so OCTOPUS_LIST_ID must stay declared above
    /// this line or it would be concatenated while still null.
    /// </summary>
    private static string OCTOPUS_BASE_URL = "https://emailoctopus.com/api/1.1/lists/" + OCTOPUS_LIST_ID + "/contacts";

    [SerializeField]
    RegisteredJson registeredEntity;

    //The singleton instance of NewsletterManager
    #region Singleton Instance
    public static NewsletterManager Instance { get; private set; }
    #endregion

    /// <summary>
    /// Both callbacks are optional. When there is no connection, callBackOnError runs synchronously
    /// before this method returns. Otherwise a callback runs only after the request finishes, a
    /// frame or more later.
    /// </summary>
    public void RegisterUser(string emailAddress,bool subscribed,System.Action callBackOnComplete=null,System.Action callBackOnError=null)
    {

        if (Debug.isDebugBuild)
            Debug.Log(string.Concat(gameObject.name, " : RegisterUser: emailAddress: ", emailAddress));


        if (ServerUtils.IsConnectedToInternet())
        {
            // The coroutine belongs to this GameObject, so if the object is disabled or destroyed
            // mid-request, neither callback fires.
            StartCoroutine(PollRegisterUser(emailAddress, subscribed, callBackOnComplete, callBackOnError));
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.LogWarning(string.Concat(gameObject.name, " : RegisterUser: not connected to internet..."));

            if (callBackOnError != null)
                callBackOnError();
        }
    }

    private IEnumerator PollRegisterUser(string emailAddress, bool subscribed, System.Action callBackOnComplete, System.Action callBackOnError)
    {
        if (Debug.isDebugBuild)
            Debug.Log(this.gameObject.name + ": PollRegisterUser: OCTOPUS_CREATE_CONTACT_URL: " + OCTOPUS_BASE_URL + " , emailAddress: " + emailAddress);

        WWWForm form = new WWWForm();

        form.AddField("api_key", OCTOPUS_API_KEY);
        form.AddField("email_address", emailAddress);
        // A true flag is sent as the text "1" and a false flag as "0".
        form.AddField("subscribed", (subscribed) ? 1:0);

        WWW www = new WWW(OCTOPUS_BASE_URL, form.data);

        
        // Suspends the coroutine until the request completes, whether it succeeds or fails.
        yield return www;
        
        string requestedData = www.text;
        ErrorJSONReport returnedStatus = new ErrorJSONReport();

        bool success = false;

        if (www.error == null)
        {
            if (Debug.isDebugBuild)
                Debug.Log(this.gameObject.name + ": PollRegisterUser: request success: " + requestedData);

            registeredEntity = JsonUtility.FromJson<RegisteredJson>(requestedData);

            if (registeredEntity != null)
            {
                registeredEntity.ConvertNullTexts();

                // Requires UserEntityManager.Instance to exist by the time a reply arrives.
                UserEntityManager.Instance.MailingListMemberID = registeredEntity.id;
            }

            // Success depends only on the absence of a transport error, so callBackOnComplete runs
            // even if the body produced no member.
            success = true;
        }
        else
        {
            if (Debug.isDebugBuild)
                Debug.Log(this.gameObject.name + ": PollRegisterUser: request data: " + requestedData);

            if (Debug.isDebugBuild)
                Debug.Log(this.gameObject.name + ": PollRegisterUser: request error: " + www.error);

            returnedStatus.status = www.error;
        }


        if (!success)
        {
            if (callBackOnError != null)
                callBackOnError();
        }
        else
        {
            if (callBackOnComplete != null)
                callBackOnComplete();
        }

        if (www != null)
        {
            www.Dispose();
            www = null;
        }
    }

    // Use this for initialization

    void Awake()
    {
        // The first instance survives scene loads and any later copy destroys itself, so Instance
        // always points at the one persistent object.
        if (Instance == null)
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

}
