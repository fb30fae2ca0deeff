/*
 * Attaches a gathering tool built from primitives to a hero's right hand and drives the repeated
 * work animation while a gathering skill is in use. Equip builds the tool under the hand bone and
 * hides the hero's weapon. Tick is then called repeatedly to face the target, replay the animation
 * on a per-kind timer and, for the rod, keep the fishing line and bobber in place. Remove destroys
 * everything and shows the weapon again. All state lives in static fields, so there is one tool at
 * a time, and Equip calls Remove before building a new one.
 */
using UnityEngine;

namespace Realm {
public static class GatherTools {
    public enum Kind { None, Axe, Pickaxe, Rod, Sickle, Net, Pan, Hammer }

    static GameObject tool;
    /// <summary>
    /// Evaluated on every access, so each part shaped with Wood calls Mats.Surface again.
    /// </summary>
    static Material Wood => Mats.Surface(ProcTex.WoodAlbedo, ProcTex.WoodNormal, new Vector2(.3f, 1f), new Color(.75f, .55f, .38f));
    /// <summary>
    /// Copies a solid material on every access and sets metalness and gloss only when the shader
    /// has those properties; other shaders keep their defaults.
    /// </summary>
    static Material Steel { get { var m = new Material(Mats.Solid(new Color(.72f, .74f, .78f))); if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", .8f); if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", .75f); return m; } }
    static GameObject Shape(PrimitiveType t, Transform parent, Vector3 pos, Vector3 scale, Material m, Vector3 euler = default) {
        var go = Mats.Surface(t, parent, pos, scale, m, false); go.transform.localRotation = Quaternion.Euler(euler); return go; }

    public static bool Working => tool != null;
    /// <summary>
    /// Skills whose numeric value is 8 or more get no tool, and any value below 8 that is not
    /// listed falls through to the pan.
    /// </summary>
    public static Kind For(SkillId s) { if ((int)s >= 8) return Kind.None; switch (s) { case SkillId.Woodcutting: return Kind.Axe; case SkillId.Mining: return Kind.Pickaxe;
        case SkillId.Smithing: return Kind.Hammer; case SkillId.Harvesting: return Kind.Sickle; case SkillId.PearlDiving: return Kind.Net; case SkillId.Fishing: return Kind.Rod; default: return Kind.Pan; } }
    /// <summary>
    /// Returns the animation name, the seconds between swings and the playback speed. Axe, Pickaxe
    /// and any unlisted kind use the plain attack at one swing per second and normal speed.
    /// </summary>
    static (string motion, float period, float speed) Motion(Kind k) {
        switch (k) { case Kind.Hammer: return ("attack", 0.9f, 1.1f); case Kind.Pan: return ("attack2", 1.4f, 0.7f);
            case Kind.Net: return ("cast", 1.8f, 0.8f); case Kind.Rod: return ("cast", 2.6f, 0.7f);
            case Kind.Sickle: return ("attack2", 1.1f, 0.9f); default: return ("attack", 1, 1); }
    }

