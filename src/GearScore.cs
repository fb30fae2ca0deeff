using System.Collections.Generic;
using UnityEngine;

namespace Realm {
  // One number for "how strong is this character", Diablo style. Each class
  // weights it differently because their stats do.
  public static class GearScore {
    public static float Damage = 6f, Accuracy = 2f, Armor = 3f, Life = .5f;   // per point
    public static float Splash = .10f;                                        // splashing weapon bonus
    public static float Relic = .05f;                                         // relic bonus
    static readonly GearSlot[] Slots = { GearSlot.Weapon, GearSlot.Head, GearSlot.Body, GearSlot.Legs, GearSlot.Offhand };
    static readonly Dictionary<(int, Rarity, HeroClass), int> setCache = new Dictionary<(int, Rarity, HeroClass), int>();

    // Mana value per point, weighted by the class's combat line.
    public static float Mana(Combat.Line l) {
      switch (l) {
        case Combat.Line.Magic: return 0.6f;
        case Combat.Line.Ranged: return 0.35f;
        case Combat.Line.Assassin: return 0.3f;
        default: return 0.2f;
      }
    }

    public static int Item(Item it, HeroClass c) {
      if (it == null || !it.CanEquip(c)) return 0;
      if (it.Slot == GearSlot.Offhand && !Combat.HasShield(c)) return 0;
      float s = it.damage * Damage + it.accuracy * Accuracy + it.armor * Armor + it.bonusHp * Life + it.bonusMana * Mana(Combat.LineOf(c));
      // A splashing weapon scores 10% more, for example 100 becomes 110.
      if (it.isWeapon && Combat.Splashes(it)) s *= 1f + Splash;
      if (it.relic) s *= 1f + Relic;
      return Mathf.RoundToInt(s);
    }

    public static int Total(Hero h) {
      if (h == null) return 0;
      int s = 0;
      // Empty slots score 0 because Item returns 0 for null.
      foreach (var slot in Slots) s += Item(h.Equipped(slot), h.def.id);
      return s;
    }

    /// <summary>
    /// Score if `it` replaced whatever currently fills its slot.
    /// </summary>
    public static int With(Hero h, Item it) { return Total(h) - Item(h.Equipped(it.Slot), h.def.id) + Item(it, h.def.id); }

    // Gear score of a full set of the given tier and rarity. Synthesised on a
    // fixed seed so the answer is stable.
    public static int Set(int tier, Rarity rarity, HeroClass c) {
      if (setCache.TryGetValue((tier, rarity, c), out var v)) return v;
      // Saves the global random state and restores it afterwards, so seeding here does not change
      // the randomness used elsewhere in the game.
      var st = UnityEngine.Random.state;
      // The seed leaves out the class, so for a given tier and rarity every class gets the same
      // random sequence.
      UnityEngine.Random.InitState(7 + tier * 31 + (int)rarity);
      int s = 0;
      foreach (var slot in Slots) {
        if (slot == GearSlot.Offhand && !Combat.HasShield(c)) continue;
        s += Item(Combat.Create(tier, slot, rarity, c), c);
      }
      UnityEngine.Random.state = st;
      // Rounded to tens.
      v = Mathf.RoundToInt(s / 10f) * 10;
      setCache[(tier, rarity, c)] = v;
      return v;
    }

    /// <summary>
    /// A dungeon's recommended score is that of a full Magic set at the tier its power maps to.
    /// </summary>
    public static int Recommended(int power, HeroClass c) { return Set(Combat.TierFor(power), Rarity.Magic, c); }

    /// <summary>
    /// At or above the recommended score shows as ok, at 75% or more as amber, and below that as
    /// danger.
    /// </summary>
    public static Color Rate(int gs, int rec) { return gs >= rec ? UIKit.Ok : gs >= rec * .75f ? new Color(1, .82f, .4f) : UIKit.Danger; }
  }
}
