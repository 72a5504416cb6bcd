using UnityEngine;
using I2.Loc;

public class TranslationManager : MonoBehaviour
{
    /// <param name="textReference">name of field within spreadsheet</param>
    public static string GetTranslation(string textReference, bool fixForRTL = true)
    {
        //For performance, we normally disable the forced barescript RTL mode in the prefab and this is where we call the script ourselves
        //so arabic and hebrew text can be translated in barebones.  We only use this approach when we call translation.Get and it has
        //a custom script that needs it's RTL in view showing version in reverse
        var translation = ScriptLocalization.Get(textReference, false);

        bool unused;
        return fixForRTL ? translation.GetRTL(out unused) : translation;
    }

    // Use this for initialization
    void Awake()
    {

    }

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Gets the country code.
    /// </summary>
    /// <returns>The country code.</returns>
    public static string GetCountryCode()
    {
        return LocalizationManager.CurrentLanguageCode;
    }

    /// <summary>
    /// Gets the current set region code.
    /// </summary>
    /// <returns></returns>
    public static string GetRegionCode()
    {
        return LocalizationManager.CurrentRegionCode;
    }

    /// <summary>
    /// Gets the current set region.
    /// </summary>
    /// <returns>The current set region.</returns>
    public static string GetRegion()
    {
        return LocalizationManager.CurrentRegion;
    }
}
