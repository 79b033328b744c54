// Stand-in for the Unity engine (not the real engine): AudioSource, which writes what it plays and stops to standard error
using System;

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] float m_Volume = 1;
		[SerializeField] bool m_Loop;
		[SerializeField] bool m_PlayOnAwake = true;
		bool playing, started;
		float endsAt;

		public AudioClip clip { get => m_Clip; set => m_Clip = value; }
		public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
		public bool loop { get => m_Loop; set => m_Loop = value; }
		// Plays for the clip's length (placeholder clips have none), or until Stop when looping.
		public bool isPlaying => playing && (m_Loop || Time.realtimeSinceStartup < endsAt);

		public void Play()
		{
			if (m_Clip == null) return;
			playing = true;
			endsAt = Time.realtimeSinceStartup + m_Clip.length;
			Log(m_Clip);
		}
		internal override void Sync()
		{
			if (started || !enabled || !go.activeInHierarchy) return;
			started = true;
			if (m_PlayOnAwake) Play();
		}
		public void Stop()
		{
			if (playing) lock (Console.Error) Console.Error.WriteLine("[Audio] stop " + m_Clip.name);
			playing = false;
		}
		public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1);
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
			Log(clip);
		}
		static void Log(AudioClip clip) { lock (Console.Error) Console.Error.WriteLine("[Audio] play " + clip.name); }
	}
}
