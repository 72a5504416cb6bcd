// Accounts: register, log in, log out, forgot/reset password, restore purchases, the session
// keep-alive and the subscribe/support pages, driven through the account screens against the
// in-process back end stand-in; then the rules they rest on (error codes to messages, session expiry).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using com.dradanor.utils;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test works the app through text commands and checks the back end directly over HTTP at
/// server, so a pass shows that the screens and the back end agree.
/// </summary>
public class AccountTests : AppTest
{
	// ---- the jobs, as a person does them ----

	[Fact]
	public void RegisterPassesTheTermsGateAndLogsTheNewUserIn()
	{
		// A fresh address per test keeps registrations from meeting an existing account, which the
		// back end refuses as taken (see the refused-entry test).
		string email = NewEmail("join");
		BootOnAccountScreen();

		Do("click AccountSignUpScreen/CreateButton");
		Do("type CreateAccountScreen/inputEmail " + email);
		Do("type CreateAccountScreen/inputPassword secret-1");
		Do("click CreateAccountScreen/CreateButton");
		// not agreed yet: the legal panel opens and nothing is sent
		Until(() => Player.FindForCommand("PanelT&Cs").activeInHierarchy, 5f, "the legal panel");
		Assert.False(UserEntityManager.Instance.IsUserLoggedIn());
		// Agreeing resumes the registration that was held back, so the success message follows
		// with no second click on Create.
		Do("click ButtonAgree");

		Shows("[message] " + T("Text/MsgCreateAccountSuccessful"));
		Shows("textLoggedInEmailAddress: Text \"" + email + "\"");
		Assert.Contains("MenuBar/LogoutButton/Text: Text \"" + T("Button/ButtonLogout") + "\"", Command("screen"));
		// the newsletter service took the e-mail: its list holds it already
		Until(() => !string.IsNullOrEmpty(UserEntityManager.Instance.MailingListMemberID), 10f, "the newsletter contact");
		// A second add of the same address gets 409 Conflict, which proves the first add reached
		// the newsletter service and not only that the app stored an ID.
		Assert.Equal(HttpStatusCode.Conflict, Post("/api/1.1/lists/YOUR_LIST_ID/contacts", new FormUrlEncodedContent(new Dictionary<string, string> { { "api_key", "k" }, { "email_address", email } })).StatusCode);
		// the session and the user record are kept
		string token = UserEntityManager.Instance.SessionToken;
		// The purchases endpoint accepts the token the app holds, so it is a live session on the
		// back end.
		Assert.Equal(HttpStatusCode.OK, Purchases(token).StatusCode);
		// The file is read only after this command, and the assertions below rely on the app
		// having written UserEntity.dat by then.
		Command("pause");
		UserEntity saved = null;
		Assert.True(FileUtils.LoadEntity<UserEntity>(ref saved, "MeBooksUEdat", "UserEntity.dat"));
		Assert.Equal(email, saved.emailAddress);
		Assert.Equal(token, saved.sessionToken);
		Assert.True(saved.hasRegisteredEmailAddress && saved.isActivated && saved.agreedToTermsAndConditions);
	}

	[Fact]
	public void RegisterShowsItsMessageForEachRefusedEntry()
	{
		string taken = NewEmail("taken");
		// The address is registered first, so the final submit is refused as taken rather than for
		// its format.
		RegisterAtServer(taken, "secret-1");
		// An agreed record keeps the terms panel from cutting into the checks below.
		BootOnAccountScreen(Agreed());
		Do("click AccountSignUpScreen/CreateButton");

		Do("click CreateAccountScreen/CreateButton");
		Shows("[message] " + T("Text/MsgEmailAddressRequired"));
		// The format message comes from typing alone, with no click, so the field is checked as it
		// is edited.
		Do("type CreateAccountScreen/inputEmail not-an-address");
		Shows("[message] " + T("Text/MsgInvalidEmailAddressFormat"));
		Do("type CreateAccountScreen/inputEmail " + taken);
		Do("type CreateAccountScreen/inputPassword ab");
		Shows("[message] " + T("Text/MsgPasswordMinLength"));
		// After the two-character entry, a submit reports the password as missing, not as too
		// short.
		Do("click CreateAccountScreen/CreateButton");
		Shows("[message] " + T("Text/MsgMissingPassword"));
		Do("type CreateAccountScreen/inputPassword secret-2");
		// Only once both fields pass does the request reach the back end, which refuses the
		// address registered above.
		Do("click CreateAccountScreen/CreateButton");
		Shows("[message] " + T("Text/MsgEmailAddressTaken"));
		Assert.False(UserEntityManager.Instance.IsUserLoggedIn());
	}

