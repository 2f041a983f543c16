/*
 * Plays sounds through one AudioSource per SoundLayer, all on one GameObject that is kept across
 * scenes and created on first use. Each layer's mute flag is written to PlayerPrefs and checked
 * before every play. Pausing is an in-memory set that blocks new playback until UnPauseAllLayers
 * restarts the looping clips. A timed sound starts a loop and spawns a temporary object whose
 * coroutine stops the layer later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TabTale
{
	// Plays the game's sounds on layers (music, main); muting is kept in PlayerPrefs, pausing lasts while the app runs.
	public class SoundManager
	{
		/// <summary>
		/// Each key is this prefix plus the layer's enum name, one PlayerPrefs int per layer. 1
		/// means muted, and a missing key reads as 0, unmuted.
		/// </summary>
		private const string MutedKey = "SoundLayerMuted_";

		private GameObject _root;
		private readonly Dictionary<SoundLayer, AudioSource> _sources = new Dictionary<SoundLayer, AudioSource>();
		private readonly HashSet<SoundLayer> _paused = new HashSet<SoundLayer>();

		private AudioSource GetSource(SoundLayer layer)
		{
			// If the root was destroyed, its sources went with it, so the cache is cleared and
			// sources are rebuilt on the new root.
			if (_root == null)
			{
				_root = new GameObject("SoundManager");
				Object.DontDestroyOnLoad(_root);
				_sources.Clear();
			}
			AudioSource source;
			if (!_sources.TryGetValue(layer, out source))
			{
				source = _root.AddComponent<AudioSource>();
				_sources[layer] = source;
			}
			return source;
		}

		// Plays one of the given clips (picked at random) on the layer; a looping sound replaces what the layer played.
		public void PlaySound(List<string> paths, SoundLayer layer, bool loop = false)
		{
			if (paths == null || paths.Count == 0 || IsLayerMuted(layer))
				return;
			// Random.Range with int arguments excludes the maximum, so any index from 0 to Count-1
			// can be picked. A path that fails to load is skipped with no log.
			AudioClip clip = Resources.Load<AudioClip>(paths[Random.Range(0, paths.Count)]);
			if (clip == null)
				return;
			AudioSource source = GetSource(layer);
			// A loop takes over the layer's single source and replaces its clip, while a one-shot
			// plays over it. On a paused layer the loop is still stored, so UnPauseAllLayers can
			// start it, but a one-shot is dropped.
			if (loop)
			{
				source.clip = clip;
				source.loop = true;
				if (!_paused.Contains(layer))
					source.Play();
			}
			else if (!_paused.Contains(layer))
				source.PlayOneShot(clip);
		}

		// Plays the sound and stops the layer after the given seconds.
		public void PlayTimedSound(List<string> paths, SoundLayer layer, float seconds)
		{
			PlaySound(paths, layer, true);
			// Each call makes its own stopper. If the layer is replaced before the stopper fires,
			// it still stops whatever the layer plays then.
			GameObject timer = new GameObject("TimedSound");
			timer.AddComponent<TimedSoundStopper>().Begin(this, layer, seconds);
		}

		public void StopSoundLayer(SoundLayer layer)
		{
			AudioSource source = GetSource(layer);
			source.Stop();
			// Clearing the clip stops UnPauseAllLayers from restarting it.
			source.clip = null;
		}

		public bool IsLayerMuted(SoundLayer layer)
		{
			return PlayerPrefs.GetInt(MutedKey + layer, 0) == 1;
		}

		public void MuteAllLayers()
		{
			foreach (SoundLayer layer in System.Enum.GetValues(typeof(SoundLayer)))
			{
				PlayerPrefs.SetInt(MutedKey + layer, 1);
				// Muting the source also silences what is already playing, and the saved flag
				// makes later PlaySound calls return early.
				GetSource(layer).mute = true;
			}
			PlayerPrefs.Save();
		}

		public void UnMuteAllLayers(bool save)
		{
			foreach (SoundLayer layer in System.Enum.GetValues(typeof(SoundLayer)))
			{
				// With save false only the sources are unmuted and the stored flags stay at 1, so
				// PlaySound still refuses those layers.
				if (save)
					PlayerPrefs.DeleteKey(MutedKey + layer);
				GetSource(layer).mute = false;
			}
			if (save)
				PlayerPrefs.Save();
		}

		public void PauseAllLayers()
		{
			foreach (SoundLayer layer in System.Enum.GetValues(typeof(SoundLayer)))
			{
				_paused.Add(layer);
				GetSource(layer).Pause();
			}
		}

		public void UnPauseAllLayers()
		{
			foreach (SoundLayer layer in System.Enum.GetValues(typeof(SoundLayer)))
			{
				_paused.Remove(layer);
				AudioSource source = GetSource(layer);
				// Only looping clips resume, and only on layers not muted in PlayerPrefs.
				if (source.clip != null && source.loop && !IsLayerMuted(layer))
					source.Play();
			}
		}

		private class TimedSoundStopper : MonoBehaviour
		{
			public void Begin(SoundManager manager, SoundLayer layer, float seconds)
			{
				StartCoroutine(StopLater(manager, layer, seconds));
			}

			private IEnumerator StopLater(SoundManager manager, SoundLayer layer, float seconds)
			{
				yield return new WaitForSeconds(seconds);
				manager.StopSoundLayer(layer);
				Destroy(gameObject);
			}
		}
	}
}
