using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// All static. Only PlaySound and PlayMusic call Init lazily. IsPlayingMusic, StopMusic,
/// StopSounds, the no-argument PlayMusic and the mute setters use the sources directly, so Init
/// must have run first.
/// </summary>
public class NBSoundManager
{
   private static string _resourcePrefix = "Audio/";
   private static Dictionary<string, AudioClip> _soundClips = new Dictionary<string, AudioClip>();
   private static AudioClip _currentMusicClip = null;
	private static string _currentMusicName = string.Empty;

	private static GameObject _gameObject;
	private static AudioSource _soundSource;
	private static AudioSource _musicSource;

   // requested volume, applied to the AudioListener unless audio is paused
   private static float _volume = 1f;

   // flags to track if all audio is shut off
   private static bool _sfxMuted = false, _musicMuted = false;

	static AudioListener _listener;

   // setup a GameObject to hold the AudioSources
	public static void Init()
	{
		_gameObject = new GameObject( "NBSoundManager" );

		// add two AudioSources, one for sfx and one for music
		_musicSource = _gameObject.AddComponent<AudioSource>();
		_soundSource = _gameObject.AddComponent<AudioSource>();

		_listener = _gameObject.AddComponent<AudioListener>();
      
      // check PlayerPrefs for muting before we kick in
		if( PlayerPrefs.HasKey( "NBSoundManager_IsSFXMuted" ) ){
			// A stored 1 means muted. A missing key keeps the default of unmuted.
			_sfxMuted = PlayerPrefs.GetInt( "NBSoundManager_IsSFXMuted" ) == 1;
      }
		if( PlayerPrefs.HasKey( "NBSoundManager_IsMusicMuted" ) ){
			_musicMuted = PlayerPrefs.GetInt( "NBSoundManager_IsMusicMuted" ) == 1;
      }
	}

	public static void SetResourcePrefix( string prefix ) {
		_resourcePrefix = prefix;
	}
	
	// sfx
	public static void PlaySound( string resourceName, float volume ) {
		// lazy init
		if( _soundSource == null )
			Init();
			
		// bail out early if muted
		if( _sfxMuted )
			return;
		
		// The cache key includes the prefix. For example, "Audio/" + "click" gives "Audio/click",
		// so changing the prefix creates separate cache entries.
		string soundResource = _resourcePrefix + resourceName;
		
		AudioClip clip;
		
		// check the cache and load from disk if needed
		if( _soundClips.ContainsKey( soundResource ) )
			clip = _soundClips[soundResource];
		else
		{
			clip = Resources.Load( soundResource ) as AudioClip;
			// A failed load gives null, and that null is cached too, so the resource is not looked
			// up again.
			_soundClips[soundResource] = clip;
		}
		
		_soundSource.PlayOneShot( clip, volume );
	}
	
	public static void PlaySound( string resourceName ) {
		PlaySound( resourceName, 1 );
	}
	
	public static bool IsPlayingMusic() {
		return _musicSource.isPlaying;
	}
	
	public static void PauseMusic() {
		if( _musicSource != null && _musicSource.isPlaying ) {
			_musicSource.Pause();
		}
	}
	
	public static void PlayMusic( string resourceName, float volume ) {
		// lazy init
		if( _musicSource == null )
			Init();
			
		// bail out early if muted
		if( _musicMuted )
			return;
			
		string musicResource = _resourcePrefix + resourceName;
		
		// destroy the last clip if it exists
		if( _currentMusicClip != null ) {
         // Stopped before unloading, so the source is never playing an unloaded clip. The same
         // name is still reloaded from scratch.
         _musicSource.Stop();
			Resources.UnloadAsset( _currentMusicClip );
			_currentMusicClip = null;
		}
		
		_currentMusicClip = Resources.Load( musicResource ) as AudioClip;
		_currentMusicName = resourceName;
		TDGame.Log( "Playing music: " + _currentMusicName );
		
		_musicSource.clip = _currentMusicClip;
		_musicSource.volume = volume;
		_musicSource.loop = true;
		_musicSource.Play();
	}
	
	public static void PlayMusic( string resourceName ) {
		PlayMusic( resourceName, 1 );
	}
	
	public static void StopMusic() {
		_musicSource.Stop();
	}
	
	public static void PlayMusic() {
		_musicSource.Play();
	}
	
	
	public static void StopSounds() {
		_soundSource.Stop();
	}
	
	
	/// use with caution since this kills AI talk, etc if you are currently playing a cutscene
	public static void UnloadAllSounds() {
		foreach( AudioClip clip in _soundClips.Values )
			Resources.UnloadAsset( clip );
			
		// Cleared after unloading, so the next PlaySound loads the clip again.
		_soundClips.Clear();
	}
	
	
	/// use with caution since this kills AI talk, etc if you are currently playing a cutscene
	public static void UnloadAllSoundsAndMusic() {
		UnloadAllSounds();
		
		if( _currentMusicClip != null )
			Resources.UnloadAsset( _currentMusicClip );
		
		_currentMusicClip = null;
	}
	
	
	public static float volume {
		get {
			// Returns the listener's value, not _volume. Setting 0.5 while paused reads back as 0.
			return AudioListener.volume;
		}
		set {
			_volume = value;
	      
	      // check for paused state
			if( AudioListener.pause ) {
				// The requested value is kept in _volume but not applied while paused.
				AudioListener.volume = 0;
			} else {
				AudioListener.volume = _volume;
         }
		}
	}
	
	// sfx
	public static bool isSFXMuted {
		get {
			return _sfxMuted;
		}
		set {
			_sfxMuted = value;
			
			// stop the sounds since we are muting them all
         if( _sfxMuted )
            _soundSource.Stop();
			
			// Stored as 1 or 0, which matches what Init reads back.
			PlayerPrefs.SetInt( "NBSoundManager_IsSFXMuted", value ? 1 : 0 );
		}
	}
	
	// music
	public static bool isMusicMuted {
		get {
			return _musicMuted;
		}
		set {
			// Unmuting does not restart the music; PlayMusic has to be called again.
			_musicMuted = value;
			
			// stop the music since we are muting it all
         if( _musicMuted )
            _musicSource.Stop();
			
			PlayerPrefs.SetInt( "NBSoundManager_IsMusicMuted", value ? 1 : 0 );
		}
	}
}
