// Stand-in for the Unity engine: AudioClip (real sample storage), AudioSource (playback state, no sound) and AudioListener.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data;                                   // interleaved, samples * channels
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0", nameof(lengthSamples));
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0", nameof(channels));
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0", nameof(frequency));
            return new AudioClip
            {
                name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                data = new float[(long)lengthSamples * channels],
            };
        }

        // Copies as much of `values` as fits from sample frame offsetSamples on.
        public bool SetData(float[] values, int offsetSamples)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));
            if (offsetSamples < 0 || offsetSamples >= samples) return false;
            int at = offsetSamples * channels;
            Array.Copy(values, 0, data, at, Math.Min(values.Length, data.Length - at));
            return true;
        }

        public bool GetData(float[] values, int offsetSamples)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));
            if (offsetSamples < 0 || offsetSamples >= samples) return false;
            int at = offsetSamples * channels;
            Array.Copy(data, at, values, 0, Math.Min(values.Length, data.Length - at));
            return true;
        }
    }

    // Keeps its settings and knows whether it would be playing; produces no sound. Like the engine's
    // audio, playback runs on unscaled time (Time.timeScale does not slow or pause it).
    public sealed class AudioSource : Behaviour
    {
        AudioClip clipValue;
        float volumeValue = 1f, pitchValue = 1f, panValue, blendValue;
        int priorityValue = 128;
        bool playing;
        float startedAt;

        AudioSource() { }

        public AudioClip clip { get => clipValue; set { if (!ReferenceEquals(value, clipValue)) playing = false; clipValue = value; } }
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get => pitchValue; set => pitchValue = Mathf.Clamp(value, -3f, 3f); }
        public float panStereo { get => panValue; set => panValue = Mathf.Clamp(value, -1f, 1f); }
        public float spatialBlend { get => blendValue; set => blendValue = Mathf.Clamp01(value); }
        public int priority { get => priorityValue; set => priorityValue = Mathf.Clamp(value, 0, 256); }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get
            {
                if (!playing || clipValue == null || !isActiveAndEnabled) return false;
                if (loop) return true;
                float rate = Mathf.Abs(pitchValue);
                if (rate < 1e-6f) return true;          // pitch 0 holds the playhead still
                return Time.unscaledTime - startedAt < clipValue.length / rate;
            }
        }

        public void Play()
        {
            // Playing a source that has no clip or is inactive or disabled just leaves it stopped
            // in this stub, with nothing logged, whereas Unity logs a warning when a disabled
            // source is played.
            if (clipValue == null || !isActiveAndEnabled) { playing = false; return; }
            playing = true;
            startedAt = Time.unscaledTime;
        }

        public void Stop() => playing = false;
    }

    public sealed class AudioListener : Behaviour
    {
        AudioListener() { }
    }
}
