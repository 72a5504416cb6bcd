// Stand-in for UnityEngine's AudioClip (samples kept as data) and AudioSource (plays nothing; isPlaying stays true for the clip's length).
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		float[] data = new float[0];

		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
		}

		public bool GetData(float[] data, int offsetSamples)
		{
			int start = offsetSamples * channels;
			int n = Math.Max(0, Math.Min(data.Length, this.data.Length - start));
			Array.Copy(this.data, start, data, 0, n);
			return true;
		}

		public bool SetData(float[] data, int offsetSamples)
		{
			int start = offsetSamples * channels;
			int n = Math.Max(0, Math.Min(data.Length, this.data.Length - start));
			Array.Copy(data, 0, this.data, start, n);
			return true;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		float playingUntil = -1f;
		bool looping;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public float volume { get; set; } = 1f;

		public bool isPlaying { get { return looping || Time.unscaledTime < playingUntil; } }

		public void Play()
		{
			if (clip == null) return;
			// Loop is read only when Play is called, so setting loop later does not change
			// isPlaying, whereas Unity applies a change to a source that is already playing.
			looping = loop;
			playingUntil = Time.unscaledTime + clip.length;
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (clip == null) return;
			playingUntil = Math.Max(playingUntil, Time.unscaledTime + clip.length);
		}

		public void Stop()
		{
			looping = false;
			playingUntil = -1f;
		}
	}
}
