/*
 * Keeps one persistent audio controller that plays hotspot recordings, interface sound effects,
 * page-turn sounds and a looping drawing sound, and records new hotspot audio. Recordings go
 * through NativeMediaPlayer: PlaySound resolves a file under the current book's content folder,
 * starts native playback, and a coroutine polls until it ends and then calls StopSound.
 * currentlyPlayingHotspot links playback to a SoundHotspot, and StopSound deselects that hotspot
 * so its colour drops back from the playing state. Recording starts in StartRecording, which waits
 * briefly before muting both sources and starting the native recorder on a temporary file, and
 * ends in FinishRecording, which copies that file to a new name stored on the selected hotspot.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using com.dradanor.nativeMedia;


public class SoundManager : MonoBehaviour
{
	//Sequences to play
	private int currentPageTurnSoundIndex = 0;
	public AudioSource hotspotAudioSource;
	public AudioSource sfxAudioSource;
	public AudioClip[] pageTurnSounds;
	/// <summary>
	/// Set by the first Awake; any later instance destroys its own GameObject.
	/// </summary>
	public static SoundManager instance { get; private set;}
	public const string UNKNOWN_TYPE = ".unknown";
	public const string CAF_TYPE = ".caf";
	public const string MP3_TYPE = ".mp3";
	public const string WAV_TYPE = ".wav";
	public const string ThreeGP_TYPE = ".3gp";
	private bool _isRecording;
	private string audioPath;
	private byte[] fileData;
	private MemoryStream stream;
	/// <summary>
	/// Hotspot whose recording was last started; SoundHotspot uses it through IsCurrentlyPlaying to
	/// choose its colour.
	/// </summary>
	private SoundHotspot currentlyPlayingHotspot;

	public enum SoundEffect {
		BookLoaded,
		MenuOpen,
		PanelOpen,
		Tap,
		Engage,
		Disengage,
		Record,
		Delete,
		Drawing
	}

	[Serializable]
	public class EnumSound
	{
		public SoundEffect sfx;
		public AudioClip clip;
	}

	public List<EnumSound> soundEffectsList = new List<EnumSound> ();

	#region Delegated functions
	private void OnApplicationFocus(bool hasFocus) {
	}

	private void OnApplicationPause(bool appPaused) {
	}

	private void OnApplicationQuit() {
	}
		
	/// <summary>
	/// The field is cleared before the hotspot's animated Select(false), because that Select calls
	/// StopSound again; with the field already null the nested call only stops audio, and the
	/// hotspot's state resolves to Normal.
	/// </summary>
	public void StopSound() {
		if (currentlyPlayingHotspot != null) {
			SoundHotspot hotspot = currentlyPlayingHotspot;
			this.currentlyPlayingHotspot = null;
			hotspot.Select(false, true, false);
		}
		StopIfPlaying ();
	}

	#endregion

	#region MonoBehaviour
	private void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad (this.gameObject);
			// When present, the first AudioSource on this object replaces hotspotAudioSource and
			// the second replaces sfxAudioSource.
			AudioSource[] sources = this.gameObject.GetComponents<AudioSource> ();
			if (sources.Length > 0) {
				hotspotAudioSource = sources [0];
			}
			if (sources.Length > 1) {
				sfxAudioSource = sources [1];
			}
		} else {
			Destroy (this.gameObject);
		}
	}

	#endregion

	private float _sfxVol = 1f;
	#region Internals

	/// <summary>
	/// Hotspots are matched by SoundHotspotIndex rather than by reference, and only while the Unity
	/// source or the native player is still playing.
	/// </summary>
	public bool IsCurrentlyPlaying(SoundHotspot hotspot) {
		bool isSame = false;
		if (currentlyPlayingHotspot != null) {
			isSame = hotspot.SoundHotspotIndex == currentlyPlayingHotspot.SoundHotspotIndex && IsPlaying ();
		}
		return isSame;
	}
	public bool IsPlaying()
	{
		return (hotspotAudioSource.isPlaying || NativeMediaPlayer.IsPlayAudio ());
	}

	private void StopIfPlaying()
	{
		if (hotspotAudioSource.isPlaying) {
			hotspotAudioSource.Stop ();
		}
		if (NativeMediaPlayer.IsPlayAudio ()) {
			NativeMediaPlayer.StopPlayAudio();
		}
	}

	public void PlaySound(string path, SoundHotspot hotspot)
	{

		if (Debug.isDebugBuild) Debug.Log ("SoundManager: PlaySound: path: " + path);
        // Only the part after the last '/' is kept, and it is later resolved against the book
        // content folder.
        var soundPaths = path.Split("/".ToCharArray());
        var filenameOnly = soundPaths != null && soundPaths.Length > 0 ? soundPaths[soundPaths.Length - 1] : path;

        if (Debug.isDebugBuild) Debug.Log("SoundManager: PlaySound: filenameOnly: " + filenameOnly); 

        if (currentlyPlayingHotspot != null) {
			// Tapping the hotspot that is already audible only stops it, so a second tap toggles
			// playback off.
			if (currentlyPlayingHotspot.SoundHotspotIndex == hotspot.SoundHotspotIndex && IsPlaying()) {
				StopSound ();
                if (Debug.isDebugBuild) Debug.Log("SoundManager: PlaySound: Stopping sound and returning...");
                return;
            } else {
                if (Debug.isDebugBuild) Debug.Log("SoundManager: PlaySound: Stopping sound and continuing...");
                StopSound();
            }
		}

		currentlyPlayingHotspot = hotspot;
		audioPath = filenameOnly;

		// Check if file is .unknown type. do it before invoke cancel as its possible
		// this hotspot was already playing and doing this will stop it if it should be playing
		// even whilst it actually needs to change the hotspot to waiting...
		bool actuallyKnown = !audioPath.EndsWith (SoundManager.UNKNOWN_TYPE);
		bool fileExists = false;
		string fullSoundPath = FullSoundPath (filenameOnly);

		// A name ending in .unknown is tried with that suffix replaced first by .mp3, then by
		// .wav; whichever exists is used, and if neither does playback is skipped.
		if (!actuallyKnown) {
			fileExists = false; 
				if (!fileExists) {
					audioPath = filenameOnly.ReplaceLastOccurrence (SoundManager.UNKNOWN_TYPE, SoundManager.MP3_TYPE);
					fullSoundPath = FullSoundPath (audioPath);
					fileExists = File.Exists (fullSoundPath);
				}
				if (!fileExists) {
					audioPath = filenameOnly.ReplaceLastOccurrence (SoundManager.UNKNOWN_TYPE, SoundManager.WAV_TYPE);
					fullSoundPath = FullSoundPath (audioPath);
					fileExists = File.Exists (fullSoundPath);
				}
		} else {
			fileExists = File.Exists (fullSoundPath);
		}

		if (Debug.isDebugBuild) Debug.Log ("SoundManager: PlaySound: fullpath: " + fullSoundPath);
		if (!fileExists) {
			if (Debug.isDebugBuild) Debug.Log ("SoundManager: PlaySound: " + fullSoundPath + " doesnt exist");
			return;
		}

		PlayNativeAudio(fullSoundPath);
	}

	private void PlayNativeAudio(string fullPathAndFilename) {
		if (Debug.isDebugBuild) Debug.Log ("SoundManager: PlayNativeAudio: " + fullPathAndFilename);
		// String-based CancelInvoke and StopCoroutine clear the timers of any earlier playback, so
		// a stale StopSound can't cut off this one.
		CancelInvoke ("StopSound");
		StopCoroutine ("WaitForNativeAudioPlayerToEnd");

		NativeMediaPlayer.PlayAudio (fullPathAndFilename);
		// Select(false) runs after native playback has begun, so IsCurrentlyPlaying is true and
		// the hotspot takes the PlayingSound colour.
		currentlyPlayingHotspot.Select (false);
		StartCoroutine("WaitForNativeAudioPlayerToEnd");
	}

	private void PlayAudio(AudioClip clip)
	{
			if (Debug.isDebugBuild) Debug.Log ("SoundManager: PlayAudio: ");
		if (Debug.isDebugBuild && clip!=null) {
			if (Debug.isDebugBuild) Debug.Log ("SoundManager: PlayAudio: " + clip.name);
		}

		CancelInvoke ("StopSound");
		float clipLength = clip.length;
		hotspotAudioSource.clip = clip;
		hotspotAudioSource.Play ();

		currentlyPlayingHotspot.Select (false);
		// Schedules StopSound for when the clip ends, which deselects the hotspot again.
		Invoke ("StopSound", clipLength);
	}

	public void PlayPageTurnSound() {
		instance.StopSound();
		// Cycles through the page-turn clips; with three clips the indices go 0, 1, 2, 0 and so
		// on.
		if (currentPageTurnSoundIndex > pageTurnSounds.Length-1) {
			currentPageTurnSoundIndex = 0;
		}
		sfxAudioSource.PlayOneShot (pageTurnSounds [currentPageTurnSoundIndex]);
		currentPageTurnSoundIndex++;		
	}
	#endregion

	public void PlaySfx(SoundEffect sfx)
	{
		if (ReaderInteractionController.instance != null && ReaderInteractionController.instance.IsDrawing) {
			StopDrawingSound ();
		}
		// Volume is reset to full, and only the first list entry matching sfx plays, as a
		// one-shot; an effect with no entry stays silent.
		SoundEffectVolume = 1f;
		for(int i=0;i<soundEffectsList.Count;i++) {
			if (soundEffectsList [i].sfx==sfx) {
				sfxAudioSource.loop = false;
				sfxAudioSource.PlayOneShot(soundEffectsList[i].clip);
				return;
			}
		}
	}

	/// <summary>
	/// Loops the Drawing clip on the effects source, replacing whatever clip it held.
	/// </summary>
	public void StartDrawingSound() {
		for(int i=0;i<soundEffectsList.Count;i++) {
			if (soundEffectsList [i].sfx==SoundEffect.Drawing) {
				sfxAudioSource.loop = true;
				sfxAudioSource.clip = soundEffectsList[i].clip;
				sfxAudioSource.Play();
				return;
			}
		}
	}

	public void StopDrawingSound() {
		if (ReaderInteractionController.instance.IsDrawing) {
			return;
		}
		SoundEffectVolume = 1f;
		sfxAudioSource.Stop ();
		sfxAudioSource.loop = false;
		sfxAudioSource.clip = null;
	}

	private bool isDrawingPaused=false;
	public void PauseDrawingSound(bool pause) 
	{
		// Repeated calls with the same value are ignored; unpausing calls Play again on the
		// looping clip.
		if (pause == isDrawingPaused)
			return;
		if (pause) {
			sfxAudioSource.Stop ();
		} else {
			sfxAudioSource.Play ();
		}
		isDrawingPaused = pause;
	}

	private AbstractGoTween soundVolumeTween;
	public float SoundEffectVolume {
		get { return _sfxVol; }
		set {
			_sfxVol = value;
			sfxAudioSource.volume = _sfxVol;
		}
	}

	#region Recording

	public void StartRecording(SoundHotspot hotspot)
	{
		// Nothing happens unless MicrophoneController reports microphone use as allowed.
		if (MicrophoneController.instance.HasMicrophoneUsage ()) {

			StopCoroutine ("_startMicrophone");
			if (HotspotsManager.instance.SelectedHotspot != null) {
				HotspotsManager.instance.SelectedHotspot.Select (false);
			}
			StopSound ();
			_isRecording = true;
			this.lastRecordTime = Time.time;
			HotspotsManager.instance.SelectedHotspot = hotspot;
			// Animated selection in recording mode plays the Record effect; the coroutine below
			// stops the effects source and mutes both sources only after 0.31 s, so sounds started
			// just before can play for that long.
			HotspotsManager.instance.SelectedHotspot.Select (true, true, true);
			StartCoroutine ("_startMicrophone");
		}
	}
	private IEnumerator _startMicrophone() {
		yield return new WaitForSeconds (0.31f);
		sfxAudioSource.Stop ();
		hotspotAudioSource.mute = true;
		sfxAudioSource.mute = true;

		this._micClip = null;
		yield return null;
		tempRecordingSoundPathAndFilename = this.FullSoundPath ("Temp_RecordingSoundFile.3gp");
		// Reset at the real start of native recording, so FinishRecording measures recorder time
		// and not the delay before it.
		this.lastRecordTime = Time.time;
		NativeMediaPlayer.StartRecordingAudio (tempRecordingSoundPathAndFilename);
	}

	private AudioClip _micClip;
	public void FinishRecording() 
	{
		StopCoroutine ("_startMicrophone");
		sfxAudioSource.mute = false;
		hotspotAudioSource.mute = false;
		if (Debug.isDebugBuild) Debug.Log ("FinishRecording ");

		NativeMediaPlayer.StopRecordingAudio ();

		float ellapsed = Time.time-this.lastRecordTime;

		if (Debug.isDebugBuild) Debug.Log ("FinishRecording: " + tempRecordingSoundPathAndFilename);

		// Recordings of one second or less are discarded and the hotspot keeps its previous file
		// name; either way the hotspot is deselected at the end.
		if (ellapsed > 1f) {
			string oldSoundPathAndName = HotspotsManager.instance.SelectedHotspot.GetAudioFilename ();

			// Only a previous file whose name contains RecordedSound_ is deleted when it is
			// replaced.
			if (oldSoundPathAndName.Contains ("RecordedSound_") && File.Exists(this.FullSoundPath (oldSoundPathAndName))) {
				File.Delete (this.FullSoundPath (oldSoundPathAndName));
			}

			// Name is built from the page index and Time.time; page 3 at 12.5 s gives
			// RecordedSound_3_12.5.3gp.
			string newSoundPathAndName = "RecordedSound_"+ReaderController.Instance.CurrentPageIndex+"_"+Time.time + ThreeGP_TYPE;
			HotspotsManager.instance.SelectedHotspot.SetAudioFilename (newSoundPathAndName);
			string newSoundFullpath = this.FullSoundPath (newSoundPathAndName);

			if (File.Exists(newSoundFullpath)) {
				File.Delete(newSoundFullpath);
			}

			// The temporary recording is deleted only when the copy succeeds.
			if (com.dradanor.utils.FileUtils.CopyFile(tempRecordingSoundPathAndFilename, newSoundFullpath, false)) {
				com.dradanor.utils.FileUtils.DeleteFile(tempRecordingSoundPathAndFilename);
			}
			DataManager.Instance.SetDirty();
		}

		_isRecording = false;
		HotspotsManager.instance.SelectedHotspot.Select (false);
		HotspotsManager.instance.SelectedHotspot = null;
	}

	public bool IsRecording
	{
		get {
			return _isRecording;
		}
	}

	private void TrimSilence(string audioClipName, int lastSampleWithSound) {
		float[] samples = new float[_micClip.samples];
		_micClip.GetData (samples, 0);
	
		float[] newSamples = new float[lastSampleWithSound];
		Array.Copy (samples, newSamples, newSamples.Length - 1);

		_micClip = AudioClip.Create (audioClipName, newSamples.Length, 1, 44100, false);
		_micClip.SetData(newSamples, 0);
	}

	private string FullSoundPath(string path)
	{		
		// Resolves a name to BooksDirectory/<book folder>/content/<name> for the book currently
		// loaded in DataManager.
		return AppManager.instance.BooksDirectory + "/" + DataManager.Instance.GetBookData().BookFolder + "/content/" + path;
	}

	#endregion

	private string tempRecordingSoundPathAndFilename = string.Empty;
	private float lastRecordTime;


	/// <summary>
	/// Yields a frame before the first check, then polls the native player every frame and calls
	/// StopSound once it reports no audio.
	/// </summary>
	private IEnumerator WaitForNativeAudioPlayerToEnd()
	{
		do{
			yield return null;
		}
		while (NativeMediaPlayer.IsPlayAudio ());
		StopSound ();
	}
}