	[Fact]
	public void LeavingTheScreenWhileARequestWaitsDoesNotBlockTheNextOne()
	{
		BootOnAccountScreen(Agreed());
		Do("click AccountSignUpScreen/CreateButton");
		Do("type CreateAccountScreen/inputEmail " + NewEmail("again"));
		Do("type CreateAccountScreen/inputPassword secret-1");
		// the back end takes the request but does not answer before the person goes to My Books
		using (TcpListener silent = new TcpListener(IPAddress.Loopback, 0))
		{
			// Port 0 lets the system choose a free port, read back from LocalEndpoint; the
			// listener never reads or answers, so the request waits.
			silent.Start();
			Environment.SetEnvironmentVariable("APP_SERVER", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
			Do("click CreateAccountScreen/CreateButton");
			Do("click HambugerButton");
			FromSideMenu(T("Menu/MenuMyBooks"));
			// APP_SERVER goes back to server before the listener is disposed, so the later request
			// goes to the in-process back end.
			Environment.SetEnvironmentVariable("APP_SERVER", server);
		}

		FromSideMenu(T("Menu/MenuAccount"));
		Do("click AccountSignUpScreen/CreateButton");
		// The e-mail and password typed before leaving are still in the fields, so only the click
		// is repeated.
		Do("click CreateAccountScreen/CreateButton");
		Shows("[message] " + T("Text/MsgCreateAccountSuccessful"));
	}

	[Fact]
	public void APasswordShowsAsStarsWhileItIsTyped()
	{
		BootOnAccountScreen();
		Do("click MenuBar/LoginButton");
		// "secret-1" has eight characters, so eight stars are expected while the field has the
		// focus.
		Assert.Contains("LogInScreen/textPassword: Text \"********", Typing("LogInScreen/inputPassword", "secret-1"));
		Do("click HambugerButton");
		Do("click AccountSignUpScreen/CreateButton");
		Assert.Contains("CreateAccountScreen/textPassword: Text \"********", Typing("CreateAccountScreen/inputPassword", "secret-1"));
	}

	[Fact]
	public void LogInPassesTheTermsGateAndShowsTheRefusals()
	{
		string email = NewEmail("login");
		RegisterAtServer(email, "secret-1");
		BootOnAccountScreen();
		Do("click MenuBar/LoginButton");
		// An unregistered variant of the registered address, to get the not-recognised message.
		Do("type LogInScreen/inputEmail nobody." + email);
		Do("type LogInScreen/inputPassword secret-1");
		Do("click LogInScreen/LoginButton");
		Until(() => Player.FindForCommand("PanelT&Cs").activeInHierarchy, 5f, "the legal panel");
		// agreeing returns to the log-in, which goes on
		Do("click ButtonAgree");
		Shows("[message] " + T("Text/MsgEmailAddressNotRecognised"));

		Do("type LogInScreen/inputEmail " + email);
		// The right address with the wrong password gives the password message, not the e-mail
		// one.
		Do("type LogInScreen/inputPassword wrong-1");
		Do("click LogInScreen/LoginButton");
		Shows("[message] " + T("Text/MsgPasswordNotRecognised"));
		Assert.False(UserEntityManager.Instance.IsUserLoggedIn());

		Do("type LogInScreen/inputPassword secret-1");
		Do("click LogInScreen/LoginButton");
		Shows("[message] " + T("Text/MsgLoginAccountSuccessful"));
		Assert.Contains("textLoggedInEmailAddress: Text \"" + email + "\"", Command("screen"));
		Assert.Equal(HttpStatusCode.OK, Purchases(UserEntityManager.Instance.SessionToken).StatusCode);
	}

	[Fact]
	public void LogOutEndsTheSessionOnTheBackEndAndInTheApp()
	{
		string email = NewEmail("logout");
		string token = RegisterAtServer(email, "secret-1");
		BootOnAccountScreen(LoggedIn(email, "secret-1", token));
		Assert.True(Player.FindForCommand("LoggedInScreenIAP").activeInHierarchy);

		Do("click MenuBar/LogoutButton");

		Until(() => !UserEntityManager.Instance.IsUserLoggedIn() && Player.FindForCommand("AccountSignUpScreen").activeInHierarchy, 10f, "the sign-up panel");
		// The old token is refused with 401 Unauthorized, so the back end ended the session, not
		// only the app.
		Assert.Equal(HttpStatusCode.Unauthorized, Purchases(token).StatusCode);
		Assert.Contains("MenuBar/LoginButton/Text: Text \"" + T("Button/ButtonLogin") + "\"", Command("screen"));
		// logged out, restoring asks for the log-in
		Do("click AccountSignUpScreen/RestoreButton");
		Shows("[message] " + T("Text/MsgLoginRequired"));
	}

	[Fact]
	public void ForgotPasswordSendsACodeThatSetsTheNewPassword()
	{
		string email = NewEmail("forgot");
		RegisterAtServer(email, "old-pass-1");
		BootOnAccountScreen();
		Do("click MenuBar/LoginButton");
		Do("type LogInScreen/inputEmail " + email);
		// Forgot uses the address already in the log-in field; no other entry is made.
		Do("click LogInScreen/ForgotButton");
		Shows("[dialog] " + T("Text/TitleRequestResetCode") + ": " + T("Text/MsgRequestResetPassword"));

		// the back end prints the code that it would e-mail
		StringWriter printed = new StringWriter();
		TextWriter console = Console.Out;
		// Synchronized keeps writes from other threads during the request from interleaving inside
		// the StringWriter.
		Console.SetOut(TextWriter.Synchronized(printed));
		try
		{
			Do("dialog ok");
			Shows("[dialog] " + T("Text/TitleResetCode") + ": " + T("Text/MsgResetCodeSent"));
		}
		finally
		{
			// Restored in finally even if the dialog never shows, so later output is not captured.
			Console.SetOut(console);
		}
		string prefix = "[server] password reset code for " + email + ": ";
		// Array.Find gives null when no line starts with the prefix, which the next assertion
		// reports.
		string line = Array.Find(printed.ToString().Split('\n'), l => l.StartsWith(prefix));
		Assert.NotNull(line);
		Do("dialog ok");
		Until(() => Player.FindForCommand("ResetPasswordScreen").activeInHierarchy, 5f, "the reset password panel");

		// A code other than the printed one must be refused before the real one is tried.
		Do("type ResetPasswordScreen/inputResetCode 000000");
		Do("type ResetPasswordScreen/inputPassword new-pass-1");
		Do("type ResetPasswordScreen/inputConfirmedPassword new-pass-1");
		Do("click ResetPasswordScreen/ResetButton");
		Shows("[dialog] " + T("Text/TitleResetCode") + ": " + T("Text/MsgFieldInvalid"));
		Do("dialog ok");
		// Trim drops the '\r' that a "\r\n" line ending leaves after the split on '\n'.
		Do("type ResetPasswordScreen/inputResetCode " + line.Substring(prefix.Length).Trim());
		Do("click ResetPasswordScreen/ResetButton");
		// not agreed yet: agreeing goes on with the log-in
		Until(() => Player.FindForCommand("PanelT&Cs").activeInHierarchy, 5f, "the legal panel");
		Do("click ButtonAgree");

		Shows("textLoggedInEmailAddress: Text \"" + email + "\"");
		// A direct log-in with the new password succeeds, so the reset took effect on the back
		// end.
		Assert.Equal(HttpStatusCode.OK, Post("/api/user/login", Json("{\"email\":\"" + email + "\",\"password\":\"new-pass-1\"}")).StatusCode);
	}

	[Fact]
	public void RestorePurchasesBringsTheAccountsBooksToMyBooks()
	{
		string email = NewEmail("restore");
		string token = RegisterAtServer(email, "secret-1");
		foreach (string book in new[] { "lost_kite", "fox_forest" })
		{
			// Each book is recorded as a free purchase under the account's token, so the back end
			// owns two books that the device lacks.
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, server + "/api/purchases/free");
			request.Headers.Add("token", token);
			request.Content = new FormUrlEncodedContent(new Dictionary<string, string> { { "item", book }, { "store", "google" } });
			Assert.True(new HttpClient().Send(request).IsSuccessStatusCode);
		}
		BootOnAccountScreen(LoggedIn(email, "secret-1", token));
		Until(() => AmazonRDSManager.Instance.IsInitialised, 30f, "the catalogue and the app store");
		// Neither book is in My Books before the restore, so the restore is what brings them.
		Assert.DoesNotContain(BookDownloadManager.Instance.GetDownloadedBookEntitiesList(), b => b.id == "lost_kite" || b.id == "fox_forest");

		Do("click LoggedInScreenIAP/RestoreButton");

		// The message's X is replaced by the count, 2 for the two books bought above.
		Shows("[dialog] " + T("Button/ButtonRestore") + ": " + T("Text/MsgRestoredXProducts").Replace("X", "2"));
		List<string> myBooks = BookDownloadManager.Instance.GetDownloadedBookEntitiesList().ConvertAll(b => b.id);
		Assert.Contains("lost_kite", myBooks);
		Assert.Contains("fox_forest", myBooks);
	}

