/*
 * Holds paired fonts for menus, titles and body text, each with a right-to-left variant, on one
 * instance that survives scene loads; later copies destroy themselves so Instance keeps the first.
 */
using UnityEngine;

public class LocalisationFonts : MonoBehaviour
{
    public static LocalisationFonts Instance { get; private set; }

    [Header("Menu Fonts")]
    public Font defaultMenuFont;
    public Font defaultRTLMenuFont;
    [Header("TitleText Fonts")]
    public Font textTitleFont;
    public Font textTitleRTLFont;
    [Header("Text Fonts")]
    public Font textFont;
    public Font textRTLFont;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
