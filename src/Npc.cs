using UnityEngine;

namespace Realm
{
    /// <summary>A town merchant or innkeeper: stands idle, turns to look at the hero when he
    /// approaches, and gives a little wave the first time he comes close.</summary>
    public class Npc : MonoBehaviour
    {
        public float noticeRange = 9f, greetRange = 5f;
        ModelAnimator anim;
        Quaternion restRotation;
        bool greeted;

        public void Init(ModelAnimator animator)
        {
            anim = animator;
            restRotation = transform.rotation;
        }

        void Update()
        {
            var hero = Hero.Instance;
            var want = restRotation;
            float dist = float.MaxValue;
            if (hero != null && !hero.Health.Dead)
            {
                var to = hero.transform.position - transform.position;
                to.y = 0f;
                dist = to.magnitude;
                // Inside 0.1 units the direction is too short to aim at, so the rest rotation is
                // kept.
                if (dist < noticeRange && to.sqrMagnitude > 0.01f) want = Quaternion.LookRotation(to);
            }
            // Eases toward the target at a rate tied to frame time rather than snapping; once the
            // hero leaves notice range this turns the figure back to how it stood at Init.
            transform.rotation = Quaternion.Slerp(transform.rotation, want, Time.deltaTime * 4f);
            if (anim == null) return;
            anim.Loop("idle", 1f);
            // A wave plays once per approach; it is only re-armed after the hero walks beyond
            // notice range, so pacing inside that ring never repeats it.
            if (!greeted && dist < greetRange) { greeted = true; anim.OneShot("greet", 1f); }
            else if (greeted && dist > noticeRange) greeted = false;
        }
    }
}
