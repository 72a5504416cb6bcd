// Stands in for the Java class com.dradanor.nativemedia.NativeAudioPlayer (the maker's Android plugin
// around MediaPlayer): Play(path) is true when the file exists and then "plays" (nothing is heard) for
// the WAV file's length, or 1 s for any other file; the old app's install folder (APP_INSTALL_FOLDER).
using System;
using System.IO;

namespace UnityEngine.Android
{
	internal class NativeAudioPlayer : JavaPlugin<NativeAudioPlayer>
	{
		/// <summary>How long a file that is not WAV plays.</summary>
		private const float OTHER_FILE_SECONDS = 1f;

		internal static bool Play(string path)
		{
			AndroidDevice device = AndroidDevice.Current;
			device.playingPath = null;
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				if (debug) Debug.Log("NativeAudioPlayer(Java): no file " + path);
				return false;
			}
			float seconds = WavSeconds(path);
			device.playingPath = path;
			device.playingUntil = Time.time + (seconds < 0 ? OTHER_FILE_SECONDS : seconds);
			if (debug) Debug.Log("NativeAudioPlayer(Java): playing " + path);
			return true;
		}

		internal static void Stop()
		{
			AndroidDevice device = AndroidDevice.IfAny;
			if (device != null) device.playingPath = null;
		}

		internal static bool IsPlaying()
		{
			AndroidDevice device = AndroidDevice.IfAny;
			return device != null && device.IsPlaying;
		}

		/// <summary>The old app's library folder (APP_INSTALL_FOLDER), ending with a separator; "" when none.</summary>
		internal static string GetInstallFolder(bool isPublic)
		{
			string folder = Environment.GetEnvironmentVariable("APP_INSTALL_FOLDER");
			if (string.IsNullOrEmpty(folder)) return string.Empty;
			return folder.EndsWith("/") ? folder : folder + "/";
		}

		/// <summary>Deletes the named folder from external storage (the folder that holds the install folder).</summary>
		internal static void DeleteExternalFolder(string folder)
		{
			string installFolder = GetInstallFolder(false);
			if (installFolder.Length == 0 || string.IsNullOrEmpty(folder)) return;
			string storage = Path.GetDirectoryName(installFolder.TrimEnd('/'));
			if (storage == null) return;
			string path = Path.Combine(storage, folder);
			if (Directory.Exists(path)) Directory.Delete(path, true);
		}

		/// <summary>The length in seconds of a WAV file, or -1 when the file is not WAV.</summary>
		private static float WavSeconds(string path)
		{
			try
			{
				using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
				{
					if (reader.BaseStream.Length < 12) return -1;
					if (new string(reader.ReadChars(4)) != "RIFF") return -1;
					reader.ReadInt32();
					if (new string(reader.ReadChars(4)) != "WAVE") return -1;
					int byteRate = 0;
					while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
					{
						string chunk = new string(reader.ReadChars(4));
						int size = reader.ReadInt32();
						long next = reader.BaseStream.Position + size + (size & 1);
						if (chunk == "fmt " && size >= 12)
						{
							reader.ReadInt32();	// format and channels
							reader.ReadInt32();	// sample rate
							byteRate = reader.ReadInt32();
						}
						else if (chunk == "data")
						{
							return byteRate > 0 ? (float)size / byteRate : -1;
						}
						reader.BaseStream.Position = next;
					}
				}
			}
			catch (IOException)
			{
			}
			return -1;
		}
	}
}
