// Stand-in for Unity's audio: clips with a length and sources that "play" for that long in unscaled time (no sound).
namespace UnityEngine
{
    public class AudioListener : Behaviour { }

    public class AudioClip : Object
    {
        public int samples, channels = 1, frequency = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        bool _playing;
        float _start;
        public void Play() { _playing = true; _start = Time.unscaledTime; }
        public void Stop() => _playing = false;
        public bool isPlaying => _playing && clip != null && enabled && gameObject.activeInHierarchy && (loop || Time.unscaledTime - _start < clip.length);
    }
}
