/*
 * Fills the forgot-password screen's title, info text and button labels with translated strings in
 * Awake, upper-casing the confirm and cancel labels.
 */
using UnityEngine;
using System;

using UnityEngine.UI;

using com.dradanor.utils;
using com.dradanor.nativeMedia;

public class ForgotPasswordScreen : MonoBehaviour 
{	
	public Text textLabelConfirm;
	public Text textLabelCancel;

	public Text textTitleForgotPassword;
	public Text textInfoRequestResetCode;

	void Awake()
	{
		textLabelConfirm.text = TranslationManager.GetTranslation("Text/MsgConfirm").ToUpper();
		textLabelCancel.text = TranslationManager.GetTranslation("Text/MsgCancel").ToUpper();
		
		textTitleForgotPassword.text = TranslationManager.GetTranslation("Text/TitleForgotPassword");
		textInfoRequestResetCode.text = TranslationManager.GetTranslation("Text/MsgRequestResetCode");
	}
	
	void Start () 
	{
		
	}
}
