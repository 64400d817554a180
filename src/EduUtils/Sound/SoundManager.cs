/*
 * Authors' library: the shared sound player. Clips are registered once per scene and played as
 * one-shots through AudioSources on the manager's own GameObject; a playing source is never cut
 * off, a new one is added instead.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EduUtils.Sound
{
    public class SoundManager
    {
        private static SoundManager _instance;

        private GameObject _speaker;
        private readonly List<AudioSource> _sources = new List<AudioSource>();

        /// <summary>
        /// Drops the shared manager, its sources and its registered sounds.
        /// </summary>
        public static void reset()
        {
            if (_instance != null && _instance._speaker != null)
            {
                Object.Destroy(_instance._speaker);
            }
            _instance = null;
        }

        public static SoundManager getInstance()
        {
            if (_instance == null)
            {
                _instance = new SoundManager();
            }
            return _instance;
        }

        /// <summary>
        /// Registers clip and returns the handle that plays it. The group (e.g. "SFX") names what the
        /// sound is; every group plays through the same sources.
        /// </summary>
        public SoundClip addSound(AudioClip clip, string group = "SFX")
        {
            return new SoundClip(this, clip);
        }

        /// <summary>
        /// Plays the sound once at its relative volume; a sound without a clip plays nothing.
        /// </summary>
        public void Play(SoundClip sound)
        {
            if (sound == null || sound.Clip == null)
            {
                return;
            }
            AudioSource source = FreeSource();
            source.clip = sound.Clip;
            source.volume = sound.RelativeVolume;
            source.Play();
        }

        /// <summary>
        /// Removes the sources that have stopped playing; registered sounds stay usable.
        /// </summary>
        public void CleanUp()
        {
            for (int i = _sources.Count - 1; i >= 0; i--)
            {
                if (_sources[i] == null || !_sources[i].isPlaying)
                {
                    if (_sources[i] != null)
                    {
                        Object.Destroy(_sources[i]);
                    }
                    _sources.RemoveAt(i);
                }
            }
        }

        private AudioSource FreeSource()
        {
            if (_speaker == null)
            {
                // The scene holding the old speaker is gone, and its sources with it.
                _speaker = new GameObject("SoundManager");
                _sources.Clear();
            }
            foreach (AudioSource source in _sources)
            {
                if (source != null && !source.isPlaying)
                {
                    return source;
                }
            }
            AudioSource added = _speaker.AddComponent<AudioSource>();
            _sources.Add(added);
            return added;
        }
    }

    /// <summary>
    /// Something the SoundManager can play.
    /// </summary>
    public abstract class AudibleSound
    {
        /// <summary>
        /// Volume of this sound, 0..1.
        /// </summary>
        public float RelativeVolume { get; set; } = 1f;

        public abstract void Play();
    }

    /// <summary>
    /// A registered clip.
    /// </summary>
    public class SoundClip : AudibleSound
    {
        private readonly SoundManager _manager;

        public AudioClip Clip { get; }

        public SoundClip(SoundManager manager, AudioClip clip)
        {
            _manager = manager;
            Clip = clip;
        }

        public override void Play()
        {
            _manager.Play(this);
        }
    }
}
