/*
 * Draws the local hero's heads-up panels: a player plate with portrait, health and mana bars,
 * skill progress, gold, zone and a row of timed status chips; a target bar for the hovered enemy
 * or a nearby boss; a circular radar turned to the camera heading with landmarks, loot, a tracked
 * pointer, other players and enemies; and two columns of menu toggle buttons. The methods read
 * game state from static services on each GUI pass. The only state they write is hpGhost,
 * PlateBottom and the show and tab fields the buttons flip. The button columns are placed from the
 * same 214-wide radar box that DrawRadar uses, so the two sizes must change together.
 */
using UnityEngine;

namespace Realm
{
    public partial class RealmHUD : MonoBehaviour
    {
        void DrawPlayerPlate(Hero hero)
        {
            Rect r = Block(new Rect(M, M, 440 * s, 124 * s));
            DrawAdminBadge(r);
            UIKit.Shadow(r, 20f, 0.55f);
            UIKit.Fill(r, UIKit.A(UIKit.Bg1, 0.9f));
            // A faint white fill over the top 45% of the plate gives it a lighter upper band.
            UIKit.Fill(new Rect(r.x, r.y, r.width, r.height * 0.45f), UIKit.A(Color.white, 0.025f));
            UIKit.Outline(r, UIKit.A(Gold, 0.28f));
            float corner = 16 * s, th = Mathf.Max(1f, 1.6f * s);
            // Each tuple is a corner point plus x and y signs. A negative sign shifts that arm
            // back by its own length so the bracket stays inside the plate. For the top-right
            // corner the horizontal arm starts at xMax minus corner and ends exactly at xMax.
            foreach (var c in new[] { (r.x, r.y, 1f, 1f), (r.xMax, r.y, -1f, 1f), (r.x, r.yMax, 1f, -1f), (r.xMax, r.yMax, -1f, -1f) })
            {
                // Horizontal arm of the corner bracket, corner long and th thick.
                UIKit.Fill(new Rect(c.Item3 > 0 ? c.Item1 : c.Item1 - corner, c.Item4 > 0 ? c.Item2 : c.Item2 - th, corner, th), GoldHi);
                // Vertical arm of the same bracket, th wide and corner tall.
                UIKit.Fill(new Rect(c.Item3 > 0 ? c.Item1 : c.Item1 - th, c.Item4 > 0 ? c.Item2 : c.Item2 - corner, th, corner), GoldHi);
            }

            // ── portrait with level chip ──
            Rect port = new Rect(r.x + 14 * s, r.y + 12 * s, 92 * s, 92 * s);
            UIKit.GlowRect(port, UIKit.A(Gold, 0.12f), 14f);
            UIKit.Circle(port, UIKit.Bg0);
            // The inner disc is inset 6 on every side and tinted with the hero definition's colour
            // at 16% alpha.
            UIKit.Circle(new Rect(port.x + 6 * s, port.y + 6 * s, port.width - 12 * s, port.height - 12 * s), UIKit.A(hero.def.color, 0.16f));
            UIKit.Ring(port, Gold); UIKit.Ring(new Rect(port.x + 6 * s, port.y + 6 * s, port.width - 12 * s, port.height - 12 * s), UIKit.A(GoldHi, 0.45f));
            // The 48-wide icon is centred horizontally and sits 2 units above the portrait centre,
            // leaving room for the level chip.
            UIKit.DrawIcon(new Rect(port.center.x - 24 * s, port.center.y - 26 * s, 48 * s, 48 * s), RealmIcons.School(hero.def.id), GoldHi);
            // The chip starts 18 above the portrait's bottom and is 22 tall, so it hangs 4 units
            // below the ring.
            Rect chip = new Rect(port.center.x - 20 * s, port.yMax - 18 * s, 40 * s, 22 * s);
            UIKit.Pill(chip, UIKit.Bg0, Gold);
            L.Label(chip, hero.CombatLevel.ToString(), St(12.5f, GoldHi, TextAnchor.MiddleCenter, UIKit.Face.DisplayBold, false));

            // ── name and bars ──
            float bx = port.xMax + 16 * s, bw = r.xMax - bx - 16 * s;
            // An empty hero name, or one equal to the definition name, falls back to
            // RealmOnline.Me, and to the definition name if Me is null.
            string title = string.IsNullOrEmpty(hero.heroName) || hero.heroName == hero.def.name ? (RealmOnline.Me ?? hero.def.name) : hero.heroName;
            if (RoyalSouq.NameGlow)
                UIKit.Shadowed(new Rect(bx, r.y + 10 * s, bw, 24 * s), title, St(18f, new Color(1f, 0.86f, 0.45f), TextAnchor.MiddleLeft, UIKit.Face.DisplayBold, false), true);
            else
                L.Label(new Rect(bx, r.y + 10 * s, bw, 24 * s), title, St(18f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.DisplayBold, false));
            // Class name and gear score share the title's row, right-aligned; N0 prints whole
            // numbers with group separators.
            L.Label(new Rect(bx, r.y + 10 * s, bw, 24 * s), $"{hero.def.name}  ·  GS {GearScore.Total(hero):N0}", St(11f, UIKit.Text2, TextAnchor.MiddleRight, UIKit.Face.Bold, false));

            float hpF = hero.Health.Fraction;
            // Taking the max first makes the ghost jump up at once on a heal. It then eases down
            // at 0.35 per second of unscaled time, so a drop from 0.8 to 0.5 trails for about 0.86
            // s even when time scale is changed.
            hpGhost = Mathf.MoveTowards(Mathf.Max(hpGhost, hpF), hpF, Time.unscaledDeltaTime * 0.35f);
            Rect hpb = new Rect(bx, r.y + 38 * s, bw, 20 * s);
            // Below 30% health a red glow pulses. Its alpha swings between 0.10 and 0.40, and the
            // sine at 6 rad/s repeats about every 1.05 s.
            if (hpF < 0.3f) UIKit.GlowRect(hpb, new Color(1f, 0.1f, 0.1f, 0.25f + 0.15f * Mathf.Sin(Time.time * 6f)), 10f);
            UIKit.Bar(hpb, hpF, new Color(0.55f, 0.1f, 0.12f), new Color(0.75f, 0.25f, 0.22f), ghost: hpGhost);
            L.Label(hpb, Num.F(hero.Health.current) + " / " + Num.F(hero.Health.max), St(12, UIKit.Text, TextAnchor.MiddleCenter, UIKit.Face.Bold, false));
            // mana gets its own bar in blue, right under health
            Rect mb = new Rect(bx, hpb.yMax + 5 * s, bw, 14 * s);
            // Dividing by at least 1 prevents division by zero when MaxMana is 0.
            UIKit.Bar(mb, hero.mana / Mathf.Max(1f, hero.MaxMana), new Color(0.14f, 0.25f, 0.55f), new Color(0.3f, 0.5f, 0.85f));
            L.Label(mb, Num.F(hero.mana) + " / " + Num.F(hero.MaxMana), St(10.5f, new Color(0.85f, 0.9f, 1f), TextAnchor.MiddleCenter, UIKit.Face.Bold, false));
            // The first entry of Combat.Targets for the hero's definition is the skill shown. Its
            // Progress fraction fills the thin bar and the percent text.
            var active = Combat.Targets(hero.def.id)[0];
            float prog = Combat.Progress(active);
            UIKit.Bar(new Rect(bx, mb.yMax + 8 * s, bw, 4 * s), prog, Gold, GoldHi);
            // The info row starts 15 below the mana bar. The progress bar covers 8 to 12 below it,
            // which leaves a 3-unit gap.
            float infoY = mb.yMax + 15 * s;
            UIKit.DrawIcon(new Rect(bx, infoY + 2 * s, 13 * s, 13 * s), "two-coins", GoldHi);
            L.Label(new Rect(bx + 18 * s, infoY, 120 * s, 17 * s), $"{hero.gold:N0}", St(11.5f, GoldHi, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
            // Names is indexed by the skill value cast to int. The percent uses no decimals, so a
            // progress of 0.426 shows "43%".
            L.Label(new Rect(bx, infoY, bw, 17 * s), $"{Combat.Names[(int)active]} {Combat.Level(active)}  ·  {prog * 100f:0}%  ·  {RealmGame.ZoneName(hero.transform.position)}",
                St(10.5f, UIKit.Text3, TextAnchor.MiddleRight, UIKit.Face.Bold, false));

            // The status chips sit in a row under the plate, so a long one never runs over the name and HP bars.
            const float ChipH = 26f; const float ChipGap = 8f;
            // PlateBottom starts at the plate's bottom, and each chip moves it to its own bottom.
            // After the call it marks the lowest edge of the plate or its chip row.
            PlateBottom = r.yMax;
            float cx = r.x;
            // Chip measures its text with the same style the label uses and adds 80 scaled units
            // for the dot, padding and timer. It draws at cx, then advances cx by its width plus
            // the gap, so chips run left to right in call order without wrapping.
            void Chip(string text, Color col, float v)
            {
                float w = St(12f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold, false).CalcSize(new GUIContent(text)).x;
                Rect cr = new Rect(cx, r.yMax + 10 * s, w + 80 * s, ChipH * s);
                PlateBottom = cr.yMax;
                UIKit.Pill(cr, UIKit.A(UIKit.Bg1, 0.9f), UIKit.A(col, 0.7f));
                UIKit.Circle(new Rect(cr.x + 10 * s, cr.center.y - 3 * s, 6 * s, 6 * s), col);
                L.Label(new Rect(cr.x + 24 * s, cr.y, cr.width - 30 * s, cr.height), text, St(12f, UIKit.Text, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
                // Times of 60 s or more show as minutes and seconds, so 125 gives "2:05" and 60
                // gives "1:00". Shorter times keep one decimal, so 7.26 gives "7.3s".
                L.Label(new Rect(cr.x, cr.y, cr.width - 10 * s, cr.height), v >= 60 ? $"{(int)(v / 60)}:{(int)(v % 60):00}" : $"{v:0.0}s",
                    St(11.5f, col, TextAnchor.MiddleRight, UIKit.Face.Bold, false));
                cx += cr.width + ChipGap * s;
            }
            // Chip order is oath, chill, poison, food, drink. Timers add a chip only while
            // positive; meals add one while an item is set.
            if (hero.OathTimer > 0f) Chip("Oath of the Watch", new Color(1f, 0.82f, 0.45f), hero.OathTimer);
            if (hero.ChillTimer > 0f) Chip("Chilled", new Color(0.55f, 0.82f, 1f), hero.ChillTimer);
            if (hero.PoisonTimer > 0f) Chip("Poisoned  ·  Q", new Color(0.5f, 0.95f, 0.5f), hero.PoisonTimer);
            if (Meals.Food != null) Chip(Meals.Food.name, new Color(1f, 0.75f, 0.4f), Meals.FoodLeft);
            if (Meals.Drink != null) Chip(Meals.Drink.name, new Color(0.5f, 0.72f, 1f), Meals.DrinkLeft);
        }

        /// <summary>Threat reads by combat difference: bosses and elites own their colours, the rest go grey, green, white, orange, red.</summary>
        static Color ThreatColor(Enemy e, Hero hero)
        {
            if (e.isBoss) return new Color(1f, 0.62f, 0.25f);
            if (e.isElite) return new Color(0.82f, 0.62f, 1f);
            // The difference is enemy combat minus hero combat. A difference of -15 or less is
            // grey, -14 to -6 green, -5 to 5 white, 6 to 20 orange, and above 20 red. A hero at 40
            // facing a combat-47 enemy gets d = 7, which is orange.
            int d = Combat.ToCombat(e.level) - hero.CombatLevel;
            if (d <= -15) return new Color(0.6f, 0.58f, 0.55f);
            if (d < -5) return new Color(0.55f, 0.9f, 0.6f);
            if (d <= 5) return new Color(0.96f, 0.92f, 0.8f);
            if (d <= 20) return new Color(1f, 0.65f, 0.3f);
            return new Color(1f, 0.38f, 0.35f);
        }

        void DrawTargetBar(Hero hero)
        {
            // Without a hovered enemy, every living boss within 28 units matches. The loop does
            // not stop, so the last match in Enemy.All wins.
            Enemy e = hero.HoverEnemy;
            if (e == null)
                foreach (Enemy b in Enemy.All)
                    if (b.isBoss && !b.Health.Dead && (b.transform.position - hero.transform.position).magnitude < 28f) e = b;
            // A hovered enemy that is dead hides the bar outright; the boss scan only runs when
            // nothing is hovered.
            if (e == null || e.Health.Dead) return;
            bool boss = e.isBoss;
            float w = (boss ? 640 : 400) * s;
            // The bar is centred horizontally; bosses get a 640-wide, 78-tall panel instead of 400
            // by 58.
            Rect r = Block(new Rect(Screen.width / 2f - w / 2f, M, w, (boss ? 78 : 58) * s));
            UIKit.Panel(r, highlight: false);
            Color hue = ThreatColor(e, hero);
            // name first, so the health bar and its counters read together as one strip
            L.Label(new Rect(r.x, r.y + 8 * s, r.width, 28 * s), e.displayName, St(boss ? 20 : 15, boss ? GoldHi : hue, TextAnchor.MiddleCenter, UIKit.Face.DisplayBold, false));
            // The health bar is inset 22 on each side and is thicker for bosses.
            Rect bar = new Rect(r.x + 22 * s, r.y + (boss ? 42 : 36) * s, r.width - 44 * s, (boss ? 14 : 9) * s);
            UIKit.HealthBar(bar, e.Health.Fraction, null);
            // When TaggedBy returns a name, the combat line gets a rich-text colour tag with the
            // hex of a salmon tint and "fought by" that name.
            string tagger = Qowm.TaggedBy(e);
            L.Label(new Rect(bar.x, bar.yMax + 2 * s, bar.width, 16 * s),
                tagger != null ? $"Combat {Combat.ToCombat(e.level)}  ·  <color=#{UIKit.Hex(new Color(1f, 0.6f, 0.45f))}>fought by {tagger}</color>" : $"Combat {Combat.ToCombat(e.level)}",
                St(11f, UIKit.Text3, TextAnchor.MiddleLeft, UIKit.Face.Bold, false));
            // Health numbers are right-aligned on the same row as the left-aligned combat text.
            L.Label(new Rect(bar.x, bar.yMax + 2 * s, bar.width, 16 * s), Num.F(e.Health.current) + " / " + Num.F(e.Health.max), St(11f, UIKit.Text2, TextAnchor.MiddleRight, UIKit.Face.Bold, false));
        }

        void DrawRadar(Hero hero)
        {
            float sz = 214 * s;
            Rect r = Block(new Rect(Screen.width - sz - M, M, sz, sz));
            UIKit.Shadow(r, 14f, 0.6f);
            UIKit.Circle(r, UIKit.A(UIKit.Bg1, 0.92f));
            // The inner ring has half the radar's diameter, so it marks half the current range.
            UIKit.Ring(new Rect(r.x + sz * 0.25f, r.y + sz * 0.25f, sz * 0.5f, sz * 0.5f), UIKit.Line);
            UIKit.Ring(r, Gold);
            UIKit.Ring(new Rect(r.x + 5 * s, r.y + 5 * s, sz - 10 * s, sz - 10 * s), UIKit.A(Gold, 0.25f));
            // The radar's world range shrinks in tighter areas: 34 in the castle, 48 in the park
            // or corniche, 40 in the tunnels and 70 elsewhere. The castle is tested first.
            float range = Regions.InCastle(hero.transform.position) ? 34f
                : Regions.InPark(hero.transform.position) || Regions.InCorniche(hero.transform.position) ? 48f
                : Regions.InTunnels(hero.transform.position) ? 40f : 70f;
            Vector2 center = r.center;
            float rad = sz * 0.5f - 10 * s;
            // Without a main camera the heading defaults to 45 degrees.
            float heading = Camera.main != null ? Camera.main.transform.eulerAngles.y : 45f;
            // Rotating by minus the camera yaw makes the camera's forward point up on the radar.
            Quaternion rot = Quaternion.Euler(0f, -heading, 0f);

            Vector3 hp = hero.transform.position;
            // N pointer
            Vector3 nWorld = rot * Vector3.forward;
            // GUI y grows downward, so world z is negated when mapping to screen.
            Vector2 dir = new Vector2(nWorld.x, -nWorld.z);
            // The N marker sits 2 units outside the drawing radius, on the rim.
            Vector2 np = center + dir.normalized * (rad + 2 * s);
            UIKit.Circle(new Rect(np.x - 9 * s, np.y - 9 * s, 18 * s, 18 * s), UIKit.Bg0);
            L.Label(new Rect(np.x - 9 * s, np.y - 9 * s, 18 * s, 18 * s), "N", St(10.5f, GoldHi, TextAnchor.MiddleCenter, UIKit.Face.Bold, false));

            // The frame bundles rotation, hero position, range, radius and centre, and is passed
            // by ref to MinimapTag and MinimapPoint.
            var radar = new MinimapFrame { rot = rot, heroPos = hp, range = range, radius = rad, center = center };
            // P rotates the offset from the hero and scales it by radius over range. With range 70
            // and radius 97, a point 35 units ahead lands 48.5 units above centre. Offsets past m
            // on either axis are scaled so the larger one equals m. Both paths hand the world
            // point and frame to MinimapTag.
            void P(Vector3 w, string label, Color c)
            {
                Vector3 d = rot * (w - hp);
                Vector2 v = center + new Vector2(d.x, -d.z) / range * rad;
                float dx = v.x - center.x, dy = v.y - center.y, m = rad - 8 * s;
                if (Mathf.Abs(dx) > m || Mathf.Abs(dy) > m)
                {
                    float k = m / Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dy));
                    dx *= k; dy *= k; v = center + new Vector2(dx, dy);
                    MinimapTag(w, label, c, ref radar);
                    return;
                }
                MinimapTag(w, label, c, ref radar);
            }
            // Only the first matching region's landmarks are placed; castle landmarks are fixed
            // offsets from CastleCenter.
            if (Regions.InCastle(hero.transform.position))
            {
                Vector3 o = Regions.CastleCenter;
                P(o, "Exchange", GoldHi);
                P(o + new Vector3(26, 0, 0), "Bank", GoldHi);
                P(o + new Vector3(-24, 0, 0), "Market", GoldHi);
                P(o + new Vector3(0, 0, 30), "Keep", GoldHi);
                P(o + new Vector3(-7, 0, -30), "Waystone", new Color(0.55f, 0.85f, 1f));
            }
            else if (Regions.InPark(hero.transform.position))
            {
                Color park = new Color(0.6f, 0.9f, 0.5f);
                P(Regions.LakeCenter, "Duck Lake", new Color(0.55f, 0.85f, 1f));
                P(Regions.RoseGarden, "Rose Garden", park);
                P(Regions.Playground, "Playground", park);
                P(Regions.FossilLawn, "Fossil Lawn", park);
                P(Regions.AmphitheatreCenter, "Amphitheatre", new Color(1f, 0.6f, 0.3f));
                P(Regions.SlayerLodge, "Slayer Lodge", GoldHi);
            }
            else if (Frontier.At(hero.transform.position) is Frontier.Region ring)
            {
                // a frontier ring names its own buildings, so the radar agrees wherever you stand inside it
                P(ring.Camp, FrontierBuilder.MasterName(ring.master), GoldHi);
                // Zone positions are local offsets from the ring's centre and are drawn in the
                // ring's accent colour.
                foreach (Frontier.Zone z in ring.zones) P(ring.center + z.local, z.name, ring.accent);
            }
            else if (Regions.InAlAin(hero.transform.position))
            {
                P(Regions.JahiliFort, "Al Jahili", GoldHi);
                P(Regions.AlAinOasis, "Oasis", new Color(0.55f, 0.9f, 0.45f));
                P(Regions.Hafeet, "Jebel Hafeet", UIKit.Text2);
                P(Regions.HiliTomb, "Hili", UIKit.Text2);
            }
            else if (Regions.InCorniche(hero.transform.position))
            {
                Color sea = new Color(0.55f, 0.85f, 1f);
                P(Regions.MarinaMall, "Marina Mall", GoldHi);
                P(Regions.CornicheCenter + new Vector3(-40, 0, 50), "Breakwater", sea);
                P(Regions.FlagPole, "Flagpole", UIKit.Text2);
                P(Regions.CornicheCenter + new Vector3(50, 0, 22), "Beach", sea);
                P(Regions.SouthGate, "South Gate", new Color(0.5f, 0.95f, 0.8f));
            }
            else if (Regions.InTunnels(hero.transform.position))
            {
                Color dim = new Color(0.5f, 0.95f, 0.8f);
                P(Regions.TunnelsCenter + new Vector3(0, 0, -6), "Stair up", GoldHi);
                P(Regions.RatRun, "Rat Run", UIKit.Text2);
                P(Regions.FloodedHall, "Flooded Hall", dim);
                P(Regions.Ossuary, "Ossuary", UIKit.Text2);
                P(Regions.VaultCenter, "Vault", new Color(1f, 0.6f, 0.3f));
            }
            else
            {
                // The open-world fallback labels the world origin. Al-Ghoul is added only while a
                // world boss is active.
                P(Vector3.zero, "KLD", GoldHi);
                P(Regions.HollowMouth, "Hollow Cave", new Color(1f, 0.7f, 0.35f));
                if (WorldBoss.Active) P(WorldBoss.Current.transform.position, "Al-Ghoul", new Color(1f, 0.3f, 0.3f));
                P(RealmGame.QuarryCenter, "Bone Quarry", new Color(1f, 0.62f, 0.32f));
                P(RealmGame.PitCenter, "Serpent Pit", new Color(0.55f, 0.85f, 1f));
            }

            // On returns the screen point from MinimapPoint, and near reports whether the point is
            // within the radar's view.
            Vector2 On(Vector3 w, out bool near)
            {
                Vector3 d = rot * (w - hp);
                Vector2 v = center + new Vector2(d.x, -d.z) / range * rad;
                v = MinimapPoint(w, out near, ref radar);
                return v;
            }
            foreach (LootDrop ld in LootDrop.All)
            {
                Vector2 v = On(ld.transform.position, out bool near);
                // Loot is drawn only when near, as a 7-unit diamond in the drop's label colour.
                if (near) UIKit.Diamond(new Rect(v.x - 3.5f * s, v.y - 3.5f * s, 7 * s, 7 * s), ld.LabelColor);
            }
            // The tracked pointer is drawn whether or not it is near. Its diamond pulses between
            // 10 and 12 scaled units at 4 rad/s over a dark diamond 4 units larger.
            if (TrackedPointer is Vector3 cur)
            {
                Vector2 v = On(cur, out _);
                float p = (11f + Mathf.Sin(Time.time * 4f)) * s;
                UIKit.Diamond(new Rect(v.x - p / 2 - 2 * s, v.y - p / 2 - 2 * s, p + 4 * s, p + 4 * s), UIKit.A(UIKit.Bg0, 0.9f));
                UIKit.Diamond(new Rect(v.x - p / 2, v.y - p / 2, p, p), GoldHi);
            }
            foreach (var kv in RealmOnline.Others)
            {
                // Entries with a null value are skipped before any position is read.
                if (kv.Value == null) continue;
                Vector2 v = On(kv.Value.transform.position, out bool near);
                if (!near) continue;
                // Party members and friends show green; everyone else shows white.
                Color blip = RealmOnline.IsPartyMember(kv.Key) || Social.IsFriend(kv.Key) ? new Color(0.45f, 0.95f, 0.5f) : Color.white;
                UIKit.Circle(new Rect(v.x - 4.5f * s, v.y - 4.5f * s, 9 * s, 9 * s), UIKit.A(UIKit.Bg0, 0.9f));
                UIKit.Circle(new Rect(v.x - 3.2f * s, v.y - 3.2f * s, 6.4f * s, 6.4f * s), blip);
            }
            foreach (Enemy e in Enemy.All)
            {
                if (e.Health.Dead) continue;
                Vector2 v = On(e.transform.position, out bool near);
                // Bosses are drawn even when not near, while others need near. Dot sizes are 11
                // for bosses, 7 for elites and 5 for the rest.
                if (!near && !e.isBoss) continue;
                float es = e.isBoss ? 11 : e.isElite ? 7 : 5;
                Color ec = e.isBoss ? new Color(1f, 0.55f, 0.2f) : e.isElite ? new Color(0.85f, 0.55f, 1f) : new Color(0.95f, 0.32f, 0.3f);
                if (e.isBoss)
                {
                    // The boss halo pulses between es+6 and es+14 scaled units at 30% alpha.
                    float ring = (es + 10 + 4 * Mathf.Sin(Time.time * 4f)) * s;
                    UIKit.Circle(new Rect(v.x - ring / 2, v.y - ring / 2, ring, ring), UIKit.A(ec, 0.3f));
                }
                UIKit.Circle(new Rect(v.x - es * s / 2, v.y - es * s / 2, es * s, es * s), ec);
            }

            // The hero marker is drawn after every blip, so it stays on top.
            UIKit.Circle(new Rect(center.x - 6 * s, center.y - 6 * s, 12 * s, 12 * s), Color.white);
            UIKit.Ring(new Rect(center.x - 9 * s, center.y - 9 * s, 18 * s, 18 * s), Gold);
            Vector3 f = rot * hero.transform.forward;
            // The facing dot sits 14 scaled units from centre along the hero's forward, turned
            // into radar space.
            Vector2 head = center + new Vector2(f.x, -f.z) * 14 * s;
            UIKit.Circle(new Rect(head.x - 3 * s, head.y - 3 * s, 6 * s, 6 * s), GoldHi);

            // the current area's name sits under the radar, so it never crowds the compass
            UIKit.Shadowed(new Rect(r.x - 20 * s, r.yMax + 8 * s, r.width + 40 * s, 20 * s),
                UIKit.Caps(RealmGame.ZoneName(hero.transform.position).Replace(" (safe)", ""), false),
                St(12f, GoldHi, TextAnchor.MiddleCenter, UIKit.Face.DisplayBold, false), true);
        }

        void DrawMenuButtons()
        {
            // gap is the row pitch: one button plus 8 units of spacing.
            float bs = 42 * s, gap = bs + 8 * s;
            // The buttons sit in two columns from the right edge, clear of the radar.
            float c1 = Screen.width - M - 214 * s - 14 * s - bs;
            // The second column sits one button and 8 units left of the first.
            float c0 = c1 - bs - 8 * s;
            Rect inv = Block(new Rect(c1, M, bs, bs));
            if (UIKit.IconButton(inv, "swap-bag", "Inventory  ·  I", showInventory)) showInventory = !showInventory;
            Rect mBtn = Block(new Rect(c1, M + gap, bs, bs));
            if (UIKit.IconButton(mBtn, "treasure-map", "World map  ·  M", showMap)) showMap = !showMap;
            Rect skillsBtn = Block(new Rect(c1, M + gap * 2f, bs, bs));
            if (UIKit.IconButton(skillsBtn, "fishing-pole", "Skills and pouch  ·  K", showSkills)) showSkills = !showSkills;
            // Rows are set by gap multiples rather than draw order. The right column holds
            // inventory, map, skills, mounts, spellbook and statistics in rows 0 to 5.
            Rect spellbookBtn = Block(new Rect(c1, M + gap * 4f, bs, bs));
            if (UIKit.IconButton(spellbookBtn, "scroll-unfurled", "Spellbook  ·  N", showSpellbook)) showSpellbook = !showSpellbook;
            Rect stats = Block(new Rect(c1, M + gap * 5f, bs, bs));
            if (UIKit.IconButton(stats, "chart", "Statistics  ·  F2", showStats)) showStats = !showStats;
            int owned = Mounts.Owned.Count;
            Rect mt = Block(new Rect(c1, M + gap * 3f, bs, bs));
            if (UIKit.IconButton(mt, "horse-head",
                    owned >= 2 ? $"Your mounts ({owned})  ·  R rides {Mounts.Current?.name ?? "the equipped one"}"
                    : Mounts.Current != null ? ((Mounts.Riding ? "Dismount" : "Ride") + " " + Mounts.Current.name + "  ·  R")
                    : "No mount yet: visit a stable", Mounts.Riding || showMounts))
            {
                // With two or more mounts the button toggles the picker; otherwise it calls
                // Mounts.Toggle.
                if (owned >= 2) showMounts = !showMounts;
                else Mounts.Toggle();
            }
            Rect set = Block(new Rect(c0, M, bs, bs));
            // Settings only opens from this button, unlike the toggles around it.
            if (UIKit.IconButton(set, "cog", "Settings  ·  Esc", showSettings)) showSettings = true;
            Rect help = Block(new Rect(c0, M + gap, bs, bs));
            if (UIKit.IconButton(help, "scroll-unfurled", "How to play  ·  H", showHelp)) showHelp = !showHelp;
            Rect wd = Block(new Rect(c0, M + gap * 2f, bs, bs));
            // Wardrobe is royal tab 0. A press while that tab is open closes the panel; otherwise
            // the panel opens on tab 0.
            if (UIKit.IconButton(wd, "robe", "Wardrobe  ·  J", showRoyal && royalTab == 0)) { if (showRoyal && royalTab == 0) showRoyal = false; else OpenRoyal(0); }
            Rect sp = Block(new Rect(c0, M + gap * 3f, bs, bs));
            // The season pass button counts as active for any royal tab above 0 and opens tab 1.
            if (UIKit.IconButton(sp, "trophy-cup", $"Season Pass and Royal Souq  ·  P  ·  tier {Season.Tier}", showRoyal && royalTab > 0)) { if (showRoyal && royalTab > 0) showRoyal = false; else OpenRoyal(1); }
            if (Riddle.Active)
            {
                Rect rd = Block(new Rect(c0, M + gap * 4f, bs, bs));
                // Whole hours and leftover minutes are truncated, so 3725 seconds shows "1h 2m
                // left". Closing the riddle also clears SearchTyping.
                if (UIKit.IconButton(rd, "maze", $"Riddle of the hour  ·  {(int)(Riddle.SecondsLeft / 3600f)}h {(int)(Riddle.SecondsLeft % 3600f / 60f)}m left", showRiddle))
                    { if (showRiddle) { showRiddle = false; SearchTyping = false; } else OpenRiddle(); }
            }
            // a red badge on the season pass button counts the unclaimed rewards
            int pending = Season.Unclaimed;
            if (pending > 0)
            {
                Rect badge = new Rect(sp.xMax - 14 * s, sp.y - 4 * s, 18 * s, 18 * s);
                UIKit.Circle(badge, new Color(0.9f, 0.25f, 0.2f));
                // Counts above 9 show as "9+" so the text fits the 18-unit badge.
                L.Label(badge, pending > 9 ? "9+" : pending.ToString(), St(10, Color.white, TextAnchor.MiddleCenter, UIKit.Face.Bold, false));
            }
        }
    }
}