    public static void Equip(Hero hero, Kind k) {
        // Clearing first keeps a single tool and shows the previous owner's weapon again before
        // the new hero is checked.
        Remove();
        if (hero == null || k == Kind.None) return;
        owner = hero;
        // Prefers the weapon bone and falls back to the fist bone; if the rig has neither, no tool
        // is built.
        Transform bone = null; foreach (var t in hero.GetComponentsInChildren<Transform>()) if (t.name == "Weapon.R") { bone = t; break; }
        if (bone == null) foreach (var t in hero.GetComponentsInChildren<Transform>()) if (t.name == "Fist.R") { bone = t; break; }
        if (bone == null) return;
        hero.ShowWeapon(false);
        tool = new GameObject("Gather Tool"); tool.transform.SetParent(bone, false);
        // Inverting the bone's world scale lets the sizes below act as world units whatever the
        // rig scale. For a bone scaled 0.01 the tool gets 100. The 1e-4 floor keeps a zero scale
        // from dividing by zero.
        var ls = bone.lossyScale; tool.transform.localScale = new Vector3(1 / Mathf.Max(1e-4f, ls.x), 1 / Mathf.Max(1e-4f, ls.y), 1 / Mathf.Max(1e-4f, ls.z));
        var root = tool.transform;
        switch (k) {
            case Kind.Axe:
                Shape(PrimitiveType.Cylinder, root, new Vector3(0, .35f, 0), new Vector3(.05f, .4f, .05f), Wood);
                Shape(PrimitiveType.Sphere, root, new Vector3(.1f, .68f, 0), new Vector3(.24f, .2f, .05f), Steel);
                break;
            case Kind.Pickaxe:
                Shape(PrimitiveType.Cylinder, root, new Vector3(0, .35f, 0), new Vector3(.05f, .4f, .05f), Wood);
                Shape(PrimitiveType.Capsule, root, new Vector3(.12f, .72f, 0), new Vector3(.05f, .16f, .05f), Steel, new Vector3(0, 0, -70));
                Shape(PrimitiveType.Capsule, root, new Vector3(-.12f, .72f, 0), new Vector3(.05f, .16f, .05f), Steel, new Vector3(0, 0, 70));
                break;
            case Kind.Rod:
                Shape(PrimitiveType.Cylinder, root, new Vector3(0, .75f, 0), new Vector3(.025f, .85f, .025f), Wood);
                Shape(PrimitiveType.Sphere, root, new Vector3(0, .15f, .05f), Vector3.one * .07f, Steel);
                // The tip is an empty marker near the rod's end, and its world position anchors
                // the line on each Tick.
                tip = new GameObject("Rod tip").transform; tip.SetParent(root, false); tip.localPosition = new Vector3(0, 1.6f, 0);
                line = tool.AddComponent<LineRenderer>(); line.material = Mats.Fx(new Color(.9f, .9f, .9f, .8f));
                line.startWidth = line.endWidth = .012f; line.positionCount = 2;
                // The bobber has no parent, so it stays in world space at the target instead of
                // following the hand. This is why Remove destroys it separately.
                bobber = Mats.Prim(PrimitiveType.Sphere, null, Vector3.zero, Vector3.one * .12f, new Color(1, .25f, .2f), .4f).transform;
                break;
            case Kind.Net:
                Shape(PrimitiveType.Cylinder, root, new Vector3(0, .45f, 0), new Vector3(.03f, .5f, .03f), Wood);
                var rim = new GameObject("Net rim"); rim.AddComponent<MeshFilter>().sharedMesh = CosmeticRig.Torus(.18f, .012f, 24, 6);
                rim.AddComponent<MeshRenderer>().sharedMaterial = Steel; rim.transform.SetParent(root, false); rim.transform.localPosition = new Vector3(0, 1.05f, 0);
                Shape(PrimitiveType.Sphere, root, new Vector3(0, 1.0f, 0), new Vector3(.34f, .14f, .34f), Mats.Solid(new Color(.9f, .88f, .8f, 1f)));
                break;
            case Kind.Sickle:
                Shape(PrimitiveType.Cylinder, root, new Vector3(0, .15f, 0), new Vector3(.045f, .16f, .045f), Wood);
                var blade = new GameObject("Blade"); blade.AddComponent<MeshFilter>().sharedMesh = CosmeticRig.Torus(.14f, .018f, 24, 6, .4f);
                blade.AddComponent<MeshRenderer>().sharedMaterial = Steel; blade.transform.SetParent(root, false);
                blade.transform.localPosition = new Vector3(.1f, .42f, 0); blade.transform.localRotation = Quaternion.Euler(90, 0, 0);
                break;
            case Kind.Hammer:
                Shape(PrimitiveType.Cylinder, root, new Vector3(0, .25f, 0), new Vector3(.045f, .28f, .045f), Wood);
                Shape(PrimitiveType.Cylinder, root, new Vector3(0, .55f, 0), new Vector3(.12f, .1f, .12f), Steel, new Vector3(0, 0, 90));
                break;
            default:
                Shape(PrimitiveType.Cylinder, root, new Vector3(0, .2f, 0), new Vector3(.035f, .22f, .035f), Wood);
                Shape(PrimitiveType.Cylinder, root, new Vector3(0, .5f, .12f), new Vector3(.3f, .02f, .3f), Mats.Solid(new Color(.15f, .14f, .13f)), new Vector3(90, 0, 0));
                break;
        }
        // Colliders on the primitive parts are removed so the tool does not collide with the
        // world.
        foreach (var c in tool.GetComponentsInChildren<Collider>()) Object.Destroy(c);
        // Resetting the timer makes the first Tick swing at once.
        nextSwing = 0;
    }

    public static void Remove() {
        if (tool != null) Object.Destroy(tool);
        if (bobber != null) Object.Destroy(bobber.gameObject);
        // Nulling the fields makes Working read false and stops Tick from updating a line and
        // bobber that were destroyed.
        tool = null; line = null; bobber = null; tip = null; if (owner != null) owner.ShowWeapon(true); owner = null;
    }
    /// <summary>
    /// Set only for the rod; every other kind leaves them null, so Tick skips the line update.
    /// </summary>
    static LineRenderer line; static Transform bobber, tip; static Hero owner;

    static float nextSwing;
    /// <summary>
    /// The hero turns toward the target on every call, but a new work animation starts only after
    /// the previous period has elapsed.
    /// </summary>
    public static void Tick(Hero hero, Vector3 at, Kind k) {
        if (hero == null) return;
        hero.FaceToward(at);
        if (Time.time >= nextSwing) {
            var (motion, period, speed) = Motion(k);
            hero.PlayWork(motion, speed);
            // For example, a rod cast at time 10 schedules the next cast at 12.6.
            nextSwing = Time.time + period;
        }
        if (line != null && tip != null && bobber != null) {
            // The bobber floats between 0.04 and 0.12 above the target on a sine of about 2.1
            // seconds, and the line runs from the rod tip to it.
            bobber.position = at + Vector3.up * (.08f + Mathf.Sin(Time.time * 3f) * .04f);
            line.SetPosition(0, tip.position); line.SetPosition(1, bobber.position);
        }
    }
}
}
