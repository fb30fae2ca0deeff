/*
 * A singleton component that plays every sound in the game. Awake loads the saved volumes, builds
 * the effect clips and the town track, and creates ten pooled effect voices plus three looping
 * sources; Start builds the wind and the other two mood tracks on later frames. The static Play
 * calls route to PlayAt, which applies the per-cue mix, cooldown, distance falloff and pan, then
 * takes a free voice or steals one by priority. Update picks a mood every frame, crossfades
 * between the two music sources, applies ducking and eases the wind, reading the static volume
 * fields each time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Sound, everywhere. A 10-source pool for effects, two music sources that
    /// fade between moods, a looping wind bed, and distance attenuation on anything
    /// that happens away from the hero. Everything is generated at start.
    /// </summary>
    public class RealmAudio : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; until then the static Play calls do nothing, so cues fired earlier are
        /// lost.
        /// </summary>
        public static RealmAudio Instance { get; private set; }

        // --- settings ------------------------------------------------------
        // Defaults; the PlayerPrefs-saved values replace them once a choice has been made.
        public static float MasterVolume = 0.7f;
        public static float MusicVolume = 0.40f;
        public static float SfxVolume = 0.65f;
        public static float AmbienceVolume = 0.50f;
        /// <summary>
        /// Used both for effect falloff in PlayAt and for detecting a nearby boss in Update.
        /// </summary>
        const float HearingRange = 30f;
        // A fixed pool of effect voices
        const int MaxVoices = 10;
        const float VoiceGain = 0.7f;   // stacked simultaneous cues kept clipping the master

        /// <summary>
        /// Per cue: base volume, minimum seconds between repeats of that cue, and priority for
        /// voice stealing. PlayAt gives any cue missing here volume 0.5, cooldown 0.10 and priority
        /// 1.
        /// </summary>
        static readonly Dictionary<Sfx, Mix> Mixes = new Dictionary<Sfx, Mix>
        {
            { Sfx.Swing,    new Mix(0.45f, 0.09f, 1) }, { Sfx.Hit,     new Mix(0.5f, 0.07f, 1) },
            { Sfx.Crit,     new Mix(0.6f, 0.12f, 2) },  { Sfx.HeroHurt, new Mix(0.45f, 0.45f, 2) },
            { Sfx.HeroDeath, new Mix(0.8f, 1f, 5) },
            { Sfx.Arrow,    new Mix(0.45f, 0.08f, 1) }, { Sfx.Bolt,    new Mix(0.45f, 0.08f, 1) },
            { Sfx.Fireball, new Mix(0.6f, 0.15f, 2) },  { Sfx.Explosion, new Mix(0.55f, 0.18f, 2) },
            { Sfx.Frost,    new Mix(0.6f, 0.3f, 2) },   { Sfx.Poison,  new Mix(0.5f, 0.3f, 2) },
            { Sfx.Blink,    new Mix(0.55f, 0.2f, 2) },
            { Sfx.Heal,     new Mix(0.6f, 0.3f, 3) },   { Sfx.Buff,    new Mix(0.6f, 0.3f, 3) },
            { Sfx.Dash,     new Mix(0.55f, 0.2f, 2) },
            { Sfx.Coin,     new Mix(0.4f, 0.12f, 1) },  { Sfx.Potion,  new Mix(0.6f, 0.3f, 3) },
            { Sfx.Pickup,   new Mix(0.5f, 0.12f, 2) },  { Sfx.RareDrop, new Mix(0.6f, 0.3f, 3) },
            { Sfx.Legendary, new Mix(0.75f, 0.5f, 4) },
            { Sfx.LevelUp,  new Mix(0.75f, 1f, 4) },    { Sfx.Portal,  new Mix(0.5f, 0.5f, 3) },
            { Sfx.Click,    new Mix(0.4f, 0.05f, 3) },
            { Sfx.MonsterDie, new Mix(0.45f, 0.15f, 1) },
            { Sfx.Bite, new Mix(0.40f, 0.18f, 1) },
            { Sfx.RexRoar,   new Mix(0.8f, 1f, 5) },    { Sfx.RexStomp, new Mix(0.75f, 0.5f, 5) },
            { Sfx.RexCharge, new Mix(0.7f, 0.5f, 5) },  { Sfx.Warning, new Mix(0.5f, 0.4f, 4) },
            { Sfx.Hiss,      new Mix(0.45f, 0.4f, 3) },
            { Sfx.FireBreath, new Mix(0.7f, 0.5f, 5) }, { Sfx.FrostBreath, new Mix(0.65f, 0.5f, 5) },
            { Sfx.VenomBreath, new Mix(0.65f, 0.5f, 5) },
            { Sfx.HeadBreak, new Mix(0.75f, 0.5f, 5) }, { Sfx.BossDie, new Mix(0.85f, 1f, 5) },
        };

        // Effects that duck the music so they cut through it.
        static readonly HashSet<Sfx> DuckMusic = new HashSet<Sfx>
        {
            Sfx.RexRoar, Sfx.BossDie, Sfx.LevelUp, Sfx.HeadBreak, Sfx.Legendary, Sfx.HeroDeath,
        };

        /// <summary>
        /// Null until Awake fills it; PlayAt returns early while it is null or lacks the cue.
        /// </summary>
        Dictionary<Sfx, AudioClip> clips;
        /// <summary>
        /// Town is present after Awake, while Desert and Boss arrive during Start. Update only
        /// switches to a mood once its key exists.
        /// </summary>
        readonly Dictionary<MusicGen.Mood, AudioClip> music = new Dictionary<MusicGen.Mood, AudioClip>();
        readonly List<AudioSource> pool = new List<AudioSource>();
        /// <summary>
        /// Priority of the cue last started on each voice. The entry stays after the cue ends, but
        /// idle voices are always taken before any stealing.
        /// </summary>
        readonly Dictionary<AudioSource, int> sourcePriority = new Dictionary<AudioSource, int>();
        /// <summary>
        /// Unscaled time each cue last actually started. A cue dropped for distance, quietness or
        /// no voice does not start its cooldown.
        /// </summary>
        readonly Dictionary<Sfx, float> lastPlayed = new Dictionary<Sfx, float>();

        AudioSource musicA, musicB, wind;
        /// <summary>
        /// True when musicA is the current source fading in; the other one fades out.
        /// </summary>
        bool usingA = true;
        MusicGen.Mood currentMood = MusicGen.Mood.Town;
        float windLevel;
        /// <summary>
        /// Seconds of ducking left; Update counts it down.
        /// </summary>
        float duckTimer;

        // --- API -----------------------------------------------------------
        public static void Play(Sfx sfx, float volume = 1f, float pitchJitter = 0.05f)
        {
            if (Instance != null) Instance.PlayAt(sfx, null, volume, pitchJitter);
        }

        public static void Play(Sfx sfx, Vector3 at, float volume = 1f, float pitchJitter = 0.05f)
        {
            if (Instance != null) Instance.PlayAt(sfx, at, volume, pitchJitter);
        }

        /// <summary>
        /// A missing key keeps the field's current value, so the defaults stand until something is
        /// saved. An exception leaves any fields not yet read unchanged.
        /// </summary>
        public static void LoadSettings()
        {
            try
            {
                MasterVolume = PlayerPrefs.GetFloat("realm.vol.master", MasterVolume);
                MusicVolume = PlayerPrefs.GetFloat("realm.vol.music", MusicVolume);
                SfxVolume = PlayerPrefs.GetFloat("realm.vol.sfx", SfxVolume);
                AmbienceVolume = PlayerPrefs.GetFloat("realm.vol.ambience", AmbienceVolume);
            }
            catch { }
        }

        public static void SaveSettings()
        {
            try
            {
                PlayerPrefs.SetFloat("realm.vol.master", MasterVolume);
                PlayerPrefs.SetFloat("realm.vol.music", MusicVolume);
                PlayerPrefs.SetFloat("realm.vol.sfx", SfxVolume);
                PlayerPrefs.SetFloat("realm.vol.ambience", AmbienceVolume);
                PlayerPrefs.Save();
            }
            catch { }
        }

        /// <summary>
        /// LoadSettings runs before any volume is used. All three looping sources start at zero
        /// volume, so Update fades the town track in.
        /// </summary>
        void Awake()
        {
            Instance = this;
            LoadSettings();
            float t0 = Time.realtimeSinceStartup;
            clips = SfxGen.BuildAll();
            // The town tune builds now; the other two on later frames
            // (Start), so they cost one frame at runtime instead of all three.
            music[MusicGen.Mood.Town] = MusicGen.Build(MusicGen.Mood.Town);
            Debug.Log($"[Realm] effects and town music generated in {(Time.realtimeSinceStartup - t0) * 1000f:0} ms");

            // Every voice starts at priority 0, so a cue of priority 1 or more can steal one once
            // all ten are busy.
            for (int i = 0; i < MaxVoices; i++)
            {
                AudioSource src = NewSource();
                pool.Add(src);
                sourcePriority[src] = 0;
            }

            musicA = NewSource(); musicB = NewSource(); wind = NewSource();
            foreach (AudioSource m in new[] { musicA, musicB, wind })
            {
                m.loop = true;
                m.volume = 0f;
                // Priority 0 is Unity's most important level, so the engine culls these sources
                // last when it runs out of real voices.
                m.priority = 0;
            }
            currentMood = MusicGen.Mood.Town;
            musicA.clip = music[currentMood];
            musicA.Play();
        }

        /// <summary>
        /// Each yield return null waits one frame, so the wind, desert and boss builds land on
        /// separate frames.
        /// </summary>
        IEnumerator Start()
        {
            yield return null;
            wind.clip = MusicGen.Wind();
            wind.Play();
            yield return null;
            music[MusicGen.Mood.Desert] = MusicGen.Build(MusicGen.Mood.Desert);
            yield return null;
            music[MusicGen.Mood.Boss] = MusicGen.Build(MusicGen.Mood.Boss);
        }

        AudioSource NewSource()
        {
            AudioSource s = gameObject.AddComponent<AudioSource>();
            s.playOnAwake = false;
            s.spatialBlend = 0f;            // 2D; distance is applied by hand in PlayAt
            return s;
        }

        void PlayAt(Sfx sfx, Vector3? at, float volume, float pitchJitter)
        {
            if (clips == null || !clips.TryGetValue(sfx, out AudioClip clip)) return;

            if (!Mixes.TryGetValue(sfx, out Mix mix)) mix = new Mix(0.5f, 0.10f, 1);
            float now = Time.unscaledTime;
            // Example: Hit has a 0.07 s cooldown, so a second Hit within 0.07 s of the last one is
            // dropped.
            if (lastPlayed.TryGetValue(sfx, out float last) && now - last < mix.cooldown) return;

            float pan = 0f;
            volume *= mix.vol;
            if (at.HasValue)
            {
                Hero hero = Hero.Instance;
                Camera cam = Camera.main;
                // The ear is the hero, or the main camera if there is no hero, or the world origin
                // if there is neither.
                Vector3 ear = hero != null ? hero.transform.position
                            : cam != null ? cam.transform.position : Vector3.zero;
                float dist = Vector3.Distance(ear, at.Value);
                if (dist > HearingRange) return;
                // Quadratic falloff. At 15 units f is 0.5, so the volume is quartered; at 27 units
                // f is 0.1, so the factor is 0.01.
                float f = 1f - dist / HearingRange;
                volume *= f * f;
                // Sideways offset along the camera's right axis over 16, clamped to ±0.6. A cue 8
                // units to the right pans 0.5, and nothing is hard-panned.
                if (cam != null) pan = Mathf.Clamp(Vector3.Dot(at.Value - ear, cam.transform.right) / 16f, -0.6f, 0.6f);
            }
            // Checked before the settings volumes apply. Example: a Hit at 27 units gives 0.5 ×
            // 0.01 = 0.005 and is skipped.
            if (volume < 0.02f) return;

            // Take a free voice, or steal the lowest-priority one if this cue outranks it.
            AudioSource src = null;
            // The first idle voice in pool order wins.
            foreach (AudioSource p in pool)
                if (!p.isPlaying) { src = p; break; }
            if (src == null)
            {
                AudioSource lowest = null;
                foreach (AudioSource p in pool)
                    if (lowest == null || sourcePriority[p] < sourcePriority[lowest]) lowest = p;
                // Stealing needs a strictly higher priority, so a cue never cuts off another cue
                // of equal rank.
                if (lowest == null || sourcePriority[lowest] >= mix.priority) return;
                src = lowest;
                src.Stop();
            }

            lastPlayed[sfx] = now;
            sourcePriority[src] = mix.priority;
            src.clip = clip;
            // Example at default settings: a Hit at volume 1 gives 0.5 × 0.65 × 0.7 × 0.7 ≈ 0.16.
            src.volume = Mathf.Clamp01(volume * SfxVolume * MasterVolume * VoiceGain);
            src.pitch = 1f + Random.Range(-pitchJitter, pitchJitter);
            src.panStereo = pan;
            src.Play();

            // Ducking lasts for the clip length, capped at 2 s. A shorter cue never cuts a running
            // duck short.
            if (DuckMusic.Contains(sfx))
                duckTimer = Mathf.Max(duckTimer, Mathf.Min(2f, clip.length));
        }

        void Update()
        {
            // Mood: town in the safe zone, desert outside it, boss while a live
            // boss is within hearing range of the hero.
            Hero hero = Hero.Instance;
            MusicGen.Mood mood = MusicGen.Mood.Town;
            float windTarget = 0.15f;
            // With no hero, or while choosing a class, the town track plays with a quiet wind.
            if (hero != null && RealmGame.Current != RealmGame.State.ChooseClass)
            {
                if (!hero.InSafeZone) { mood = MusicGen.Mood.Desert; windTarget = 0.6f; }

                // The first live boss in range sets the Boss mood, which overrides Desert.
                foreach (Enemy e in Enemy.All)
                {
                    if (!e.isBoss || e.Health.Dead) continue;
                    if ((e.transform.position - hero.transform.position).magnitude < HearingRange)
                    {
                        mood = MusicGen.Mood.Boss;
                        windTarget = 0.3f;
                        break;
                    }
                }
            }
            // The weather scales the wind.
            windTarget *= Weather.WindBoost;

            // Flips to the other source and restarts it at zero with the new clip; the previous
            // current source becomes the one fading out. A quick switch back therefore restarts a
            // source that is still fading.
            if (mood != currentMood && music.ContainsKey(mood))
            {
                currentMood = mood;
                usingA = !usingA;
                AudioSource inSource = usingA ? musicA : musicB;
                inSource.clip = music[mood];
                inSource.volume = 0f;
                inSource.Play();
            }

            // Uses unscaled time, so fades keep running while the time scale is zero.
            float dt = Time.unscaledDeltaTime;
            if (duckTimer > 0f) duckTimer -= dt;
            float duck = duckTimer > 0f ? 0.45f : 1f;

            // At default settings the town track sits at 0.40 × 0.7 = 0.28. The desert track sits
            // at 0.21, and ducking drops it to about 0.09.
            float musicLevel = MusicVolume * MasterVolume
                             * (currentMood == MusicGen.Mood.Desert ? 0.75f : 1f) * duck;
            AudioSource cur = usingA ? musicA : musicB;
            AudioSource old = usingA ? musicB : musicA;
            // Moves at 1.2 per second while ducked, so 0.28 falls to 0.126 in about 0.13 s;
            // recovery runs at 0.3 per second.
            cur.volume = Mathf.MoveTowards(cur.volume, musicLevel, dt * (duckTimer > 0f ? 1.2f : 0.3f));
            old.volume = Mathf.MoveTowards(old.volume, 0f, dt * 0.3f);
            // The outgoing source stops once it is silent, which frees it for the next switch.
            if (old.volume <= 0f && old.isPlaying) old.Stop();

            // The wind eases 0.15 per second toward its target, so a change from 0.15 to 0.6 takes
            // 3 s.
            windLevel = Mathf.MoveTowards(windLevel, windTarget, dt * 0.15f);
            wind.volume = windLevel * AmbienceVolume * MasterVolume;
        }

        /// <summary>
        /// Higher priority wins a stolen voice; cooldown is in unscaled seconds.
        /// </summary>
        struct Mix
        {
            public float vol;
            public float cooldown;
            public int priority;

            public Mix(float v, float c, int p)
            {
                vol = v;
                cooldown = c;
                priority = p;
            }
        }
    }
}