	[Fact]
	public void AnExpiredSessionIsRenewedByALogInInTheBackground()
	{
		string email = NewEmail("keep");
		string token = RegisterAtServer(email, "secret-1");
		UserEntity user = LoggedIn(email, "secret-1", token);
		// Two hours back is past the hour that the expiry test below shows as the limit; the
		// format matches every date written in these tests.
		user.lastLoginDateTime = DateTime.UtcNow.AddHours(-2).ToString("yyyy/MM/dd HH:mm:ss");
		Assert.True(FileUtils.SaveEntity<UserEntity>(user, "MeBooksUEdat", "UserEntity.dat"));

		Boot("Main");

		// A token different from the saved one is the sign that a log-in ran at start.
		Until(() => UserEntityManager.Instance != null && UserEntityManager.Instance.SessionToken != token, 15f, "a new session token");
		Assert.Equal(HttpStatusCode.OK, Purchases(UserEntityManager.Instance.SessionToken).StatusCode);
		Assert.False(UserEntityManager.Instance.HasLoginSessionTimeExpired());
	}

	[Fact]
	public void SubscribeAndSupportOpenTheirPages()
	{
		// The token need not be valid: only the opened URLs are checked, and the subscription URL
		// ends with it.
		BootOnAccountScreen(LoggedIn(NewEmail("pages"), "secret-1", "session-token-1"));

		Do("click LoggedInScreenIAP/SubscribeButton");
		Do("click LoggedInScreenIAP/SupportButton");

		string screen = Command("screen");
		Assert.Contains("[opened URL] https://app.storyshelf.example/subscription/session-token-1", screen);
		Assert.Contains("[opened URL] http://www.storyshelf.example/blogs/support", screen);
	}

