/*
 * Runs a timed lap for the player, and adds a board that opens the guide when read. CamelRace
 * registers itself with Interactables while enabled. Interact starts the clock, and Update then
 * moves the next index through each checkpoint in turn and finally back to the component's own
 * position. At the finish it pays gold and stores a best time in PlayerPrefs. Start builds a pole
 * and flag at every checkpoint, so checkpoints must be assigned before the first frame, as
 * DistrictBuilder does right after AddComponent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>Shakhbout's race course against your own best time. Start, round three flags, back through the gate.</summary>
    public class CamelRace : MonoBehaviour, IInteractable
    {
        public Vector3[] checkpoints;
        /// <summary>
        /// -1 means idle. 0 to checkpoints.Length - 1 is the flag being sought, and
        /// checkpoints.Length means the gate is next.
        /// </summary>
        int next = -1;
        float startedAt;
        readonly List<GameObject> flags = new List<GameObject>();

        public string Prompt => next < 0 ? "Start a camel race  ·  best " + Best() : "Racing!";
        public Vector3 Position => transform.position;

        void OnEnable() => Interactables.All.Add(this);
        void OnDisable() => Interactables.All.Remove(this);

        static string Best()
        {
            // A stored 0, which is also the default when nothing is saved, counts as no best.
            float b = PlayerPrefs.GetFloat("realm.camelBest", 0f);
            return b > 0 ? $"{b:0.0}s" : "none yet";
        }

        void Start()
        {
            // a pole with a red flag at each checkpoint
            foreach (var p in checkpoints)
            {
                var flag = new GameObject("Race flag");
                flag.transform.SetParent(transform, true);
                // The parent keeps world space, so each checkpoint is taken as a world position.
                flag.transform.position = p;
                Mats.Prim(PrimitiveType.Cylinder, flag.transform, new Vector3(0, 2.5f, 0), new Vector3(0.15f, 2.5f, 0.15f), new Color(0.9f, 0.9f, 0.9f));
                Mats.Prim(PrimitiveType.Cube, flag.transform, new Vector3(0.7f, 4.4f, 0), new Vector3(1.4f, 0.9f, 0.05f), new Color(0.85f, 0.15f, 0.15f), 0.4f);
                flags.Add(flag);
            }
        }

        public void Interact()
        {
            if (next >= 0) return;                                                // already racing
            next = 0;
            startedAt = Time.time;
            RealmGame.Toast("The race is on! Round the three red flags and back through the gate.", new Color(1, 0.8f, 0.4f));
            RealmAudio.Play(Sfx.Click, 1f, 0.05f);
        }

        void Update()
        {
            var hero = Hero.Instance;
            if (next < 0 || hero == null) return;
            float elapsed = Time.time - startedAt;
            // Standing outside every district gives a null district, which also fails the id test
            // and ends the run.
            if (elapsed > 240 || hero.Health.Dead || DistrictBuilder.At(hero.transform.position)?.id != "shakhbout")
            { next = -1; RealmGame.Toast("Race abandoned."); return; }            // running out of time, dying or leaving the district voids the run
            var target = next < checkpoints.Length ? checkpoints[next] : transform.position;
            // Height is zeroed, so only horizontal distance counts. With 3 flags, next runs 0, 1
            // and 2, and then 3 targets the gate.
            Vector3 d = target - hero.transform.position; d.y = 0;
            if (d.magnitude > 8f) return;
            if (next < checkpoints.Length)
            {
                next++;
                FxParticles.Appear(target, new Color(1, 0.8f, 0.4f));
                RealmGame.Toast($"Flag {next} / {checkpoints.Length}  ·  {elapsed:0.0}s");
            }
            else                                                                  // back through the gate: the time is the score
            {
                next = -1;
                float best = PlayerPrefs.GetFloat("realm.camelBest", 0f);
                // Each second costs 60 gold from 9000. A 60 s run pays 5400, and from about 136.7
                // s onward the clamp holds the reward at 800.
                int reward = Mathf.RoundToInt(Mathf.Clamp(9000f - elapsed * 60f, 800f, 9000f));
                hero.gold += reward;
                // The best is read before this run can overwrite it.
                bool record = best <= 0 || elapsed < best;
                if (record) PlayerPrefs.SetFloat("realm.camelBest", elapsed);
                RealmGame.Toast($"Finished in {elapsed:0.0}s{(record ? "  ·  a new best!" : "")}  ·  +{reward:N0} gold", new Color(1, 0.85f, 0.4f));
                RealmAudio.Play(Sfx.Coin, 1f, 0.05f);
                RealmGame.SaveSoon();
            }
        }
    }

    /// <summary>The 1-99 skilling guide board: reading it opens the guide tab.</summary>
    public class SkillGuideBoard : MonoBehaviour, IInteractable
    {
        public string Prompt => "Read  ·  the 1-99 skilling guide";
        public Vector3 Position => transform.position;
        public void Interact() => RealmHUD.OpenGuide();
        void OnEnable() => Interactables.All.Add(this);
        void OnDisable() => Interactables.All.Remove(this);
    }
}
