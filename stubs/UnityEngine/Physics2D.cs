// Stand-in for the Unity engine (UnityEngine 2D physics: Collider2D, BoxCollider2D, Physics2D, RaycastHit2D): box
// overlaps for trigger messages and ray hits; no bodies, forces or rotation. Not the real engine; see README.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A 2D collider; its world box (BoxCollider2D) is its size scaled by the transform, at offset from it.</summary>
	public class Collider2D : Behaviour
	{
		public Vector2 offset;
		public bool isTrigger;
		internal virtual Vector2 Size { get { return Vector2.zero; } }

		internal Rect WorldBox
		{
			get
			{
				Vector3 centre = transform.TransformPoint(offset), scale = transform.lossyScale;
				Vector2 size = new Vector2(Mathf.Abs(Size.x * scale.x), Mathf.Abs(Size.y * scale.y));
				return new Rect(centre.x - size.x / 2, centre.y - size.y / 2, size.x, size.y);
			}
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		internal override Vector2 Size { get { return size; } }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
	}

	/// <summary>
	/// GetRayIntersection: the nearest active, enabled collider that the ray meets at the collider's depth (z).
	/// Each frame, before Update, pairs of active, enabled colliders on different objects whose boxes overlap, one of
	/// them a trigger, get OnTriggerEnter2D (the pair's first overlapping frame) and OnTriggerExit2D (the first frame
	/// they no longer do, also when one was disabled or deactivated), sent to the scripts on both objects.
	/// </summary>
	public static class Physics2D
	{
		static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

		public static RaycastHit2D GetRayIntersection(Ray ray, float distance = Mathf.Infinity)
		{
			RaycastHit2D hit = new RaycastHit2D();
			float nearest = Mathf.Infinity;
			foreach (Collider2D c in Colliders())
			{
				float depth = c.transform.position.z;
				float t = ray.direction.z == 0 ? (depth == ray.origin.z ? 0 : -1) : (depth - ray.origin.z) / ray.direction.z;
				if (t < 0 || t > distance || t >= nearest) continue;
				Vector3 p = ray.GetPoint(t);
				if (!c.WorldBox.Contains(new Vector2(p.x, p.y))) continue;
				nearest = t;
				hit.collider = c;
			}
			return hit;
		}

		static List<Collider2D> Colliders()
		{
			List<Collider2D> list = new List<Collider2D>();
			foreach (Object o in Engine.FindAll(typeof(Collider2D))) if (((Collider2D)o).enabled) list.Add((Collider2D)o);
			return list;
		}

		internal static void Simulate()
		{
			List<Collider2D> all = Colliders();
			HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider2D a = all[i], b = all[j];
					if (a.gameObject == b.gameObject || !(a.isTrigger || b.isTrigger) || !a.WorldBox.Overlaps(b.WorldBox)) continue;
					now.Add(touching.Contains((b, a)) ? (b, a) : (a, b));
				}
			HashSet<(Collider2D, Collider2D)> before = touching;
			touching = now;
			foreach ((Collider2D a, Collider2D b) in before)
				if (!now.Contains((a, b))) { Messages.Send(a.gameObject, "OnTriggerExit2D", b); Messages.Send(b.gameObject, "OnTriggerExit2D", a); }
			foreach ((Collider2D a, Collider2D b) in now)
				if (!before.Contains((a, b))) { Messages.Send(a.gameObject, "OnTriggerEnter2D", b); Messages.Send(b.gameObject, "OnTriggerEnter2D", a); }
		}
	}
}
