// Stand-in for the Unity engine's audio (not the engine), with no sound device: clips know their
// length from the WAV header, and sources keep their play position on the dspTime clock.
using System;
using System.Text;

namespace UnityEngine
{
    public enum AudioType { WAV }

    public static class AudioSettings
    {
        /// <summary>Moves on by Time.deltaTime each frame.</summary>
        public static double dspTime { get; internal set; }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>Reads the length from the fmt chunk's byte rate and the data chunk's size.</summary>
        internal static AudioClip FromWav(string name, byte[] wav)
        {
            int byteRate = 0;
            for (int pos = 12; pos + 8 <= wav.Length;)
            {
                var id = Encoding.ASCII.GetString(wav, pos, 4);
                int size = BitConverter.ToInt32(wav, pos + 4);
                if (id == "fmt ") byteRate = BitConverter.ToInt32(wav, pos + 16);
                if (id == "data" && byteRate > 0) return new AudioClip { name = name, length = (float)size / byteRate };
                pos += 8 + size + size % 2;
            }
            throw new FormatException("not a WAV file: " + name);
        }
    }

    public class AudioSource : Component
    {
        bool playing;
        double startDsp;
        float startTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;

        /// <summary>The play position in seconds; it stays put until a scheduled start comes.</summary>
        public float time
        {
            get
            {
                if (!playing) return startTime;
                var t = startTime + (float)Math.Max(0, AudioSettings.dspTime - startDsp);
                if (clip != null && t < clip.length) return t;
                playing = false;
                return startTime = 0;
            }
            set
            {
                startTime = value;
                startDsp = Math.Max(startDsp, AudioSettings.dspTime);
            }
        }

        /// <summary>From Play or PlayScheduled until the clip's end.</summary>
        public bool isPlaying
        {
            get
            {
                var position = time;
                return playing;
            }
        }

        public void Play() => PlayScheduled(AudioSettings.dspTime);
        public void PlayScheduled(double dspTime)
        {
            startTime = playing ? 0 : startTime;
            startDsp = dspTime;
            playing = true;
        }
        public void Pause()
        {
            startTime = time;
            playing = false;
        }
        public void Stop()
        {
            playing = false;
            startTime = 0;
        }
    }
}
