using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace XN
{
    /// <summary>
    /// Sound effects played from a place in the world, panned by where that place is from the listener
    /// (the camera): full left or right at half a 1280 pixel screen away. Sounds that must not pile up
    /// (hits, groans) come from pools of instances added by name; PlayIfFinished starts one only when the
    /// caller's previous instance has finished.
    /// </summary>
    public static class XNSound
    {
        #region Fields

        const float HalfScreenWidth = 640f;

        static Dictionary<string, SoundEffectInstance[]> instances = new Dictionary<string, SoundEffectInstance[]>();

        #endregion

        #region Initialisation

        /// <summary>Empties the pools, disposing their instances.</summary>
        public static void Initialise()
        {
            foreach (SoundEffectInstance[] pool in instances.Values)
                foreach (SoundEffectInstance instance in pool)
                    instance.Dispose();
            instances = new Dictionary<string, SoundEffectInstance[]>();
        }

        /// <summary>A pool of count instances of the sound under name.</summary>
        public static void AddInstance(string name, SoundEffect sound, int count)
        {
            AddInstance(name, new SoundEffect[] { sound }, count);
        }

        /// <summary>A pool of count instances under name, made from the variants in turn.</summary>
        public static void AddInstance(string name, SoundEffect[] variants, int count)
        {
            SoundEffectInstance[] pool = new SoundEffectInstance[count];
            for (int i = 0; i < count; i++)
                pool[i] = variants[i % variants.Length].CreateInstance();

            instances[name] = pool;
        }

        #endregion

        #region Playing

        /// <summary>Plays the sound once, panned by position from listener.</summary>
        public static void Play(SoundEffect sound, float volume, float pitch, Vector2 position, Vector2 listener)
        {
            sound.Play(volume, pitch, Pan(position, listener));
        }

        /// <summary>
        /// Returns instance while it plays; once it has finished (or is null) starts a free instance of the
        /// pool name and returns that (instance unchanged if none is free).
        /// </summary>
        public static SoundEffectInstance PlayIfFinished(SoundEffectInstance instance, string name, float volume, float pitch, Vector2 position, Vector2 listener)
        {
            if (instance != null && instance.State != SoundState.Stopped)
                return instance;

            foreach (SoundEffectInstance free in instances[name])
            {
                if (free.State == SoundState.Stopped)
                    return Start(free, volume, pitch, Pan(position, listener));
            }

            return instance;
        }

        /// <summary>PlayIfFinished without a listener: the sound is not panned.</summary>
        public static SoundEffectInstance PlayIfFinished(SoundEffectInstance instance, string name, float volume, float pitch, Vector2 position)
        {
            return PlayIfFinished(instance, name, volume, pitch, position, position);
        }

        /// <summary>As PlayIfFinished, choosing a free instance of the pool at random (a random variant).</summary>
        public static SoundEffectInstance PlayVariantIfFinished(SoundEffectInstance instance, string name, float volume, float pitch, Vector2 position, Vector2 listener)
        {
            if (instance != null && instance.State != SoundState.Stopped)
                return instance;

            List<SoundEffectInstance> free = new List<SoundEffectInstance>();
            foreach (SoundEffectInstance pooled in instances[name])
            {
                if (pooled.State == SoundState.Stopped)
                    free.Add(pooled);
            }

            if (free.Count == 0)
                return instance;

            return Start(free[XNMath.Random.Next(free.Count)], volume, pitch, Pan(position, listener));
        }

        static SoundEffectInstance Start(SoundEffectInstance instance, float volume, float pitch, float pan)
        {
            instance.Volume = volume;
            instance.Pitch = pitch;
            instance.Pan = pan;
            instance.Play();
            return instance;
        }

        /// <summary>-1 (left) to 1 (right): how far position is from listener across half a screen.</summary>
        static float Pan(Vector2 position, Vector2 listener)
        {
            return MathHelper.Clamp((position.X - listener.X) / HalfScreenWidth, -1, 1);
        }

        #endregion
    }
}
