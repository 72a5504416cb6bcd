// The start: the app boots through Start's own scene builders against the back end stand-in.
using System;
using com.dradanor.utils;
using UnityEngine;
using Xunit;

public class StartTests : AppTest
{
	[Fact]
	public void NewUserStartsOnTheAccountScreenWhileTheCatalogueLoads()
	{
		bool initialised = false;
		AmazonRDSManager.AmazonRDS_EventInitialised handler = () => initialised = true;
		AmazonRDSManager.Event_Initialised += handler;
		try
		{
			Boot("Main");

			Until(() => initialised, 30f, "AmazonRDSManager.Event_Initialised");
			Assert.True(AmazonRDSManager.Instance.GetSizeOfDataList(DataQueryType.popular) > 0, "no popular books came from the back end");
			Assert.Equal(ShopScreenType.Account, ShopController.instance.CurrentShopScreenType);
			string screen = Command("screen");
			Assert.Contains("MenuBar/TextMenuTitle: Text " + Quoted("Text/TitleAccount").ToUpper(), screen);
			Assert.Contains(Quoted("Button/ButtonCreate"), screen);
			Assert.Contains(Quoted("Text/MsgAccountWelcome"), screen);
			Assert.Contains("LoginButton/Text: Text " + Quoted("Button/ButtonLogin"), screen);
		}
		finally
		{
			AmazonRDSManager.Event_Initialised -= handler;
		}
	}

	[Fact]
	public void RegisteredUserStartsOnMyBooks()
	{
		// The user record as UserEntityManager keeps it, holding a registered e-mail.
		UserEntity user = new UserEntity();
		user.emailAddress = "reader@example.com";
		user.hasRegisteredEmailAddress = true;
		Assert.True(FileUtils.SaveEntity<UserEntity>(user, "MeBooksUEdat", "UserEntity.dat"));

		Boot("Main");

		Until(() => ShopController.instance != null && ShopController.instance.CurrentShopScreenType == ShopScreenType.DownloadedBooks, 10f, "My Books");
		Assert.Contains("MenuBar/TextMenuTitle: Text " + Quoted("Menu/MenuMyBooks").ToUpper(), Command("screen"));
	}

	/// <summary>A term's text as `screen` quotes it; a missing term fails.</summary>
	static string Quoted(string term)
	{
		return "\"" + T(term) + "\"";
	}
}
