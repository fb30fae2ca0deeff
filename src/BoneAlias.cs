using System.Collections.Generic;
using UnityEngine;

namespace Realm
{
    // Translates PixelCrushers bone names (LowerArm.R, UpperLeg.L, ...) to Mixamo bone names.
    // No-op on other character packs, which already use plain names.
    // Alias transforms sit on top of each corresponding Mixamo bone, so gear attaches cleanly.
    public class BoneAlias : MonoBehaviour
    {
        /// <summary>
        /// Each row is {pack name, Mixamo name after the prefix}. Torso and Chest both map to
        /// Spine2, so that bone gets two aliases.
        /// </summary>
        static readonly string[,] Map = {
            {"Hips","Hips"}, {"Torso","Spine2"}, {"Chest","Spine2"}, {"Spine","Spine"},
            {"Neck","Neck"}, {"Head","Head"}, {"Head_end","HeadTop_End"},
            {"Shoulder.L","LeftShoulder"}, {"Shoulder.R","RightShoulder"},
            {"UpperArm.L","LeftArm"}, {"UpperArm.R","RightArm"},
            {"LowerArm.L","LeftForeArm"}, {"LowerArm.R","RightForeArm"},
            {"Hand.L","LeftHand"}, {"Fist.R","RightHand"},
            {"UpperLeg.L","LeftUpLeg"}, {"UpperLeg.R","RightUpLeg"},
            {"LowerLeg.L","LeftLeg"}, {"LowerLeg.R","RightLeg"},
        };

        // The bone itself unless it's an alias (then its Mixamo parent).
        public static Transform Real(Transform t)
        {
            // A null input comes back as null.
            return t != null && t.GetComponent<BoneAlias>() != null ? t.parent : t;
        }

        /// <summary>
        /// True as soon as any BoneAlias exists under c, inactive children included.
        /// </summary>
        public static bool IsAliased(Component c)
        {
            var aliases = c.GetComponentsInChildren<BoneAlias>(true);
            for (int i = 0; i < aliases.Length; i++) return true;
            return false;
        }

        public static void AddMixamo(Transform model, Transform facing)
        {
            var bones = new Dictionary<string, Transform>();
            var names = new HashSet<string>();
            foreach (var t in model.GetComponentsInChildren<Transform>(true))
            {
                names.Add(t.name);
                int colon = t.name.LastIndexOf(':');
                // Only prefixed names become bones, keyed by the text after the last colon, so an
                // unprefixed rig fails the check below.
                if (colon >= 0) bones[t.name.Substring(colon + 1)] = t;
            }
            if (!bones.ContainsKey("Hips") || !bones.ContainsKey("RightHand")) return;  // not Mixamo

            for (int i = 0; i < Map.GetLength(0); i++)
            {
                string alias = Map[i, 0];
                // names holds full, unsplit names, so an alias name the model already has is never
                // added again.
                if (names.Contains(alias)) continue;  // some packs already ship these names
                if (bones.TryGetValue(Map[i, 1], out Transform target)) Add(alias, target);
            }

            // Weapon socket in the palm, pointing out along the fingers.
            Transform hand = bones["RightHand"];
            // RightHand is guaranteed by the early return; the middle finger may be absent.
            bones.TryGetValue("RightHandMiddle1", out Transform middle);
            Transform weapon = Add("Weapon.R", hand);
            // 0.7 of the way from the hand toward the middle finger's first bone.
            weapon.position = middle != null ? Vector3.Lerp(hand.position, middle.position, 0.7f) : hand.position;
            // Forward follows facing.up and up follows facing.forward, then the socket tilts 25°
            // about facing.right.
            weapon.rotation = Quaternion.AngleAxis(25f, facing.right) * Quaternion.LookRotation(facing.up, facing.forward);
        }

        static Transform Add(string name, Transform bone)
        {
            var alias = new GameObject(name);
            alias.transform.SetParent(bone, false);
            alias.AddComponent<BoneAlias>();
            return alias.transform;
        }
    }
}
