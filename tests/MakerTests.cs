// The maker's missing classes at work through the first commit's callers: records and lists kept
// across a restart (FileUtils) and the featured banner's entries (Featured). The free book that a
// download registers (the mended one-argument RegisterPurchase) is checked in BookTests, the password
// reset (ResetPasswordScreen) in AccountTests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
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
