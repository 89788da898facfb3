/*
 * Routes sound effects and music through static lists of registered sources. Sound effects play as
 * one-shots on a single persistent AudioSource, created on first use. Music goes to every live
 * music source, and a persistent one is created when none exists. Clips come from the asset
 * manager, which loads them synchronously on a miss if the manifest has the key. The on and off
 * flags are read from AudioSettingsModel and re-applied to the sources whenever a flag is set and
 * whenever a source registers.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.AssetManager;
using gs.data;
using Talrora.Audio;
using Talrora.DataModel;
using UnityEngine;

namespace Talrora.Managers
{
	/// <summary>
	/// Sound effects and music. An audio id is the asset key of its clip; config "audiogroups.<group>" lists the
	/// ids of a group (played at random, or preloaded, e.g. "onstartup"). Sound and music can be switched off
	/// (state "audiosettings").
	/// </summary>
	public static class AudioManager
	{
		public const string AUDIO_GROUPS_CONFIG_PATH = "audiogroups";

		public enum MusicTransition
		{
			IMMEDIATE,
			IMMEDIATE_NO_LOOP,
			CROSSFADE,
			FAST_CROSSFADE
		}

		public enum PlaybackType
		{
			Sound,
			RandomSound,
			Music
		}

		/// <summary>
		/// Entries can become destroyed Unity objects. AudioSources and MusicSources filter those
		/// out through Unity's null comparison, but the lists themselves keep them.
		/// </summary>
		private static List<AudioSource> audioSources = new List<AudioSource>();
		private static Dictionary<string, MusicSource> musicSources = new Dictionary<string, MusicSource>();
		private static AudioSource soundSource;

		public static string CurrentMusicId { get; private set; }

		public static bool SoundOn
		{
			// Every read and write goes through a fresh AudioSettingsModel, so no value is cached
			// in this class.
			get { return new AudioSettingsModel().SoundOn; }
			set
			{
				new AudioSettingsModel().SoundOn = value;
				foreach (AudioSource audioSource in AudioSources)
				{
					audioSource.mute = !value;
				}
			}
		}

		public static bool MusicOn
		{
			get { return new AudioSettingsModel().MusicOn; }
			set
			{
				new AudioSettingsModel().MusicOn = value;
				// After the flag changes, each live music source re-applies its enabled state.
				foreach (MusicSource musicSource in MusicSources)
				{
					musicSource.SetEnabled();
				}
			}
		}

		private static IEnumerable<AudioSource> AudioSources
		{
			get { return audioSources.Where(source => source != null); }
		}

		private static IEnumerable<MusicSource> MusicSources
		{
			get { return musicSources.Values.Where(source => source != null); }
		}

		public static void RegisterAudioSource(AudioSource audioSource)
		{
			// A source is added only once, but its mute is set from SoundOn on every call.
			if (!audioSources.Contains(audioSource))
			{
				audioSources.Add(audioSource);
			}
			audioSource.mute = !SoundOn;
		}

		public static void RegisterMusicSource(string key, MusicSource musicSource)
		{
			// A null key is stored as the empty string. Registering again under the same key
			// replaces the earlier source.
			musicSources[key ?? string.Empty] = musicSource;
			musicSource.SetEnabled();
		}

		/// <summary>The asset keys of a group's clips, to load ahead.</summary>
		public static List<string> GetAssetsToLoad(string groupId)
		{
			return GetGroup(groupId);
		}

		public static void PlayAudio(string audioId)
		{
			// With sound off, no clip is looked up or loaded.
			if (!SoundOn)
			{
				return;
			}
			AudioClip clip = GetClip(audioId);
			if (clip == null)
			{
				return;
			}
			if (soundSource == null)
			{
				// DontDestroyOnLoad keeps the source across scene loads. Registering it makes its
				// mute follow SoundOn.
				GameObject soundObject = new GameObject("AudioManagerSound");
				Object.DontDestroyOnLoad(soundObject);
				soundSource = soundObject.AddComponent<AudioSource>();
				RegisterAudioSource(soundSource);
			}
			soundSource.PlayOneShot(clip);
		}

		public static void PlayAudio(string audioId, float delay)
		{
			// A delay of zero or less plays at once. Otherwise SoundOn and the clip are checked
			// only when the delayed call fires.
			if (delay <= 0f)
			{
				PlayAudio(audioId);
				return;
			}
			DelayedCallController.DelayCall(delay, () => PlayAudio(audioId));
		}

		public static void PlayRandomAudio(string groupId)
		{
			List<string> group = GetGroup(groupId);
			if (group.Count > 0)
			{
				// Random.Range with int bounds excludes the maximum, so a group of 3 picks index
				// 0, 1 or 2. An empty group plays nothing.
				PlayAudio(group[Random.Range(0, group.Count)]);
			}
		}

		public static void PlayType(PlaybackType playbackType, string audioId)
		{
			switch (playbackType)
			{
				case PlaybackType.Sound:
					PlayAudio(audioId);
					break;
				case PlaybackType.RandomSound:
					PlayRandomAudio(audioId);
					break;
				case PlaybackType.Music:
					PlayMusic(audioId, MusicTransition.CROSSFADE);
					break;
			}
		}

		/// <summary>Plays the music on the music sources (muted while music is off).</summary>
		public static void PlayMusic(string audioId, MusicTransition transition)
		{
			AudioClip clip = GetClip(audioId);
			if (clip == null)
			{
				return;
			}
			// When no live music source exists, this creates a persistent object carrying an
			// AudioSource and a MusicSource.
			if (!MusicSources.Any())
			{
				GameObject musicObject = new GameObject("AudioManagerMusic");
				Object.DontDestroyOnLoad(musicObject);
				musicObject.AddComponent<AudioSource>();
				musicObject.AddComponent<MusicSource>();
			}
			// The id is recorded only after the clip lookup succeeds. A failed lookup leaves the
			// previous CurrentMusicId in place.
			CurrentMusicId = audioId;
			foreach (MusicSource musicSource in MusicSources)
			{
				musicSource.Play(clip, transition);
				musicSource.SetEnabled();
			}
		}

		public static void StopMusic()
		{
			CurrentMusicId = null;
			foreach (MusicSource musicSource in MusicSources)
			{
				musicSource.Stop();
			}
		}

		private static List<string> GetGroup(string groupId)
		{
			// The config path is "audiogroups." plus the group id, for example
			// "audiogroups.onstartup". A missing entry yields an empty list, and each entry is
			// cast to string.
			List<object> ids = Data.Opt<List<object>>(TalroraDataManager.Config, AUDIO_GROUPS_CONFIG_PATH + "." + groupId, null);
			return ids != null ? ids.Select(id => (string)id).ToList() : new List<string>();
		}

		private static AudioClip GetClip(string audioId)
		{
			AudioClip clip = null;
			if (string.IsNullOrEmpty(audioId) || AssetManager.Instance == null)
			{
				return null;
			}
			// The loaded cache is tried first. On a miss, only keys in the manifest are loaded
			// synchronously and then fetched again; any other id returns null.
			if (!AssetManager.Instance.TryGet(audioId, out clip) && AssetManager.Instance.ManifestHasKey(audioId))
			{
				AssetManager.Instance.LoadAssetSync(audioId);
				AssetManager.Instance.TryGet(audioId, out clip);
			}
			return clip;
		}
	}
}