	// ---- the rules ----

	[Fact]
	public void BackFromTheLegalPanelReturnsToWhereItWasOpened()
	{
		BootOnAccountScreen();
		Do("click AccountSignUpScreen/CreateButton");
		Do("type CreateAccountScreen/inputEmail " + NewEmail("legal"));
		Do("type CreateAccountScreen/inputPassword secret-1");
		Do("click CreateAccountScreen/CreateButton");
		Assert.True(Player.FindForCommand("PanelT&Cs").activeInHierarchy);
		// Back from the terms panel returns to the create-account panel that opened it.
		Do("click HambugerButton");
		Assert.True(Player.FindForCommand("CreateAccountScreen").activeInHierarchy);

		Do("click HambugerButton");
		Do("click MenuBar/LoginButton");
		Do("click LogInScreen/LegalButton");
		Do("click HambugerButton");
		Assert.True(Player.FindForCommand("LogInScreen").activeInHierarchy);
		Assert.False(Player.FindForCommand("PanelT&Cs").activeInHierarchy);
		// Opening and leaving the terms panel does not count as agreeing.
		Assert.False(UserEntityManager.Instance.HasAgreedToTermsAndConditions());
	}

	[Fact]
	public void BackEndErrorCodesBecomeTheirFieldsMessages()
	{
		// A bare manager on its own object is enough for these checks; the app is not booted.
		new GameObject("AmazonRDSManager").AddComponent<AmazonRDSManager>();
		AmazonRDSManager rds = AmazonRDSManager.Instance;
		// Picks the array under error.<field> from a reply, as the parser takes it.
		Func<string, string, JSONArray> errors = (field, reply) => JSON.Parse(reply)["error"][field].AsArray;

		// (103, e-mail taken, is shown through the screens above)
		Assert.True(rds.ParseErrorResponseJSON("email", errors("email", "{\"error\":{\"email\":[{\"rule\":\"email\",\"code\":101}]}}")));
		Assert.Equal(T("Text/MsgInvalidEmailAddressFormat"), rds.GetLastLocalisedEmailErrorMsg());
		Assert.True(rds.ParseErrorResponseJSON("password", errors("password", "{\"error\":{\"password\":[{\"rule\":\"min\",\"code\":104}]}}")));
		Assert.Equal(T("Text/MsgPasswordMinLength"), rds.GetLastLocalisedPasswordErrorMsg());
		Assert.True(rds.ParseErrorResponseJSON("password", errors("password", "{\"error\":{\"password\":[{\"rule\":\"confirmed\",\"code\":105}]}}")));
		Assert.Equal(T("Text/MsgPasswordsDoNotMatch"), rds.GetLastLocalisedPasswordErrorMsg());
		Assert.True(rds.ParseErrorResponseJSON("general", errors("general", "{\"error\":{\"general\":[{\"rule\":\"exists\",\"code\":102}]}}")));
		Assert.Equal(T("Text/MsgFieldDoesNotExist"), rds.GetLastLocalisedGeneralErrorMsg());
		// an unknown code or no error list falls back to the server error
		Assert.True(rds.ParseErrorResponseJSON("general", errors("general", "{\"error\":{\"general\":[{\"rule\":\"x\",\"code\":999}]}}")));
		Assert.Equal(T("Text/MsgServerError500"), rds.GetLastLocalisedGeneralErrorMsg());
		// With no array the call gives false, and the general message still reads as the server
		// error.
		Assert.False(rds.ParseErrorResponseJSON("general", null));
		Assert.Equal(T("Text/MsgServerError500"), rds.GetLastLocalisedGeneralErrorMsg());
	}

