// Stand-in for the Unity engine (UnityEngine audio): AudioSource and AudioClip keep their state; nothing is heard. Not the real engine; see README.
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		float m_length;
		internal AudioClip(string name, float length) { this.name = name; m_length = length; }
		public float length { get { return m_length; } }
		public int frequency { get { return 44100; } }
		public int channels { get { return 2; } }
		public int samples { get { return (int)(m_length * 44100); } }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) { return new AudioClip(name, (float)lengthSamples / frequency); }
	}

	/// <summary>
	/// Plays in game time: isPlaying is true from Play() until Stop(), or until the clip's length has passed
	/// (scaled by pitch) when the clip has a length and does not loop. A source on an inactive or disabled
	/// object does not play, as in Unity.
	/// </summary>
	public class AudioSource : Behaviour
	{
		AudioClip m_clip;
		bool m_playing;
		double m_startTime;
		float m_startPosition;
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public int priority { get; set; } = 128;
		public bool ignoreListenerPause { get; set; }
		/// <summary>The last clip given to PlayOneShot (stand-in only).</summary>
		public AudioClip lastOneShot { get; private set; }

		public AudioClip clip { get { return m_clip; } set { if (m_clip != value) { m_clip = value; m_playing = false; m_startPosition = 0; } } }
		float Position { get { return m_startPosition + (float)(Engine.time - m_startTime) * pitch; } }
		public bool isPlaying
		{
			get
			{
				if (!m_playing || m_clip == null) return false;
				if (!loop && m_clip.length > 0 && Position >= m_clip.length) m_playing = false;
				return m_playing;
			}
		}
		public float time
		{
			get
			{
				if (!isPlaying) return m_clip == null ? 0 : m_startPosition;
				return loop && m_clip.length > 0 ? Position % m_clip.length : Position;
			}
			set { m_startPosition = value; m_startTime = Engine.time; }
		}

		public void Play()
		{
			if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
			if (!m_playing && m_clip != null && m_clip.length > 0 && m_startPosition >= m_clip.length) m_startPosition = 0;
			m_playing = true;
			m_startTime = Engine.time;
		}
		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { Play(); m_startTime = Engine.time + delay; m_startPosition = 0; }
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale) { if (isActiveAndEnabled) lastOneShot = clip; }
		public void Stop() { m_playing = false; m_startPosition = 0; }
		public void Pause() { if (isPlaying) { m_startPosition = time; m_playing = false; } }
		public void UnPause() { if (m_clip != null && !m_playing) { m_playing = true; m_startTime = Engine.time; } }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}
