/*
 * Tracks scripted quests through a stage number and a progress count, driven by game events.
 * Gather, Kill, Talk and Use each scan the shared All list and call Advance on quests whose
 * current step matches the event. Advance moves on to the next step, runs onDone after the last
 * one and schedules a save. Load and Store carry each quest's stage and progress to and from save
 * data as id:stage:progress strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>A story quest, offered by talking to its giver. Objectives count ONLY while
    /// Stage >= 0, so nothing counts retroactively.</summary>
    public class StoryQuest
    {
        public string id;
        public string name;
        public string giver;
        public string lore;            // what the giver says when handing it over
        public Step[] steps;
        public int Stage = -1;         // -1 offered · 0..n-1 active · n done
        /// <summary>
        /// Counts toward the current step and is reset to 0 whenever the stage changes, so any
        /// excess past count is dropped.
        /// </summary>
        public int Progress;
        public Action onDone;

        public class Step
        {
            public string text;         // "Rough out twelve planks"
            public string kind;         // gather · talk · build · kill
            public string target;       // item id · NPC name · object id
            public int count;
            public (string item, int n)[] mats; // build step: materials consumed ("twig", 8)
            public int xp;              // build step: flat XP on completion
        }

        public bool Active => Stage >= 0 && Stage < steps.Length;
        public bool Done => Stage >= steps.Length;
        public Step Current => Active ? steps[Stage] : null;
        /// <summary>
        /// A count of 1 or less shows only the step text, without a tally.
        /// </summary>
        public string Objective => Active
            ? Current.text + (Current.count > 1 ? $"  ·  {Progress} / {Current.count}" : "")
            : null;

        public static readonly List<StoryQuest> All = new List<StoryQuest>();

        /// <summary>
        /// Adds n and, once Progress reaches the step's count, moves to the next step. Finishing
        /// the last step invokes onDone and saves, without the step sound or feed; otherwise the
        /// new current step is announced. Quests that are not active ignore the call.
        /// </summary>
        public void Advance(int n)
        {
            if (!Active) return;
            Progress += n;
            if (Progress >= Current.count)
            {
                Stage++; Progress = 0;
                if (Done) { onDone?.Invoke(); RealmGame.SaveSoon(); return; }
                RealmAudio.Play(Sfx.Pickup, 1, .05f);
                RealmHUD.Feed($"{name}: {Current.text}", UIKit.Accent2, "scroll-unfurled");
            }
            RealmGame.SaveSoon();
        }

        public static void Gather(string item, int n)
        {
            // Only positive amounts count, so removing items never lowers progress.
            foreach (var q in All) if (q.Active && q.Current.kind == "gather" && q.Current.target == item && n > 0) q.Advance(n);
        }

        public static void Kill(Enemy e)
        {
            if (e == null) return;
            // Matches the enemy's type name, as text, against the step's target.
            foreach (var q in All) if (q.Active && q.Current.kind == "kill" && q.Current.target == e.type.ToString()) q.Advance(1);
        }

        /// <summary>Talking to a giver starts their quest; talking to a step's NPC advances it.</summary>
        public static void Talk(string npc)
        {
            foreach (var q in All)
            {
                // Starting a quest calls Advance(1) at once, so the greeting itself counts toward
                // step 0: a first step with count 1 is completed on the spot and the quest sits at
                // Stage 1. The else keeps the same talk from also reaching the talk branch for
                // that quest in this pass.
                if (q.Stage < 0 && npc == q.giver)
                {
                    q.Stage = 0; q.Progress = 0;
                    RealmHUD.Banner(q.name, q.giver + ": " + q.lore, UIKit.Accent2);
                    RealmAudio.Play(Sfx.Pickup, 1, .05f);
                    q.Advance(1);
                }
                else if (q.Active && q.Current.kind == "talk" && q.Current.target == npc) q.Advance(1);
            }
        }

        /// <summary>Using a quest object. Build steps consume their materials from the bag first,
        /// then the bank. Returns why it can't be done, or null.</summary>
        public static string Use(string obj)
        {
            foreach (var q in All)
            {
                // Only the first active quest whose current target matches obj is handled, and the
                // method returns right after it. A step of any kind with that target advances, not
                // only a build step.
                if (!q.Active || q.Current.target != obj) continue;
                var step = q.Current;
                if (step.kind == "build" && step.mats != null)
                {
                    // Every material is checked before any is taken, so a shortfall leaves the bag
                    // and bank untouched. Admin.Unlocked skips both the check and the consumption,
                    // though step XP is still granted.
                    foreach (var (item, n) in step.mats)
                        if (House.Have(item) < n && !Admin.Unlocked)
                            return $"Needs {n} {(Skills.Get(item)?.name ?? item)} (you have {House.Have(item)})";
                    if (!Admin.Unlocked)
                        foreach (var (item, n) in step.mats)
                        {
                            // The bag is drained first and the bank covers the rest: needing 8
                            // twig with 5 in the bag and 10 in the bank leaves 0 and 7. A bank
                            // entry that falls to zero or below is removed.
                            int fromBag = Mathf.Min(n, Skills.Count(item));
                            Skills.Add(item, -fromBag);
                            int rest = n - fromBag;
                            if (rest > 0)
                            {
                                Bank.Mats[item] = Bank.MatCount(item) - rest;
                                if (Bank.Mats[item] <= 0) Bank.Mats.Remove(item);
                            }
                        }
                    if (step.xp > 0) Skills.GainXp(SkillId.Construction, step.xp);
                }
                q.Advance(1);
                return null;
            }
            return "Nothing to do here yet.";
        }

        public static void Load(SaveData s)
        {
            // Every quest is reset to offered first, so quests absent from the save, or all quests
            // when the save or its list is null, end up at -1.
            foreach (var q in All) { q.Stage = -1; q.Progress = 0; }
            if (s?.storyQuests == null) return;
            foreach (var r in s.storyQuests)
            {
                var p = r.Split(':');
                var q = All.Find(x => x.id == p[0]);
                // Entries with an unknown id, a wrong number of parts or non-numeric fields are
                // skipped.
                if (q != null && p.Length == 3 && int.TryParse(p[1], out int st) && int.TryParse(p[2], out int pr)) { q.Stage = st; q.Progress = pr; }
            }
        }

        public static void Store(SaveData s)
        {
            // The list is replaced and only started quests are written; Load's reset to -1
            // restores the rest.
            s.storyQuests = new List<string>();
            foreach (var q in All)
                if (q.Stage >= 0) s.storyQuests.Add($"{q.id}:{q.Stage}:{q.Progress}");
        }
    }
}
