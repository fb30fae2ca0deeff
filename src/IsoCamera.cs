using UnityEngine;

// Follow camera: orbits the local hero. Mouse wheel zooms, right-drag or middle-drag orbits,
// arrow keys orbit and tilt, Home resets the angle.
namespace Realm
{
	public class IsoCamera : MonoBehaviour
	{
		public float pitch = 50f, yaw = 45f, distance = 17f;
		public float minDistance = 9f, maxDistance = 30f;
		public float followSharpness = 8f;
		const float MinPitch = 20f, MaxPitch = 80f;
		public static bool Dragged; // set once a right-drag has moved far enough to orbit
		Vector2 rightFrom;
		static float trauma; // screen shake, decays quickly
		public static void Shake(float amount) { if (!RealmSettings.ShakeEnabled) return; trauma = Mathf.Clamp01(Mathf.Max(trauma, amount)); }

		// World shake falls off with distance from the local hero.
		public static void ShakeAt(Vector3 pos, float amount, float range = 25f) { var h = Hero.Instance; if (h == null) return; float d = (h.transform.position - pos).magnitude; Shake(amount * Mathf.Clamp01(1f - d / range)); }

		Vector3 focus;
		float lift;
		void LateUpdate()
		{
			// Without a hero: the main menu slowly circles the stage; class select sways gently around the pedestal.
			if (RealmGame.Current == RealmGame.State.Title || RealmGame.Current == RealmGame.State.ChooseClass)
			{
				Vector3 lookAt, flyFrom;
				if (RealmGame.Current == RealmGame.State.Title)
				{
					float ofs = Time.time * 3.5f * Mathf.Deg2Rad;
					lookAt = new Vector3(0, 1.5f, 2f);
					flyFrom = lookAt + new Vector3(Mathf.Sin(ofs) * 26f, 12f, -Mathf.Cos(ofs) * 26f);
				}
				else { lookAt = MenuStage.PedestalPos + Vector3.up * 1.25f; float drift = Mathf.Sin(Time.time * 0.25f) * 6f; flyFrom = lookAt + Quaternion.Euler(8f, drift - 12f, 0) * new Vector3(0, 0, -5.6f) + Vector3.left * 1.1f; }
				var fly = Quaternion.LookRotation(lookAt - flyFrom);
				// Frame-rate independent smoothing: 1 - e^(-3·dt) closes the same share of the gap
				// per second at any frame rate, about 5% at 60 fps. Unscaled time keeps the menu
				// moving while the game is paused.
				float ft = 1f - Mathf.Exp(-3f * Time.unscaledDeltaTime);
				transform.SetPositionAndRotation(Vector3.Lerp(transform.position, flyFrom, ft), Quaternion.Slerp(transform.rotation, fly, ft));
				return;
			}
			var me = Hero.Instance;
			// The aimed-at point rises by the rider lift, except during a tour.
			lift = Mathf.Lerp(lift, Tutorial.TourFocus == null ? Mounts.RiderLift : 0f, 1f - Mathf.Exp(-3f * Time.unscaledDeltaTime));
			Vector3 target = Tutorial.TourFocus ?? (me != null ? me.transform.position + Vector3.up * lift : Vector3.zero);
			// Same exponential follow as the menu camera; with followSharpness 8 about 12.5% of
			// the gap closes per frame at 60 fps. Unscaled time keeps the camera responsive when
			// timescale is zero.
			focus = Vector3.Lerp(focus, target, 1f - Mathf.Exp(-followSharpness * Time.unscaledDeltaTime));
			// ---- input ----
			// Mouse over own UI? ignore scroll. The dialogue-locked game stops taking wheel-zoom too.
			if (!RealmHUD.MouseOverPanel && !RealmHUD.BlocksGameInput)
				distance = Mathf.Clamp(distance - Input.mouseScrollDelta.y * 1.5f, minDistance, maxDistance);
			if (!RealmHUD.BlocksGameInput && !RealmHUD.ChatTyping && !RealmHUD.SearchTyping && !Tutorial.Touring) // arrow keys orbit/tilt; right- or middle-drag orbits; blocked while chatting, searching, touring or when game input is blocked
			{
				float kdt = Time.unscaledDeltaTime;
				if (Input.GetKey(KeyCode.LeftArrow)) yaw += 100f * kdt;
				if (Input.GetKey(KeyCode.RightArrow)) yaw -= 100f * kdt;
				if (Input.GetKey(KeyCode.UpArrow)) pitch = Mathf.Clamp(pitch + 45f * kdt, MinPitch, MaxPitch);
				if (Input.GetKey(KeyCode.DownArrow)) pitch = Mathf.Clamp(pitch - 45f * kdt, MinPitch, MaxPitch);
				if (Input.GetMouseButtonDown(1)) { rightFrom = Input.mousePosition; Dragged = false; }
				// An 8-pixel dead zone lets a short right-click count as a click rather than an
				// orbit; Dragged stays true until the next press so other code can tell the two
				// apart.
				bool dragging = Input.GetMouseButton(1) && ((Vector2)Input.mousePosition - rightFrom).magnitude > 8f;
				if (dragging) Dragged = true;
				if ((Input.GetMouseButton(2) || dragging) && !RealmHUD.MouseOverPanel) // orbit by middle-drag or right-drag, but not over HUD panels
				{
					yaw += Input.GetAxisRaw("Mouse X") * 4f;
					pitch = Mathf.Clamp(pitch - Input.GetAxisRaw("Mouse Y") * 2.5f, MinPitch, MaxPitch);
				}
				if (Input.GetKeyDown(KeyCode.Home)) { yaw = 45; pitch = 50; }
				// Keeps yaw in [0, 360) so holding an arrow key can't grow it without bound.
				yaw = Mathf.Repeat(yaw, 360f);
			}
			var rot = Quaternion.Euler(pitch, yaw, 0);
			// ---- position: orbit around the focus, pulled short if scenery blocks the line of sight ----
			var at = focus + Vector3.up * (1.2f + lift);
			// The eye pulls back further by 1.2 times the rider lift, so a mounted hero is framed
			// with the same margin.
			var from = focus + Vector3.up * 1f - rot * Vector3.forward * (distance + lift * 1.2f);
			var seg = from - at;
			// Casts from the aim point out toward the eye; a 0.35 radius keeps the near plane from
			// clipping into walls it grazes. Triggers are ignored so pickup volumes don't pull the
			// camera in.
			if (Physics.SphereCast(at, 0.35f, seg.normalized, out var hit, seg.magnitude, ~0, QueryTriggerInteraction.Ignore))
			{
				var col = hit.collider;
				// don't pull in for the player's own capsules or whatever mob is blocking - only zoom out for real scenery/walls
				if (col.GetComponentInParent<Hero>() == null && col.GetComponentInParent<Enemy>() == null)
					from = at + seg.normalized * Mathf.Max(2f, hit.distance - 0.2f);
			}
			// ---- decaying shake: positional jitter plus a little roll ----
			if (trauma > 0f)
			{
				// Squaring trauma makes small shakes faint and big ones strong: trauma 0.5 gives
				// only 0.25 of full jitter.
				float t = Time.unscaledTime * 28f, amt = trauma * trauma;
				from += rot * new Vector3(Mathf.PerlinNoise(t, 0.3f) - 0.5f, Mathf.PerlinNoise(0.7f, t) - 0.5f, 0) * amt * 1.6f;
				rot *= Quaternion.Euler(0f, 0f, (Mathf.PerlinNoise(t, t) - 0.5f) * amt * 4f);
				// Decays at 1.8 per second, so a full shake of 1 is gone in about 0.56 s
				// regardless of timescale.
				trauma = Mathf.Max(0f, trauma - Time.unscaledDeltaTime * 1.8f);
			}
			transform.SetPositionAndRotation(from, rot);
		}

		/// <summary>
		/// Jumps the focus with no smoothing, so a teleport doesn't sweep the camera across the
		/// map.
		/// </summary>
		public void SnapTo(Vector3 p) => focus = p;
	}
}
