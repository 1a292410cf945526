// Stand-in for Unity's audio and Resources (not Unity itself). No sound device here: a source
// plays for its clip's length in unscaled time. Resources are the WAV files under Resources/ in
// the build output.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        float start = float.NaN, pausedAt = float.NaN;

        public bool isPlaying => clip != null && !float.IsNaN(start) && float.IsNaN(pausedAt) && (loop || Time.unscaledTime - start < clip.length);

        public void Play()
        {
            start = Time.unscaledTime;
            pausedAt = float.NaN;
        }

        public void Stop()
        {
            start = pausedAt = float.NaN;
        }

        public void Pause()
        {
            if (isPlaying)
                pausedAt = Time.unscaledTime;
        }

        public void UnPause()
        {
            if (float.IsNaN(pausedAt))
                return;
            start += Time.unscaledTime - pausedAt;
            pausedAt = float.NaN;
        }
    }

    public static class Resources
    {
        static string root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object[] LoadAll(string path)
        {
            return Directory.GetFiles(Path.Combine(root, path), "*.wav").Order().Select(Clip).ToArray();
        }

        public static Object Load(string path)
        {
            string file = Path.Combine(root, path + ".wav");
            return File.Exists(file) ? Clip(file) : null;
        }

        // The length is the data chunk's size over the byte rate, from the WAV header.
        static AudioClip Clip(string file)
        {
            byte[] wav = File.ReadAllBytes(file);
            return new AudioClip { name = Path.GetFileNameWithoutExtension(file), length = BitConverter.ToInt32(wav, 40) / (float)BitConverter.ToInt32(wav, 28) };
        }
    }
}