	[Fact]
	public void ASessionExpiresAnHourAfterTheLastLogIn()
	{
		new GameObject("UserEntityManager").AddComponent<UserEntityManager>();
		UserEntityManager users = UserEntityManager.Instance;

		// 59 minutes is not expired and 61 is, so the limit lies at the hour.
		users.LastLoginDateTime = DateTime.UtcNow.AddMinutes(-59).ToString("yyyy/MM/dd HH:mm:ss");
		Assert.False(users.HasLoginSessionTimeExpired());
		users.LastLoginDateTime = DateTime.UtcNow.AddMinutes(-61).ToString("yyyy/MM/dd HH:mm:ss");
		Assert.True(users.HasLoginSessionTimeExpired());
		// never logged in
		users.LastLoginDateTime = string.Empty;
		Assert.True(users.HasLoginSessionTimeExpired());
	}

	// ---- helpers ----

	/// <summary>Saves the user record (if any), boots, and opens the account screen.</summary>
	void BootOnAccountScreen(UserEntity user = null)
	{
		// With no record, the app boots with whatever UserEntity.dat is already there.
		if (user != null)
		{
			Assert.True(FileUtils.SaveEntity<UserEntity>(user, "MeBooksUEdat", "UserEntity.dat"));
		}
		Boot("Main");
		// Boot can land on either the account or the My Books screen; both are accepted, then the
		// account screen is opened if needed.
		Until(() => ShopController.instance != null && AccountManager.Instance != null && UserEntityManager.Instance != null
			&& (ShopController.instance.CurrentShopScreenType == ShopScreenType.Account || ShopController.instance.CurrentShopScreenType == ShopScreenType.DownloadedBooks), 10f, "the first screen");
		if (ShopController.instance.CurrentShopScreenType != ShopScreenType.Account)
		{
			FromSideMenu(T("Menu/MenuAccount"));
		}
		// A session token alone picks the logged-in panel; the record's age is not checked here.
		string panel = (user != null && !string.IsNullOrEmpty(user.sessionToken)) ? "LoggedInScreenIAP" : "AccountSignUpScreen";
		Until(() => AccountScreen.Instance != null && Player.FindForCommand(panel).activeInHierarchy, 10f, "the account screen");
	}

