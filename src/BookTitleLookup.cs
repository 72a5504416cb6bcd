/*
 * Keeps an in-memory map from book id to title, backed by a cache file on disk. The first instance
 * becomes the persistent singleton. Start reads the file, parses its {"books":[{"id","title"}]}
 * JSON into the dictionary, and raises OnDataLoaded, or OnLoadError if the read fails. Callers
 * then read titles with GetBookTitle and upsert them with AddBookTitle. Changes stay in memory
 * until OnApplicationQuit encodes the dictionary back into the same JSON shape and saves it.
 */
using System.Collections.Generic;
using SimpleJSON;
using System;
using com.dradanor.utils;
using UnityEngine;

/// <summary>
/// This class will hold a dictionary for quickly getting the title
/// of books in Mo and Me Books Data
/// </summary>
public class BookTitleLookup : MonoBehaviour {

    //use a singleton for this class
    public static BookTitleLookup instance { get; private set; }

    //lookup dictionary
    Dictionary<string, string> titleLookupDict = new Dictionary<string, string>();

    //json file for book titles
	string strBookTitlesFolder = "MeBkData";
	/// <summary>
	/// Load, save and delete all pass this same folder and file pair, so they always act on one
	/// cache file.
	/// </summary>
	string strBookTitleEntity = "bkDataCache.dat";

	// Use this for initialization
	void Awake () {
        // A later copy, such as one from reloading a scene that contains this object, destroys
        // itself so only one dictionary exists.
        if(instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
	}

	// Use this for initialization
	void Start () {
        // Loading in Start rather than Awake lets other objects in the scene subscribe to the load
        // events in their own Awake before either event fires.
        LoadCachedTitles();
	}

    #region Delegates

    //On the completion of loading the cached titles.
    public event Action OnDataLoaded;

    //Error has occurred on this
    public event Action<string> OnLoadError;

    #endregion Delegates

    #region Public Methods

    /// <summary>
    /// On a miss, TryGetValue sets the out value to null, so an unknown id returns null rather than
    /// an empty string. bookId must be non-null, because the dictionary throws on a null key.
    /// </summary>
    public string GetBookTitle(string bookId)
	{
        //variable for check
        string retTitle = string.Empty;

        //try to get the book, if it's not found
        if (!titleLookupDict.TryGetValue(bookId, out retTitle))
        {
        }

        //return title
        return retTitle;
	}

    /// <summary>
    /// Inserts or replaces the title. The change reaches disk only when the app quits.
    /// </summary>
    public void AddBookTitle(string bookId, string title)
	{
        //if we don't have the book id, add it
        if(!titleLookupDict.ContainsKey(bookId))
        {
            titleLookupDict.Add(bookId, title);
        }
        else
        {
            titleLookupDict[bookId] = title;
        }

	}

	/// <summary>
	/// Removes only the file; the dictionary keeps its titles, and the next quit writes them out
	/// again.
	/// </summary>
	public void DeleteJsonFile()
	{
		FileUtils.DeleteFile (strBookTitlesFolder, strBookTitleEntity);
	}

	#endregion Public Methods

	#region Private Methods

	//loads json file and parses it
	private void LoadCachedTitles()
	{
        //variable to hold json string, initialize so it's not null
        string strJsonString = string.Empty;

        if (Debug.isDebugBuild)
        { Debug.Log("BookTitleLookup: _loadCachedTitles: "); }

        bool success = FileUtils.LoadEntity<string>(ref strJsonString, strBookTitlesFolder, strBookTitleEntity, string.Empty, true);
		
		// OnDataLoaded fires on any successful read, even when the content is empty and no titles
		// were parsed.
		if (success) {

			if (!string.IsNullOrEmpty (strJsonString)) {
                ParseJson(strJsonString);
            }

			if (OnDataLoaded != null)
				OnDataLoaded ();

			if (Debug.isDebugBuild) { Debug.Log ("BookTitleLookup: _loadCachedTitles SUCCESS"); }
		} else {

			if(Debug.isDebugBuild){ Debug.LogWarning("Failed to load title look json "); }

			if(OnLoadError != null)
				OnLoadError( "FAILED_JSON_LOAD" );

        }

        
    }

	//saves json file
	private void SaveJson()
	{
        if (Debug.isDebugBuild)
        { Debug.Log("SaveJson: "); }

        //get json string
        string jsonString = EncodeToJsonString();

        bool success = FileUtils.SaveEntity<string>(jsonString, strBookTitlesFolder, strBookTitleEntity, string.Empty, true);

        if (Debug.isDebugBuild)
        { Debug.Log("SaveJson: success: " + success); }
    }

	//parses json string
    void ParseJson(string jsonString)
    {
        if (Debug.isDebugBuild)
        { Debug.Log("ParseJson: "); }

        //clear our dictionary
        titleLookupDict.Clear();

        // Because the dictionary was cleared first, parsing replaces any titles added before the
        // load instead of merging with them.
        if (!string.IsNullOrEmpty(jsonString))
        {
            //get json from string
            var jsonData = JSON.Parse(jsonString);

            //get array
            JSONArray booksArray = jsonData["books"].AsArray;

            for (int i = 0; i < booksArray.Count; i++)
            {
                //get id and titles for each
                string id = booksArray[i]["id"];
                string title = booksArray[i]["title"];

                // Entries missing an id or a title are skipped. Ids must be unique in the file,
                // since Add throws on a repeated key.
                if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(title))
                {
                    titleLookupDict.Add(id, title);
                }
            }
        }
    }

    string EncodeToJsonString()
    {
        var tmpData = new JSONClass();

        foreach (var entry in titleLookupDict)
        {
            var tmpItem = new JSONClass();
            tmpItem["id"] = entry.Key;
            tmpItem["title"] = entry.Value;

            // In SimpleJSON, index -1 appends, so each entry goes to the end of the books array.
            tmpData["books"][-1] = tmpItem;
        }

        return tmpData.ToString();
    }

    #endregion Private Methods

    #region Unity Methods

    void OnApplicationFocus(bool hasFocus)
    {
        
    }

    void OnApplicationPause(bool appPaused)
    {
        
    }

    /// <summary>
    /// This is the only call to SaveJson, so titles added during a session are written to disk only
    /// through a normal quit.
    /// </summary>
    void OnApplicationQuit()
    {
        //save that we are backing out
        SaveJson();
    }
    #endregion Unity Methods
}
