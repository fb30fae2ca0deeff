/*
 * Tracks hit points for a player or NPC, reducing incoming damage, capping player hits and showing
 * floating numbers and sounds. TakeDamage raises Damaged with the final amount, then Died when HP
 * reaches zero; later hits return early, so Died fires once per death. Heal does nothing while
 * dead, so Revive must come first.
 */
using UnityEngine;

namespace Realm
{
    public class Health : MonoBehaviour
    {
        public float max = 100f;
        public float current = 100f;
        public bool isPlayer;
        [Range(0f, 0.9f)] public float damageReduction;

        public event System.Action<float> Damaged;
        public event System.Action Died;

        public bool Dead => current <= 0f;
        /// <summary>
        /// A max of zero or below yields 0 instead of dividing by it.
        /// </summary>
        public float Fraction => max > 0 ? Mathf.Clamp01(current / max) : 0f;

        // No single hit may exceed this share of max HP for the player.
        // Applied after damageReduction. Unused for NPCs.
        public const float MaxHitShare = 0.28f;

        public void TakeDamage(float amount, bool crit = false)
        {
            if (Dead || amount <= 0) return;
            amount *= (1f - damageReduction);
            // Example: a player with max 100 and damageReduction 0.5 hit for 100 takes 50, then
            // the cap cuts it to 28.
            if (isPlayer) amount = Mathf.Min(amount, max * MaxHitShare);
            current -= amount;

            Color col = isPlayer ? new Color(1f, 0.3f, 0.3f) : (crit ? new Color(1f, 0.85f, 0.2f) : Color.white);
            Fx.DamageNumber(transform.position + Vector3.up * 2.2f, Num.F(amount), col, crit ? 1.45f : (isPlayer ? 0.9f : 1f), crit ? Fx.Kind.Crit : (isPlayer ? Fx.Kind.Hurt : Fx.Kind.Hit));
            if (isPlayer)
            {
                RealmAudio.Play(Sfx.HeroHurt, transform.position, 0.55f, 0.05f);
            }
            else
            {
                RealmAudio.Play(crit ? Sfx.Crit : Sfx.Hit, transform.position, 0.8f, 0.05f);
            }

            // Listeners get the reduced, capped amount, before Died.
            Damaged?.Invoke(amount);
            if (current <= 0f)
            {
                current = 0;
                if (isPlayer) RealmAudio.Play(Sfx.HeroDeath, 1f, 0.05f);
                Died?.Invoke();
            }
        }

        public void Heal(float amount, bool showNumber = true)
        {
            if (Dead || amount <= 0) return;
            float before = current;
            current = Mathf.Min(max, current + amount);
            // Gains under 1 HP, such as healing from 99.5 to a max of 100, show no number.
            if (showNumber && current - before >= 1f)
                Fx.DamageNumber(transform.position + Vector3.up * 2.4f, "+" + Num.F(current - before), new Color(0.4f, 1f, 0.5f), 0.95f, Fx.Kind.Heal);
        }

        /// <summary>
        /// Restores full HP without raising events or effects.
        /// </summary>
        public void Revive() { current = max; }
    }
}
