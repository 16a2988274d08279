using UnityEngine;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace Schedule2.Game
{
    internal static class Sfx
    {
        /// <summary>
        /// Create an AudioClip with the given sample length and rate.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return AudioClip.Create(name, lengthSamples, channels, frequency, stream);
        }
        /// <summary>
        /// Write float pcm into a clip.
        /// </summary>
        public static bool SetData(AudioClip clip, Il2CppStructArray<float> data, int offset)
        {
            // Returns false for a null clip without touching the data.
            return clip != null && clip.SetData(data, offset);
        }
    }

    /// <summary>
    /// Fixed answers: CrewWar.Active and Peace.Quiet are always false, and Gate allows everything
    /// for any argument.
    /// </summary>
    internal static class CrewWar
    {
        public static bool Active
        {
            get { return false; }
        }
    }

    internal static class Gate
    {
        public static bool BenziesAround
        {
            get { return true; }
        }

        public static bool LabOpen(string t)
        {
            return true;
        }
    }

    internal static class Peace
    {
        public static bool Quiet
        {
            get { return false; }
        }
    }
    /// <summary>
    /// Current is one shared instance. Flag reports whether SetFlag has stored the key.
    /// </summary>
    public sealed class S2State
    {
        public S2State() { }

        public static readonly S2State Current = new S2State();

        private readonly System.Collections.Generic.HashSet<string> _flags = new();

        public bool Flag(string k)
        {
            return _flags.Contains(k);
        }

        public void SetFlag(string k)
        {
            _flags.Add(k);
        }
    }
}
