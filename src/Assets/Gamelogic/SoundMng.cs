/*
 * Plays game audio on four AudioSources: one-shot effects, ambience, weather and music, each
 * picking clips by name from a SoundDB. A name containing "*" becomes a random pick among clips
 * whose names contain the rest of the string. Ambience, weather and music each keep their current
 * name, the direction of their last fade and a LeanTween id, where -1 means no fade is running. A
 * successful Play cancels any running fade before starting its own, and a fade-out stops the
 * source only when it finishes. Music named "music_home" schedules a switch to "music_home_loop"
 * one second after its clip length elapses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundMng : MonoBehaviour 
{
	/// <summary>
	/// Set by the constructor, so it refers to the most recently constructed SoundMng;
	/// TeamBattleMng plays its sounds through it.
	/// </summary>
	public static SoundMng Instance = null;
	
	// ========================================================================================

	[SerializeField]
	private AudioSource sfxSource = null;
	[SerializeField]
	private AudioSource ambiencesSource = null;
	[SerializeField]
	private AudioSource weathersSource = null;
	[SerializeField]
	private AudioSource musicsSource = null;

	[SerializeField]
	private SoundDB soundDB = null;

	private bool hasPlayedWelcomeMusic = false;
	public bool HasPlayedWelcomeMusic
	{
		get { return hasPlayedWelcomeMusic; }
		set { hasPlayedWelcomeMusic = value; }
	}

	// ========================================================================================

	string currentAmbienceName = "";
	/// <summary>
	/// Current names hold the requested string as passed, pattern included, and "" means nothing is
	/// playing; Play methods compare against them to skip replays.
	/// </summary>
	string currentWeatherName = "";
	string currentMusicName = "";

	/// <summary>
	/// Direction of the last fade started on each channel; read together with the tween id to tell
	/// a running fade-in from a fade-out.
	/// </summary>
	bool isAmbienceFadeIn = false;
	bool isWeatherFadeIn = false;
	bool isMusicFadeIn = false;

	/// <summary>
	/// LeanTween ids of running fades, or -1 when none; each fade method refuses to start while its
	/// id is not -1. homeMusicTweenID is the pending switch from music_home to its loop.
	/// </summary>
	int ambienceFadeTweenID = -1;
	int weatherFadeTweenID = -1;
	int homeMusicTweenID = -1;
	int musicFadeTweenID = -1;

	// ========================================================================================

	public SoundMng()
	{
		Instance = this;
	}

	// ========================================================================================

	public void PlaySFX(string name, float speed = 1)
	{
		// For "step_*" the search text is "step_", so "step_grass" and "big_step_1" both qualify;
		// a lone "*" becomes the empty string, which every name contains.
		if(name.Contains("*"))
		{
			var sounds = new List<AudioClip>();
			foreach(var sound in soundDB.GetSFXs())
			{
				if(sound.Name.Contains(name.Replace("*", string.Empty)))
				{
					sounds.Add(sound.SoundFile);
				}
			}

			// No match plays nothing and raises no error.
			if(sounds.Count < 1)
				return;

			// Random.Range with int bounds excludes the upper bound, so the index stays within
			// 0..Count-1.
			sfxSource.PlayOneShot(sounds[Random.Range(0, sounds.Count)]);
		}
		else
		{
			// An exact name plays only the first matching entry; an unknown name is ignored.
			foreach(var sound in soundDB.GetSFXs())
			{
				if(sound.Name.Equals(name))
				{
					sfxSource.PlayOneShot(sound.SoundFile);
					break;
				}
			}
		}
	}

	public void SetSFXVolume(float volume)
	{
		sfxSource.volume = volume;
	}

	// ========================================================================================

	public void PlayAmbience(string name, bool shouldFade = true, float speed = 1)
	{
		// Compares with the string stored at the last successful play, so repeating the same
		// pattern neither restarts the ambience nor picks a new random clip.
		if(currentAmbienceName.Equals(name))
			return;

		if(name.Contains("*"))
		{
			var sounds = new List<AudioClip>();
			foreach(var sound in soundDB.GetAmbiences())
			{
				if(sound.Name.Contains(name.Replace("*", string.Empty)))
				{
					sounds.Add(sound.SoundFile);
				}
			}

			if(sounds.Count < 1)
				return;

			ambiencesSource.clip = sounds[Random.Range(0, sounds.Count)];
			ambiencesSource.Play();

			currentAmbienceName = name;

			// Must follow the swap: it cancels a running fade-out, whose completion would
			// otherwise stop this new clip and clear the name, and resets the id so the fade-in
			// below may start.
			StopAmbienceFade();

			if(shouldFade) FadeInOutAmbience(true);
		}
		else
		{
			// An unknown name leaves the current ambience untouched.
			foreach(var sound in soundDB.GetAmbiences())
			{
				if(sound.Name.Equals(name))
				{
					ambiencesSource.clip = sound.SoundFile;
					ambiencesSource.Play();

					currentAmbienceName = name;

					StopAmbienceFade();

					if(shouldFade) FadeInOutAmbience(true);
					break;
				}
			}
		}
	}

	public void SetAmbienceVolume(float volume)
	{
		// During a fade the given volume is not applied; the fade restarts in the same direction
		// from its start value and takes its level from SettingsMng instead.
		if(ambienceFadeTweenID != -1)
		{
			LeanTween.cancel(ambienceFadeTweenID);
			ambienceFadeTweenID = -1;
			FadeInOutAmbience(isAmbienceFadeIn);
		}
		else ambiencesSource.volume = volume;
	}

	public void StopAmbience(bool shouldFade = true)
	{
		if(currentAmbienceName.Equals(""))
			return;

		if(shouldFade)
		{
			// A fade-out already running is left to finish; restarting it would jump the volume
			// back up to the settings level.
			if(ambienceFadeTweenID != -1 && isAmbienceFadeIn == false)
				return;

			// Cancels a running fade-in so the guard in FadeInOutAmbience lets the fade-out start;
			// the name stays set until the fade-out completes.
			LeanTween.cancel(ambienceFadeTweenID);
			ambienceFadeTweenID = -1;

			FadeInOutAmbience(false);
		}
		else
		{
			ambiencesSource.Stop();
			currentAmbienceName = "";
		}
	}

	/// <summary>
	/// Cancels any ambience fade and sets the volume to the settings level, for example 0.8 when
	/// CurrentAmbienceVolumePercent is 80.
	/// </summary>
	private void StopAmbienceFade()
	{
		LeanTween.cancel(ambienceFadeTweenID);
		ambienceFadeTweenID = -1;
		ambiencesSource.volume = SettingsMng.Instance.CurrentAmbienceVolumePercent / 100.0f;
	}

	/// <summary>
	/// Starts a one-second fade unless one is running, in which case the call does nothing. A
	/// fade-in goes from 0 to the settings level; a fade-out starts at the settings level, not the
	/// current volume, and on completion stops the source and clears the name so later Play calls
	/// are not skipped.
	/// </summary>
	private void FadeInOutAmbience(bool isFadeIn)
	{
		if(ambienceFadeTweenID != -1)
			return;

		if(isFadeIn)
		{
			isAmbienceFadeIn = true;

			ambienceFadeTweenID = LeanTween.value(gameObject, delegate(float value)
			{
				ambiencesSource.volume = value;

			}, 0.0f, SettingsMng.Instance.CurrentAmbienceVolumePercent / 100.0f, 1.0f)
			.setOnComplete(()=>
			{
				ambienceFadeTweenID = -1;

			}).uniqueId;
		}
		else
		{
			isAmbienceFadeIn = false;

			ambienceFadeTweenID = LeanTween.value(gameObject, delegate(float value)
			{
				ambiencesSource.volume = value;

			}, SettingsMng.Instance.CurrentAmbienceVolumePercent / 100.0f, 0, 1.0f)
			.setOnComplete(()=>
			{
				ambienceFadeTweenID = -1;
				ambiencesSource.Stop();
				currentAmbienceName = "";

			}).uniqueId;
		}
	}

	// ========================================================================================

	public void PlayWeather(string name, bool shouldFade = true, float speed = 1)
	{
		// Weather follows the same steps as ambience, on its own source, name and tween id.
		if(currentWeatherName.Equals(name))
			return;

		if(name.Contains("*"))
		{
			var sounds = new List<AudioClip>();
			foreach(var sound in soundDB.GetWeathers())
			{
				if(sound.Name.Contains(name.Replace("*", string.Empty)))
				{
					sounds.Add(sound.SoundFile);
				}
			}

			if(sounds.Count < 1)
				return;

			weathersSource.clip = sounds[Random.Range(0, sounds.Count)];
			weathersSource.Play();

			currentWeatherName = name;

			// Cancels a pending fade-out before its completion can stop the new clip, as for
			// ambience.
			StopWeatherFade();

			if(shouldFade) FadeInOutWeather(true);
		}
		else
		{
			foreach(var sound in soundDB.GetWeathers())
			{
				if(sound.Name.Equals(name))
				{
					weathersSource.clip = sound.SoundFile;
					weathersSource.Play();

					currentWeatherName = name;

					StopWeatherFade();

					if(shouldFade) FadeInOutWeather(true);
					break;
				}
			}
		}
	}

	/// <summary>
	/// As with ambience, a running fade is restarted instead of applying the given volume.
	/// </summary>
	public void SetWeatherVolume(float volume)
	{
		if(weatherFadeTweenID != -1)
		{
			LeanTween.cancel(weatherFadeTweenID);
			weatherFadeTweenID = -1;
			FadeInOutWeather(isWeatherFadeIn);
		}
		else weathersSource.volume = volume;
	}

	public void StopWeather(bool shouldFade = true)
	{
		if(currentWeatherName.Equals(""))
			return;

		if(shouldFade)
		{
			// A weather fade-out already running is left to finish.
			if(weatherFadeTweenID != -1 && isWeatherFadeIn == false)
				return;

			LeanTween.cancel(weatherFadeTweenID);
			weatherFadeTweenID = -1;

			FadeInOutWeather(false);
		}
		else
		{
			weathersSource.Stop();
			currentWeatherName = "";
		}
	}

	/// <summary>
	/// Weather volume is reset to the ambience percentage from SettingsMng, and the weather fades
	/// below use the same level.
	/// </summary>
	private void StopWeatherFade()
	{
		LeanTween.cancel(weatherFadeTweenID);
		weatherFadeTweenID = -1;
		weathersSource.volume = SettingsMng.Instance.CurrentAmbienceVolumePercent / 100.0f;
	}

	/// <summary>
	/// One-second weather fade; the fade-out stops the source and clears the weather name when it
	/// completes.
	/// </summary>
	private void FadeInOutWeather(bool isFadeIn)
	{
		if(weatherFadeTweenID != -1)
			return;

		if(isFadeIn)
		{
			isWeatherFadeIn = true;

			weatherFadeTweenID = LeanTween.value(gameObject, delegate(float value)
			{
				weathersSource.volume = value;

			}, 0.0f, SettingsMng.Instance.CurrentAmbienceVolumePercent / 100.0f, 1.0f)
			.setOnComplete(()=>
			{
				weatherFadeTweenID = -1;

			}).uniqueId;
		}
		else
		{
			isWeatherFadeIn = false;

			weatherFadeTweenID = LeanTween.value(gameObject, delegate(float value)
			{
				weathersSource.volume = value;

			}, SettingsMng.Instance.CurrentAmbienceVolumePercent / 100.0f, 0, 1.0f)
			.setOnComplete(()=>
			{
				weatherFadeTweenID = -1;
				weathersSource.Stop();
				currentWeatherName = "";

			}).uniqueId;
		}
	}

	// ========================================================================================

	public void PlayMusic(string name, bool shouldFade = true, bool shouldLoop = true, bool shouldResumeTime = false, float speed = 1)
	{
		// While music_home plays, a request for music_home_loop is ignored; the delayed call below
		// clears the current name before asking for the loop, so its own request gets through.
		if(currentMusicName.Equals("music_home") && name.Equals("music_home_loop"))
			return;
		else if(currentMusicName.Equals(name))
			return;

		if(name.Contains("*"))
		{
			var sounds = new List<AudioClip>();
			foreach(var sound in soundDB.GetMusics())
			{
				if(sound.Name.Contains(name.Replace("*", string.Empty)))
				{
					sounds.Add(sound.SoundFile);
				}
			}

			if(sounds.Count < 1)
				return;

			// The position of the clip being replaced is read before the swap, for
			// shouldResumeTime.
			float time = musicsSource.time;

			musicsSource.clip = sounds[Random.Range(0, sounds.Count)];
			musicsSource.loop = shouldLoop;

			// Example: the old clip was at 42.5 s; a 120 s new clip starts at 42.5 s, a 30 s one
			// at 0.
			if(shouldResumeTime)
			{
				if(time < musicsSource.clip.length)
					musicsSource.time = time;
				else
					musicsSource.time = 0;
			}

			musicsSource.Play();

			currentMusicName = name;

			// Cancels a pending fade-out, whose completion would otherwise stop the new clip.
			StopMusicFade();

			if(shouldFade) FadeInOutMusic(true);
		}
		else
		{
			foreach(var sound in soundDB.GetMusics())
			{
				if(sound.Name.Equals(name))
				{
					float time = musicsSource.time;

					musicsSource.clip = sound.SoundFile;
					musicsSource.loop = shouldLoop;

					if(shouldResumeTime)
					{
						if(time < musicsSource.clip.length)
							musicsSource.time = time;
						else
							musicsSource.time = 0;
					}

					musicsSource.Play();

					currentMusicName = name;

					StopMusicFade();

					if(shouldFade) FadeInOutMusic(true);
					break;
				}
			}
		}

		// Runs even when no clip was found, using whatever name is current. At most one
		// home-to-loop switch is pending, and any other current track cancels it.
		if(currentMusicName.Equals("music_home"))
		{
			if(homeMusicTweenID == -1)
			{
				// Example: a 95 s home clip switches to the loop 96 s after this call, with the
				// default fade and looping. The callback clears the name first so the guards at
				// the top of PlayMusic let the loop through.
				homeMusicTweenID = LeanTween.delayedCall(Instance.GetMusicLength() + 1.0f, ()=>
				{
					homeMusicTweenID = -1;
					currentMusicName = "";
					PlayMusic("music_home_loop");
				}).uniqueId;
			}
		}
		else if(homeMusicTweenID != -1)
		{
			LeanTween.cancel(homeMusicTweenID);
			homeMusicTweenID = -1;
		}
	}

	/// <summary>
	/// Clip length in seconds while a music name is current, else 0; StopMusic clears the name as
	/// soon as a stop begins.
	/// </summary>
	public float GetMusicLength()
	{
		if(!currentMusicName.Equals(""))
			return musicsSource.clip.length;
		return 0;
	}

	/// <summary>
	/// A running music fade is restarted in its direction instead of applying the given volume.
	/// </summary>
	public void SetMusicVolume(float volume)
	{
		if(musicFadeTweenID != -1)
		{
			LeanTween.cancel(musicFadeTweenID);
			musicFadeTweenID = -1;
			FadeInOutMusic(isMusicFadeIn);
		}
		else musicsSource.volume = volume;
	}

	public void StopMusic(bool shouldFade = true)
	{
		// The pending home-to-loop switch is cancelled even when no music is current.
		if(homeMusicTweenID != -1)
		{
			LeanTween.cancel(homeMusicTweenID);
			homeMusicTweenID = -1;
		}

		if(currentMusicName.Equals(""))
			return;

		// Unlike ambience and weather, the name is cleared before fading, so GetMusicLength
		// returns 0 and the same track can be requested again while it fades out.
		currentMusicName = "";

		if(shouldFade)
		{
			// A music fade-out already running is left to finish.
			if(musicFadeTweenID != -1 && isMusicFadeIn == false)
				return;

			LeanTween.cancel(musicFadeTweenID);
			musicFadeTweenID = -1;

			FadeInOutMusic(false);
		}
		else
		{
			musicsSource.Stop();
		}
	}

	private void StopMusicFade()
	{
		LeanTween.cancel(musicFadeTweenID);
		musicFadeTweenID = -1;
		musicsSource.volume = SettingsMng.Instance.CurrentMusicVolumePercent / 100.0f;
	}

	private void FadeInOutMusic(bool isFadeIn)
	{
		if(musicFadeTweenID != -1)
			return;
		
		// Unity's overloaded == treats destroyed objects as null, so a call that reaches a
		// destroyed manager does nothing.
		if(this == null || gameObject == null)
			return;

		// Music fades take three seconds; the fade-out only stops the source, because StopMusic
		// has already cleared the name.
		if(isFadeIn)
		{
			isMusicFadeIn = true;

			musicFadeTweenID = LeanTween.value(gameObject, delegate(float value)
			{
				musicsSource.volume = value;

			}, 0.0f, SettingsMng.Instance.CurrentMusicVolumePercent / 100.0f, 3.0f)
			.setOnComplete(()=>
			{
				musicFadeTweenID = -1;

			}).uniqueId;
		}
		else
		{
			isMusicFadeIn = false;

			musicFadeTweenID = LeanTween.value(gameObject, delegate(float value)
			{
				musicsSource.volume = value;

			}, SettingsMng.Instance.CurrentMusicVolumePercent / 100.0f, 0, 3.0f)
			.setOnComplete(()=>
			{
				musicFadeTweenID = -1;
				musicsSource.Stop();

			}).uniqueId;
		}
	}

	// ========================================================================================

	private Coroutine repeatSFXCr;
	/// <summary>
	/// Hands the RepeatSFX coroutine to Coroutines.SecureStart together with the repeatSFXCr field
	/// by reference.
	/// </summary>
	public void RepeatSFXTimed(string sfxName, float pauseTime, int quantity)
	{
		Coroutines.SecureStart(RepeatSFX(sfxName, pauseTime, quantity), ref repeatSFXCr);
	}

	/// <summary>
	/// Waits after every play, the last one included: quantity 3 with pauseTime 0.5 plays at 0, 0.5
	/// and 1.0 s and ends at 1.5 s. Quantity 0 or less plays nothing, and WaitForSeconds follows
	/// scaled time.
	/// </summary>
	IEnumerator RepeatSFX(string sfxName, float pauseTime, int quantity)
	{
		for(int i = 0; i < quantity; ++i)
		{
			PlaySFX(sfxName);
			yield return new WaitForSeconds(pauseTime);
		}
	}
}
