/*
 * Plays background music through the global MediaPlayer and sound effects through SoundEffect
 * instances. Each kind is loaded through its own ContentManager, so music and sounds can be
 * unloaded separately. Loaded assets live in name-keyed dictionaries that LoadAlbum, LoadSong and
 * LoadSoundPack fill; PlaySong and PlaySound look names up there and throw ArgumentException for
 * unknown ones. When the MediaPlayer stops with more than one song loaded, the ActiveSongChanged
 * handler starts the next one, so an album cycles as a playlist. Update only advances a music
 * fade, and Enabled decides whether new playback starts paused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ChristTree
{
    public class AudioManager : GameComponent
    {
        #region Declarations

        /// <summary>
        /// Number of effect-instance slots; once every automatically searchable slot holds a
        /// non-stopped instance, PlaySound falls back to untracked playback.
        /// </summary>
        private const int MAX_SOUNDS = 128;

        /// <summary>
        /// GetAvailableSoundIndex never picks slots below this index, so slots 0 to 7 are filled
        /// only when a caller passes an explicit soundIndex.
        /// </summary>
        private const int MAX_TRACK_NUMBER = 8;

        /// <summary>
        /// Separate managers let UnloadContentSound and UnloadContentMusic release one kind of
        /// asset without disposing the other.
        /// </summary>
        private ContentManager _contentSound = null;

        private ContentManager _contentMusic = null;

        private readonly Dictionary<string, Song> _songs = new Dictionary<string, Song>();

        private readonly Dictionary<string, SoundEffect> _sounds = new Dictionary<string, SoundEffect>();

        /// <summary>
        /// A slot is reusable when it is null or its instance has stopped; PauseSound and
        /// ResumeSound walk every slot.
        /// </summary>
        private readonly SoundEffectInstance[] _playingSounds = new SoundEffectInstance[MAX_SOUNDS];

        /// <summary>
        /// Song object last handed to MediaPlayer, paired with the CurrentSong name; null after a
        /// music unload.
        /// </summary>
        private Song _currentSong;

        private FadeEffect _fadeSong;

        private readonly FadeEffect[] _fadeSounds = new FadeEffect[MAX_SOUNDS];

        /// <summary>
        /// Requested pause states, recorded even while the component is disabled and the
        /// MediaPlayer is not touched, which keeps the pause and resume methods idempotent.
        /// </summary>
        private bool _isPausedMusic;

        private bool _isPausedSound;

        /// <summary>
        /// Last pack loaded successfully; LoadSoundPack returns early when asked for the same pack
        /// again.
        /// </summary>
        private Config.Sound_Packs currentSoundPack;

        #region FadeEffect

        /// <summary>
        /// Linear volume ramp over a fixed duration, driven by elapsed time. Example: source 1.0,
        /// target 0.0, duration 2 s; after Update calls totaling 0.5 s, GetVolume gives Lerp(1, 0,
        /// 0.25) = 0.75.
        /// </summary>
        private class FadeEffect
        {
            public bool IsFading;

            public float SourceVolume;

            public float TargetVolume;

            private TimeSpan _time;

            private TimeSpan _duration;

            public FadeEffect(float sourceVolume, float targetVolume, TimeSpan duration)
            {
                IsFading = true;
                SourceVolume = sourceVolume;
                TargetVolume = targetVolume;
                _time = TimeSpan.Zero;
                _duration = duration;
            }

            public bool Update(TimeSpan time)
            {
                // Once the accumulated time reaches the duration it is clamped, so the fraction
                // used by GetVolume never exceeds 1 and the last volume equals TargetVolume
                // exactly.
                _time += time;

                if (_time >= _duration)
                {
                    _time = _duration;

                    return true; // Done
                }

                return false;
            }

            public float GetVolume()
            {
                // The fraction divides by the duration's ticks, which is why FadeSong rejects zero
                // or negative durations before one is built.
                return MathHelper.Lerp(SourceVolume, TargetVolume, (float)_time.Ticks / _duration.Ticks);
            }
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="game"></param>


        public AudioManager(Game game)
            : base(game)
        {
            // Both managers share the game's service provider and root directory, so paths such as
            // "Music/..." and "sfx/..." resolve under the game's content root.
            _contentSound = new ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);
            _contentMusic = new ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);

            // MediaPlayer is static, so the handler runs for every active-song change, not only
            // for songs started by this class.
            MediaPlayer.ActiveSongChanged += MediaPlayer_ActiveSongChanged;
        }

        private void MediaPlayer_ActiveSongChanged(Object sender, EventArgs e)
        {
            // Only a stopped player advances: the key after CurrentSong in the dictionary's
            // enumeration order is chosen, wrapping to the first key. Example: keys a, b, c with c
            // current; the loop ends with nextSong empty, so a plays. If CurrentSong matches no
            // key, the first key is used the same way.
            if (MediaPlayer.State == MediaState.Stopped)
            {
                // A single loaded song has nothing to advance to, so it plays once and stays
                // stopped unless it was started looping.
                if (_songs.Count() > 1)
                {
                    string firstSong="";
                    bool found=false;
                    string nextSong="";

                    foreach (string key in _songs.Keys)
                    {
                        if (firstSong == "")
                            firstSong = key;

                        if (found == true)
                        {
                            nextSong = key;
                            break;
                        }

                        if (CurrentSong == key)
                            found = true;
                    }


                    if (nextSong == "")
                    {
                        nextSong = firstSong;
                    }

                    // restart is true so the song starts even if its name equals CurrentSong, and
                    // loop is false so its end reaches this handler again.
                    PlaySong(nextSong, false, true);
                }
            }
        }

        /// <summary>
        /// Advanced constructor
        /// </summary>
        /// <param name="game"></param>
        /// <param name="contentFolderSound">The alternative sound content folder</param>
        /// <param name="contentFolderMusic">The alternative music content folder</param>
        public AudioManager(Game game, string contentFolderSound, string contentFolderMusic)
            : base(game)
        {
            // Same as the default constructor, but sound and music paths resolve under the given
            // folders instead of the game's content root.
            _contentSound = new ContentManager(game.Content.ServiceProvider, contentFolderSound);
            _contentMusic = new ContentManager(game.Content.ServiceProvider, contentFolderMusic);

            MediaPlayer.ActiveSongChanged += MediaPlayer_ActiveSongChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the currently playing song
        /// </summary>
        public string CurrentSong
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or set the volume for songs
        /// </summary>
        public float MusicVolume
        {
            get
            {
                    // Reads and writes the global MediaPlayer volume, which is also the value
                    // FadeSong starts from and Update drives.
                    return MediaPlayer.Volume;
            }
            set
            {
                
                    MediaPlayer.Volume = value;
            }
        }

        /// <summary>
        /// Gets or sets the volume for sounds
        /// </summary>
        public float SoundVolume
        {
            get
            {
                    // MasterVolume scales every sound effect process-wide, on top of the
                    // per-instance volume passed to PlaySound.
                    return SoundEffect.MasterVolume;
            }
            set
            {
                
                    SoundEffect.MasterVolume = value;
            }
        }

        #endregion

        #region Non-public methods

        #region Load

        private void LoadSong(string songName)
        {
            LoadSong(songName, songName);
        }

        /// <summary>
        /// The song is keyed by songName but loaded from songPath; a name already present is
        /// ignored, so a second load with a different path keeps the first song.
        /// </summary>
        private void LoadSong(string songName, string songPath)
        {
            // If already loaded, ignore it
            if (_songs.ContainsKey(songName))
                return;

            _songs.Add(songName, _contentMusic.Load<Song>(songPath));
        }

        private void LoadSound(string soundName)
        {
            LoadSound(soundName, soundName);
        }

        /// <summary>
        /// Same rule as LoadSong: an existing name keeps its asset and the new path is ignored.
        /// </summary>
        private void LoadSound(string soundName, string soundPath)
        {
            // If already loaded, ignore it
            if (_sounds.ContainsKey(soundName))
                return;

            _sounds.Add(soundName, _contentSound.Load<SoundEffect>(soundPath));
        }

        /// <summary>
        /// After this, PlaySound throws for any name until sounds are loaded again.
        /// </summary>
        public void UnloadContentSound()
        {
            _contentSound.Unload();
            _sounds.Clear();
        }

        /// <summary>
        /// Resetting both the Song reference and CurrentSong makes the next PlaySong call count as
        /// a change for any name.
        /// </summary>
        public void UnloadContentMusic()
        {
            _contentMusic.Unload();
            _songs.Clear();
            _currentSong = null;
            CurrentSong = null;
        }

        #endregion

      
        #endregion

        #region Public methods

        #region PlaySong

        /// <summary>
        /// Play a song (non-looped)
        /// </summary>
        /// <param name="songName"></param>
        public void PlaySong(string songName)
        {
            PlaySong(songName, false, false);
        }

        /// <summary>
        /// Play a song (possibly looped)
        /// </summary>
        /// <param name="songName"></param>
        /// <param name="loop">Is the song looped</param>
        public void PlaySong(string songName, bool loop)
        {
            PlaySong(songName, loop, false);
        }

        /// <summary>
        /// Play a song (possibly looped, possibly restarted)
        /// </summary>
        /// <param name="songName"></param>
        /// <param name="loop">Specify if the song is looped</param>
        /// <param name="restart">Specify if the song must be restarted</param>
        public void PlaySong(string songName, bool loop, bool restart)
        {
            // A request for the current song does nothing unless restart forces it; LoadAlbum,
            // LoadSong and the auto-advance handler all pass restart true.
            if (CurrentSong != songName || restart)
            {
                // Stop previous song
                if (_currentSong!=null)
                    MediaPlayer.Stop();

                // retrieve new song
                if (!_songs.TryGetValue(songName, out _currentSong))
                    throw new ArgumentException(string.Format("Song '{0}' not found", songName));

                CurrentSong = songName;
                _isPausedMusic = false;

                // IsRepeating is global MediaPlayer state, set on every call, so each PlaySong
                // decides looping for the song it starts.
                MediaPlayer.IsRepeating = loop;
                MediaPlayer.Play(_currentSong);

                // A disabled component still makes the song current but pauses it at once, while
                // _isPausedMusic stays false.
                if (!Enabled)
                    MediaPlayer.Pause();
            }
        }
        #endregion

        #region Pause/Resume/Stop

        public void PauseSong()
        {
            // When disabled, only the flag changes, and ResumeSong later checks the same flag, so
            // a pause and a resume pair up.
            if(_currentSong != null && !_isPausedMusic)
            {
                if (Enabled)
                    MediaPlayer.Pause();

                _isPausedMusic = true;
            }
        }

        public void ResumeSong()
        {
            if (_currentSong != null && _isPausedMusic)
            {
                if (Enabled)
                    MediaPlayer.Resume();

                _isPausedMusic = false;
            }
        }

        public void StopSong()
        {
            // Stopping keeps _currentSong and CurrentSong, so PlaySong with the same name and
            // restart false will not start it again.
            if (_currentSong != null && MediaPlayer.State != MediaState.Stopped)
            {
                MediaPlayer.Stop();

                _isPausedMusic = false;
            }
        }
        #endregion

        #region Fade
        public void FadeSong(float targetVolume, TimeSpan duration)
        {
            if (duration <= TimeSpan.Zero)
                throw new ArgumentException("Duration must be a positive value");

            // Starting from the current MediaPlayer volume means a new fade replaces any running
            // one and continues from wherever that one left the volume.
            _fadeSong = new FadeEffect(MediaPlayer.Volume, targetVolume, duration);
        }

        public override void Update(GameTime gameTime)
        {
            // The frame that reaches the duration writes the exact target and clears IsFading, so
            // later frames leave the volume alone.
            if (_fadeSong != null && _fadeSong.IsFading)
            {
                _fadeSong.IsFading = !_fadeSong.Update(gameTime.ElapsedGameTime);
                MusicVolume = _fadeSong.GetVolume();
            }
        }
        #endregion

        #region PlaySound
        /// <summary>
        /// Play a sound
        /// </summary>
        /// <param name="soundName"></param>
        public SoundEffectInstance PlaySound(string soundName)
        {
            return PlaySound(soundName, 1, 0, 0, false, -1);
        }

        /// <summary>
        /// Play a sound
        /// </summary>
        /// <param name="soundName"></param>
        /// <param name="volume">A float representing volume. From 0.0 (silence) to 1.0 (max).</param>
        public SoundEffectInstance PlaySound(string soundName, float volume)
        {
            return PlaySound(soundName, volume, 0, 0, false, -1);
        }

        /// <summary>
        /// Play a sound
        /// </summary>
        /// <param name="soundName"></param>
        /// <param name="volume">A float representing volume. From 0.0 (silence) to 1.0 (max).</param>
        /// <param name="loop">Indicates if the sound is looped. If looped, no instance is returned</param>
        public SoundEffectInstance PlaySound(string soundName, float volume, bool loop)
        {
            return PlaySound(soundName, volume, 0, 0, loop, -1);
        }

        /// <summary>
        /// Play a sound
        /// </summary>
        /// <param name="soundName"></param>
        /// <param name="volume">A float representing volume. From 0.0 (silence) to 1.0 (max).</param>
        /// <param name="pitch">A float representing pitch adjustment from one octave below (-1) to one octave above (1). Default is 0 (no adjust)</param>
        /// <param name="pan">A float representing pan adjustment from right (1) to left (-1)</param>
        /// <param name="loop">Indicates if the sound is looped. If looped, no instance is returned</param>
        /// <param name="soundIndex">Forces using a specific index for sound. -1 means automatic. </param>
        public SoundEffectInstance PlaySound(string soundName, float volume, float pitch, float pan, bool loop, int soundIndex)
        {
            // Unknown names throw even under the Silence pack, because that pack leaves the
            // dictionary empty.
            if (!_sounds.TryGetValue(soundName, out SoundEffect soundEffect))
                throw new ArgumentException(String.Format("Sound '{0}' not found", soundName));

            // Look for available playing sound
            int index;
            
            // An explicit soundIndex is used as given, which is the only way slots 0 to 7 get
            // filled.
            if (soundIndex != -1)
                index = soundIndex;
            else
                index = GetAvailableSoundIndex();

            try
            {
                // no possible to find a content (ie. no cell available) then do not play sound
                // Raise an exception ?
                if (index != -1)
                {
                    // The new instance replaces whatever the slot held; the slot keeps tracking it
                    // for PauseSound and ResumeSound, and the caller gets the same reference.
                    _playingSounds[index] = soundEffect.CreateInstance();

                    _playingSounds[index].Volume = volume;
                    _playingSounds[index].Pitch = pitch;
                    _playingSounds[index].Pan = pan;
                    _playingSounds[index].IsLooped = loop;
                    _playingSounds[index].Play(); // note that playing a looped sound is infinite

                    // As with songs, sounds started while the component is disabled are created
                    // and paused at once.
                    if (!Enabled)
                        _playingSounds[index].Pause();

                    return _playingSounds[index];
                }
                else
                {
                    // With no free slot the effect still plays, but untracked: null is returned
                    // and PauseSound cannot reach it.
                    soundEffect.Play(volume, pitch, pan);

                    return null;
                }
            }
            catch (InstancePlayLimitException) // might happen
            {
                // meaning we had too much call to PlaySound on this unique sound in a short time, so forget it
                return null;
            }
        }

        public void PauseSound()
        {
            // The guard makes repeated calls no-ops, so pausing twice and then resuming once
            // leaves the sounds playing.
            if (_isPausedSound)
                return;

            for(int i = 0; i < _playingSounds.Length; i++)
            {
                if(_playingSounds[i] != null)
                    _playingSounds[i].Pause();
            }

            _isPausedSound = true;
        }

        public void ResumeSound()
        {
            if (!_isPausedSound)
                return;

            for (int i = 0; i < _playingSounds.Length; i++)
            {
                if (_playingSounds[i] != null)
                    _playingSounds[i].Resume();
            }

            _isPausedSound = false;
        }
        #endregion

        #region Pause/Resume
        /// <summary>
        /// Each half keeps its own flag, so music already paused by PauseSong is left paused and
        /// ResumeSong alone would not resume sounds.
        /// </summary>
        public void Pause()
        {
            PauseSong();
            PauseSound();
        }

        public void Resume()
        {
            ResumeSong();
            ResumeSound();
        }
        #endregion

        #region GetAvailableSoundIndex

        private int GetAvailableSoundIndex()
        {
            // The first null or stopped slot from MAX_TRACK_NUMBER upward wins. Example: slots 8
            // and 9 playing and 10 stopped gives 10; slots 8 to 127 all busy gives -1.
            for (int i = MAX_TRACK_NUMBER; i < _playingSounds.Length; i++)
            {
                if (_playingSounds[i] == null || _playingSounds[i].State == SoundState.Stopped)
                {
                    return i; // found !
                }
            }

            return -1; // none found
        }
        #endregion

        #endregion

        #region Hepler Music tunction
      
        public void LoadAlbum(string[] album, bool play)
        {
            // An empty album leaves the loaded music untouched; otherwise all earlier music is
            // unloaded first, so the album becomes the whole playlist that the auto-advance
            // handler cycles through.
            if (album.Count() > 0)
            {
                UnloadContentMusic();

                // Each song is keyed by its bare name and loaded from the Music folder; a repeated
                // name is loaded once.
                for (int i = 0; i < album.Count(); i++)
                    LoadSong(album[i], "Music/" + album[i]);


                // The first entry starts without looping, so when it stops the handler moves on to
                // the next key.
                if (play==true)
                    PlaySong( album[0], false, true);
            }
        }

        public void LoadSong(string songName, bool playLooped)
        {
            // Asking for the song that is already current does nothing, so it is neither reloaded
            // nor restarted.
            if (CurrentSong != songName)
            {
                // Unloading leaves only this song loaded, so the auto-advance handler, which needs
                // more than one, never follows it.
                UnloadContentMusic();

                LoadSong(songName, "Music/" + songName);

                // When playLooped is false the song is only loaded and must be started with
                // PlaySong.
                if (playLooped == true)
                    PlaySong( songName, true, true);
            }

        }
        #endregion

        public void LoadSoundPack(Config.Sound_Packs soundPack)
        {
            if (this.currentSoundPack == soundPack)
                return;

            // The previous pack's effects are unloaded before any new one is loaded.
            UnloadContentSound();

            if (soundPack == Config.Sound_Packs.Default)
            {
                // Each effect is keyed by its file name and loaded from the sfx folder; names
                // passed to PlaySound must match these keys.
                LoadSound("belltree", "sfx/belltree");
                LoadSound("bombbell", "sfx/bombbell");
                LoadSound("bottle", "sfx/bottle");
                LoadSound("breath", "sfx/breath");
                LoadSound("menuchoose", "sfx/menuchoose");

                LoadSound("put1", "sfx/put1");
                LoadSound("put2", "sfx/put2");
                LoadSound("put3", "sfx/put3");
                LoadSound("put4", "sfx/put4");

                LoadSound("snowstep", "sfx/snowstep");

                LoadSound("wind1", "sfx/wind1");
                LoadSound("wind2", "sfx/wind2");
                LoadSound("windstartsnow", "sfx/windstartsnow");
            }
            else if (soundPack == Config.Sound_Packs.Silence)
            {
                // Silence keeps the sound dictionary empty, so PlaySound throws ArgumentException
                // for any name while this pack is active.
                UnloadContentSound();
            }
            else
                throw new InvalidOperationException(string.Format("Uknown '{0}' sound pack", soundPack.ToString()));

            // Recorded only after loading succeeds; an unknown pack throws first, leaving sounds
            // unloaded and the old pack value in place.
            this.currentSoundPack = soundPack;
        }
    }
}
