/*
 * Fills the sign-up screen's create and restore button labels and its two info texts with
 * translated strings, and re-fills them whenever the localization manager raises its localize
 * event. OnEnable subscribes and localises at once; OnDisable unsubscribes. Any label left
 * unassigned is skipped. Each pass also enables the menu bar's login button and sets the shop
 * screen title, if those instances exist.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

public class AccountSignUpScreen : MonoBehaviour
{
    public Text textLabelCreate;
    public Text textLabelRestore;
    public Text textLabelWelcomeInfo;
    public Text textLabelRestoreInfo;

    private void OnLocalisationEvent()
    {
        LocaliseLabels();
    }

    private void OnEnable()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent += OnLocalisationEvent;
        // Needed because language changes made while disabled were missed, the handler being
        // detached then.
        LocaliseLabels();
    }

    private void OnDisable()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalisationEvent;
    }

    void Awake()
    {
       
    }

    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void LateUpdate()
    {
    }

    void LocaliseLabels()
    {
        // Localise the labels if they're not null
        if(textLabelCreate != null)
        {
            textLabelCreate.text = TranslationManager.GetTranslation("Button/ButtonCreate");
        }

        if (textLabelRestore != null)
        {
            textLabelRestore.text = TranslationManager.GetTranslation("Button/ButtonRestore");
        }

        if (textLabelWelcomeInfo != null)
        {
            textLabelWelcomeInfo.text = TranslationManager.GetTranslation("Text/MsgAccountWelcome");
        }

        if (textLabelRestoreInfo != null)
        {
            textLabelRestoreInfo.text = TranslationManager.GetTranslation("Text/MsgAccountRestore");
        }

        // Update the login button if it's available because we're on the sign up screen
        if(MenuBar.Instance != null)
        {
            // This also reruns on every language change, not only when the screen opens.
            MenuBar.Instance.EnableLoginButton(true);
        }

        //Set the page title
        if (ShopController.instance != null)
        {
            ShopController.instance.SetScreenTitle(TranslationManager.GetTranslation("Menu/MenuAccount"));
        }
    }
}
