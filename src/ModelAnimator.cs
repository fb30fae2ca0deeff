/*
 * Drives a character's pose in one of two ways. For a rigged model, Init builds a PlayableGraph
 * whose mixer has one input per clip. Loop picks the looping clip, OneShot lays a clip over it for
 * a set time, and Update fades the mixer weights toward the current clip, returning to the
 * locomotion clip when the one-shot timer runs out. For a sculpt, InitSculpt routes every call to
 * plain fields that SculptUpdate turns into a bob, sway or lean on the transform each frame. Die
 * and Revive set a frozen or dead state that blocks new clips until revive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace Realm
{
    // The clips blend on one animator: locomotion loops underneath, one-shot actions (attack, hit) play over it and
    // return, and a death freezes the body where it fell.
    public class ModelAnimator : MonoBehaviour
    {
        /// <summary>
        /// Parallel to playables and entry.clips: index i is the same clip in all three, which
        /// Index relies on.
        /// </summary>
        readonly List<string> roles = new List<string>();
        readonly List<AnimationClipPlayable> playables = new List<AnimationClipPlayable>();
        /// <summary>
        /// Indexes into playables, with -1 meaning none; current holds the blend weight, and
        /// locomotion is where a finished one-shot returns.
        /// </summary>
        int current = -1, locomotion = -1;
        float fadeSpeed = 8f;
        RealmArt.Entry entry;
        PlayableGraph graph;
        AnimationMixerPlayable mixer;
        /// <summary>
        /// Seconds until a one-shot hands back to locomotion; while above zero the one-shot keeps
        /// current.
        /// </summary>
        float oneShotLeft;
        bool frozen;
        float[] weights = new float[0];
        bool sculpt, dead;
        float height = 2f;
        string loopRole = "idle";
        float loopSpeed = 1f;
        /// <summary>
        /// Set on the first clipless lean, so leanBase keeps the resting rotation rather than one
        /// caught mid-lean.
        /// </summary>
        bool leanReady;
        Quaternion leanBase;
        float shotT, shotLen;
        float deadT;
        string shotRole;
        Vector3 basePos;
        Quaternion baseRot;

        // The sculpt rig is procedural, so every clip but death exists on it.
        public bool Has(string role) { return sculpt ? role != "death" : roles.Contains(role); }

        public bool InOneShot { get { return oneShotLeft > 0f; } }

        // A sculpt creature animates itself: a walk bob, an idle sway and short procedural jabs instead of baked
        // clips.
        public void InitSculpt(float h)
        {
            sculpt = true;
            // Floored at 0.5; it scales the bob, lift and push distances below.
            height = Mathf.Max(0.5f, h);
            basePos = transform.localPosition;
            baseRot = transform.localRotation;
        }

        void SculptUpdate()
        {
            float dt = Time.deltaTime;
            // Offsetting by x puts creatures standing apart out of step with each other.
            float t = Time.time + basePos.x * 3.1f;
            Vector3 pos = basePos;
            Vector3 euler = Vector3.zero;
            if (dead)
            {
                deadT += dt;
                // Quadratic ease over 1.1 s to an 82 degree roll: at 0.55 s e is 0.5 and the roll
                // is 20.5 degrees.
                float e = Mathf.Clamp01(deadT / 1.1f);
                euler.z = 82f * e * e;
            }
            else
            {
                bool moving = loopRole == "move" || loopRole == "run" || loopRole == "walk";
                float spd = moving ? 5.5f * Mathf.Clamp(loopSpeed, 0.6f, 2f) : 1.3f;
                if (moving)
                {
                    pos.y += Mathf.Abs(Mathf.Sin(t * spd)) * 0.025f * height;
                    euler.z = Mathf.Sin(t * spd) * 3f;
                    euler.x = 5f;
                }
                else
                {
                    euler.x = Mathf.Sin(t * spd) * 0.8f;
                    euler.y = Mathf.Sin(t * 0.37f) * 2f;
                }
                if (oneShotLeft > 0f)
                {
                    oneShotLeft -= dt;
                    shotT += dt;
                    // Rises from 0 to 1 and back over shotLen, so each jab ends where it started.
                    float k = Mathf.Sin(Mathf.Clamp01(shotT / shotLen) * Mathf.PI);
                    if (shotRole == "hit")
                        euler.x -= 9f * k;
                    else if (shotRole == "roar" || shotRole == "greet")
                    {
                        euler.x -= 12f * k;
                        pos.y += 0.03f * height * k;
                    }
                    else
                    {
                        euler.x += 16f * k;
                        pos.z += 0.12f * height * k;
                    }
                }
            }
            transform.localPosition = pos;
            // Rebuilt from the rest pose every frame, so offsets never accumulate.
            transform.localRotation = Quaternion.Euler(euler) * baseRot;
        }

        public void Init(RealmArt.Entry e, Animator animator)
        {
            entry = e;
            graph = PlayableGraph.Create("Realm " + e.key);
            // GameTime follows Time.timeScale, so a sped-up clock speeds the clips too.
            graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
            mixer = AnimationMixerPlayable.Create(graph, e.clips.Count);
            for (int i = 0; i < e.clips.Count; i++)
            {
                var clip = AnimationClipPlayable.Create(graph, e.clips[i]);
                graph.Connect(clip, 0, mixer, i);
                // Every input starts silent; Update fades in whichever one is current.
                mixer.SetInputWeight(i, 0f);
                roles.Add(e.roles[i]);
                playables.Add(clip);
            }
            AnimationPlayableOutput.Create(graph, "Anim", animator).SetSourcePlayable(mixer);
            graph.Play();
            Loop("idle");
        }

        void OnDestroy()
        {
            // A PlayableGraph's resources are released only by Destroy, not along with the
            // component.
            if (graph.IsValid()) graph.Destroy();
        }

        int Index(string role) { return roles.IndexOf(role); }

        // The shared locomotion loop. speed is the move rate, so walking and sprinting read faster.
        public void Loop(string role, float speed = 1f)
        {
            if (sculpt) { loopRole = role; loopSpeed = speed; return; }
            if (frozen) return;
            int i = Index(role);
            if (i < 0) i = Index("idle");
            if (i < 0) return;
            locomotion = i;
            playables[i].SetSpeed(speed);
            // During a one-shot the new loop is only recorded; Update switches to it when the
            // timer runs out.
            if (oneShotLeft > 0f) return;
            current = i;
        }

        // Plays a one-shot (attack, hit, death) by clip when there is one, or by a lean when there is not.
        public float OneShot(string role, float speed = 1f)
        {
            if (sculpt)
            {
                if (dead) return 0f;
                shotRole = role;
                shotT = 0f;
                // Example: a hit at speed 2 lasts 0.35 / 2 = 0.175 s. Speed is floored at 0.3, so
                // a slow rate stretches a jab by at most about 3.3 times.
                shotLen = (role == "hit" ? 0.35f : (role == "roar" || role == "greet" ? 1.1f : 0.65f)) / Mathf.Max(0.3f, speed);
                oneShotLeft = shotLen;
                return shotLen;
            }
            if (frozen) return 0f;
            int i = Index(role);
            if (i < 0)
            {
                // With no clip, these four roles get a pitch lean that Update runs. shotLen is set
                // but oneShotLeft is not, so InOneShot stays false during the lean.
                if (role == "attack" || role == "attack2" || role == "hit" || role == "roar")
                {
                    if (!leanReady) { leanBase = transform.localRotation; leanReady = true; }
                    shotRole = role;
                    shotT = 0f;
                    shotLen = (role == "hit" ? 0.35f : 0.6f) / Mathf.Max(0.3f, speed);
                    return shotLen;
                }
                return 0f;
            }
            var p = playables[i];
            p.SetTime(0d);
            p.SetSpeed(speed);
            current = i;
            float length = entry.clips[i].length / Mathf.Max(0.05f, speed);
            // Hands back at 92% so the fade overlaps the clip's tail: a 1.2 s clip at speed 2
            // lasts 0.6 s and returns after 0.552 s.
            oneShotLeft = length * 0.92f;
            return length;
        }

        public void Interrupt()
        {
            if (sculpt) { oneShotLeft = 0f; return; }
            // Cuts a clip one-shot only once its playable time is past 35% of the clip length, for
            // example after 0.35 s of a 1 s clip.
            if (oneShotLeft > 0f && current >= 0 && playables[current].GetTime() > entry.clips[current].length * 0.35f)
            {
                oneShotLeft = 0f;
                if (!frozen) current = locomotion;
            }
        }

        // Plays the death clip when there is one and freezes the body on it.
        public void Die()
        {
            if (sculpt) { dead = true; return; }
            // Cleared first because OneShot refuses to start while frozen.
            frozen = false;
            if (Index("death") >= 0)
            {
                OneShot("death");
                // Keeps the death clip as current indefinitely, and Update stops it on its last
                // frame.
                oneShotLeft = 9999f;
            }
            frozen = true;
        }

        public void Revive()
        {
            if (sculpt) { dead = false; deadT = 0f; return; }
            frozen = false;
            oneShotLeft = 0f;
            current = Index("idle");
        }

        void Update()
        {
            if (sculpt) { SculptUpdate(); return; }
            if (!graph.IsValid()) return;
            if (leanReady && shotRole != null)
            {
                shotT += Time.deltaTime;
                float k = Mathf.Clamp01(shotT / Mathf.Max(0.05f, shotLen));
                float arc = Mathf.Sin(k * Mathf.PI);
                float lean = shotRole == "hit" ? -9f * arc : (shotRole == "roar" ? -12f * arc : 14f * arc);
                transform.localRotation = Quaternion.Euler(lean, 0f, 0f) * leanBase;
                if (k >= 1f) { shotRole = null; transform.localRotation = leanBase; }
            }
            if (oneShotLeft > 0f)
            {
                oneShotLeft -= Time.deltaTime;
                if (oneShotLeft <= 0f && !frozen) current = locomotion;
            }
            // Holding speed at zero once the clip time reaches its length leaves the body on the
            // final pose.
            if (frozen && current >= 0 && playables[current].GetTime() >= entry.clips[current].length)
                playables[current].SetSpeed(0);
            float step = Time.deltaTime * fadeSpeed;
            float total = 0f;
            if (weights.Length != playables.Count) weights = new float[playables.Count];
            for (int i = 0; i < playables.Count; i++)
            {
                // Each weight moves at most fadeSpeed per second, so a full crossfade takes 1/8 s.
                weights[i] = Mathf.MoveTowards(mixer.GetInputWeight(i), i == current ? 1f : 0f, step);
                total += weights[i];
            }
            for (int i = 0; i < playables.Count; i++)
                mixer.SetInputWeight(i, total > 0f ? weights[i] / total : (i == current ? 1f : 0f));
        }
    }
}
