/*
 * Keeps a price for each material that drifts every TickSeconds toward its base price, or toward a
 * raised or lowered target while a random event runs, clamped between 60% and 140% of base. Sell
 * and Buy quote from that price through a spread and tax, bounded by the fixed merchant prices,
 * and nudge the price with each trade. Prices and a rolling history are created per id on first
 * use. Tick is driven each frame from Gathering, and Load and Store move the prices through
 * SaveData.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>A living market. Prices drift every few seconds — chance events make a material a
    /// boom or a glut. Shops fix their money value against the baseline, so players must buy, sell, and collect.</summary>
    public static class Market
    {
        /// <summary>
        /// Filled lazily by Price from basePrice, or 1 for unknown ids.
        /// </summary>
        static readonly Dictionary<string, float> price = new Dictionary<string, float>();
        static readonly Dictionary<string, List<float>> history = new Dictionary<string, List<float>>();
        public const float TickSeconds = 20f;
        public const float SellCut = 0.95f;
        public const float BuySpread = 1.12f;
        public const float FixedSellCut = 0.60f;
        public const float FixedBuyMarkup = 1.40f;
        public const float Tax = 0.02f;
        public const int HistoryLength = 24;

        /// <summary>
        /// Starts full, so the first update comes after TickSeconds of accumulated time.
        /// </summary>
        static float timer = TickSeconds;
        static string eventId;
        static float eventMult = 1f;
        /// <summary>
        /// Ticks left in the current event; 0 means none is running.
        /// </summary>
        static int eventTicks;

        /// <summary>The fixed merchant quote, always at least 40% below market baseline.</summary>
        public static int FixedSellPrice(string id)
        {
            MaterialDef d = Skills.Get(id);
            // Floored, with a minimum of 1: base 100 gives 60, base 1 gives 1.
            return Mathf.Max(1, Mathf.FloorToInt((d != null ? d.basePrice : 1f) * FixedSellCut));
        }
        /// <summary>The fixed merchant asking price, always at least 40% above market baseline.</summary>
        public static int FixedBuyPrice(string id)
        {
            MaterialDef d = Skills.Get(id);
            // Rounded up: base 100 gives 140, and an unknown id prices as base 1, giving 2.
            return Mathf.CeilToInt((d != null ? d.basePrice : 1f) * FixedBuyMarkup);
        }

        public static string EventText { get; private set; } // null when the tape is calm

        public static float Price(string id)
        {
            // Missing entries are created and stored, so reading a price also registers the id for
            // Store.
            if (!price.TryGetValue(id, out float p)) { MaterialDef d = Skills.Get(id); p = d != null ? d.basePrice : 1f; price[id] = p; }
            return p;
        }
        /// <summary>
        /// The market quote less cut and tax (×0.931), never below the fixed quote: at price 100 it
        /// is 93, while at 60 it would be 55, so the fixed 60 applies.
        /// </summary>
        public static int SellPrice(string id) => Mathf.Max(FixedSellPrice(id), Mathf.FloorToInt(Price(id) * SellCut * (1f - Tax)));
        /// <summary>
        /// The market quote with spread and tax (×1.1424), never above the fixed price: at 100 it
        /// is 115, and at 140 the fixed 140 applies.
        /// </summary>
        public static int BuyPrice(string id) => Mathf.Min(FixedBuyPrice(id), Mathf.CeilToInt(Price(id) * BuySpread * (1f + Tax)));

        public static List<float> History(string id)
        {
            // Created empty on first access and stored.
            if (!history.TryGetValue(id, out List<float> h)) { h = new List<float>(); history[id] = h; }
            return h;
        }
        /// <summary>Signed recent move, last tick vs the one before.</summary>
        public static float Trend(string id)
        {
            List<float> h = History(id);
            // Compares the live price, which trades may have moved since the last tick, with the
            // next-to-last history entry: history [100, 105] with price 105 gives 0.05.
            return h.Count < 2 ? 0f : (Price(id) - h[h.Count - 2]) / Mathf.Max(0.01f, h[h.Count - 2]);
        }

        public static void Tick(float dt)
        {
            timer -= dt;
            if (timer > 0f) return;
            timer = TickSeconds;

            // a running event decays; a new one may begin
            if (eventTicks > 0 && --eventTicks == 0) { eventId = null; eventMult = 1f; EventText = null; }
            // Each tick with no event has a 12% chance of starting one; a boom uses FixedSellCut's
            // value as its chance, 60%.
            if (eventId == null && Random.value < 0.12f)
            {
                MaterialDef pick = Skills.Materials[Random.Range(0, Skills.Materials.Length)];
                bool boom = Random.value < FixedSellCut;
                eventId = pick.id;
                eventMult = boom ? 1.35f : 0.7f;
                eventTicks = 6;
                EventText = boom ? "Demand for " + pick.name + " is surging at the Exchange" : "The market is flooded with " + pick.name;
                RealmGame.Toast(EventText, boom ? new Color(0.5f, 1f, 0.6f) : new Color(1f, 0.6f, 0.5f));
            }

            // Each price moves 12% of the gap toward its target, plus noise of up to ±4% of base:
            // base 100 and price 80 with no event give about 82.4 ± 4.
            foreach (MaterialDef m in Skills.Materials)
            {
                float p = Price(m.id);
                float target = m.basePrice * (m.id == eventId ? eventMult : 1f);
                p += (target - p) * 0.12f + m.basePrice * Random.Range(-0.04f, 0.04f);
                // Keeps every market price inside the fixed merchant band, so the buy and sell
                // quotes can never cross the fixed prices.
                p = Mathf.Clamp(p, m.basePrice * FixedSellCut, m.basePrice * FixedBuyMarkup);
                price[m.id] = p;
                List<float> h = History(m.id);
                h.Add(p);
                // History keeps the newest 24 entries.
                if (h.Count > HistoryLength) h.RemoveAt(0);
            }
        }

        /// <summary>Debug — start a market event on demand.</summary>
        public static void ForceEvent(bool boom)
        {
            MaterialDef pick = Skills.Materials[Random.Range(0, Skills.Materials.Length)];
            eventId = pick.id; eventMult = boom ? 1.40f : 0.65f; eventTicks = 6;
            EventText = boom ? "Demand for " + pick.name + " is surging at the Exchange" : "The market is flooded with " + pick.name;
            RealmGame.Toast(EventText, boom ? new Color(0.5f, 1f, 0.6f) : new Color(1f, 0.6f, 0.5f));
            // A zero timer makes the next Tick call run an update, and the event's 6-tick count
            // starts with it.
            timer = 0f; // the forced prices land on the next tick
        }

        public static void Sell(Hero hero, string id, int n)
        {
            // Clamped to the owned count, so asking for more sells everything held.
            n = Mathf.Min(n, Skills.Count(id));
            if (hero == null || n <= 0) return;
            int earned = 0;
            MaterialDef m = Skills.Get(id);
            for (int i = 0; i < n; i++)               // each sale dents the price a little,
            {                                         // a bit less with every further unit
                earned += SellPrice(id);
                // Each unit sells at the current quote and then lowers the price by 0.8% divided
                // by sqrt(1 + i/20): 0.8% after the first, about 0.57% after the 21st, floored at
                // 60% of base.
                price[id] = Mathf.Max(m.basePrice * FixedSellCut, Price(id) * (1f - 0.008f / Mathf.Sqrt(1f + i / TickSeconds)));
            }
            Skills.Add(id, -n);
            hero.gold += earned;
            GameStats.Gold(earned);
            // The gold total feeds the Earn contracts.
            Contracts.OnEarn(earned);
            RealmAudio.Play(Sfx.Coin);
            RealmHUD.Feed("Sold " + n + " " + Skills.Get(id).name + " for " + earned.ToString("N0"), new Color(1f, 0.84f, 0.4f), "two-coins");
            RealmGame.SaveSoon();
        }

        public static void Buy(Hero hero, string id)
        {
            if (hero == null) return;
            int cost = BuyPrice(id);
            if (hero.gold < cost) { RealmGame.Toast("Not enough gold"); return; }
            hero.gold -= cost;
            GameStats.Gold(-cost);
            // Each purchase lifts the price by 1%, capped at 140% of base.
            price[id] = Mathf.Min(Skills.Get(id).basePrice * FixedBuyMarkup, Price(id) * 1.01f);
            Skills.Add(id, 1);
            RealmAudio.Play(Sfx.Coin);
            RealmGame.SaveSoon();
        }

        public static void Load(SaveData s)
        {
            price.Clear();
            history.Clear();
            if (s?.prices != null)
                foreach (PriceSave p in s.prices)
                    if (p != null && Skills.Get(p.id) != null)
                        price[p.id] = p.price;
            // Each known material starts its history with one entry, so Trend reads 0 until a tick
            // adds a second.
            foreach (MaterialDef d in Skills.Materials) History(d.id).Add(Price(d.id));
        }
        public static void Store(SaveData s)
        {
            s.prices = new List<PriceSave>();
            // Only the prices present in the dictionary are saved; history is not.
            foreach (KeyValuePair<string, float> kv in price) s.prices.Add(new PriceSave { id = kv.Key, price = kv.Value });
        }
    }
}
