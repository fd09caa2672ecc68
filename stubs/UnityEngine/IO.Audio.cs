// Stand-in for part of the Unity engine: audio clips and sources, written from the game's callers. No sound device:
// a clip's length comes from its WAV header (else 0); a playing source's time runs with the frame driver.
using System;
using System.Text;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0; } }

		// Stand-in's own: a clip from file bytes; sample frames, channels and rate read from a WAV header when there is one.
		internal static AudioClip FromBytes(string name, byte[] b)
		{
			var clip = new AudioClip { name = name };
			if (b == null || b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE") return clip;
			int bits = 16;
			for (int p = 12; p + 8 <= b.Length;)
			{
				string id = Encoding.ASCII.GetString(b, p, 4);
				int size = BitConverter.ToInt32(b, p + 4);
				if (id == "fmt " && p + 24 <= b.Length)
				{
					clip.channels = BitConverter.ToInt16(b, p + 10);
					clip.frequency = BitConverter.ToInt32(b, p + 12);
					bits = BitConverter.ToInt16(b, p + 22);
				}
				else if (id == "data" && clip.channels > 0 && bits > 0)
					clip.samples = Math.Min(size, b.Length - p - 8) / (clip.channels * bits / 8);
				if (size < 0) break;
				p += 8 + size + (size & 1);
			}
			return clip;
		}
	}

	public class AudioSource : Behaviour
	{
		bool playing;

		public AudioClip clip;
		public bool loop;
		public bool playOnAwake = true;
		public float volume = 1;
		public float pitch = 1;
		public float time;
		public bool isPlaying { get { return playing; } }

		public void Play() { playing = clip != null; }
		public void Pause() { playing = false; }
		public void Stop() { playing = false; time = 0; }

		void Awake() { if (playOnAwake && clip != null) Play(); }

		void Update()
		{
			if (!playing) return;
			time += Time.deltaTime * pitch;
			float length = clip != null ? clip.length : 0;
			if (length <= 0 || time < length) return;
			if (loop) time %= length;
			else Stop();
		}
	}
}
