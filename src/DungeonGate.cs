/*
 * Builds a stone arch that opens the dungeon finder when used. Build places the columns, lintel,
 * trim, glowing curtain, particles and pulsing light under one parent object. It adds the gate
 * component last. That component's OnEnable adds it to Interactables.All and its OnDisable removes
 * it, so only enabled gates appear in that list.
 */
using UnityEngine;

namespace Realm
{
    public class DungeonGate : MonoBehaviour, IInteractable
    {
        public string Prompt => "Dungeon finder  ·  the Hollow Cave and the class dungeons";
        public Vector3 Position => transform.position;

        public void Interact() => RealmHUD.OpenDungeons();

        void OnEnable() { Interactables.All.Add(this); }
        void OnDisable() { Interactables.All.Remove(this); }

        public static void Build(Transform parent, Vector3 pos, float yaw)
        {
            var obj = new GameObject("Dungeon Gate");
            obj.transform.SetParent(parent, false);
            obj.transform.SetPositionAndRotation(pos, Quaternion.Euler(0, yaw, 0));
            var stone = new Color(0.30f, 0.26f, 0.30f);
            var trim = new Color(0.83f, 0.65f, 0.29f);
            // The columns sit 2 units to either side of the gate's origin. TransformPoint turns
            // those offsets into world points so the yaw applies to them. The Mats.Prim calls
            // below pass their offsets straight through.
            Column.Create(obj.transform, obj.transform.TransformPoint(new Vector3(-2f, 0, 0)), 4.5f, 0.4f, stone, trim, 0);
            Column.Create(obj.transform, obj.transform.TransformPoint(new Vector3(2f, 0, 0)), 4.5f, 0.4f, stone, trim, 0);
            Mats.Prim(PrimitiveType.Cube, obj.transform, new Vector3(0, 4.9f, 0), new Vector3(5f, 0.6f, 0.8f), stone);
            Mats.Prim(PrimitiveType.Cube, obj.transform, new Vector3(0, 4.9f, -0.42f), new Vector3(5f, 0.12f, 0.04f), trim, 0.6f);
            // the arch is filled with a glowing violet curtain
            Mats.Prim(PrimitiveType.Cube, obj.transform, new Vector3(0, 2.2f, 0), new Vector3(3.4f, 4.2f, 0.05f), new Color(0.55f, 0.35f, 1f), 2.2f);
            FxParticles.Aura(obj.transform, new Vector3(0, 2f, 0), new Color(0.7f, 0.5f, 1f, 0.7f), 1.6f, 14, 0.2f, true);
            var lightObj = new GameObject("Gate Glow");
            var bulb = lightObj.AddComponent<Light>();
            // Parenting with worldPositionStays false lets the next line set the position relative
            // to the gate. The light ends up one unit from the curtain toward local negative z.
            bulb.transform.SetParent(obj.transform, false);
            bulb.transform.localPosition = new Vector3(0, 2.5f, -1f);
            bulb.color = new Color(0.65f, 0.45f, 1f);
            bulb.range = 9f;
            bulb.intensity = 2f;
            bulb.gameObject.AddComponent<LightPulse>();
            obj.AddComponent<DungeonGate>();
        }
    }
}
