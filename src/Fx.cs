/*
 * Keeps floating combat text and spawns short-lived pulse visuals, and tracks run statistics.
 * DamageNumber appends entries to the shared Texts list, and Tick ages them, lifts them and drops
 * them once they expire. Pulse hands most requests to ImpactFx, but a cylinder with a positive
 * height becomes a primitive driven by FxPulse, which grows, fades and then destroys itself and
 * its material. GameStats adds events into All, and Load snapshots All into atStart so that
 * Session reports only what happened since that load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm {
  public static class Fx {
    public class FloatingText {
      public Vector3 worldPos;
      public string text;
      public Color color;
      public float scale;
      public float age;
      public Kind kind;
      public float drift;
    }
    public enum Kind { Text, Hit, Crit, Heal, Hurt }

    /// <summary>
    /// Shared list with the oldest entry at index 0. DamageNumber caps it at 60 entries, and Tick
    /// removes entries older than TextLife seconds.
    /// </summary>
    public static readonly List<FloatingText> Texts = new List<FloatingText>();
    public const float TextLife = 1.15f;

    public static void DamageNumber(Vector3 pos, string text, Color color, float scale = 1, Kind kind = Kind.Text) {
      // scatter slightly
      pos += new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), 0, UnityEngine.Random.Range(-0.4f, 0.4f));
      Texts.Add(new FloatingText {
        worldPos = pos, text = text, color = color, scale = scale, kind = kind,
        drift = UnityEngine.Random.Range(-1f, 1f),
      });
      // Adding a 61st entry drops the oldest one, so the list never holds more than 60.
      if (Texts.Count > 60) Texts.RemoveAt(0);
    }

    public static void Tick(float dt) {
      // Walks backwards so that RemoveAt(i) does not shift an element that has not been visited
      // yet.
      for (int i = Texts.Count - 1; i >= 0; i--) {
        Texts[i].age += dt;
        // Text rises 1.6 units per second, so over its 1.15 s life it climbs about 1.84 units.
        Texts[i].worldPos += Vector3.up * dt * 1.6f;
        if (Texts[i].age > TextLife) Texts.RemoveAt(i);
      }
    }

    // Expanding/fading pulse.
    // A cylinder with a positive `height` is flattened to a disc.
    public static GameObject Pulse(Vector3 pos, Color color, float fromRadius, float toRadius, float duration, PrimitiveType shape = PrimitiveType.Sphere, float height = -1) {
      // Any shape other than a cylinder, and any height that is zero, negative or NaN, goes to
      // ImpactFx. PulseShape is therefore only reached for flattened cylinders.
      if (shape != PrimitiveType.Cylinder || !(height > 0)) return ImpactFx.Spawn(pos, color, fromRadius, toRadius, duration);
      return PulseShape(pos, color, fromRadius, toRadius, duration, shape, height);
    }

    static GameObject PulseShape(Vector3 pos, Color color, float fromRadius, float toRadius, float duration, PrimitiveType shape, float height) {
      var o = GameObject.CreatePrimitive(shape);
      UnityEngine.Object.Destroy(o.GetComponent<Collider>());
      o.transform.position = pos;
      o.GetComponent<Renderer>().material = Mats.Fx(color);
      var p = o.AddComponent<FxPulse>();
      // Unity's unit primitives are 1 across, so the scale is a diameter: a radius of 2 becomes a
      // scale of 4.
      p.from = fromRadius * 2;
      p.to = toRadius * 2;
      p.duration = duration;
      p.flatHeight = height;
      p.baseColor = color;
      // Applies the starting size and colour immediately, so the first rendered frame is not the
      // primitive's default unit scale.
      p.Apply(0);
      return o;
    }

    // A flat ring flush with the terrain under `pos`.
    public static GameObject Ring(Vector3 pos, Color color, float radius, float duration) {
      // Lifts the ring 0.05 above the terrain. A radius of 5 grows from 1.5 to 5 with a thickness
      // of 0.02.
      pos.y = DuneTerrain.Height(pos) + 0.05f;
      return Pulse(pos, color, radius * 0.3f, radius, duration, PrimitiveType.Cylinder, 0.02f);
    }

    // A readable warning for where a heavy strike will land.
    public static GameObject Telegraph(Vector3 center, Vector3 size, Quaternion rot, Color color, float duration) {
      return TelegraphFx.Line(center, size, rot, color, duration);
    }

    public static GameObject TelegraphCircle(Vector3 center, float radius, Color color, float duration) {
      return TelegraphFx.Circle(center, radius, color, duration);
    }

  }

  // Expands + fades something over its lifetime, then deletes itself.
  public class FxPulse : MonoBehaviour {
    public float from, to, duration = 0.4f;
    public float flatHeight = -1f;
    public bool keepScale, fadeLate;
    public Color baseColor;
    float t;
    Material mat;

    void Awake() { mat = GetComponent<Renderer>().material; }

    public void Apply(float k) {
      if (!keepScale) {
        // Ease-out curve: at k = 0.5 the size is already 75% of the way from `from` to `to`.
        float s = Mathf.Lerp(from, to, 1 - (1 - k) * (1 - k));
        transform.localScale = flatHeight > 0 ? new Vector3(s, flatHeight, s) : Vector3.one * s;
      }
      if (mat == null) mat = GetComponent<Renderer>().material;
      var c = baseColor;
      // In fadeLate or keepScale mode, alpha flickers between 0.35 and 0.75 of the base until k =
      // 0.85, then falls linearly from 0.55 to 0. Otherwise alpha fades linearly as 1 - k.
      c.a = baseColor.a * (fadeLate || keepScale ? (k < 0.85f ? 0.55f + 0.2f * Mathf.Sin(k * 40) : (1 - k) / 0.15f * 0.55f) : 1 - k);
      mat.color = c;
    }

    void Update() {
      t += Time.deltaTime;
      // The 0.01 floor prevents division by zero, and a zero or negative duration finishes within
      // one frame.
      float k = Mathf.Clamp01(t / Mathf.Max(0.01f, duration));
      Apply(k);
      if (k >= 1) Destroy(gameObject);
    }

    void OnDestroy() {
      // Renderer.material returns a per-object instance, so it is destroyed here along with the
      // object.
      if (mat != null) Destroy(mat);
    }
  }

  // Run-wide counters of what actually happened.
  public static class GameStats {
    [Serializable]
    public class Data {
      public int kills, bosses, deaths, potions, looted, gathered, crafted, failed;
      public float dealt, taken, biggestHit, metres, seconds;
      public long goldEarned, goldSpent;

      /// <summary>
      /// Every field is a value type, so the shallow clone is fully independent of the original.
      /// </summary>
      public Data Copy() { return (Data)MemberwiseClone(); }
    }

    public static Data All = new Data();
    static Data atStart = new Data();

    // what happened since the stats were loaded
    public static Data Session {
      // Counters are differences from the load snapshot. biggestHit is a maximum rather than a
      // sum, so it is passed through run-wide.
      get {
        return new Data {
          kills = All.kills - atStart.kills, bosses = All.bosses - atStart.bosses,
          deaths = All.deaths - atStart.deaths, potions = All.potions - atStart.potions,
          looted = All.looted - atStart.looted, gathered = All.gathered - atStart.gathered,
          crafted = All.crafted - atStart.crafted, failed = All.failed - atStart.failed,
          dealt = All.dealt - atStart.dealt, taken = All.taken - atStart.taken,
          metres = All.metres - atStart.metres, seconds = All.seconds - atStart.seconds,
          goldEarned = All.goldEarned - atStart.goldEarned, goldSpent = All.goldSpent - atStart.goldSpent,
          biggestHit = All.biggestHit,
        };
      }
    }

    public static void Kill(bool boss) { All.kills++; if (boss) All.bosses++; }
    public static void Dealt(float d) { All.dealt += d; All.biggestHit = Mathf.Max(All.biggestHit, d); }
    /// <summary>
    /// Negative damage is clamped and adds nothing.
    /// </summary>
    public static void Taken(float d) { All.taken += Mathf.Max(0, d); }
    /// <summary>
    /// A negative amount counts as spending: Gold(-50) adds 50 to goldSpent.
    /// </summary>
    public static void Gold(long earned) { if (earned > 0) All.goldEarned += earned; else All.goldSpent -= earned; }

    public static void Tick(Hero hero, float dt) {
      All.seconds += dt;
      // Clearing hasPos makes the next valid position a fresh start rather than a measured jump.
      if (hero == null) { hasPos = false; return; }
      var p = hero.transform.position;
      if (hasPos) {
        float d = new Vector2(p.x - lastPos.x, p.z - lastPos.z).magnitude;
        // Measures horizontal distance only, and discards any single step of 30 or more.
        if (d < 30f) All.metres += d;   // ignore warps
      }
      lastPos = p; hasPos = true;
    }

    static Vector3 lastPos;
    static bool hasPos;

    /// <summary>
    /// A null save or null stats yields zeroed data. atStart is copied from All so that Session
    /// starts at zero.
    /// </summary>
    public static void Load(SaveData s) { All = s?.stats?.Copy() ?? new Data(); atStart = All.Copy(); hasPos = false; }
    /// <summary>
    /// Stores a copy so that later increments do not alter the saved object.
    /// </summary>
    public static void Store(SaveData s) { s.stats = All.Copy(); }

    public static string Duration(float seconds) {
      var t = TimeSpan.FromSeconds(seconds);
      // For example, 3725 seconds gives "1h 2m" and 125 seconds gives "2m 5s".
      return t.TotalHours >= 1 ? $"{(int)t.TotalHours}h {t.Minutes}m" : $"{t.Minutes}m {t.Seconds}s";
    }
  }
}
