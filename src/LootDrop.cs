using System.Collections.Generic;
using UnityEngine;

// Dropped loot: gold, potions and gear lie in the world for a while, then vanish.
// Online, unclaimed gear is then shared with nearby players for a last stretch.
namespace Realm
{
	public class LootDrop : MonoBehaviour
	{
		public static readonly List<LootDrop> All = new List<LootDrop>();
		void OnEnable() => All.Add(this);
		void OnDisable() => All.Remove(this);

		// ---- world drops linger ----
		public const float KeepSeconds = 120f;  // a drop lies for two minutes first
		public const float OpenSeconds = 60f;   // then, online, one more minute open to everyone nearby
		const int MaxOnGround = 50;
		/// <summary>
		/// Opening online adds OpenSeconds to the lifetime without touching born, so the countdown
		/// simply continues for one more minute.
		/// </summary>
		public float Left => (open ? KeepSeconds + OpenSeconds : KeepSeconds) - (Time.time - born);
		public Item item;
		public int gold;
		public bool potion;
		float spin, born;
		public bool open;         // shared with other clients online - anyone can claim it for the extra time
		public string groundId;   // non-null for drops shared by another client - the server's id for it
		internal bool taking, granted; // online claim state, used by RealmOnline

		public string Label => item != null ? item.name : potion ? "Healing Potion" : $"{gold} gold";
		public Color LabelColor => item != null ? item.Color : potion ? new Color(1f, .45f, .45f) : new Color(1f, .85f, .3f);

		// ---- monster loot ----
		public static void DropFor(Enemy e)
		{
			var p = e.transform.position;
			// Gold first
			int g = Mathf.RoundToInt(Random.Range(3, 9) * (1f + e.level * 0.6f) * (e.isElite ? 3 : 1) * (e.isBoss ? 10 : 1));
			SpawnGold(Scatter(p), g);

			// Gear: bosses 3 pieces plus a better one, elites 1, others 12% - quality scales with level
			int count = e.isBoss ? 3 : e.isElite ? 1 : Random.value < 0.12f ? 1 : 0;
			float magic = e.isBoss ? 0.6f : e.isElite ? 0.25f : 0;
			var cls = Hero.Instance != null ? (HeroClass?)Hero.Instance.def.id : null;
			for (int i = 0; i < count; i++) SpawnItem(Scatter(p), ItemGen.Roll(e.level, magic, cls));
			if (e.isBoss) { var ep = ItemGen.Roll(e.level + 2, 5f, cls); SpawnItem(Scatter(p), ep); }
			if (Random.value < (e.isElite ? .45f : .07f)) SpawnPotion(Scatter(p));
		}
		static Vector3 Scatter(Vector3 p) { var c = Random.insideUnitCircle * 1.8f; return new Vector3(p.x + c.x, 0, p.z + c.y); }
		static LootDrop Make(string name, Vector3 pos)
		{
			var go = new GameObject(name) { transform = { position = DuneTerrain.OnGround(pos) } };
			var trig = go.AddComponent<BoxCollider>(); trig.isTrigger = true; trig.size = new Vector3(1.2f, 1, 1.2f); trig.center = new Vector3(0, 0.5f, 0);
			var l = go.AddComponent<LootDrop>();
			l.born = Time.time;
			// The newest drop is excluded from eviction, so the drop just made always survives the
			// cap.
			while (All.Count > MaxOnGround) // cap: loot left lying can't pile up without bound - oldest goes first
			{
				LootDrop old = null;
				foreach (var d in All)
					if (d != l && (old == null || d.born < old.born)) old = d;
				if (old == null) break;
				All.Remove(old);
				Destroy(old.gameObject);
			}
			return l;
		}

		// A piece shared by another client, dropped again beside us - ours to claim.
		public static void SpawnShared(string id, Vector3 pos, Item item, float secondsLeft)
		{
			// The server may announce the same shared drop more than once; the id check keeps it
			// from appearing twice.
			foreach (var l in All) if (l.groundId == id) return; // we already have it on the ground
			var l2 = SpawnItem(pos, item, quiet: true);
			l2.open = true; l2.groundId = id;
			// Sets born back so Left equals the server's remaining time, clamped to 1..60 s. With
			// 30 s left, born = now - 150, and Left = 180 - 150 = 30.
			l2.born = Time.time - (KeepSeconds + OpenSeconds - Mathf.Clamp(secondsLeft, 1f, OpenSeconds)); // age it to what the server says is left
		}
		// The drop with this server id, if it's still lying here.
		public static LootDrop ByGround(string id)
		{
			// A null id matches nothing, so local drops with no groundId are never returned.
			foreach (var l in All) if (l.groundId == id && id != null) return l;
			return null;
		}
		// Our own drop with this local id, as sent with SendGroundDrop.
		public static LootDrop ByLocal(string id)
		{
			foreach (var l in All) if (l.lid == id && id != null) return l;
			return null;
		}
		string lid;
		static int nextLid;

