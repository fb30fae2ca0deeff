/*
 * Builds travel points and runs the shared travel sequence. Each Waystone sits in its own list and
 * in Interactables.All while enabled, so the hero's nearest-interactable lookup finds it and the
 * travel menu can list every stone. Interact hands the stone to RealmHUD.OpenTravel. TravelTo
 * plays effects and a fade out, waits, teleports, then fades in, snaps the camera, shows a banner
 * and records the visit. DungeonDoor is a bare interactable that runs the same TravelTo to one
 * fixed point with no menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    // ---------------------------------------------------------------------
    // A travel stone. Activating one opens the travel menu — every
    // destination the game knows, including the stone you're standing on.
    // Destinations are statics so the menu can list them all at once;
    // instances are the ones standing in the world, registered so the
    // hero's [E] prompt finds them.
    // ---------------------------------------------------------------------
    public class Waystone : MonoBehaviour, IInteractable
    {
        // --- The destination board: one code path that sees every stone ---
        public static readonly List<Waystone> All = new List<Waystone>();

        public string id;
        public string displayName;
        public string subtitle;
        private Transform gem;

        public string Prompt { get { return "Travel  ·  " + displayName + " waystone"; } }
        public Vector3 Position { get { return transform.position; } }
        /// <summary>
        /// The traveller lands 3.2 m out along the stone's facing, clear of its 0.9 m collider.
        /// </summary>
        public Vector3 Arrival  { get { return transform.position + transform.forward * 3.2f; } }

        public void Interact()
        {
            RealmHUD.OpenTravel(this);
        }

        void OnEnable()
        {
            // Registration follows enable state, so a disabled or destroyed stone leaves both
            // lists.
            All.Add(this);
            Interactables.All.Add(this);
        }

        void OnDisable()
        {
            All.Remove(this);
            Interactables.All.Remove(this);
        }

        // A stone built anywhere in the world
        public static Waystone Build(Transform parent, string id, string name, string subtitle, Vector3 pos, float yaw)
        {
            // Parented without keeping world position, then placed in world space; yaw alone sets
            // the facing that Arrival uses.
            Transform t = new GameObject("Waystone " + name).transform;
            t.SetParent(parent, false);
            t.SetPositionAndRotation(pos, Quaternion.Euler(0f, yaw, 0f));

            Color stone = new Color(0.16f, 0.14f, 0.12f);
            Color gold  = new Color(0.83f, 0.65f, 0.29f);

            // Plinth and a gold ring, then the prop if there is one, or a
            // pedestal, an obelisk with three gold rings and a capstone.
            Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(0f, 0.15f, 0f), new Vector3(3.2f, 0.15f, 3.2f), stone);
            Mats.Prim(PrimitiveType.Cylinder, t, new Vector3(0f, 0.32f, 0f), new Vector3(2.7f, 0.04f, 2.7f), gold, 1.2f);
            // Uses the art prop when one named TWaystone exists, otherwise builds the obelisk from
            // primitives.
            if (RealmArt.HasProp("TWaystone"))
            {
                RealmArt.Prop("TWaystone", t, t.position + Vector3.up * 0.3f, yaw, 1.2f);
            }
            else
            {
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(0f, 0.75f, 0f), new Vector3(1.3f, 0.8f, 1.3f), stone * 1.2f, 0f, true);
                // The shaft and rings turn 45° about y so their corners line up; the capstone is
                // also tipped 45° on x.
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(0f, 2.6f, 0f), new Vector3(0.75f, 3f, 0.75f), stone * 1.35f).transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                for (int i = 0; i < 3; i++)
                    Mats.Prim(PrimitiveType.Cube, t, new Vector3(0f, 1.6f + i * 0.9f, 0f), new Vector3(0.82f, 0.06f, 0.82f), gold, 1.6f).transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                Mats.Prim(PrimitiveType.Cube, t, new Vector3(0f, 4.2f, 0f), new Vector3(0.5f, 0.5f, 0.5f), gold, 0.8f).transform.localRotation = Quaternion.Euler(45f, 45f, 0f);
            }
            Waystone ws = t.gameObject.AddComponent<Waystone>();
            ws.id = id;
            ws.displayName = name;
            ws.subtitle = subtitle;
            // The floating gem on top.
            ws.gem = Mats.Prim(PrimitiveType.Cube, t, new Vector3(0f, 5.1f, 0f), new Vector3(0.45f, 0.45f, 0.45f), new Color(1f, 0.82f, 0.45f), 5f).transform;

            // A pulsing light so the stone is visible across a dark kingdom.
            Light light = new GameObject("Waystone Light").AddComponent<Light>();
            // At 5.1 m, the same height as the gem's rest position.
            light.transform.SetParent(t, false);
            light.transform.localPosition = new Vector3(0f, 5.1f, 0f);
            light.type = LightType.Point;
            light.color = new Color(1f, 0.78f, 0.4f);
            light.range = 12f;
            light.intensity = 2.4f;
            light.gameObject.AddComponent<LightPulse>();

            FxParticles.Aura(t, new Vector3(0f, 3.2f, 0f), new Color(1f, 0.8f, 0.4f, 0.8f), 1.1f, 14f, 0.12f, true);

            CapsuleCollider col = t.gameObject.AddComponent<CapsuleCollider>();
            // The capsule spans local y 0 to 5, 1.8 m across.
            col.center = new Vector3(0f, 2.5f, 0f);
            col.height = 5f;
            col.radius = 0.9f;
            return ws;
        }

        void Update()
        {
            if (gem == null) return;
            // The gem bobs ±0.15 m around 5.1 with a period of about 3.9 s (2π / 1.6), and spins
            // 60° a second, one turn every 6 s.
            gem.localPosition = new Vector3(0f, 5.1f + Mathf.Sin(Time.time * 1.6f) * 0.15f, 0f);
            gem.localRotation = Quaternion.Euler(45f, Time.time * 60f, 45f);
        }

        public static IEnumerator TravelRoutine(Hero hero, Waystone to)
        {
            // A missing destination ends the coroutine before any effect plays.
            if (to == null) yield break;
            yield return TravelTo(hero, to.Arrival, to.displayName, to.subtitle, to.id);
        }

        public static IEnumerator TravelTo(Hero hero, Vector3 arrival, string title, string subtitle, string visitId)
        {
            if (hero == null) yield break;

            RealmAudio.Play(Sfx.Portal);
            Color gold = new Color(1f, 0.82f, 0.45f, 1f);
            FxParticles.Spiral(hero.transform, gold, 0.9f, 1.1f, 60);
            FxParticles.Implode(hero.transform.position, gold);
            FxParticles.Pillar(hero.transform.position, gold);
            // The 0.6 s wait outlasts the 0.55 passed to FadeOut, so the jump happens once the
            // fade has run.
            RealmHUD.FadeOut(0.55f);
            yield return new WaitForSeconds(0.6f);

            RealmPostFX.Flash = 1.2f;
            hero.Teleport(arrival);
            RealmHUD.FadeIn(0.6f);

            FxParticles.Appear(arrival, gold);
            FxParticles.Eruption(arrival, 2.5f, gold);
            IsoCamera cam = Camera.main != null ? Camera.main.GetComponent<IsoCamera>() : null;
            if (cam != null) cam.SnapTo(hero.transform.position);  // new world, new view
            RealmAudio.Play(Sfx.Blink);
            FxParticles.Pillar(hero.transform.position, new Color(1f, 0.82f, 0.45f, 1f));
            RealmHUD.Banner(title, subtitle, UIKit.Accent2);
            // Recorded last, once the hero already stands at the destination.
            QuestLog.OnVisit(visitId);
        }
    }

    // ---------------------------------------------------------------------
    // A door between worlds — no menu, only a destination.
    // ---------------------------------------------------------------------
    public class DungeonDoor : MonoBehaviour, IInteractable
    {
        public string label;
        public string title;             // the banner that greets the arrival
        public string subtitle;
        public string visitId;           // which visit it counts as
        public Vector3 arrival;

        public string Prompt { get { return label; } }
        public Vector3 Position { get { return transform.position; } }
        public void Interact()
        {
            // The coroutine runs on RealmGame, not on the door, so it keeps going if the door is
            // disabled mid-travel. Without both singletons nothing happens.
            if (RealmGame.Instance != null && Hero.Instance != null)
                RealmGame.Instance.StartCoroutine(Waystone.TravelTo(Hero.Instance, arrival, title, subtitle, visitId));
        }

        void OnEnable() { Interactables.All.Add(this); }
        void OnDisable() { Interactables.All.Remove(this); }

        public static DungeonDoor Create(Transform parent, Vector3 pos, string label,
                                         string title, string subtitle, Vector3 arrival,
                                         string visitId)
        {
            GameObject go = new GameObject("Door " + title);
            go.transform.SetParent(parent, false);
            // Placed in world space after parenting. No mesh or collider is added; Nearest finds
            // the door by its position alone.
            go.transform.position = pos;
            DungeonDoor d = go.AddComponent<DungeonDoor>();
            d.label = label;
            d.title = title;  d.subtitle = subtitle;  d.arrival = arrival;
            d.visitId = visitId;
            return d;
        }
    }
}
