// The maker's missing classes at work through the first commit's callers: records and lists kept
// across a restart (FileUtils), the featured banner's entries (Featured) and the free book that a
// download registers for the user (the mended one-argument RegisterPurchase), and the password
// reset (ResetPasswordScreen).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using AppStart;
using com.dradanor.utils;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class MakerTests : EngineTest
{
	[Fact]
	public void UserEntityManagerKeepsTheEmailAcrossARestart()
	{
		bool initialised = false;
		UserEntityManager.UserEntityManager_Initialised handler = () => initialised = true;
		UserEntityManager.Event_Initialised += handler;
		try
		{
			new GameObject("UserEntityManager").AddComponent<UserEntityManager>();
			Until(() => initialised, 5f, "UserEntityManager.Event_Initialised");
		}
		finally
		{
			UserEntityManager.Event_Initialised -= handler;
		}
		UserEntityManager.Instance.EmailAddress = "reader.one@example.com";
		Command("pause");

		Player.Reset();
		new GameObject("UserEntityManager").AddComponent<UserEntityManager>();

		Assert.Equal("reader.one@example.com", UserEntityManager.Instance.EmailAddress);
		// the record (it also holds the password) is not kept in clear
		string record = File.ReadAllText(Path.Combine(DataPath, "MeBooksUEdat", "UserEntity.dat"), Encoding.Latin1);
		Assert.DoesNotContain("reader.one@example.com", record);
	}

	[Fact]
	public void BookDownloadManagerKeepsItsDownloadedBooksAcrossARestart()
	{
		new GameObject("BookDownloadManager").AddComponent<BookDownloadManager>();
		Assert.Equal(0, BookDownloadManager.Instance.GetSizeOfDownloadedBookEntities());
		BookDownloadManager.Instance.GetDownloadedBookEntity("Book_One").title = "Book One";
		Command("pause");

		Player.Reset();
		new GameObject("BookDownloadManager").AddComponent<BookDownloadManager>();

		Assert.Equal(1, BookDownloadManager.Instance.GetSizeOfDownloadedBookEntities());
		DownloadedBookEntity kept = BookDownloadManager.Instance.GetDownloadedBookEntitiesList()[0];
		Assert.Equal("Book_One", kept.id);
		Assert.Equal("Book One", kept.title);
	}

	[Fact]
	public void DownloadingAFreeBookRegistersItForTheUser()
	{
		string server = StubServer.Start();
		Environment.SetEnvironmentVariable("APP_SERVER", server);
		Program.RegisterScenes();
		string email = "free." + Guid.NewGuid().ToString("N") + "@example.com";
		string token = RegisterAtServer(server, email, "secret-pass");

		// the app is logged in as that user
		UserEntity user = new UserEntity();
		user.emailAddress = email;
		user.password = "secret-pass";
		user.hasRegisteredEmailAddress = true;
		user.isActivated = true;
		user.agreedToTermsAndConditions = true;
		user.sessionToken = token;
		Assert.True(FileUtils.SaveEntity<UserEntity>(user, "MeBooksUEdat", "UserEntity.dat"));

		Boot("Main");
		Until(() => AmazonRDSManager.Instance != null && AmazonRDSManager.Instance.bookDataFreeList.Exists(b => !b.IsCollection()), 30f, "the free books");
		BookShopData freeBook = AmazonRDSManager.Instance.bookDataFreeList.Find(b => !b.IsCollection());
		Assert.DoesNotContain(freeBook.appStoreID, Purchases(server, token));

		BookDownloadManager.Instance.DownloadBook(freeBook);

		Until(() => Purchases(server, token).Contains("\"" + freeBook.appStoreID + "\""), 10f, "the free book among the user's purchases");
	}

	[Fact]
	public void ResetPasswordScreenSetsTheNewPasswordAndLogsIn()
	{
		string server = StubServer.Start();
		Environment.SetEnvironmentVariable("APP_SERVER", server);
		Program.RegisterScenes();
		string email = "reset." + Guid.NewGuid().ToString("N") + "@example.com";
		RegisterAtServer(server, email, "first-pass");
		string code = RequestResetCode(server, email);

		UserEntity user = new UserEntity();
		user.emailAddress = email;
		user.hasRegisteredEmailAddress = true;
		user.agreedToTermsAndConditions = true;
		Assert.True(FileUtils.SaveEntity<UserEntity>(user, "MeBooksUEdat", "UserEntity.dat"));
		Boot("Main");
		Until(() => ShopController.instance != null && ShopController.instance.CurrentShopScreenType == ShopScreenType.DownloadedBooks, 10f, "My Books");
		ShopController.instance.GotoAccount();
		Until(() => AccountScreen.Instance != null && Player.FindForCommand("AccountSignUpScreen").activeInHierarchy, 10f, "the account screen");
		AccountScreen.Instance.ButtonResetPasswordSubMenu();
		Until(() => Player.FindForCommand("ResetPasswordScreen").activeInHierarchy, 10f, "the reset password screen");

		// the back end checks the confirmation
		Command("type ResetPasswordScreen/inputResetCode " + code);
		Command("type ResetPasswordScreen/inputPassword new-pass-1");
		Command("type ResetPasswordScreen/inputConfirmedPassword other-pass");
		Command("call ResetPasswordScreen.ButtonResetPassword");
		Until(() => Command("screen").Contains(TranslationManager.GetTranslation("Text/MsgPasswordsDoNotMatch", false)), 10f, "the unmatched password message");
		Command("dialog ok");

		// the account screen shows the reset screen afresh
		Command("type ResetPasswordScreen/inputResetCode " + code);
		Command("type ResetPasswordScreen/inputPassword new-pass-1");
		Command("type ResetPasswordScreen/inputConfirmedPassword new-pass-1");
		Command("call ResetPasswordScreen.ButtonResetPassword");
		Until(() => UserEntityManager.Instance.IsUserLoggedIn(), 10f, "the login with the new password");
		Assert.Equal("new-pass-1", UserEntityManager.Instance.Password);
	}

	static string RequestResetCode(string server, string email)
	{
		// the back end prints the code it would e-mail
		StringWriter printed = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(printed);
		try
		{
			using (HttpClient client = new HttpClient())
			{
				Assert.True(client.PostAsync(server + "/api/user/forgot-password", new StringContent("{\"email\":\"" + email + "\"}", Encoding.UTF8, "application/json")).Result.IsSuccessStatusCode);
			}
		}
		finally
		{
			Console.SetOut(console);
		}
		string text = printed.ToString().Trim();
		return text.Substring(text.LastIndexOf(':') + 1).Trim();
	}

	static string RegisterAtServer(string server, string email, string password)
	{
		using (HttpClient client = new HttpClient())
		{
			string body = "{\"email\":\"" + email + "\",\"password\":\"" + password + "\",\"password_confirmation\":\"" + password + "\",\"device\":{\"os\":2,\"uuid\":\"\",\"token\":\"\"}}";
			HttpResponseMessage reply = client.PostAsync(server + "/api/user/register", new StringContent(body, Encoding.UTF8, "application/json")).Result;
			Assert.True(reply.IsSuccessStatusCode, reply.Content.ReadAsStringAsync().Result);
			return string.Join("", reply.Headers.GetValues("token"));
		}
	}

	static string Purchases(string server, string token)
	{
		using (HttpClient client = new HttpClient())
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, server + "/api/purchases");
			request.Headers.Add("token", token);
			return client.Send(request).Content.ReadAsStringAsync().Result;
		}
	}
}

public class FeaturedTests
{
	[Fact]
	public void FeaturedEntryIsReadFromTheFeaturedReply()
	{
		string reply = "[{\"id\":4,\"name\":\"Summer reads\",\"preview\":\"https://app.example/images/featured/summer.png\",\"url\":null,"
			+ "\"product_id\":12,\"action\":\"product\",\"display_order\":2}]";

		// as AmazonRDSManager.ParseFeaturedData hands each element on
		JSONArray entries = JSON.Parse(reply).AsArray;
		Featured featured = Featured.CreateFromJSON(entries[0].ToString());
		featured.ConvertNullTexts();

		Assert.Equal(4, featured.id);
		Assert.Equal("Summer reads", featured.name);
		Assert.Equal("https://app.example/images/featured/summer.png", featured.preview);
		Assert.Equal(string.Empty, featured.url);
		Assert.Equal(12, featured.product_id);
		Assert.Equal("product", featured.action);
		Assert.Equal(2, featured.display_order);
	}
}