		public static void SpawnGold(Vector3 pos, int amount)
		{
			var l = Make("Gold", pos); l.gold = amount;
			var c = new Color(1f, .8f, .2f);
			for (int i = 0; i < 3; i++) Mats.Prim(PrimitiveType.Cylinder, l.transform, new Vector3(Random.Range(-.2f, .2f), .05f + i * .06f, Random.Range(-.2f, .2f)), new Vector3(.3f, .03f, .3f), c, .8f);
		}
		public static void SpawnPotion(Vector3 pos)
		{
			var l = Make("Potion", pos); l.potion = true;
			Mats.Prim(PrimitiveType.Sphere, l.transform, new Vector3(0, .25f, 0), Vector3.one * .35f, new Color(.9f, .1f, .1f), 1.5f);
			Mats.Prim(PrimitiveType.Cylinder, l.transform, new Vector3(0, .5f, 0), new Vector3(.1f, .1f, .1f), new Color(.6f, .4f, .2f));
		}
		// Armor on the ground: a small cuirass in the armor's colour with a rarity gem.
		static void BuildCuirass(Transform parent, Item item, Color rarity)
		{
			var c = item.type == ItemType.Plate ? new Color(.72f, .72f, .76f) : item.type == ItemType.Leather ? new Color(.36f, .24f, .15f) : item.type == ItemType.Mail ? new Color(.45f, .46f, .48f) : new Color(.25f, .3f, .55f);
			var gold = new Color(.83f, .65f, .29f);
			Mats.Prim(PrimitiveType.Sphere, parent, new Vector3(0, .45f, 0), new Vector3(.62f, .7f, .36f), c);
			Mats.Prim(PrimitiveType.Sphere, parent, new Vector3(.36f, .66f, 0), new Vector3(.3f, .22f, .32f), c * .9f);
			Mats.Prim(PrimitiveType.Sphere, parent, new Vector3(-.36f, .66f, 0), new Vector3(.3f, .22f, .32f), c * .9f);
			Mats.Prim(PrimitiveType.Cylinder, parent, new Vector3(0, .78f, 0), new Vector3(.26f, .03f, .2f), gold, .6f);
			Mats.Prim(PrimitiveType.Cylinder, parent, new Vector3(0, .2f, 0), new Vector3(.5f, .035f, .3f), gold, .6f);
			Mats.Prim(PrimitiveType.Sphere, parent, new Vector3(0, .5f, .17f), new Vector3(.12f, .12f, .05f), rarity, 2f);
		}

		// quiet = true: no light, sound or notice (drops shared by other clients)
		public static LootDrop SpawnItem(Vector3 pos, Item item, bool quiet = false)
		{
			var l = Make(item.name, pos); l.item = item;
			var c = item.Color;
			// weapon mesh, or a stand-in, on a slowly spinning holder
			var t = new GameObject("Spinner").transform;
			t.SetParent(l.transform, false); t.localPosition = new Vector3(0, .35f, 0);
			// Weapons with no mapped mesh fall back to a sword; non-weapons get no mesh and are
			// drawn as a cuirass.
			string mesh = !item.isWeapon ? null : item.type == ItemType.Dagger ? "ItemDagger" : item.type == ItemType.Bow ? "ItemBow" : item.type == ItemType.Staff ? "ItemStaff" : "ItemSword";
			var prop = mesh != null ? RealmArt.Prop(mesh, t, t.position, 0, 1f, -1) : null;
			if (prop != null) { prop.transform.localPosition = new Vector3(0, .15f, 0); prop.transform.localRotation = Quaternion.Euler(0, 0, 62); }
			else if (item.isWeapon) Mats.Prim(PrimitiveType.Cube, t, new Vector3(0, .15f, 0), new Vector3(.15f, .08f, 1.1f), c, 1.2f);
			else BuildCuirass(t, item, c); // armor shown as a small worn cuirass
			var hero = Hero.Instance;
			// Offhand pieces count as wearable only for classes that can carry a shield, so the
			// highlight matches what the hero can actually equip.
			bool mine = hero != null && item.CanEquip(hero.def.id) && (item.Slot != GearSlot.Offhand || Combat.HasShield(hero.def.id)); // only highlight gear YOU can wear
			LootBeam.Attach(l.transform, c, item.rarity, mine);
			if (item.rarity >= Rarity.Rare && !quiet) // rare and better: a glow, a sound and a notice
			{
				var lt = l.gameObject.AddComponent<Light>(); lt.color = c; lt.range = mine ? 4 : 2.5f; lt.intensity = mine ? 1.6f : .8f;
				RealmAudio.Play(item.rarity == Rarity.Legendary ? Sfx.Legendary : Sfx.RareDrop, pos);
				RealmGame.Toast(item.rarity == Rarity.Legendary ? "LEGENDARY: " + item.name + "!" : "Rare drop: " + item.name, c);
			}
			return l;
		}

		void Update()
		{
			if (Left <= 0)
			{
				// Only unclaimed gear gets the shared stretch, and only online. A drop that is
				// already open, or is gold or a potion, is destroyed.
				if (!open && item != null && RealmOnline.Live)
				{
					open = true; // one more stretch, shared with everyone nearby
					// The local id lets a later server reply be matched back to this drop through
					// ByLocal.
					lid = "l" + ++nextLid;
					RealmOnline.SendGroundDrop(lid, transform.position, item); // everyone nearby learns of it and can claim it
				}
				else { Destroy(gameObject); return; }
			}
			if (item != null && item.rarity >= Rarity.Rare) { _sparkle -= Time.deltaTime; if (_sparkle <= 0) { _sparkle = 1.1f; FxParticles.Sparkle(transform.position + Vector3.up * .4f, item.Color, item.rarity == Rarity.Legendary ? 10 : 5); } }
			spin += Time.deltaTime;
			// Only the first child turns; Make adds just a collider, so the spinner is that child
			// for items. Gold and potion pieces are primitives under the root, so the first of
			// them also turns.
			if (item != null && transform.childCount > 0) transform.GetChild(0).localRotation = Quaternion.Euler(0, spin * 60f, 0); // the spinner is the first child
		}
		float _sparkle;
	}
}
