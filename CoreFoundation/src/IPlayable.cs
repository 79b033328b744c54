/*
 * Contract for timed playback objects: duration, speed and loop mode, play controls, a Tick driven
 * by elapsed time, and a Finished event carrying the object.
 */
using System;

namespace CoreFoundation
{
	/// <summary>
	/// 可播放接口
	/// </summary>
	public interface IPlayable
	{
		float Duration { get; set; }
		float PlaybackTime { get; }
		float PlaybackSpeed { get; set; }
		LoopMode LoopMode { get; set; }
		bool IsPlaying { get; }
		bool IsPaused { get; }
		
		event Action<IPlayable> Finished;
		
		void Play();
		void Pause();
		void Resume();
		void Skip();
		void Goto(float playbackTime);
		void Stop();
		void Tick(float deltaTime);
	}
}
