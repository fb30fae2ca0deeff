using System;
using System.Collections.Generic;
using Random = System.Random;
using UnityEngine;

namespace Realm
{
    /// <summary>Warriors' daily contracts — three a day (gather, cook or earn, hunt), generated from the
    /// calendar date and the hero. They tick from what you actually do, pay gold + XP, and
    /// finishing all three earns the extra Warriors reward: a bound piece.</summary>
    public static class Contracts
    {
        public static readonly List<ContractSave> Today = new List<ContractSave>();
        public static string Day;

        public enum Kind { Gather, Cook, Hunt, Earn }

        public static string Describe(ContractSave c)
        {
            switch ((Kind)c.kind)
            {
                case Kind.Gather: return "Gather " + c.count + " " + Skills.Get(c.target)?.name;
                case Kind.Cook:   return "Cook " + c.count + " " + Skills.Get(c.target)?.name;
                case Kind.Hunt:   return "Slay " + c.count + " " + Slayer.MonsterName((EnemyType)int.Parse(c.target));
                default:          return "Earn " + c.count.ToString("N0") + " gold on the market";
            }
        }
        /// <summary>
        /// The contract is not used; the reward is 80 + 30 per level, or 110 without a hero.
        /// </summary>
        public static int RewardGold(ContractSave c, Hero hero) => 80 + (hero != null ? hero.level : 1) * 30;

        /// <summary>Rolls today's contracts (deterministic per date + hero) the first time one is opened.</summary>
        public static void EnsureToday(Hero hero)
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // Rerolls on a new local date, or when the list does not hold exactly three contracts.
            if (Day == today && Today.Count == 3) return;
            Day = today;
            Today.Clear();
            // The seed combines the date string with the hero class id, so each class gets its own
            // set for the day. string.GetHashCode is only stable within one runtime, so sets may
            // differ between runs.
            var rng = new Random(today.GetHashCode() ^ (hero != null ? (int)hero.def.id * 7919 : 0));

            var workable = new List<MaterialDef>();
            foreach (MaterialDef m in Skills.Materials)
                if (!m.Crafted && m.skill != SkillId.Construction && Skills.Level(m.skill) >= m.level) workable.Add(m);
            // Falls back to the first material when nothing is workable, even if the player cannot
            // gather it.
            MaterialDef gather = workable.Count > 0 ? workable[rng.Next(workable.Count)] : Skills.Materials[0];
            Today.Add(new ContractSave { kind = (int)Kind.Gather, target = gather.id, count = 10 + rng.Next(8) });

            var cookable = new List<MaterialDef>();
            foreach (MaterialDef m in Skills.Materials)
                if (m.Cooked && Skills.Level(SkillId.Cooking) >= m.level) cookable.Add(m);
            // There is a 50% chance of a cook contract when any dish is cookable. Otherwise an
            // earn contract for 300 to 700 gold is used.
            if (cookable.Count > 0 && rng.Next(2) == 0)
                Today.Add(new ContractSave { kind = (int)Kind.Cook, target = cookable[rng.Next(cookable.Count)].id, count = 4 + rng.Next(5) });
            else
                Today.Add(new ContractSave { kind = (int)Kind.Earn, target = "", count = 300 + rng.Next(5) * 100 });

            // a hunt: any regular monster in the slayer pool for this level
            List<Slayer.Hunt> hunts = Slayer.Available(hero != null ? hero.level : 1).FindAll(h => !h.boss);
            // Falls back to the first hunt when no regular monster fits the level.
            Slayer.Hunt pickHunt = hunts.Count > 0 ? hunts[rng.Next(hunts.Count)] : Slayer.Hunts[0];
            // The hunt target is stored as the enum's integer text. Describe and OnKill depend on
            // that format.
            Today.Add(new ContractSave { kind = (int)Kind.Hunt, target = ((int)pickHunt.type).ToString(), count = 12 + rng.Next(10) });
        }

        // ----- progress hooks -----
        static void Progress(Kind kind, string target, int n)
        {
            foreach (ContractSave c in Today)
            {
                if (c.claimed || c.kind != (int)kind || c.progress >= c.count) continue;
                // Earn contracts match any source, since their target is empty.
                if (kind != Kind.Earn && c.target != target) continue;
                // Progress is capped at the count, so the ready toast fires once.
                c.progress = Mathf.Min(c.count, c.progress + n);
                if (c.progress >= c.count) RealmGame.Toast("Warriors contract ready: " + Describe(c) + "  ·  claim it at Warriors", UIKit.Accent2);
            }
        }
        public static void OnGather(string id) => Progress(Kind.Gather, id, 1);
        public static void OnCook(string id) => Progress(Kind.Cook, id, 1);
        public static void OnKill(EnemyType t) => Progress(Kind.Hunt, ((int)t).ToString(), 1);
        public static void OnEarn(int gold) => Progress(Kind.Earn, "", gold);

        public static void Claim(Hero hero, ContractSave c)
        {
            if (hero == null || c.claimed || c.progress < c.count) return;
            c.claimed = true;
            int gold = RewardGold(c, hero);
            hero.gold += gold;
            hero.GainXp(100 + hero.level * 40);
            RealmHUD.Feed("+" + gold.ToString("N0") + " gold  ·  contract", new Color(1f, 0.84f, 0.4f), "two-coins");
            RealmAudio.Play(Sfx.Coin);
            // all three done — the extra Warriors reward: a bound piece for your group
            if (Today.TrueForAll(x => x.claimed) && hero.bag.Count < Hero.BagSize)
            {
                Item bonus = null;
                // Rerolls up to 60 times for an Epic-or-better item bound to the hero's class.
                // When none comes up, the last roll is given anyway.
                for (int i = 0; i < 60 && (bonus == null || bonus.rarity < Rarity.Epic || bonus.bindClass != hero.def.id); i++)
                    bonus = ItemGen.Roll(hero.level + 1, 1f, hero.def.id);
                hero.bag.Add(bonus);
                RealmHUD.Banner("All of today's contracts done", "Warriors rewards you: " + bonus.name, UIKit.Accent2);
                RealmAudio.Play(Sfx.RareDrop);
            }
            RealmGame.SaveSoon();
        }

        public static void Load(SaveData s)
        {
            Today.Clear();
            Day = s?.contractDay;
            // Stale saved contracts load as they are; EnsureToday replaces them on a new date.
            if (s?.contracts != null) Today.AddRange(s.contracts);
        }
        public static void Store(SaveData s)
        {
            s.contractDay = Day;
            s.contracts = new List<ContractSave>(Today);
        }
    }
}
