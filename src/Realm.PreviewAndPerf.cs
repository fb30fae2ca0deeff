/*
 * Renders a spinning preview of the hero into a texture and runs an automated frame-time
 * benchmark. PreviewStage keeps one static stage far below the world, with its own camera, lights
 * and plinth. Each Show call reuses that stage and rebuilds the figure only when the class changes
 * or the figure is gone. ShowWardrobe then layers cosmetics on top, rebuilt only when the worn set
 * changes. RealmPerf moves saves to a scratch folder and starts a geared hero. It times five
 * scenes in order, appends one row per scene to a text report, logs and writes it, then quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Profiling;

namespace Realm
{
    public partial class RealmHUD : MonoBehaviour
    {
        sealed partial class SettingsRows
        {
            /// <summary>
            /// c is the column the rows stack in, y is the top of the next row, and rowH is the
            /// height each row consumes; hud supplies the UI scale s.
            /// </summary>
            internal Rect c;
            internal float y, rowH;
            internal RealmHUD hud;

            /// <summary>
            /// Places one row at the current y, then advances y by rowH, so consecutive calls stack
            /// downward; the row is 8 scaled units narrower than the column.
            /// </summary>
            internal Rect Row(string label, string desc)
            {
                Rect row = new Rect(c.x, y, c.width - 8f * hud.s, rowH);
                y += rowH;
                return UIKit.Row(row, label, desc);
            }

            /// <summary>
            /// Draws a toggle in the next row and writes the new state back through v; the return
            /// is true only on the frame the user flipped it, so callers can react to changes
            /// without comparing values themselves.
            /// </summary>
            internal bool Toggle(string label, string desc, ref bool v)
            {
                bool on = UIKit.Toggle(Row(label, desc), v);
                bool changed = on != v;
                v = on;
                return changed;
            }
        }

        internal enum MapLayer { You, Friends, Players, Monsters, Bosses, Quests, Services, Waystones, Gathering, Drops, Landmarks }

        enum TownWin { None, Shop, Bank, Exchange, Quest, Board, Travel, Slayer, Cooking, Contracts, Stable, Furnace, Anvil, Dungeons, Agent, Sawmill, HouseLedger, HouseSpot, Meals, Craft }
    }

    /// <summary>The wardrobe's preview figure: a second hero placed far below the world,
    ///  shot by its own camera through a RenderTexture, lit dark like the stage so the material
    ///  and the found colours decide the look the way they are meant to.</summary>
    public class PreviewStage : MonoBehaviour
    {
        /// <summary>
        /// The single stage shared by every caller; created on first Show and kept alive (only
        /// deactivated) afterwards.
        /// </summary>
        static PreviewStage inst;
        /// <summary>
        /// Class id plus the worn cosmetic ids the figure was last dressed with; null forces the
        /// next ShowWardrobe to rebuild the cosmetics.
        /// </summary>
        static string wornKey;
        /// <summary>
        /// World position of the stage, 400 units below the origin, so the preview camera sees the
        /// plinth rather than the play area.
        /// </summary>
        static readonly Vector3 At = new Vector3(0f, -400f, 0f);
        public RenderTexture rt;
        Camera cam;
        Transform spin;
        HeroClass cls;

        public static PreviewStage Show(HeroClass c, Func<GearSlot, Item> source)
        {
            return Show(c, source, false);
        }

        /// <summary>keepCosmetics leaves the worn cosmetics on the figure; without it a figure
        ///  that carries them is rebuilt bare.</summary>
        static PreviewStage Show(HeroClass c, Func<GearSlot, Item> source, bool keepCosmetics)
        {
            // A plain gear preview must not show cosmetics: a figure that carries a CosmeticRig is
            // destroyed, and spin is nulled straight away because Destroy takes effect later in
            // the frame, which lets the check below rebuild it now. Clearing wornKey makes the
            // next wardrobe view redress it.
            if (!keepCosmetics && inst && inst.spin && inst.spin.GetComponent<CosmeticRig>())
            {
                Destroy(inst.spin.gameObject);
                inst.spin = null;
                wornKey = null;
            }
            // One-time build of the stage: target texture, camera, two lights, plinth and ring,
            // all parented to the root so they move and hide together.
            if (inst == null)
            {
                var root = new GameObject("Preview Stage");
                root.transform.position = At;
                inst = root.AddComponent<PreviewStage>();
                // 512x640 with a 24-bit depth buffer and 4x MSAA; UI code reads it through the
                // public rt field.
                inst.rt = new RenderTexture(512, 640, 24)
                {
                    name = "Preview",
                    antiAliasing = 4
                };
                inst.cam = new GameObject("Preview Camera").AddComponent<Camera>();
                inst.cam.transform.SetParent(root.transform, false);
                inst.cam.transform.localPosition = new Vector3(0f, 1.25f, 4.4f);
                inst.cam.transform.LookAt(At + Vector3.up * 1.05f);
                inst.cam.fieldOfView = 30f;
                inst.cam.nearClipPlane = 0.1f;
                // A far plane of 12 units covers the figure and plinth only, so nothing 400 units
                // above is drawn behind it; the solid dark background fills the rest.
                inst.cam.farClipPlane = 12f;
                inst.cam.clearFlags = CameraClearFlags.SolidColor;
                inst.cam.backgroundColor = new Color(0.06f, 0.05f, 0.04f, 1f);
                inst.cam.targetTexture = inst.rt;
                var key = new GameObject("Preview Light").AddComponent<Light>();
                key.transform.SetParent(root.transform, false);
                key.transform.localPosition = new Vector3(1.6f, 2.6f, 2.4f);
                key.type = LightType.Point;
                key.range = 8f;
                key.intensity = 2.2f;
                key.color = new Color(1.0f, 0.92f, 0.8f);
                var rim = new GameObject("Preview Rim").AddComponent<Light>();
                rim.transform.SetParent(root.transform, false);
                rim.transform.localPosition = new Vector3(-1.8f, 2.2f, -1.6f);
                rim.type = LightType.Point;
                rim.range = 7f;
                rim.intensity = 1.6f;
                rim.color = new Color(1.0f, 0.8f, 0.45f);
                // Plinth: a flattened cylinder 1.6 wide and 0.06 tall, sunk so its top sits at the
                // stage floor.
                Mats.Prim(PrimitiveType.Cylinder, root.transform, new Vector3(0f, -0.06f, 0f), new Vector3(1.6f, 0.06f, 1.6f), new Color(0.12f, 0.1f, 0.08f));
                // A gold ring on the plinth.
                var ring = new GameObject("Plinth Ring");
                ring.AddComponent<MeshFilter>().sharedMesh = CosmeticRig.Torus(0.8f, 0.02f);
                ring.AddComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(0.85f, 0.66f, 0.3f), 0.8f);
                ring.transform.SetParent(root.transform, false);
            }
            // The model is rebuilt only when missing or when a different class is asked for;
            // otherwise the existing figure is reused and only its gear is reattached.
            if (inst.spin == null || inst.cls != c)
            {
                if (inst.spin != null) Destroy(inst.spin.gameObject);
                inst.cls = c;
                inst.spin = new GameObject("Preview Model").transform;
                inst.spin.SetParent(inst.transform, false);
                // The figure starts turned 180 degrees about Y; Update and Turn rotate it from
                // there.
                inst.spin.rotation = Quaternion.Euler(0f, 180f, 0f);
                ModelAnimator mdl = RealmArt.Build(c.ToString(), inst.spin);
                if ((bool)mdl) mdl.Loop("idle");
            }
            // Gear is reattached on every call, even when the model was reused, so the figure
            // follows whatever source reports for each slot.
            GearVisuals.Attach(inst.spin.gameObject, c, source);
            inst.gameObject.SetActive(true);
            inst.cam.enabled = true;
            return inst;
        }

        /// <summary>
        /// Disables the camera as well as the stage so the hidden preview stops rendering into its
        /// texture.
        /// </summary>
        public static void Hide()
        {
            if (inst != null)
            {
                inst.cam.enabled = false;
                inst.gameObject.SetActive(false);
            }
        }

        /// <summary>The wardrobe preview figure: the hero's own gear (via Hero.Equipped) in the
        ///  classic pose, then the worn cosmetics. The cosmetics are only rebuilt when the worn set
        ///  changes or the figure has lost its rig.</summary>
        public static PreviewStage ShowWardrobe(Hero hero)
        {
            // keepCosmetics is true, so an existing rig survives and is refreshed below instead of
            // the whole figure being rebuilt.
            PreviewStage s = Show(hero.def.id, hero.Equipped, true);
            // Example: class id with cosmetics "a" and "b" worn gives the id, a bar, then "a,b";
            // any change in class or worn set changes the key.
            string key = hero.def.id + "|" + string.Join(",", Wardrobe.On);
            if (s.spin)
            {
                // Rebuild when the worn set changed or the rig is missing; the rig goes missing
                // when a plain Show stripped the figure, or when a class change made a new one.
                if (key != wornKey || !s.spin.GetComponent<CosmeticRig>())
                {
                    wornKey = key;
                    CosmeticRig rig = s.spin.GetComponent<CosmeticRig>();
                    if (!rig) rig = s.spin.gameObject.AddComponent<CosmeticRig>();
                    rig.Rebuild();
                }
            }
            return s;
        }

        /// <summary>Turns the figure by the given degrees.</summary>
        public static void Turn(float degrees)
        {
            // Does nothing before the first Show or while no figure exists.
            if (inst != null && inst.spin != null) inst.spin.Rotate(0f, degrees, 0f);
        }


        void Update()
        {
            // Idle spin of 18 degrees per second using unscaled time, so it keeps turning while
            // the game is paused; holding the left mouse button stops it.
            if ((bool)spin && !Input.GetMouseButton(0)) spin.Rotate(0f, 18f * Time.unscaledDeltaTime, 0f);
        }
    }

    /// <summary>Automated performance run: tours a few scenes with a fully geared tester hero
    ///  and reports averaged frame times + the worst frames + draw calls. Device-specific so the
    ///  numbers are comparable across phones and across before/after optimisation builds.</summary>
    public class RealmPerf : MonoBehaviour
    {
        /// <summary>
        /// Awake runs before Start, so the folder is redirected before the benchmark starts a game
        /// that could save.
        /// </summary>
        void Awake()
        {
            // A perf run must never clobber the player's own save: park the save folder in the
            // cache so the real one is untouched.
            RealmSave.Folder = System.IO.Path.Combine(UnityEngine.Application.temporaryCachePath, "perf-saves");
        }

        IEnumerator Start()
        {
            // The tag labels the report and its file name; "-perfTag x" on the command line sets
            // it to x, and without it the run is tagged "now".
            string tag = "now";
            string[] a = System.Environment.GetCommandLineArgs();
            int pi = System.Array.IndexOf(a, "-perfTag");
            if (pi >= 0 && pi + 1 < a.Length) tag = a[pi + 1];
            // Vsync off and no frame cap, so measured frame times show the real cost rather than
            // the display interval.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = -1;
            // Yields one frame before starting the game and one after, so the scene and
            // Hero.Instance exist before the hero is read.
            yield return null;
            RealmGame.Instance.StartGame(ClassDef.All[0], null, -1, null, null);
            yield return null;
            Hero hero = Hero.Instance;
            Admin.AddCombat(hero, 40);
            // Equips a tier-5 rare item in each of the five slots for the hero's class, giving the
            // full geared-hero look for every scene.
            foreach (GearSlot s in new[] { GearSlot.Head, GearSlot.Body, GearSlot.Legs, GearSlot.Offhand, GearSlot.Weapon })
            {
                Item g = Combat.Create(5, s, Rarity.Rare, hero.def.id);
                hero.bag.Add(g);
                hero.Equip(g);
            }
            var report = new System.Text.StringBuilder();
            // Header row: tag, local time, resolution, GPU and CPU, so reports from different
            // devices and runs can be told apart.
            report.AppendLine($"Realm perf  ·  {tag}  ·  {System.DateTime.Now:yyyy-MM-dd HH:mm}  ·  {Screen.width}x{Screen.height}  ·  {SystemInfo.graphicsDeviceName}  ·  {SystemInfo.processorType}");
            report.AppendLine($"scene                      avg ms   fps   1%low ms  worst ms  draws  batches  mono MB");
            // Each Scene call is a coroutine that runs about ten seconds and appends one report
            // row; they run one after another in this order.
            yield return Scene(report, "castle", Regions.CastleCenter + new Vector3(0, 0, -20), false, false);
            yield return Scene(report, "dunes-combat", new Vector3(40, 0, -30), true, false);
            yield return Scene(report, "family-park", Regions.ParkCenter + new Vector3(0, 0, -30), false, false);
            yield return Scene(report, "empty-quarter", Frontier.All[3].center + new Vector3(0, 0, -20), false, false);
            // Scene grants and wears the cosmetics and never removes them, so this scene runs last
            // and the earlier ones are measured without them.
            yield return Scene(report, "castle-cosmetics", Regions.CastleCenter + new Vector3(0, 0, -20), false, true);
            Debug.Log("[Realm] PERF\n" + report);
            // File write failures are ignored; the report is already in the log above.
            try { System.IO.File.WriteAllText(System.IO.Path.Combine(Application.dataPath, "perf-" + tag + ".txt"), report.ToString()); } catch { }
            Application.Quit(0);
        }

        /// <summary>
        /// Times one location for about ten seconds, then appends avg ms, fps, 1%-low ms, worst ms,
        /// mean draw calls and batches, and managed heap MB as one fixed-width row.
        /// </summary>
        IEnumerator Scene(System.Text.StringBuilder report, string name, Vector3 at, bool combat, bool cosmetics)
        {
            Hero hero = Hero.Instance;
            hero.Teleport(at);
            IsoCamera iso = Camera.main != null ? Camera.main.GetComponent<IsoCamera>() : null;
            if (iso != null) iso.SnapTo(at);
            // Cosmetic worst case: grant and wear a set of the heavier cosmetics, then refresh the figure.
            if (cosmetics)
            {
                foreach (string k in new[] { "wings_neon", "bisht_royal", "aura_royal", "crown_halo_gold" })
                {
                    Wardrobe.Grant(k);
                    Wardrobe.On[(int)Wardrobe.Get(k).slot] = k;
                }
                Wardrobe.Refresh(hero);
            }
            // Combat scenes spawn 12 enemies on a ring 6 units round the spot, alternating
            // scorpion and sand lizard.
            if (combat)
                for (int i = 0; i < 12; i++)
                {
                    // 2π/12 apart: enemy 3 sits at 90 degrees, 6 units along +Z from the centre.
                    float ang = i * Mathf.PI * 2f / 12f;
                    Enemy.Spawn(i % 2 == 0 ? EnemyType.Scorpion : EnemyType.SandLizard, at + new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)) * 6f, 1);
                }
            float t = 0f;
            var times = new List<float>(2048);
            // Reads the renderer's per-frame draw call and batch counters; Valid stays false where
            // they are not available, and the report then shows "n/a".
            var draws = Unity.Profiling.ProfilerRecorder.StartNew(Unity.Profiling.ProfilerCategory.Render, "Draw Calls Count");
            var batches = Unity.Profiling.ProfilerRecorder.StartNew(Unity.Profiling.ProfilerCategory.Render, "Batches Count");
            long drawSum = 0, batchSum = 0;
            int frames = 0;
            // Ten seconds of unscaled time, however many frames that takes.
            while (t < 10f)
            {
                float ft = Time.unscaledDeltaTime;
                t += ft;
                // Health is refilled every frame so the hero cannot die in the middle of a
                // measurement.
                hero.Health.current = hero.Health.max;
                // circle plus periodic attack commands, so both movement and melee are exercised
                float a2 = t * 0.6f;
                Vector3 step = at + new Vector3(Mathf.Cos(a2), 0, Mathf.Sin(a2)) * 5f;
                // In combat the first second of every two attacks and the next second walks;
                // without combat the hero only walks.
                if (combat && t % 2f < 1f)
                {
                    Enemy nearest = null;
                    // 99 is the search radius: living enemies farther away than that are ignored.
                    float bd = 99f;
                    foreach (Enemy e in Enemy.All)
                    {
                        float d = (e.transform.position - hero.transform.position).magnitude;
                        if (!e.Health.Dead && d < bd) { bd = d; nearest = e; }
                    }
                    if (nearest != null) hero.CommandAttack(nearest);
                }
                else hero.CommandMove(step);
                // With a 10-second loop, about 8 seconds of frames are measured.
                if (t > 2f) // drop the warm-up seconds
                {
                    times.Add(ft * 1000f);
                    if (draws.Valid) drawSum += draws.LastValue;
                    if (batches.Valid) batchSum += batches.LastValue;
                    frames++;
                }
                yield return null;
            }
            // Sorted ascending so the slowest frames sit at the end for the 1%-low and worst
            // figures.
            times.Sort();
            float avg = 0f; foreach (float x in times) avg += x; avg /= Mathf.Max(1, times.Count);
            float low = 0f;
            // The 1% low is the mean of the slowest hundredth, at least one frame: 480 samples
            // gives n1 = 4, the four longest frames averaged. With no samples the loop is skipped
            // and low stays 0.
            int n1 = Mathf.Max(1, times.Count / 100);
            for (int i = Mathf.Max(0, times.Count - n1); i < times.Count; i++) low += times[i];
            low /= n1;
            float worst = times.Count > 0 ? times[times.Count - 1] : 0f;
            // Integer mean per measured frame, e.g. 48,000 draws over 480 frames gives 100.
            string dr = draws.Valid && frames > 0 ? (drawSum / frames).ToString() : "n/a";
            string ba = batches.Valid && frames > 0 ? (batchSum / frames).ToString() : "n/a";
            float mono = (float)UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong() / (1024 * 1024);
            // fps comes from the mean frame time: 16.67 ms gives 60; the 0.01 floor avoids
            // dividing by zero when nothing was sampled.
            report.AppendLine($"{name,-25} {avg,7:F2} {1000f / Mathf.Max(0.01f, avg),5:F0} {low,9:F2} {worst,9:F2} {dr,6} {ba,8} {mono,8:F1}");
            // Removes enemies within 20 units of the spot, including those spawned here, so they
            // do not load the next scene; ToArray copies the list first because destroying can
            // alter Enemy.All.
            foreach (Enemy e in Enemy.All.ToArray()) if ((e.transform.position - at).magnitude < 20f) Destroy(e.gameObject);
            draws.Dispose();
            batches.Dispose();
            yield return null;
        }
    }
}
