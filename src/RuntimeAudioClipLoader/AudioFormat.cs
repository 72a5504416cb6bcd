using UnityEngine;
using UnityEngine.Networking;

namespace RuntimeAudioClipLoader
{
    /// <summary>
    /// List of audio formats for being used by the AudioClipLoader class.
    /// </summary>
	public enum AudioFormat
	{
		wav, 
		mp3, 
		aiff,
        ogg,
        unknown = -1
	}
}
