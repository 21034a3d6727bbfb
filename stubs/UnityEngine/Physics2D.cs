// Stand-in for Unity's 2D physics queries over box colliders. A box is its object's world position
// plus or minus half its lossy scale; rotation is ignored. A swept circle is a ray against the box
// grown by the radius. Touching is no hit; a circle that starts inside a box hits it at distance 0.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 normal;
        public Vector2 centroid;
        public float distance;
        public Transform transform => collider?.transform;
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Hitable" };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public static class Physics2D
    {
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) =>
            CircleCastAll(origin, radius, direction, distance, layerMask).FirstOrDefault();

        // All hits, nearest first; among hits at the same distance, the one nearest the camera.
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            var colliders = Engine.SceneObjects().Where(g => (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.components).OfType<Collider2D>().Where(c => c.enabled);
            foreach (var box in colliders)
            {
                Vector2 offset = origin - (Vector2)box.transform.position;
                Vector2 half = box.transform.lossyScale / 2;
                float halfX = Math.Abs(half.x) + radius, halfY = Math.Abs(half.y) + radius;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                var normal = Vector2.zero;
                if (!Slab(offset.x, dir.x, halfX, new Vector2(1, 0), ref near, ref far, ref normal)
                    || !Slab(offset.y, dir.y, halfY, new Vector2(0, 1), ref near, ref far, ref normal)
                    || near >= far || far <= 0 || near > distance) continue;
                if (near < 0)
                {
                    // Started inside: the face nearest the centre.
                    near = 0;
                    normal = halfX - Math.Abs(offset.x) < halfY - Math.Abs(offset.y)
                        ? new Vector2(offset.x >= 0 ? 1 : -1, 0) : new Vector2(0, offset.y >= 0 ? 1 : -1);
                }
                hits.Add(new RaycastHit2D { collider = box, normal = normal, centroid = origin + dir * near, distance = near });
            }
            return hits.OrderBy(h => h.distance).ThenBy(h => h.transform.position.z).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) =>
            CircleCastAll(origin, 0, direction, float.PositiveInfinity, ~0).FirstOrDefault();

        static bool Slab(float offset, float dir, float half, Vector2 axis, ref float near, ref float far, ref Vector2 normal)
        {
            if (Math.Abs(dir) < 1e-6f) return offset > -half && offset < half;
            float enter = (-half - offset) / dir, exit = (half - offset) / dir;
            if (enter > exit) (enter, exit) = (exit, enter);
            if (enter > near)
            {
                near = enter;
                normal = axis * -Math.Sign(dir);
            }
            far = Math.Min(far, exit);
            return true;
        }
    }
}
