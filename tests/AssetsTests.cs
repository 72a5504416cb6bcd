// The first commit's jobs that rest on the third-party asset stand-ins: translated texts (I2 Localization),
// the book title cache (SimpleJSON), unzipping a downloaded book (lzip).
using System;
using System.IO;
using System.IO.Compression;
using I2.Loc;
using UnityEngine;
using Xunit;

public class AssetsTests : EngineTest
{
	[Fact]
	public void TranslationIsInTheCurrentLanguageAndArabicIsFixedForRightToLeftOnRequest()
	{
		// English is the language at start, so the key gives its English text.
		Assert.Equal("OK", TranslationManager.GetTranslation("Text/MsgOk"));
		try
		{
			LocalizationManager.CurrentLanguage = "Arabic";
			Assert.True(LocalizationManager.IsRight2Left);
			Assert.Equal("حسناً", TranslationManager.GetTranslation("Text/MsgOk", false));
			// By default the right-to-left text comes back with its characters in reverse order;
			// false in the call above keeps the order as stored.
			Assert.Equal("ًانسح", TranslationManager.GetTranslation("Text/MsgOk"));
			Assert.Equal("العربية", "Menu/MenuArabic".GetTranslationFromEnglish("Arabic "));
		}
		finally
		{
			// English is restored even on failure, so other tests see English texts.
			LocalizationManager.CurrentLanguage = "English";
		}
	}

	[Fact]
	public void BookTitlesSavedAtQuitAreReadAtTheNextStartEvenAfterASessionWithNone()
	{
		BookTitleLookup lookup = StartLookup();
		// The first session saves at quit with no titles added.
		lookup.SendMessage("OnApplicationQuit");

		lookup = StartLookup();
		// Reading that empty save at the next start logs no error.
		Assert.Empty(Errors);
		// A quoted title and an Arabic one check that escaping and non-Latin text survive the save
		// and reload.
		lookup.AddBookTitle("fox_forest", "The \"Fox\" Forest");
		lookup.AddBookTitle("little_moon_ar", "القمر الصغير");
		lookup.SendMessage("OnApplicationQuit");

		lookup = StartLookup();
		Assert.Equal("The \"Fox\" Forest", lookup.GetBookTitle("fox_forest"));
		Assert.Equal("القمر الصغير", lookup.GetBookTitle("little_moon_ar"));
	}

	static BookTitleLookup StartLookup()
	{
		// Reset before each start makes every lookup a fresh start, reading only what the last
		// quit saved.
		Player.Reset();
		var lookup = new GameObject("BookTitleLookup").AddComponent<BookTitleLookup>();
		Player.Frame();
		return lookup;
	}

	[Fact]
	public void UnzipJobExtractsABookIntoItsContentFolderAndFailsOnABrokenArchive()
	{
		string zip = Path.Combine(DataPath, "fox_forest.zip");
		string source = Path.Combine(DataPath, "source");
		Directory.CreateDirectory(Path.Combine(source, "sounds"));
		File.WriteAllText(Path.Combine(source, "fox_forest.plist"), "<plist/>");
		File.WriteAllText(Path.Combine(source, "sounds", "page1.wav"), "RIFF");
		ZipFile.CreateFromDirectory(source, zip);
		string content = Path.Combine(DataPath, "products", "fox_forest", "content");

		// The job reports 1 on a good extraction.
		Assert.Equal(1, Unzip(zip, content));
		Assert.Equal("<plist/>", File.ReadAllText(Path.Combine(content, "fox_forest.plist")));
		Assert.True(File.Exists(Path.Combine(content, "sounds", "page1.wav")));

		// The archive is overwritten with plain text, so the job must report something other than
		// 1.
		File.WriteAllText(zip, "not a zip");
		Assert.NotEqual(1, Unzip(zip, Path.Combine(DataPath, "broken")));
	}

	int Unzip(string zip, string outPath)
	{
		var job = new UnzipThreadJob();
		job.sourceZipArchive = zip;
		job.targetOutPath = outPath;
		job.Start();
		// Update is polled until it reports the job done, for up to 10 seconds.
		Until(() => job.Update(), 10f, "the unzip job");
		return job.unzipResult;
	}
}
