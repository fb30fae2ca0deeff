using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    // Another online player: a proper body under you - animated, wearing their gear,
    // astride their mount, a name card with their health - that shows exactly what it's doing.
    public class RemotePlayer : MonoBehaviour
    {
        /// <summary>
        /// Playback runs 0.12 s behind, so a new sample usually exists on each side of the time
        /// being drawn.
        /// </summary>
        const float Delay = 0.12f;   // a fraction of a second behind reality; hides the network
        public string user, displayName;
        public HeroClass cls;
        public int lvl;
        public bool inParty;
        public float lastSeen;
        public string bubble;        // a floating line of words
        public float bubbleUntil;

        Transform body, mountRoot;
        ModelAnimator modelAnim, mountAnim;
        FalconRig falcon;
        GearVisuals gear;
        RiderPose pose;
        int anim;                     // what they're doing, as the server says; 4 is dead
        public int gearScore;         // their gear score, for the Who's Here board

        readonly List<Sample> buf = new List<Sample>();
        readonly Dictionary<GearSlot, Item> worn = new Dictionary<GearSlot, Item>();
        string mount = "";
        float hipHeight = -1f;

        public bool Dead { get { return anim == 4; } }

        public static RemotePlayer Spawn(string user, string name, HeroClass cls, Vector3 at)
        {
            var go = new GameObject("Player - " + name); go.transform.position = at;
            var rp = go.AddComponent<RemotePlayer>();
            rp.user = user; rp.displayName = name; rp.cls = cls; rp.lastSeen = Time.time;
            rp.body = new GameObject("Body").transform; rp.body.SetParent(go.transform, false);
            rp.modelAnim = RealmArt.Build(cls.ToString(), rp.body, 1f);
            rp.gear = GearVisuals.Attach(rp.body.gameObject, cls, s => rp.worn.TryGetValue(s, out var it) ? it : null);
            // they look alive from here - bars above their head
            if (rp.modelAnim != null) CharacterLife.Attach(go, rp.modelAnim.transform, 9f);
            rp.mountRoot = new GameObject("Mount").transform; rp.mountRoot.SetParent(go.transform, false);
            rp.pose = go.AddComponent<RiderPose>();
            rp.pose.remote = true;
            rp.inParty = RealmOnline.IsPartyMember(user);
            return rp;
        }

        struct Sample { public float t; public Vector3 p; public float yaw; }

        // New news from the server: where they are, what they look like now, what they're on
        public void Push(Vector3 p, float yaw, int a, string m, float life, int level)
        {
            lastSeen = Time.time;
            buf.Add(new Sample { t = Time.time, p = p, yaw = yaw });
            // Only the newest 30 samples are kept.
            if (buf.Count > 30) buf.RemoveRange(0, buf.Count - 30);
            hp = life; lvl = level;
            if (a != anim)
            {
                // The death animation plays only on the change into 4, not on every update while
                // dead.
                if (a == 4 && modelAnim != null) modelAnim.OneShot("death");   // they've dropped
                anim = a;
            }
            // The mount is rebuilt only when the id changes, since rebuilding destroys the old
            // model.
            if (m != mount) SetMount(m);
        }

        void SetMount(string id)
        {
            mount = id ?? "";
            for (int i = mountRoot.childCount - 1; i >= 0; i--) Destroy(mountRoot.GetChild(i).gameObject);
            mountAnim = null; falcon = null;
            var m = Mounts.Get(mount);
            pose.riding = m != null;
            // The hip height is measured once, with the body back at zero, so a saddle offset
            // never feeds into it.
            if (hipHeight < 0) { body.localPosition = Vector3.zero; hipHeight = pose.HipHeight; }
            if (m == null) { body.localPosition = Vector3.zero; return; }
            mountRoot.localPosition = Vector3.up * m.hover;
            Mounts.Build(m, mountRoot, out mountAnim, out falcon);
            // Example: saddle 1.2, hover 0.3, hip 0.9 puts the body at 0.7.
            body.localPosition = Vector3.up * (m.saddle + m.hover - hipHeight + 0.1f);
        }

        public Item Worn(GearSlot s) { Item it; return worn.TryGetValue(s, out it) ? it : null; }

        // What they wear, from the server: a number per slot, tier * 10 + rarity
        public void ApplyLook(object look)
        {
            worn.Clear();
            gearScore = (int)MiniJson.N(look, "gs", -1);
            foreach (GearSlot s in System.Enum.GetValues(typeof(GearSlot)))
            {
                double v = MiniJson.N(look, s.ToString().ToLowerInvariant(), -1);
                if (v < 0) continue;
                int i = (int)v;
                // Example: 23 gives tier 2, rarity 3. Rarity is held to 0–4 and tier to the known
                // tiers; a negative value means the slot is empty.
                int tier = i / 10, rar = Mathf.Clamp(i % 10, 0, 4);
                worn[s] = Combat.Create(Mathf.Clamp(tier, 0, Combat.Tiers.Length - 1), s, (Rarity)rar, cls);
            }
            if (gear != null) gear.Refresh(true);
            // A "gs" of -1 means the field was missing.
            if (gearScore < 0)   // an older server that doesn't send it - work it out here
            {
                gearScore = 0;
                foreach (var it in worn.Values) gearScore += GearScore.Item(it, cls);
            }
        }

        // They say something - a line floats above them for a moment
        public float hp = 1f;
        public void Bubble(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Example: 10 characters gives 3.1 s. The time is held between 3 and 8 s, so 100
            // characters stays up for 8 s.
            bubble = text; bubbleUntil = Time.time + Mathf.Clamp(2.5f + text.Length * 0.06f, 3f, 8f);
        }

        // They cast something: the body plays the cast, and the ground wears the ring
        public void ShowCast(int k, Vector3 at)
        {
            if (modelAnim == null) return;
            var defs = ClassDef.Get(cls);
            // 15 is checked before the range test on skill indexes.
            if (k == 15) { modelAnim.OneShot("attack", 1.2f); return; }   // the basic attack
            if (k < 0 || k >= defs.skills.Length) return;
            var def = defs.skills[k];
            // Turns toward the target only if it is more than 0.1 m away on the ground, since a
            // zero direction can't be looked along.
            transform.rotation = Quaternion.LookRotation(Flat(at - transform.position).sqrMagnitude > 0.01f
                ? Flat(at - transform.position) : transform.forward);
            modelAnim.OneShot(def.kind == SkillKind.MeleeArc ? "attack2" : def.kind == SkillKind.Dash ? "roll" : "cast", 1.4f);
            at.y = DuneTerrain.Height(at);
            var c = def.color; c.a = 0.55f;
            Fx.Pulse(at + Vector3.up * 0.6f, c, 0.4f, Mathf.Max(1.2f, def.radius), 0.35f);
        }
        static Vector3 Flat(Vector3 v) { v.y = 0; return v; }

        void Update()
        {
            if (buf.Count == 0) return;
            // Play them back a little in the past, between the two samples around now
            float t = Time.time - Delay;
            Vector3 p = buf[buf.Count - 1].p; float yaw = buf[buf.Count - 1].yaw;
            // Walks back from the newest sample to the first one at or before t. With a single
            // sample, or none old enough, the newest position is used.
            for (int i = buf.Count - 1; i > 0; i--)
            {
                if (buf[i - 1].t <= t)
                {
                    var a = buf[i - 1]; var b = buf[i];
                    // The floor avoids dividing by zero when two samples share a time.
                    float k = Mathf.Clamp01((t - a.t) / Mathf.Max(0.001f, b.t - a.t));
                    // Jumps of more than 8 m (64 squared) snap straight there instead of sliding.
                    p = (b.p - a.p).sqrMagnitude > 64f ? b.p : Vector3.Lerp(a.p, b.p, k);   // a teleport, just take it
                    yaw = Mathf.LerpAngle(a.yaw, b.yaw, k);
                    break;
                }
            }
            // Speed is measured from this frame's move, before the position is set.
            float speed = (p - transform.position).magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
            transform.position = p;
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);

            bool moving = speed > 0.5f && anim != 4;
            if (modelAnim != null && anim != 4 && !modelAnim.InOneShot)
            {
                // Mounted riders always loop idle, whatever the speed.
                if (mount.Length > 0) modelAnim.Loop("idle");   // astride something - the legs are folded
                else modelAnim.Loop(moving ? "move" : "idle", moving ? Mathf.Clamp(speed / 6.5f, 0.6f, 1.6f) : 1f);
            }
            if (mountAnim != null) mountAnim.Loop(moving ? "move" : "idle", moving ? Mathf.Max(0.8f, speed / 9f) : 1f);
            if (falcon != null) falcon.moving = moving;
        }
    }
}
