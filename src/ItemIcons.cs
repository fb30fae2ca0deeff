using System.Collections.Generic;
using UnityEngine;
// Inventory icons are rendered on demand from real GearVisuals models into cached render textures.
namespace Realm
{
	public class ItemIcons : MonoBehaviour
	{
		public const int Layer = 31; // seen only by the icon camera and lights
		const int Size = 160;
		static readonly Dictionary<string, RenderTexture> cache = new Dictionary<string, RenderTexture>();
		static readonly Queue<(string key, Item it, HeroClass c)> queue = new Queue<(string, Item, HeroClass)>();
		static readonly HashSet<string> queued = new HashSet<string>();
		readonly Dictionary<HeroClass, GearVisuals> models = new Dictionary<HeroClass, GearVisuals>();
		static ItemIcons inst;
		Camera cam;

		/// <summary>
		/// Every field that changes the rendered look is in the key; items that differ only in
		/// other fields share one texture.
		/// </summary>
		static string Key(Item it, HeroClass c) => $"{c}|{it.Slot}|{it.tier}|{(int)it.rarity}|{it.relic}"; // the class dresses the model, so each class gets its own icon

		// Returns the icon, or null until one it queued this frame is painted. Callers refresh while open.
		public static Texture Get(Item it, HeroClass c)
		{
			if (it == null || it.tier < 0) return null;
			// Bound gear is drawn on the class it is bound to, whichever class asked.
			if (it.bound) c = it.bindClass;
			string key = Key(it, c);
			// Render textures can lose their contents (for example on device loss); IsCreated
			// catches that so the icon is queued again rather than shown blank.
			if (cache.TryGetValue(key, out var tex) && tex != null && tex.IsCreated()) return tex;
			// The queued set stops an icon asked for every frame while a panel is open from piling
			// up duplicate renders.
			if (queued.Add(key)) { queue.Enqueue((key, it, c)); Ensure(); }
			return null;
		}
		static void Ensure()
		{
			if (inst != null) return;
			var go = new GameObject("Item Icon Stage");
			// The stage sits far below the world so its models and lights never appear near
			// gameplay, on top of the layer mask.
			go.transform.position = new Vector3(0, -800f, 0); // far below any terrain
			inst = go.AddComponent<ItemIcons>();
			inst.cam = new GameObject("Icon Camera").AddComponent<Camera>();
			inst.cam.transform.SetParent(go.transform, false);
			inst.cam.enabled = false; // renders only on demand
			inst.cam.orthographic = true;
			inst.cam.cullingMask = 1 << Layer;
			inst.cam.clearFlags = CameraClearFlags.SolidColor;
			inst.cam.backgroundColor = new Color(0, 0, 0, 0);
			inst.cam.nearClipPlane = 0.05f;
			inst.cam.farClipPlane = 20f;
			inst.cam.allowHDR = false;
			var key = new GameObject("Icon Key Light").AddComponent<Light>();
			key.transform.SetParent(go.transform, false);
			key.transform.localPosition = new Vector3(2, 3, 3);
			key.type = LightType.Point; key.range = 12; key.intensity = 2.4f;
			key.color = new Color(1f, .95f, .85f); key.cullingMask = 1 << Layer;
			var rim = new GameObject("Icon Rim Light").AddComponent<Light>();
			rim.transform.SetParent(go.transform, false);
			rim.transform.localPosition = new Vector3(-2.5f, 2, -2);
			rim.type = LightType.Point; rim.range = 10; rim.intensity = 1.6f;
			rim.color = new Color(1f, .8f, .5f); rim.cullingMask = 1 << Layer;
		}
		GearVisuals Model(HeroClass c)
		{
			if (models.TryGetValue(c, out var gv) && gv != null) return gv;
			var go = new GameObject("Icon Model " + c);
			var tr = go.transform;
			tr.SetParent(transform, false);
			// Classes are spaced 6 units apart on x, centred around a class value of 1.5, so one
			// class's model never falls inside another's framing.
			tr.localPosition = new Vector3(((int)c - 1.5f) * 6f, 0, 0); // own spot per class
			RealmArt.Build(c.ToString(), tr, 1f);
			// The model pulls its gear through this lookup: only the slot being rendered gets an
			// item, so every other slot shows empty.
			gv = GearVisuals.Attach(go, c, sl => sl == currentSlot ? current : null);
			gv.layer = Layer;
			gv.enabled = false;
			models[c] = gv;
			return gv;
		}

		Item current; GearSlot currentSlot;
		void LateUpdate()
		{
			// At most two icons per frame to spread the render cost; the rest wait in the queue
			// for later frames.
			int max = 2;
			while (max-- > 0 && queue.Count > 0)
			{
				var (key, it, c) = queue.Dequeue();
				queued.Remove(key);
				var gv = Model(c);
				current = it; currentSlot = it.Slot;
				gv.Refresh(true);
				var w = gv.WeaponRenderer;
				if (w != null) w.gameObject.layer = it.Slot == GearSlot.Weapon ? Layer : 0; // the weapon shows only on weapon icons
				var boxed = new List<Renderer>();
				if (it.Slot == GearSlot.Weapon) { if (w != null) boxed.Add(w); }
				else foreach (var p in gv.Parts(it.Slot)) foreach (var r in p.GetComponentsInChildren<Renderer>())
					if (r.gameObject.activeInHierarchy) boxed.Add(r);
				if (boxed.Count > 0)
				{
					var b = boxed[0].bounds;
					foreach (var r in boxed) b.Encapsulate(r.bounds);
					// Each slot gets its own viewing angle.
					Vector3 dir = it.Slot == GearSlot.Weapon ? new Vector3(1f, .25f, .35f) : it.Slot == GearSlot.Offhand ? new Vector3(-1f, .2f, .45f) : new Vector3(.55f, .35f, 1f);
					dir.Normalize();
					cam.transform.position = b.center + dir * 6f;
					cam.transform.LookAt(b.center);
					// Orthographic half-height from the largest extent with 12% margin, so the
					// part fits whatever the view direction. An extent of 0.5 gives size 0.56.
					cam.orthographicSize = Mathf.Max(b.extents.x, b.extents.y, b.extents.z) * 1.12f;
					var rt = new RenderTexture(Size, Size, 16, RenderTextureFormat.ARGB32) { antiAliasing = 4, name = "Icon " + key };
					rt.Create();
					cam.targetTexture = rt;
					cam.Render();
					cam.targetTexture = null;
					cache[key] = rt;
				}
				// else nothing visible: left un-cached, so the next Get queues it again
			}
		}
	}
}
