// The device and app-store stand-ins, driven through the first commit's wrappers: a native dialog
// answered by the person, the native audio player and recorder, the wrappers before their Java
// classes are bound, and a purchase that the store declines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using com.dradanor.nativeMedia;
using UnityEngine;
using Xunit;

[Collection("Player")]
public class DeviceTests : IDisposable
{
	readonly string folder = Path.Combine(Path.GetTempPath(), "device-tests-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		Player.Reset();
		try { Directory.Delete(folder, true); } catch (IOException) { }
	}

	/// <summary>Boots a scene holding only the component, on an object of the given name (the name the Java plugin answers to).</summary>
	static T BootWith<T>(string objectName) where T : MonoBehaviour
	{
		Player.RegisterScene("DeviceTests", () => new GameObject(objectName).AddComponent<T>());
		Player.Boot("DeviceTests");
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	[Fact]
	public void ConfirmDialogAnsweredOkRaisesDialogConfirmed()
	{
		bool confirmed = false;
		NativeDialogs.NativeDialogs_DialogConfirmed handler = () => confirmed = true;
		NativeDialogs.Event_DialogConfirmed += handler;
		try
		{
			BootWith<NativeDialogs>("NativeDialogs");

			NativeDialogs.ShowDialogConfirm("Delete book", "Delete this book?", "Delete", "Keep");

			Assert.True(Player.RunUntil(() => Player.Command("screen").Contains("[dialog] Delete book: Delete this book?  [Delete] [Keep]"), 2f), "the dialog never showed");
			Assert.Equal("dialog: Delete", Player.Command("dialog ok"));
			Assert.True(confirmed);
			Assert.False(NativeDialogs.IsShowing);
			Assert.DoesNotContain("[dialog]", Player.Command("screen"));
		}
		finally
		{
			NativeDialogs.Event_DialogConfirmed -= handler;
		}
	}

	[Fact]
	public void RecordingPlaysForItsLengthButAMissingFilePlaysNothing()
	{
		BootWith<NativeMediaPlayer>("NativeMediaPlayer");
		string recording = Path.Combine(folder, "Temp_RecordingSoundFile.3gp");

		NativeMediaPlayer.StartRecordingAudio(recording);
		Assert.True(NativeMediaPlayer.IsRecordingAudio());
		Player.Wait(0.5f);
		NativeMediaPlayer.StopRecordingAudio();
		Assert.False(NativeMediaPlayer.IsRecordingAudio());
		NativeMediaPlayer.PlayAudio(recording);
		Assert.True(NativeMediaPlayer.IsPlayAudio(), "the recorded sound does not play");
		Assert.True(Player.RunUntil(() => !NativeMediaPlayer.IsPlayAudio(), 0.8f), "the recorded sound plays past its length");

		NativeMediaPlayer.PlayAudio(Path.Combine(folder, "missing.3gp"));

		Assert.False(NativeMediaPlayer.IsPlayAudio());
	}

	[Fact]
	public void TheWrappersAnswerBeforeTheirJavaClassesAreBound()
	{
		foreach (Type wrapper in new[] { typeof(NativeDialogs), typeof(NativePermissions), typeof(NativeMediaPlayer) })
		{
			// as on a fresh start, before the wrapper's first Start has bound its Java classes
			foreach (FieldInfo field in wrapper.GetFields(BindingFlags.NonPublic | BindingFlags.Static))
				if (field.Name == "nativeAndroidInitialised" || typeof(AndroidJavaObject).IsAssignableFrom(field.FieldType))
					field.SetValue(null, field.FieldType == typeof(bool) ? (object)false : null);
		}

		Assert.True(NativeDialogs.IsSupported());
		Assert.Equal(string.Empty, NativeDialogs.GetAPILevel());
		NativeDialogs.ShowDebug(true);
		NativePermissions.ShowDebug(true);
		NativeMediaPlayer.ShowDebug(true);
	}

	[Fact]
	public void BuyingIsDeclinedByTheStore()
	{
		List<string> logs = new List<string>();
		Application.LogCallback onLog = (message, stack, type) => { lock (logs) logs.Add(message); };
		Application.logMessageReceived += onLog;
		try
		{
			ExampleIAPScript script = BootWith<ExampleIAPScript>("Store");
			Player.Frame();

			script.BuyNonConsumable();

			Assert.True(Player.RunUntil(() => { lock (logs) return logs.Contains("OnPurchaseFailed: FAIL. Product: 'com.Comp.Proj.shop.items_all', PurchaseFailureReason: PaymentDeclined"); }, 2f),
				"no declined purchase: " + string.Join(" | ", logs));
		}
		finally
		{
			Application.logMessageReceived -= onLog;
		}
	}
}
