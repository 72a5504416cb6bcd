// Shared test helpers (owned by ENGINE-CORE): every engine test gets a fresh engine and its own data folder,
// and engine tests run one at a time (the engine stand-in is static, as Unity's is).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Tests in this collection never run in parallel with each other or with other collections.</summary>
[CollectionDefinition("Player", DisableParallelization = true)]
public class PlayerCollection { }

/// <summary>Base of tests that use the engine: APP_DATA_PATH points at a fresh temp folder, the player is reset before and after,
/// and every error or exception the engine logs is kept in <see cref="Errors"/>.</summary>
[Collection("Player")]
public abstract class EngineTest : IDisposable
{
	protected readonly string DataPath;
	protected readonly List<string> Errors = new List<string>();
	readonly Application.LogCallback onLog;

	protected EngineTest()
	{
		DataPath = Path.Combine(Path.GetTempPath(), "app-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
		Environment.SetEnvironmentVariable("APP_DATA_PATH", DataPath);
		Environment.SetEnvironmentVariable("APP_SCREEN", null);
		onLog = (message, stack, type) => { if (type == LogType.Error || type == LogType.Exception) lock (Errors) Errors.Add(message); };
		Application.logMessageReceived += onLog;
		Player.Reset();
	}

	/// <summary>Reset, load the scene (its builder registered with Player.RegisterScene), run the first frame.</summary>
	protected void Boot(string scene) => Player.Boot(scene);

	/// <summary>Runs frames until the condition holds; fails the test after the time-out.</summary>
	protected void Until(Func<bool> condition, float timeoutSeconds = 10f, string what = "condition")
	{
		if (!Player.RunUntil(condition, timeoutSeconds))
			throw new Xunit.Sdk.XunitException("Timed out after " + timeoutSeconds + " s waiting for " + what + ". Logged errors: " + string.Join(" | ", Errors));
	}

	/// <summary>One console command, as a person would type it; returns what it prints.</summary>
	protected string Command(string line) => Player.Command(line);

	public virtual void Dispose()
	{
		Application.logMessageReceived -= onLog;
		Player.Reset();
		Environment.SetEnvironmentVariable("APP_DATA_PATH", null);
		try { Directory.Delete(DataPath, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
	}
}

/// <summary>Base of tests that run the app as a person does: the back end stand-in runs in-process
/// (APP_SERVER points at it) and the start's scenes are registered.</summary>
public abstract class AppTest : EngineTest
{
	protected readonly string server = StubServer.Start();

	protected AppTest()
	{
		Environment.SetEnvironmentVariable("APP_SERVER", server);
		AppStart.Program.RegisterScenes();
	}

	/// <summary>A term's text in the current language; a missing term fails the test.</summary>
	protected static string T(string term)
	{
		string text = TranslationManager.GetTranslation(term, false);
		Assert.False(string.IsNullOrEmpty(text), "no text for " + term);
		return text;
	}

	/// <summary>Waits until `screen` shows the text.</summary>
	protected void Shows(string text)
	{
		Until(() => Command("screen").Contains(text), 10f, "the screen to show " + text);
	}

	/// <summary>Opens the side menu with the hamburger button and taps its item with this label.</summary>
	protected void FromSideMenu(string label)
	{
		Assert.StartsWith("Clicked", Command("click HambugerButton"));
		Tap(label);
	}

	/// <summary>Taps the side menu's item with this label.</summary>
	protected void Tap(string label)
	{
		Match m = null;
		Until(() => (m = Regex.Match(Command("screen"), @"(\S*DynamicButton\(Clone\))/Text(#\d+)?: Text """ + Regex.Escape(label) + @"""")).Success, 10f, "the menu item " + label);
		string answer = Command("click \"" + m.Groups[1].Value + m.Groups[2].Value + "\"");
		Assert.False(answer.StartsWith("Error"), answer);
		Player.Wait(0.2f);
	}

	/// <summary>A shown book cell: its path and, where several rows share that path, its #N.</summary>
	protected class Cell
	{
		public string Prefix, Index;
		public string At(string child) { return Prefix + child + Index; }
	}

	/// <summary>The shown book cell with this title.</summary>
	protected Cell CellPath(string title, bool required = true)
	{
		string line = Command("screen").Split('\n').FirstOrDefault(l => l.Contains("/Title") && l.TrimEnd().EndsWith("Text \"" + title + "\""));
		if (line == null)
		{
			Assert.False(required, "no cell titled " + title);
			return null;
		}
		string path = line.Substring(0, line.IndexOf(": "));
		int at = path.LastIndexOf("/Title");
		return new Cell { Prefix = path.Substring(0, at + 1), Index = path.Substring(at + "/Title".Length) };
	}

	/// <summary>The text on the cell's action button.</summary>
	protected string Label(Cell cell)
	{
		string button = cell.At("BookButton/Text");
		string line = Command("screen").Split('\n').Select(l => l.TrimEnd()).FirstOrDefault(l => l.StartsWith(button + ": "));
		Assert.True(line != null, "no button at " + button);
		return line.Substring(line.IndexOf("Text \"") + 6).TrimEnd('"');
	}
}
