// Stand-in for Unity's 2D physics (not Unity itself), plain: gravity, falling bodies that land on
// the top of a collider below them and sleep, kinematic bodies moved by hand, a layer matrix.
// No rotation, friction or side contact.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        internal Vector2 v;
        internal bool sleeping;
        bool kinematic;
        public float gravityScale = 1;

        public Vector2 velocity { get => v; set { v = value; sleeping = false; } }
        public bool isKinematic { get => kinematic; set { kinematic = value; sleeping = false; } }
        public Vector2 position => transform.position;
        public bool IsSleeping() => sleeping;

        /// <summary>
        /// Sets the transform at once, unlike Unity, where MovePosition moves the body during the
        /// next physics step.
        /// </summary>
        public void MovePosition(Vector2 position)
        {
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }
    }

    public class BoxCollider2D : Component
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;

        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position + new Vector3(offset.x * s.x, offset.y * s.y), new Vector3(size.x * s.x, size.y * s.y));
            }
        }
    }

    /// <summary>
    /// This stub is empty, unlike Unity's Collision2D, which carries the contacts and colliders.
    /// </summary>
    public class Collision2D
    {
    }

    public static class Physics2D
    {
        static int[] ignored = new int[32];

        /// <summary>
        /// This stub can only add ignored pairs, unlike Unity, whose third argument can turn a
        /// pair's collision back on.
        /// </summary>
        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
            ignored[layer1] |= 1 << layer2;
            ignored[layer2] |= 1 << layer1;
        }

        internal static void Step(float dt)
        {
            List<BoxCollider2D> colliders = Engine.Active<BoxCollider2D>();
            foreach (BoxCollider2D c in colliders)
            {
                Rigidbody2D body = c.GetComponent<Rigidbody2D>();
                if (body == null || body.isKinematic || body.sleeping)
                    continue;
                body.v.y -= 9.81f * body.gravityScale * dt;
                Vector3 move = new Vector3(body.v.x * dt, body.v.y * dt);
                Bounds b = c.bounds;
                float landing = float.NegativeInfinity;
                foreach (BoxCollider2D other in colliders)
                {
                    Bounds o = other.bounds;
                    if (move.y < 0 && other != c && (ignored[c.gameObject.layer] & 1 << other.gameObject.layer) == 0
                        && b.max.x + move.x > o.min.x && b.min.x + move.x < o.max.x
                        && b.min.y >= o.max.y - 0.001f && b.min.y + move.y < o.max.y)
                        landing = Math.Max(landing, o.max.y);
                }
                if (landing > float.NegativeInfinity)
                {
                    move.y = landing - b.min.y;
                    body.v = Vector2.zero;
                    body.sleeping = true;
                }
                c.transform.position = c.transform.position + move;
            }
        }
    }
}
