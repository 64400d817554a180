// Stand-in for part of the Unity engine (no rendering, no sound), for running the project's scripts:
// 2D colliders and rigidbodies, trigger messages from real overlaps, and the OnMouse* messages for the
// collider under the pointer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private Vector2 m_Offset;

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        public Vector2 offset
        {
            get => m_Offset;
            set => m_Offset = value;
        }

        /// <summary>The world outline (a convex polygon) the shape covers now.</summary>
        internal abstract Vector2[] WorldOutline();

        /// <summary>World axis-aligned bounds of the shape (rotation and lossy scale applied), z at the object's z.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2[] pts = WorldOutline();
                var min = new Vector2(pts.Min(p => p.x), pts.Min(p => p.y));
                var max = new Vector2(pts.Max(p => p.x), pts.Max(p => p.y));
                var b = new Bounds();
                b.SetMinMax(new Vector3(min.x, min.y, transform.position.z), new Vector3(max.x, max.y, transform.position.z));
                return b;
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = new Vector2(1, 1);

        /// <summary>Added to an object that shows a sprite, the box takes the sprite's size, as Unity does.</summary>
        public BoxCollider2D()
        {
            SpriteRenderer sr = gameObject != null ? gameObject.GetComponent<SpriteRenderer>() : null;
            if (sr != null && sr.sprite != null)
            {
                Bounds local = sr.sprite.bounds;
                m_Size = local.size;
                offset = local.center;
            }
        }

        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        internal override Vector2[] WorldOutline()
        {
            Vector2 h = m_Size / 2, o = offset;
            return new[]
            {
                (Vector2)transform.TransformPoint(new Vector3(o.x - h.x, o.y - h.y)),
                (Vector2)transform.TransformPoint(new Vector3(o.x + h.x, o.y - h.y)),
                (Vector2)transform.TransformPoint(new Vector3(o.x + h.x, o.y + h.y)),
                (Vector2)transform.TransformPoint(new Vector3(o.x - h.x, o.y + h.y)),
            };
        }
    }

    /// <summary>Moves its object by velocity each fixed step (no gravity or collision response: none is used).</summary>
    public sealed class Rigidbody2D : Component
    {
        [SerializeField] private Vector2 m_Velocity;

        public Vector2 velocity
        {
            get => m_Velocity;
            set => m_Velocity = value;
        }
    }

    internal static class PhysicsWorld
    {
        private static HashSet<(Collider2D, Collider2D)> _touching = new HashSet<(Collider2D, Collider2D)>();
        private static GameObject _hover;
        private static GameObject _pressed;

        internal static void Reset()
        {
            _touching.Clear();
            _hover = null;
            _pressed = null;
        }

        internal static void MoveBodies(float dt)
        {
            foreach (Rigidbody2D body in Host.bodies.ToArray())
            {
                if (!body.destroyed && body.gameObject.Live && body.velocity != Vector2.zero)
                {
                    body.transform.position += (Vector3)(body.velocity * dt);
                }
            }
        }

        private static List<Collider2D> LiveColliders() =>
            Host.colliders.Where(c => !c.destroyed && c.enabled && c.gameObject.Live).ToList();

        /// <summary>Pairs that start to overlap, one of them a trigger, send OnTriggerEnter2D(other) to both
        /// objects' scripts; pairs that stop send OnTriggerExit2D.</summary>
        internal static void DetectTriggers()
        {
            List<Collider2D> live = LiveColliders();
            List<Vector2[]> shapes = live.Select(c => c.WorldOutline()).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            var entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Overlap(shapes[i], shapes[j]))
                    {
                        var pair = a.id < b.id ? (a, b) : (b, a);
                        now.Add(pair);
                        if (!_touching.Contains(pair))
                        {
                            entered.Add(pair);
                        }
                    }
                }
            }
            List<(Collider2D, Collider2D)> exited = _touching.Where(p => !now.Contains(p)).ToList();
            _touching = now;
            foreach ((Collider2D a, Collider2D b) in entered)
            {
                Messages.SendToObject(a.gameObject, "OnTriggerEnter2D", b, true);
                Messages.SendToObject(b.gameObject, "OnTriggerEnter2D", a, true);
            }
            foreach ((Collider2D a, Collider2D b) in exited)
            {
                if (!a.destroyed && !b.destroyed)
                {
                    Messages.SendToObject(a.gameObject, "OnTriggerExit2D", b, true);
                    Messages.SendToObject(b.gameObject, "OnTriggerExit2D", a, true);
                }
            }
        }

        /// <summary>Separating axis test of two convex outlines; touching edges do not count.</summary>
        private static bool Overlap(Vector2[] p, Vector2[] q)
        {
            foreach (Vector2[] shape in new[] { p, q })
            {
                for (int i = 0; i < shape.Length; i++)
                {
                    Vector2 edge = shape[(i + 1) % shape.Length] - shape[i];
                    var axis = new Vector2(-edge.y, edge.x).normalized;
                    float minP = p.Min(v => Vector2.Dot(v, axis)), maxP = p.Max(v => Vector2.Dot(v, axis));
                    float minQ = q.Min(v => Vector2.Dot(v, axis)), maxQ = q.Max(v => Vector2.Dot(v, axis));
                    if (maxP <= minQ + 1e-4f || maxQ <= minP + 1e-4f)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>The topmost collider whose world bounds contain the point: smallest z, then the higher
        /// SpriteRenderer sortingOrder, then the most recently created; layer 2 (Ignore Raycast) skipped.</summary>
        internal static Collider2D Pick(Vector2 point)
        {
            return LiveColliders()
                .Where(c => c.gameObject.layer != 2)
                .Where(c =>
                {
                    Bounds b = c.bounds;
                    return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
                })
                .OrderBy(c => c.transform.position.z)
                .ThenByDescending(c => c.GetComponent<SpriteRenderer>()?.sortingOrder ?? 0)
                .ThenByDescending(c => c.id)
                .FirstOrDefault();
        }

        /// <summary>OnMouseDown to the object pressed; OnMouseUp (and OnMouseUpAsButton if still over it) to that
        /// object on release; OnMouseEnter/OnMouseOver/OnMouseExit as the pointer moves over objects.</summary>
        internal static void SendMouseEvents()
        {
            GameObject hit = Pick(Input.pointer)?.gameObject;
            if (Input.GetMouseButtonDown(0))
            {
                _pressed = hit;
                if (hit != null)
                {
                    Messages.SendToObject(hit, "OnMouseDown");
                }
            }
            else if (!Input.GetMouseButton(0) && _pressed != null)
            {
                GameObject pressed = _pressed;
                _pressed = null;
                Messages.SendToObject(pressed, "OnMouseUp");
                if (hit == pressed)
                {
                    Messages.SendToObject(pressed, "OnMouseUpAsButton");
                }
            }
            else if (Input.GetMouseButton(0) && _pressed != null)
            {
                Messages.SendToObject(_pressed, "OnMouseDrag");
            }
            if (hit != _hover && _hover != null)
            {
                Messages.SendToObject(_hover, "OnMouseExit");
            }
            if (hit != null)
            {
                if (hit != _hover)
                {
                    Messages.SendToObject(hit, "OnMouseEnter");
                }
                Messages.SendToObject(hit, "OnMouseOver");
            }
            _hover = hit;
        }
    }
}
