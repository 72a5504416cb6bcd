/*
 * Terms screen that reports itself ready as soon as it loads; agreeing records acceptance through
 * UserEntityManager and moves to the account screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class TermsAndConditionsScreen : AbstractShopScreen
{
	public override void LoadData(string url, ShopScreenType previousScreen, Action completeCallback)
	{
		screenReadyCallback = completeCallback;
		screenReadyCallback();
	}

	public void ButtonAgree()
	{
		UserEntityManager.Instance.SetAgreedToTermsAndConditions();
		ShopController.instance.GotoAccount();
	}

	private void Awake()
	{
	}

	private void Start()
	{
	}
}
