/*
 * Keeps the catalogue of riding animals, which ones the player owns, and the one mount being
 * ridden right now, all in static state. Buy, Grant and Load fill Owned and Equip picks from it,
 * while Try lends any mount for sixty seconds; Current picks the live trial or else the equipped
 * mount. Mount builds a visual under the hero through Build and works out the seat height, and
 * Animate, once per frame, poses that visual for a ground gait or for flight and moves the rider's
 * seat with it. Animate does nothing to the body until Mount has made the visual. Dismount
 * destroys the visual and resets the motion state so the next ride starts fresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    /// <summary>
    /// Riding animals.  You buy one with gold and, from then on,
    /// R puts you in the saddle.
    /// </summary>
    public class MountDef
    {
        /// <summary>
        /// id is the key for Get, Owned, Equipped and RigSeat, and also names the rigged model
        /// "Rig_mount_" + id; art is the fallback model, and "MountDrake" marks a flier for the
        /// collider and saddle size.
        /// </summary>
        public string id, name, art;
        public string desc;
        /// <summary>
        /// Becomes SpeedMult while riding this mount.
        /// </summary>
        public float speed;
        /// <summary>Height of the saddle.  This is where the rider sits.</summary>
        public float saddle;
        /// <summary>How high off the ground the mount itself is (dragons).</summary>
        public float hover;
        /// <summary>
        /// Buy compares this with hero.level and shows it through Combat.ToCombat when the hero
        /// falls short.
        /// </summary>
        public int level;
        /// <summary>
        /// Taken from hero.gold in Buy; a mount at 0 still cannot be bought if it is adminOnly or
        /// tokenOnly.
        /// </summary>
        public int gold;
        /// <summary>
        /// An alpha of zero means no aura: Mount only adds one when alpha is above 0.
        /// </summary>
        public Color glow = new Color(0f, 0f, 0f, 0f);

        public Color tint = Color.white;
        /// <summary>
        /// Here this only changes the wording of Mount's toast; flight in Animate, Flying and
        /// RiderLift depends on hover being above 0.
        /// </summary>
        public bool fly;
        /// <summary>
        /// Either flag makes Buy refuse the mount, and both pick the rug colour in Build, tokenOnly
        /// first.
        /// </summary>
        public bool adminOnly, tokenOnly;
        /// <summary>Camel hump.</summary>
        public bool hump;
        /// <summary>Second colour - belly, mane, patches.</summary>
        public Color belly = new Color(0f, 0f, 0f, 0f);
        public Color legs = new Color(0f, 0f, 0f, 0f);
        public Color coat = new Color(0.6f, 0.45f, 0.3f);
        public Color sheen = new Color(1f, 0.9f, 0.75f, 0.25f);
        public MountArt.Pattern pattern = MountArt.Pattern.Fur;
        public float legHeight = 0.6f;
        public float gloss = 0.3f;
        public float metallic;
        public bool keepDark = true;
        /// <summary>
        /// Adds MountArt.Horns, but only on the fallback art model when it builds.
        /// </summary>
        public bool horns;
        /// <summary>
        /// Sends Build to MountArt.Falcon, which returns a FalconRig instead of a ModelAnimator,
        /// and widens the collider like a drake.
        /// </summary>
        public bool falcon;
    }

    public static class Mounts
    {
        /// <summary>
        /// Get returns the first entry whose id matches, so ids must be unique here.
        /// </summary>
        public static readonly MountDef[] All = new[]
        {
            new MountDef { id = "camel",    name = "Desert Camel",     art = "MountHorse",  speed = 1.45f, level = 1,  gold = 600,
                tint = new Color(1.25f,1.02f,0.70f), hump = true, saddle = 1.45f, coat = new Color(0.76f,0.58f,0.38f), belly = new Color(0.9f,0.8f,0.62f,0.7f), legs = new Color(0.62f,0.47f,0.32f,0.5f), legHeight = 0.5f, gloss = 0.18f,
                desc = "Steady and patient. Good on sand." },
            new MountDef { id = "horse",    name = "Arabian Horse",    art = "MountHorse",  speed = 1.75f, level = 4,  gold = 4000,  saddle = 1.35f, coat = new Color(0.46f,0.24f,0.12f), legs = new Color(0.07f,0.055f,0.05f,0.92f), legHeight = 0.62f, gloss = 0.5f, sheen = new Color(1f,0.8f,0.6f,0.35f),
                desc = "Fast, proud and loyal." },
            new MountDef { id = "oryx",     name = "Golden Oryx",      art = "MountOryx",   speed = 1.9f,  level = 7,  gold = 25000, saddle = 1.3f, coat = new Color(0.88f,0.68f,0.34f), belly = new Color(0.96f,0.93f,0.86f,0.95f), legs = new Color(0.22f,0.15f,0.1f,0.85f), legHeight = 0.55f, gloss = 0.45f, metallic = 0.15f, sheen = new Color(1f,0.85f,0.45f,0.55f), keepDark = false, horns = true,
                tint = new Color(1.5f,1.3f,0.75f), glow = new Color(1f,0.85f,0.5f,0.6f), desc = "Light-footed, with a golden shimmer." },
            new MountDef { id = "strider",  name = "Dune Strider",     art = "MountStrider",speed = 2.05f, level = 9,  gold = 90000, saddle = 1.25f, coat = new Color(0.62f,0.4f,0.24f), belly = new Color(0.9f,0.78f,0.58f,0.8f), pattern = MountArt.Pattern.Scales, gloss = 0.5f, sheen = new Color(1f,0.75f,0.5f,0.3f), keepDark = false,
                tint = new Color(0.75f,1f,0.6f), desc = "A giant lizard that skims across red sand." },
            new MountDef { id = "stallion", name = "Obsidian Stallion",art = "MountHorse",  speed = 1.85f, level = 1,  gold = 0,     tokenOnly = true, saddle = 1.35f, coat = new Color(0.06f,0.055f,0.08f), legs = new Color(0.02f,0.02f,0.03f,0.6f), gloss = 0.78f, metallic = 0.2f, sheen = new Color(0.7f,0.45f,1f,0.9f),
                tint = new Color(0.22f,0.18f,0.28f), glow = new Color(0.7f,0.5f,1f,0.7f), desc = "CAVE Token exclusive. Its mane burns purple." },
            new MountDef { id = "falcon",  name = "Sky Falcon",      art = "MountDrake", speed = 2.3f,  level = 12, gold = 150000, fly = true, hover = 1.4f,  saddle = 1.9f, coat = new Color(0.45f,0.33f,0.24f), pattern = MountArt.Pattern.Feathers, falcon = true,
                tint = new Color(0.95f,0.75f,0.55f), desc = "Flies over water and cliffs. Cave Legends only." },
            new MountDef { id = "warden",     name = "Azure Warden Drake", art = "MountDrake", speed = 2.4f, level = 1, gold = 0, fly = true, adminOnly = true, hover = 1.6f, saddle = 1.9f, coat = new Color(0.22f,0.45f,0.85f), belly = new Color(0.75f,0.9f,1f,0.7f), pattern = MountArt.Pattern.Scales, gloss = 0.65f, metallic = 0.25f, sheen = new Color(0.5f,0.8f,1f,0.7f), keepDark = false,
                tint = new Color(0.55f,0.85f,1.4f), glow = new Color(0.5f,0.8f,1f,0.7f),
                desc = "Ridden by the Realm's moderators and admins." },
            new MountDef { id = "golddragon", name = "Golden Dragon", art = "MountDrake", speed = 2.5f, level = 1, gold = 0, fly = true, adminOnly = true, hover = 1.6f, saddle = 1.9f, coat = new Color(0.9f,0.68f,0.25f), belly = new Color(1f,0.9f,0.6f,0.7f), pattern = MountArt.Pattern.Scales, gloss = 0.7f, metallic = 0.55f, sheen = new Color(1f,0.85f,0.4f,0.7f), keepDark = false,
                tint = new Color(1.6f,1.25f,0.5f), glow = new Color(1f,0.85f,0.4f,0.8f),
                desc = "Only six were ever tamed." },
            new MountDef { id = "voiddragon", name = "Void Dragon", art = "MountDrake", speed = 2.6f, level = 95, gold = 5000000, fly = true, hover = 1.8f, saddle = 2.3f, coat = new Color(0.08f,0.06f,0.12f), pattern = MountArt.Pattern.Scales,
                tint = new Color(0.45f,0.3f,0.7f), glow = new Color(0.7f,0.4f,1f,0.8f),
                desc = "Endgame. Tamed in the void beyond the Empty Quarter; its cracks burn violet." },
            new MountDef { id = "skymare",  name = "Celestial Arabian",art = "MountHorse",  speed = 2.35f, level = 85, gold = 2500000, fly = true, hover = 1.2f, saddle = 1.45f, coat = new Color(0.95f,0.94f,0.9f),
                glow = new Color(1f,0.9f,0.6f,0.6f), desc = "Endgame. A winged Arabian of the night sky over Jebel Jais." },
        };

        /// <summary>
        /// Holds ids only; Load drops unknown ids and duplicates, and Buy and Grant check Owns
        /// before adding.
        /// </summary>
        public static readonly List<string> Owned = new List<string>();
        /// <summary>
        /// May be null, and then Current is null unless a trial is running.
        /// </summary>
        public static string Equipped;
        public static bool Riding { get; private set; }

        /// <summary>
        /// Stays set after the trial ends until Animate clears it; Current already ignores it once
        /// Time.time reaches trialUntil.
        /// </summary>
        static string trialId;
        static float trialUntil;
        /// <summary>The mount you are using right now - your own, or one on a free trial.</summary>
        public static MountDef Current
        {
            // Example: a trial started at t = 100 ends at 160, so at t = 130 Current is the trial
            // mount and at t = 160 it is Equipped, possibly null.
            get { return Get((trialId != null && Time.time < trialUntil) ? trialId : Equipped); }
        }
        /// <summary>
        /// Linear search; an unknown or null id gives null.
        /// </summary>
        public static MountDef Get(string id) { return Array.Find(All, m => m.id == id); }

        /// <summary>What the mount contributes to how fast you cover ground.</summary>
        public static float SpeedMult { get { return (Riding && Current != null) ? Current.speed : 1f; } }
        /// <summary>Take a ride off a stand, without spending any gold.</summary>
        public static void Try(MountDef m)
        {
            // The trial fields are set before Mount so that Current already returns the trial
            // mount when Mount builds it.
            trialId = m.id;
            trialUntil = Time.time + 60f;
            // A quiet dismount first, because Mount returns early while Riding is true and would
            // keep the old visual.
            if (Riding) Dismount(true);
            Mount();
            RealmGame.Toast("Trying the " + m.name + " for 60 seconds", UIKit.Accent2);
        }
        /// <summary>
        /// Reads 0 once the trial has run out, even before Animate clears trialId.
        /// </summary>
        public static float TrialLeft { get { return trialId == null ? 0f : Mathf.Max(0f, trialUntil - Time.time); } }
        public static bool Owns(string id) { return Owned.Contains(id); }

        public static void Buy(Hero hero, MountDef m)
        {
            // Already owning the mount is a silent no-op.
            if (hero == null || Owns(m.id)) return;
            if (m.adminOnly || m.tokenOnly)
            {
                RealmGame.Toast(m.tokenOnly ? "Token exclusive: not sold for gold" : "Not for sale");
                return;
            }
            // Checks run in order: not for sale, then level, then gold, so only the first failure
            // is toasted.
            if (hero.level < m.level) { RealmGame.Toast("Needs combat level " + Combat.ToCombat(m.level)); return; }
            if (hero.gold < m.gold) { RealmGame.Toast("Not enough gold"); return; }
            hero.gold -= m.gold;
            Owned.Add(m.id);
            // Equip succeeds here because the id was just added to Owned.
            Equip(m.id);
            RealmAudio.Play(Sfx.Coin, 1f, 0.05f);
            RealmHUD.Banner(m.name, "Yours. Press R to ride.", UIKit.Accent2);
            RealmGame.SaveSoon();
        }

        /// <summary>Admin grant - no gold, no level check.</summary>
        public static void Grant(string id)
        {
            // Adds without gold or level checks and does not equip.
            if (!Owns(id)) Owned.Add(id);
            RealmGame.SaveSoon();
        }

        public static void Equip(string id)
        {
            // Only owned ids can be equipped, so a trial mount cannot be equipped without buying
            // it.
            if (!Owns(id)) return;
            bool wasRiding = Riding;
            // While riding, the visual is rebuilt quietly for the new mount.
            if (wasRiding) Dismount(true);
            Equipped = id;
            if (wasRiding) Mount();
            RealmGame.SaveSoon();
        }

        public static void Toggle()
        {
            if (Riding) Dismount();
            else Mount();
        }

        /// <summary>Height of the saddle above the rider's hips.</summary>
        static float seatBase;
        /// <summary>
        /// Builds the ridden mount under the hero, sets the collider and the seat height, and plays
        /// the mount effects.
        /// </summary>
        public static void Mount()
        {
            Hero hero = Hero.Instance;
            MountDef m = Current;
            if (hero == null) return;
            if (m == null)
            {
                RealmGame.Toast("Equip a mount first. Buy one or try one for free at a stable.");
                return;
            }
            // Checked after the messages so a second call while riding changes nothing.
            if (Riding) return;

            Riding = true;
            // Parented to the hero so it moves with them; Animate overwrites this local position
            // every frame.
            visual = new GameObject("Mount " + m.name);
            visual.transform.SetParent(hero.transform, false);
            visual.transform.localPosition = Vector3.up * m.hover;
            // Build may overwrite m.saddle from RigSeat, so seatBase below must be worked out
            // after it.
            Build(m, visual.transform, out mountAnim, out falconRig);
            var cc = hero.GetComponent<CharacterController>();
            if (cc != null)
            {
                // Fliers get a wider collider; Dismount puts it back to 0.45.
                cc.radius = (m.art == "MountDrake" || m.falcon) ? 1.1f : 0.8f;
            }
            if (m.glow.a > 0f) FxParticles.Aura(visual.transform, Vector3.up * 1f, m.glow, 1.1f, 12f, 0.2f, true);

            var pose = RiderPose.For(hero);
            // Example: the horse rig's saddle 1.64 with a hip height of 0.9 gives seatBase 0.84.
            seatBase = m.saddle - pose.HipHeight + 0.1f;
            hero.SetSeat(seatBase + m.hover);
            FxParticles.Puff(hero.transform.position + Vector3.up * 0.3f, new Color(0.85f, 0.75f, 0.55f, 0.6f), 1.4f, 14);
            RealmAudio.Play(Sfx.Pickup, hero.transform.position, 0.6f, 0.05f);
            RealmGame.Toast("You ride your " + m.name + (m.fly ? " and take off" : "") + ".");
        }
        /// <summary>Build a mount's body and saddle.  Shared with the stables.</summary>
        public static void Build(MountDef m, Transform parent, out ModelAnimator anim, out FalconRig rig)
        {
            // Both outs start null, so a rigged body returns no FalconRig and a falcon built by
            // MountArt returns no ModelAnimator.
            anim = null; rig = null;
            // --- Body: ours first --------------------------------------
            if (RealmArt.Find("Rig_mount_" + m.id) != null || (m.id == "falcon" && RealmArt.HasProp("TMountFalcon")))
            {
                // The falcon uses a sculpt prop; every other rigged mount is built from its
                // Rig_mount_ model.
                anim = (m.id == "falcon") ? RealmArt.BuildSculpt("TMountFalcon", parent, 1f) : RealmArt.Build("Rig_mount_" + m.id, parent, 1f, Color.white);
                float rigSeat;
                // This writes into the shared MountDef, so later Mount calls and stables see the
                // rig's seat height.
                if (RigSeat.TryGetValue(m.id, out rigSeat)) m.saddle = rigSeat;
                // Rigged models get no saddle added here.
                return;
            }
            // Read after the rigged branch, so the saddle below uses the catalogue height.
            float saddleY = m.saddle;
            if (m.falcon)
            {
                // With no ModelAnimator, Animate only drives this rig through its moving flag.
                rig = MountArt.Falcon(parent, m);
            }
            else
            {
                anim = RealmArt.Build(m.art, parent, 1f, Color.white);
                if (anim == null)
                {
                    // Fallback body when the art model is missing; the capsule is turned 90
                    // degrees to lie along the mount's length.
                    GameObject c = Mats.Prim(PrimitiveType.Capsule, parent, new Vector3(0f, 0.9f, 0f),
                                             new Vector3(1f, 1.2f, 1f), m.coat);
                    c.transform.localRotation = Quaternion.Euler(90f, 0f, 0f); // lie flat
                }
                else
                {
                    // Dress every mount, then give the odd ones their odd parts.
                    Transform slot = anim.transform;
                    // Every model gets Dress; horns and the camel hump are added on top of it.
                    MountArt.Dress(slot, m);
                    if (m.horns) MountArt.Horns(slot);
                    if (m.hump) MountArt.Camel(parent, slot, m);
                }
            }

            // --- The saddle ---------------------------------------------
            bool flier = m.art == "MountDrake" || m.falcon;
            // Token mounts get purple, admin mounts blue, and all others red.
            Color rug = m.tokenOnly ? new Color(0.28f, 0.12f, 0.42f)
                      : m.adminOnly ? new Color(0.1f, 0.18f, 0.4f)
                      : new Color(0.500f, 0.09f, 0.080f);     // real red, not scarlet
            // Fliers get a wider saddle set a little further forward.
            MountArt.Saddle(parent, new Vector3(0f, saddleY - 0.02f, flier ? 0.05f : 0.02f),
                            flier ? 0.5f : 0.34f, new Color(0.36f, 0.20f, 0.11f), rug, new Color(0.86f, 0.68f, 0.32f));
        }

        /// <summary>
        /// Undoes Mount and clears every motion field, so the next ride starts from a standstill.
        /// </summary>
        public static void Dismount(bool quiet = false)
        {
            if (!Riding) return;
            Riding = false;
            if (visual != null) UnityEngine.Object.Destroy(visual);
            visual = null;
            mountAnim = null;
            falconRig = null;
            // -1 tells Animate to run the take-off setup on the next flying frame.
            flyTarget = -1f;
            bank = pitch = 0f;
            // The next ride snaps to the hero's heading instead of slerping from an old one.
            smoothYawInit = false;
            gait = 0f;

            Hero hero = Hero.Instance;
            var cc = hero != null ? hero.GetComponent<CharacterController>() : null;
            if (cc != null) cc.radius = 0.45f;
            if (hero != null)
            {
                // Seat height 0 puts the hero back on the ground.
                hero.SetSeat(0f);
                FxParticles.Puff(hero.transform.position + Vector3.up * 0.2f, new Color(0.85f, 0.75f, 0.55f, 0.6f), 1.2f, 12);
            }
            // quiet is used when a mount is rebuilt (Try, Equip, trial expiry) and by Load.
            if (!quiet) RealmGame.Toast("You dismount.");
        }

        /// <summary>Highest you can fly (m).</summary>
        public const float MaxFly = 9f;
        /// <summary>
        /// Current flight height of the visual, which trails flyTarget.
        /// </summary>
        static float flyAlt;
        static float bank;       // banking into turns
        static float pitch;      // nose up and down
        static float lastYaw;
        static float beat;
        /// <summary>
        /// Animate reads it and then sets it back to 0, so it must be set again every frame to keep
        /// climbing.
        /// </summary>
        public static float FlyInput;          // climb input from outside, used up each frame
        static Quaternion smoothYaw;
        static bool smoothYawInit;

        /// <summary>
        /// Runs once per frame: ends a finished trial, then poses the visual and seat for either a
        /// ground gait or flight.
        /// </summary>
        public static void Animate(bool moving, float speed)
        {
            // When the trial ends, the rider drops off if nothing is equipped; otherwise the
            // visual is rebuilt quietly as the equipped mount.
            if (trialId != null && Time.time >= trialUntil)
            {
                trialId = null;
                if (Riding && Get(Equipped) == null) Dismount();
                else if (Riding) { Dismount(true); Mount(); }
            }
            // Flight follows hover > 0, so the Celestial Arabian flies and the ground mounts with
            // hover 0 do not.
            bool fly = visual != null && Current != null && Current.hover > 0f;
            // Slow the rig's own animation while we are up in the air.
            bool up = fly && flyAlt > 0.4f;
            if (mountAnim != null)
            {
                // On the ground the playback speed follows speed: 6 gives 1.5, 2 is clamped up to
                // 0.9; in the air it slows to 0.35 or 0.18.
                mountAnim.Loop(moving ? "move" : "idle", up ? (moving ? 0.35f : 0.18f)
                                                             : (moving ? Mathf.Clamp(speed / 4f, 0.9f, 2.4f) : 0.05f));
            }
            if (falconRig != null) falconRig.moving = moving;

            var hero = Hero.Instance;
            if (hero == null || visual == null) return;

            // A floor on dt keeps the turn-rate division finite on a zero-length frame.
            float dt = Mathf.Max(0.0001f, Time.deltaTime);
            // The mount follows the hero's turning, but with a little lag, so a hard
            // turn swings the body round instead of the legs being weightless.
            Quaternion heroYaw = hero.transform.rotation;
            // Frame-rate independent easing: at dt = 1/60 it closes about 11% of the gap each
            // frame.
            smoothYaw = smoothYawInit ? Quaternion.Slerp(smoothYaw, heroYaw, 1f - Mathf.Exp(-7f * dt))
                                      : heroYaw;
            smoothYawInit = true;
            Quaternion local = Quaternion.Inverse(heroYaw) * smoothYaw;     // the lag, in the hero's frame

            if (!fly)
            {
                // Ground mounts: lean into turns, and go up and down with the stride.
                float now = smoothYaw.eulerAngles.y;
                // DeltaAngle wraps across 0/360, so turn is a signed rate in degrees per second.
                float turn = Mathf.DeltaAngle(lastYaw, now) / dt;
                lastYaw = now;
                // Example: speed 4.4 gives 2 stride cycles a second; standing still freezes the
                // phase.
                stride += dt * (moving ? Mathf.Clamp(speed / 2.2f, 1.4f, 3.6f) : 0f) * Mathf.PI * 2f;
                float want = moving ? 1f : 0f;
                gait = Mathf.MoveTowards(gait, want, dt * 3f);
                // Example: turning at 90 degrees a second gives a target bank of -4.5 degrees at
                // full gait, clamped to ±9.
                bank = Mathf.Lerp(bank, Mathf.Clamp(-turn * 0.05f, -9f, 9f) * gait, 1f - Mathf.Exp(-5f * dt));
                // The absolute sine bobs twice per stride cycle, up to 7 cm.
                float bob = Mathf.Abs(Mathf.Sin(stride)) * 0.07f * gait;
                // This local hides the static pitch, which ground riding leaves as it was.
                float pitch = Mathf.Sin(stride * 2f) * 2.2f * gait;
                Quaternion vis = local * Quaternion.Euler(pitch, 0f, bank);
                Vector3 at = Vector3.up * bob;
                visual.transform.localPosition = at;
                visual.transform.localRotation = vis;
                // The seat is carried through the same offset and tilt as the body, so the rider
                // stays in the saddle.
                hero.SetSeatPose(at + vis * (Vector3.up * seatBase), vis);
                return;
            }

            // Flight: climbing changes how high we fly, not how fast we move.
            if (flyTarget < 0f)
            {
                // Take-off aims for at least 3.2 m while the height starts from the mount's hover.
                flyTarget = Mathf.Max(Current.hover, 3.2f);      // take off
                flyAlt = Current.hover;
                lastYaw = hero.transform.eulerAngles.y;
            }

            // Keys are ignored while the HUD holds input or the player is typing.
            bool ok = !RealmHUD.BlocksGameInput && !RealmHUD.ChatTyping && !RealmHUD.SearchTyping;
            // Space climbs, X descends; otherwise the outside climb input counts.
            float climb = ok && Input.GetKey(KeyCode.Space) ? 1f
                        : ok && Input.GetKey(KeyCode.X) ? -1f : FlyInput;
            FlyInput = 0f;
            const float FlyRate = 3.2f;
            float was = flyTarget;
            // Climbing moves the target at 3.2 m/s, held between 0 and MaxFly.
            flyTarget = Mathf.Clamp(flyTarget + climb * FlyRate * dt, 0f, MaxFly);
            // Toasts only on the frame the target crosses down to 0.05.
            if (was > 0.05f && flyTarget <= 0.05f) RealmGame.Toast("You land.  Fly up: Space");
            // Settle the height with a critically-damped spring and a real ceiling, so
            // there is no overshoot and no ramming into the sky.
            // Ride a little higher while moving, unless coming in to land.
            float cruise = flyTarget + (moving && flyTarget > 0.5f ? 0.6f : 0f);
            // The speed is proportional to the gap, and it also drives the nose pitch below.
            float rate = (cruise - flyAlt) * 2.2f;
            // MoveTowards never passes cruise; example: a 2 m gap at dt = 0.02 moves 0.092 m this
            // frame.
            flyAlt = Mathf.MoveTowards(flyAlt, cruise, Mathf.Abs(rate) * dt + 0.20f * dt);

            // Bank into the turn, and brake by tipping up
            float yaw = hero.transform.eulerAngles.y;
            float turn2 = Mathf.DeltaAngle(lastYaw, yaw) / dt;
            lastYaw = yaw;
            // Flying banks harder than on the ground, up to ±24 degrees.
            bank = Mathf.Lerp(bank, Mathf.Clamp(-turn2 * 0.1f, -24f, 24f), 1f - Mathf.Exp(-4f * dt));
            // Climbing tips the nose up and descending tips it down, with a constant 7 degrees
            // nose up while moving.
            pitch = Mathf.Lerp(pitch, Mathf.Clamp(-rate * 4f, -14f, 14f) + (moving ? 7f : 0f), 1f - Mathf.Exp(-3f * dt));

            // Wings beat even in the gliding pose, harder when climbing
            beat += dt * (moving ? 1.25f : 0.8f) * (climb > 0f ? 1.6f : 1f) * Mathf.PI * 2f;
            // The beat is a touch below the hover on each downstroke, so it reads as wings
            float amp = Mathf.Clamp01(flyAlt / 1.2f);      // groundsquat as you land
            // The squared positive half of the sine keeps the lift sharp; the offset runs from
            // -0.10 to 0.22 m, scaled by amp.
            float beatY = (Mathf.Pow(Mathf.Max(0f, Mathf.Sin(beat)), 2f) * 0.32f - 0.10f) * amp;
            float sway = Mathf.Sin(beat * 0.5f) * 2.5f * amp;
            // Because bank is kept between frames, this scaling repeats each frame, so below 1.2 m
            // it decays towards level.
            bank *= amp;                                    // settle level on the ground
            // Pitch keeps at least 30% so a landed mount can still tip.
            pitch *= Mathf.Max(amp, 0.3f);
            Quaternion flightRot = local * Quaternion.Euler(pitch + Mathf.Sin(beat) * 1.5f, 0f, bank + sway);
            Vector3 visPos = Vector3.up * (flyAlt + beatY);
            visual.transform.localPosition = visPos;
            visual.transform.localRotation = flightRot;
            // The seat follows the flying body exactly as on the ground.
            hero.SetSeatPose(visPos + flightRot * (Vector3.up * seatBase), flightRot);
        }

        static float stride;
        /// <summary>
        /// Eases at 3 per second, so a mount starting to move reaches full gait in a third of a
        /// second.
        /// </summary>
        static float gait;      // 0 standing, 1 at a canter

        /// <summary>
        /// Stays at -1 while no flight is under way.
        /// </summary>
        static float flyTarget = -1f;     // the height you are aiming for

        public static void Load(SaveData s)
        {
            // Clears the old ride and any trial before the saved ownership replaces the old one.
            Dismount(true);
            Owned.Clear();
            trialId = null;
            if (s?.mounts != null)
            {
                foreach (string id in s.mounts)
                    if (Get(id) != null && !Owned.Contains(id)) Owned.Add(id);
            }
            // A saved mount that is not owned, or a null save, leaves nothing equipped.
            Equipped = (s != null && Owns(s.mount)) ? s.mount : null;
        }

        public static void Store(SaveData s)
        {
            // Stores a copy, so later changes to Owned do not touch the save.
            s.mounts = new List<string>(Owned);
            s.mount = Equipped;
        }
        /// <summary>Where the rider's hips belong, given the mount's own height off the ground.</summary>
        public static float RiderLift
        {
            // Flying adds the current height to the seat; never below 0, and 0 when not riding.
            get { return (Riding && Current != null) ? Mathf.Max(0f, seatBase + (Current.hover > 0f ? flyAlt : 0f)) : 0f; }
        }
        public static bool Flying { get { return Riding && Current != null && Current.hover > 0f; } }
        /// <summary>
        /// Under 0.4 m counts as landed, the same threshold that slows the model's animation in
        /// Animate.
        /// </summary>
        public static bool Landed { get { return Flying && flyAlt < 0.4f; } }

        /// <summary>
        /// Only one mount visual exists at a time; Mount creates it and Dismount destroys it.
        /// </summary>
        static GameObject visual;
        static ModelAnimator mountAnim;
        static FalconRig falconRig;

        /// <summary>
        /// Where the saddle sits on each rigged animal, as a height in metres.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<string, float> RigSeat =
            new System.Collections.Generic.Dictionary<string, float>
        {
            {"camel",2.05f},{"horse",1.64f},{"oryx",1.55f},{"strider",1.52f},
            {"stallion",1.66f},{"warden",2.22f},{"golddragon",2.05f},{"voiddragon",2.08f},
            {"skymare",1.58f},{"falcon",1.60f},
        };
    }
}
