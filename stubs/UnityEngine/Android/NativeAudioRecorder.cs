// Stands in for the Java class com.dradanor.nativemedia.NativeAudioRecorder (the maker's Android
// plugin around MediaRecorder). There is no microphone here: on Stop it writes a silent WAV file at
// the path it was given, as long as the recording lasted.
using System.IO;

namespace UnityEngine.Android
{
	internal class NativeAudioRecorder : JavaPlugin<NativeAudioRecorder>
	{
		private const int SAMPLE_RATE = 8000;

		internal static bool StartRecording3GP(string path)
		{
			if (string.IsNullOrEmpty(path)) return false;
			AndroidDevice device = AndroidDevice.Current;
			device.recordingPath = path;
			device.recordingSince = Time.time;
			return true;
		}

		internal static bool IsRecording()
		{
			AndroidDevice device = AndroidDevice.IfAny;
			return device != null && device.recordingPath != null;
		}

		internal static void Stop()
		{
			AndroidDevice device = AndroidDevice.IfAny;
			if (device == null || device.recordingPath == null) return;
			string path = device.recordingPath;
			device.recordingPath = null;
			int samples = (int)(Mathf.Max(0f, Time.time - device.recordingSince) * SAMPLE_RATE);
			string folder = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
			// 16-bit mono PCM, every sample 0.
			using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
			{
				writer.Write("RIFF".ToCharArray());
				writer.Write(36 + samples * 2);
				writer.Write("WAVEfmt ".ToCharArray());
				writer.Write(16);
				writer.Write((short)1);
				writer.Write((short)1);
				writer.Write(SAMPLE_RATE);
				writer.Write(SAMPLE_RATE * 2);
				writer.Write((short)2);
				writer.Write((short)16);
				writer.Write("data".ToCharArray());
				writer.Write(samples * 2);
				writer.Write(new byte[samples * 2]);
			}
		}
	}
}
