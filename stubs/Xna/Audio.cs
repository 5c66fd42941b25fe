// Stand-in for XNA 3.1's audio device (SoundEffect) and media player (Song, MediaPlayer): nothing is
// heard. Each sound effect started prints "(sound: NAME)" and each song started "(song: NAME)". A sound
// instance plays for its length in game time, a looped one for ever. The media player plays a song for
// its length in game time; one that ends without IsRepeating leaves the player Stopped and raises
// ActiveSongChanged; a repeating one loops.
using System;
using Microsoft.Xna.Framework.Audio;

namespace Microsoft.Xna.Framework.Audio
{
    public class InstancePlayLimitException : Exception
    {
    }

    public enum SoundState { Playing, Paused, Stopped }

    public class SoundEffect
    {
        static float masterVolume = 1;

        // game time, advanced each frame by the game loop
        internal static TimeSpan Clock;

        internal SoundEffect(string name, TimeSpan duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        internal TimeSpan Duration { get; private set; }

        public static float MasterVolume
        {
            get { return masterVolume; }
            set { masterVolume = MathHelper.Clamp(value, 0, 1); }
        }

        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance(this);
        }

        /// <summary>
        /// Volume, pitch and pan are ignored in this stub, unlike XNA, which plays the sound at
        /// them.
        /// </summary>
        public bool Play(float volume, float pitch, float pan)
        {
            CreateInstance().Play();
            return true;
        }
    }

    public class SoundEffectInstance
    {
        readonly SoundEffect effect;
        TimeSpan end, left;
        bool started, paused;

        internal SoundEffectInstance(SoundEffect effect)
        {
            this.effect = effect;
        }

        /// <summary>
        /// A new instance starts at volume 0 in this stub; in XNA it starts at full volume, 1.
        /// </summary>
        public float Volume { get; set; }
        public float Pitch { get; set; }
        public float Pan { get; set; }
        public bool IsLooped { get; set; }

        public SoundState State
        {
            get
            {
                if (paused)
                    return SoundState.Paused;
                return started && (IsLooped || SoundEffect.Clock < end) ? SoundState.Playing : SoundState.Stopped;
            }
        }

        public void Play()
        {
            started = true;
            paused = false;
            end = SoundEffect.Clock + effect.Duration;
            Console.WriteLine("(sound: " + effect.Name + ")");
        }

        public void Pause()
        {
            if (State != SoundState.Playing)
                return;
            left = end - SoundEffect.Clock;
            paused = true;
        }

        public void Resume()
        {
            if (!paused)
                return;
            end = SoundEffect.Clock + left;
            paused = false;
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    public sealed class Song
    {
        internal Song(string name, TimeSpan duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        internal TimeSpan Duration { get; private set; }
    }

    public static class MediaPlayer
    {
        static float volume;
        static Song song;
        static TimeSpan position;

        public static event EventHandler<EventArgs> ActiveSongChanged;

        public static MediaState State { get; private set; }
        public static bool IsRepeating { get; set; }

        public static float Volume
        {
            get { return volume; }
            set { volume = MathHelper.Clamp(value, 0, 1); }
        }

        public static void Play(Song song)
        {
            MediaPlayer.song = song;
            position = TimeSpan.Zero;
            State = MediaState.Playing;
            Console.WriteLine("(song: " + song.Name + ")");
        }

        public static void Pause()
        {
            if (State == MediaState.Playing)
                State = MediaState.Paused;
        }

        public static void Resume()
        {
            if (State == MediaState.Paused)
                State = MediaState.Playing;
        }

        public static void Stop()
        {
            State = MediaState.Stopped;
            position = TimeSpan.Zero;
        }

        internal static void Advance(TimeSpan elapsed)
        {
            if (State != MediaState.Playing)
                return;
            position += elapsed;
            if (position < song.Duration)
                return;
            if (IsRepeating)
                position -= song.Duration;
            else
            {
                Stop();
                if (ActiveSongChanged != null)
                    ActiveSongChanged(null, EventArgs.Empty);
            }
        }

        // A new game starts with a stopped player at full volume and no listeners.
        internal static void Reset()
        {
            Stop();
            song = null;
            volume = 1;
            IsRepeating = false;
            ActiveSongChanged = null;
        }
    }
}
