/*
 * Holds the cosmetic catalogue, the owned ids and the id worn in each slot, all as static state
 * shared by every caller. Grant adds an earned piece. Buy charges gold, records the piece and
 * equips it. Toggle swaps what a slot shows. Buy and Toggle then call Refresh to rebuild the
 * hero's CosmeticRig, and all three save. Load rebuilds both lists from SaveData, keeping only
 * catalogue ids, and Store writes them back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    // ---------------------------------------------------------------------
    // Cosmetics — what the hero shows, not what he can do.
    //
    // Two ways to own one: buy it (gold), or earn a seasonal one. The
    // owned set and what's worn are saved.
    // ---------------------------------------------------------------------

    public static class Wardrobe
    {
        public class Cosmetic
        {
            public string id;
            public string name;
            public CosmeticSlot slot;
            public int price;            // 0 + source => earned, not bought
            public Color col;
            public Color trim;
            public bool glow;
            public string source;        // shown on earned pieces: how to get it
        }

        /// <summary>
        /// Parses a hex string into a Color. The success flag is ignored, so a bad string returns
        /// whatever the parser left in c.
        /// </summary>
        static Color H(string hex) { Color c; ColorUtility.TryParseHtmlString(hex, out c); return c; }

        public static readonly Cosmetic[] All = new Cosmetic[]
        {
            // Wings
            new Cosmetic { id="wings_falcon", name="Golden falcon wings", slot=CosmeticSlot.Back, price=250000, col=H("#E2B95A"), trim=H("#FFE7A0") },
            new Cosmetic { id="wings_shadow", name="Shadow wings",        slot=CosmeticSlot.Back, price=250000, col=H("#3A1A5A"), trim=H("#8A4AD0") },
            new Cosmetic { id="wings_neon",   name="Sandstorm wings",     slot=CosmeticSlot.Back, price=500000, col=H("#B8925A"), trim=H("#E8D2A0"), glow=true },

            // Bishts
            new Cosmetic { id="bisht_royal",   name="Royal bisht",   slot=CosmeticSlot.Cloak, price=120000, col=H("#14110D"), trim=H("#E2B95A") },
            new Cosmetic { id="bisht_pearl",   name="Pearl bisht",   slot=CosmeticSlot.Cloak, price=120000, col=H("#EDE7DA"), trim=H("#B98935") },
            new Cosmetic { id="bisht_emerald", name="Emerald bisht", slot=CosmeticSlot.Cloak, price=160000, col=H("#0F4A2E"), trim=H("#E2B95A") },

            // Auras
            new Cosmetic { id="aura_ember",  name="Ember aura",   slot=CosmeticSlot.Aura, price=300000, col=H("#FF5A1A") },
            new Cosmetic { id="aura_frost",  name="Frost aura",   slot=CosmeticSlot.Aura, price=300000, col=H("#9FE7FF") },
            new Cosmetic { id="aura_royal",  name="Royal aura",   slot=CosmeticSlot.Aura, price=450000, col=H("#E2B95A") },
            new Cosmetic { id="aura_memory", name="Memory of the Club", slot=CosmeticSlot.Aura, price=0,
                           col=new Color(0.55f, 0.95f, 1f), trim=new Color(1f, 0.85f, 0.5f) },

            // Seasons — earned, not bought
            new Cosmetic { id="aura_pumpkin", name="Pumpkin-light aura", slot=CosmeticSlot.Aura, price=0,
                           col=H("#D9822B"), trim=H("#6E4A8A"), source="Halloween: collect 30 candy" },
            new Cosmetic { id="crown_star",   name="Star of the season", slot=CosmeticSlot.Crown, price=0,
                           col=H("#FFF1B0"), glow=true, source="Christmas: collect 30 gifts" },
            new Cosmetic { id="crown_crescent", name="Ramadan crescent", slot=CosmeticSlot.Crown, price=0,
                           col=H("#F4C95D"), source="Ramadan: collect 30 lanterns" },
            new Cosmetic { id="aura_eid",     name="Eid lights", slot=CosmeticSlot.Aura, price=0,
                           col=H("#2FBF71"), trim=H("#F4C95D"), source="Eid: collect 30 Eidiya coins" },
            new Cosmetic { id="wings_union",  name="Union wings", slot=CosmeticSlot.Back, price=0,
                           col=H("#0B8A43"), trim=H("#E0202E"), source="National Day: collect 30 feathers" },

            // Crowns
            new Cosmetic { id="crown_halo",      name="Halo crown",   slot=CosmeticSlot.Crown, price=180000, col=H("#FFE7A0") },
            new Cosmetic { id="crown_halo_gold", name="Twin halo",    slot=CosmeticSlot.Crown, price=240000, col=H("#FFD60A") },
        };

        public static Cosmetic Get(string id)
        {
            // A linear search: an unknown id gives null, and with duplicate ids the first entry in
            // All wins.
            return Array.Find(All, c => c.id == id);
        }

        public static readonly List<string> Owned = new List<string>();
        /// <summary>
        /// Indexed by the slot's integer value, so every CosmeticSlot value must be below 4; null
        /// means nothing is worn there.
        /// </summary>
        public static readonly string[] On = new string[4];   // worn, per slot

        public static bool Owns(string id) { return Owned.Contains(id); }
        public static bool Wearing(string id) { var c = Get(id); return c != null && On[(int)c.slot] == id; }

        public static string SlotName(CosmeticSlot s)
        {
            // Crown, and any value not listed, falls through to Halo.
            switch (s) { case CosmeticSlot.Aura: return "Aura"; case CosmeticSlot.Cloak: return "Bisht"; case CosmeticSlot.Back: return "Wings"; }
            return "Halo";
        }

        // A seasonal piece reaching the wardrobe
        public static void Grant(string id)
        {
            // Unknown or already-owned ids are ignored. A granted piece is owned but not put on.
            if (Get(id) == null || Owns(id)) return;
            Owned.Add(id);
            RealmGame.SaveSoon();
        }

        public static void Buy(Hero hero, Cosmetic c)
        {
            if (hero == null || Owns(c.id)) return;
            // With Admin.Unlocked no gold changes hands. Otherwise a hero with 300,000 gold buying
            // 250,000 wings keeps 50,000, and a hero short of the price only gets a toast.
            if (!Admin.Unlocked)
            {
                if (hero.gold < c.price) { RealmGame.Toast(string.Format("You need {0:N0} gold", c.price)); return; }
                hero.gold -= c.price;
            }
            Owned.Add(c.id);
            // A purchase is worn at once, replacing whatever that slot showed.
            On[(int)c.slot] = c.id;
            RealmAudio.Play(Sfx.Coin);
            RealmHUD.Feed(c.name, c.col, "robe");
            Refresh(hero);
            RealmGame.SaveSoon();
        }

        public static void Toggle(Hero hero, Cosmetic c)
        {
            if (!Owns(c.id)) return;
            int s = (int)c.slot;
            // Pressing the worn piece clears its slot. Pressing another owned piece of the same
            // slot replaces the old one, since a slot holds one id.
            On[s] = On[s] == c.id ? null : c.id;
            RealmAudio.Play(Sfx.Click);
            Refresh(hero);
            RealmGame.SaveSoon();
        }

        public static void Refresh(Hero hero)
        {
            if (hero == null) return;
            CosmeticRig rig = hero.GetComponent<CosmeticRig>();
            // The rig is added on first use, so Refresh also works on a hero that has none yet.
            if (rig == null) rig = hero.gameObject.AddComponent<CosmeticRig>();
            rig.Rebuild();
        }

        // ---- persistence -------------------------------------------------
        public static void Load(SaveData s)
        {
            // Both lists are reset first, so a null save or missing fields leave nothing owned or
            // worn.
            Owned.Clear();
            for (int i = 0; i < On.Length; i++) On[i] = null;
            if (s?.cosmetics != null)
                foreach (var id in s.cosmetics)
                    if (Get(id) != null && !Owned.Contains(id)) Owned.Add(id);
            if (s?.cosmeticsOn != null)
                foreach (var id in s.cosmeticsOn)
                {
                    var c = Get(id);
                    // A worn id applies only if it is known and owned; if two saved ids share a
                    // slot, the later one wins.
                    if (c != null && Owns(id)) On[(int)c.slot] = id;
                }
        }

        public static void Store(SaveData s)
        {
            s.cosmetics = new List<string>(Owned);
            s.cosmeticsOn = new List<string>();
            // Empty slots are skipped; Load recovers each id's slot from the catalogue.
            foreach (var id in On)
                if (id != null) s.cosmeticsOn.Add(id);
        }
    }
}
