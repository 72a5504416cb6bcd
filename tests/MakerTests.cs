// The maker's missing classes at work through the first commit's callers: records and lists kept
// across a restart (FileUtils) and the featured banner's entries (Featured); then the maker's
// utils (busy indicator, file upload, canvas position, text and time rules). The free book that a
// download registers (the mended one-argument RegisterPurchase) is checked in BookTests, the password
// reset (ResetPasswordScreen) in AccountTests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using com.dradanor.utils;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the maker's classes directly on new GameObjects, then rebuilds them after Player.Reset to
/// check what was kept on disk.
/// </summary>
public class MakerTests : EngineTest
{
	[Fact]
	public void UserEntityManagerKeepsTheEmailAcrossARestart()
	{
		bool initialised = false;
		UserEntityManager.UserEntityManager_Initialised handler = () => initialised = true;
		// The handler is added before the component is created, so an Initialised raised during
		// start-up is not missed. It is removed in finally because the event is static and would
		// otherwise outlive the test.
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
		// The pause is sent before Player.Reset; the value is then expected to be found by a new
		// manager.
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
		// Asking for an unknown id gives an entry that can be written to; after the restart the
		// count goes from 0 to 1.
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
	public void ABusyIndicatorWithATimeOutGoesAwayWithItsOverlay()
	{
		GameObject go = new GameObject("DeviceUtils");
		// The object is inactive while the component is added, so Awake does not run until the
		// overlay has been assigned and the object is activated.
		go.SetActive(false);
		DeviceUtils utils = go.AddComponent<DeviceUtils>();
		utils.goTransparentOverlay = new GameObject("Overlay");
		go.SetActive(true);

		DeviceUtils.StartActivityIndicator(0.3f);
		Assert.Contains("[busy indicator]", Command("screen"));
		// Waiting twice the 0.3 s time-out lets the indicator expire on its own.
		Player.Wait(0.6f);

		Assert.DoesNotContain("[busy indicator]", Command("screen"));
		Assert.False(utils.goTransparentOverlay.activeSelf);
	}

	[Fact]
	public void AnUploadSendsTheFileUnderTheGivenKey()
	{
		string file = Path.Combine(DataPath, "drawing.png");
		File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
		// Binding port 0 and stopping straight away yields a free port for the HttpListener to
		// take.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		string origin = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
		free.Stop();
		using (HttpListener backEnd = new HttpListener())
		{
			backEnd.Prefixes.Add(origin);
			backEnd.Start();
			// Reads one request on a worker thread. Latin1 keeps the PNG bytes readable as text,
			// and the response is closed so the upload can complete.
			Task<string> body = Task.Run(() =>
			{
				HttpListenerContext context = backEnd.GetContext();
				string text = new StreamReader(context.Request.InputStream, Encoding.Latin1).ReadToEnd();
				context.Response.Close();
				return text;
			});
			Environment.SetEnvironmentVariable("APP_SERVER", origin);
			try
			{
				bool done = false;
				// Both callbacks set done, so the test goes on after success or failure, and the
				// multipart check below decides.
				new GameObject("ServerUtils").AddComponent<ServerUtils>().UploadFile(file, "drawing.png", "https://app.example/api/upload", "picture", ServerUtils.FILETYPE_PNG, () => done = true, () => done = true);
				Until(() => done, 5f, "the upload");
				// Result blocks until the listener has read the request body.
				Assert.Contains("name=\"picture\"; filename=\"drawing.png\"", body.Result);
			}
			finally
			{
				Environment.SetEnvironmentVariable("APP_SERVER", null);
			}
		}
	}

	[Fact]
	public void AWorldPointIsPlacedOnTheMenuCanvas()
	{
		// as on a fresh start, before any canvas set-up
		typeof(UIUtils).GetField("initialisedOnce", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
		new GameObject("MenuCanvas", typeof(RectTransform), typeof(Canvas)).GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
		// The tag lets Camera.main find this camera.
		new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";

		Assert.Equal(new Vector2(Screen.width / 2f, Screen.height / 2f), UIUtils.WorldToCanvas(new Vector3(Screen.width, Screen.height, 0f)));
	}
}

/// <summary>
/// Pure rules that need no engine set-up.
/// </summary>
public class MakerRulesTests
{
	[Fact]
	public void EnglishTextIsToldFromArabic()
	{
		Assert.True("Once upon a time".IsEnglishLanguage());
		Assert.False("كان يا ما كان".IsEnglishLanguage());
	}

	[Fact]
	public void ATimestampInMillisecondsCountsAThousandASecond()
	{
		// 1500000000000 ms is 1,500,000,000 seconds since the Unix epoch, times 1000.
		Assert.Equal(1500000000000L, TimeUtils.DateTimeToUnixTimestampMS(new DateTime(2017, 7, 14, 2, 40, 0, DateTimeKind.Utc)));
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
		// Each array element is handed on as its own JSON text.
		Featured featured = Featured.CreateFromJSON(entries[0].ToString());
		featured.ConvertNullTexts();

		Assert.Equal(4, featured.id);
		Assert.Equal("Summer reads", featured.name);
		Assert.Equal("https://app.example/images/featured/summer.png", featured.preview);
		// A null url becomes an empty string after ConvertNullTexts.
		Assert.Equal(string.Empty, featured.url);
		Assert.Equal(12, featured.product_id);
		Assert.Equal("product", featured.action);
		Assert.Equal(2, featured.display_order);
	}
}