	static UserEntity Agreed()
	{
		// Agreed but with no e-mail or token, so the app starts logged out yet past the terms
		// panel.
		UserEntity user = new UserEntity();
		user.agreedToTermsAndConditions = true;
		return user;
	}

	static UserEntity LoggedIn(string email, string password, string token)
	{
		UserEntity user = Agreed();
		user.emailAddress = email;
		user.password = password;
		user.hasRegisteredEmailAddress = true;
		user.isActivated = true;
		user.sessionToken = token;
		// Now, so the session is inside its hour when the app boots.
		user.lastLoginDateTime = DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss");
		return user;
	}

	/// <summary>A console command that must not fail.</summary>
	void Do(string line)
	{
		string answer = Command(line);
		// The failing command and its answer go into the assertion message.
		Assert.False(answer.StartsWith("Error"), line + ": " + answer);
	}

	/// <summary>Types TEXT into the field at PATH and returns the screen while the field still has the focus.</summary>
	string Typing(string path, string text)
	{
		InputField field = Player.FindForCommand(path).GetComponent<InputField>();
		field.ActivateInputField();
		// A frame after focusing and another after setting the text let the screen show the typed
		// state before it is read.
		Player.Frame();
		field.text = text;
		Player.Frame();
		string screen = Command("screen");
		// The screen is taken before this; deactivating ends editing and sends onEndEdit.
		field.DeactivateInputField();
		return screen;
	}

	static string NewEmail(string who)
	{
		// "N" gives 32 hex digits with no hyphens; twelve of them keep addresses apart between
		// runs.
		return who + "." + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
	}

	static StringContent Json(string body)
	{
		return new StringContent(body, Encoding.UTF8, "application/json");
	}

	HttpResponseMessage Post(string path, HttpContent content)
	{
		using (HttpClient client = new HttpClient())
		{
			// Result blocks until the reply comes; the client is disposed after it is returned.
			return client.PostAsync(server + path, content).Result;
		}
	}

	string RegisterAtServer(string email, string password)
	{
		HttpResponseMessage reply = Post("/api/user/register", Json("{\"email\":\"" + email + "\",\"password\":\"" + password + "\",\"password_confirmation\":\"" + password + "\",\"device\":{\"os\":2,\"uuid\":\"other-device\",\"token\":\"\"}}"));
		// On failure the reply body becomes the assertion message.
		Assert.True(reply.IsSuccessStatusCode, reply.Content.ReadAsStringAsync().Result);
		// GetValues throws when there is no token header; the values are joined into one string.
		return string.Join("", reply.Headers.GetValues("token"));
	}

	HttpResponseMessage Purchases(string token)
	{
		using (HttpClient client = new HttpClient())
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, server + "/api/purchases");
			request.Headers.Add("token", token);
			// A refused token gives a 401 reply rather than an exception, which the log-out test
			// relies on.
			return client.Send(request);
		}
	}
}
