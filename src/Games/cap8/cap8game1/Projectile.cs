/*
 * Carries the Rigidbody2D that the cannon sets moving, and destroys itself on entering a trigger
 * whose collider is tagged "letter", so a shot is spent on the first target it touches.
 */
using DG.Tweening;
using EduUtils.Events;
using UnityEngine;

namespace Games.cap8.cap8game1
{
    public class Projectile : MonoBehaviour
    {
        public Rigidbody2D rb;

        private void Start()
        {
            gameObject.AddComponent<ColliderEventSystem>().TriggerEntered += ProjectileTriggerEntered;
        }

        private void ProjectileTriggerEntered(ColliderEventSystem eventtarget, Collider2D other)
        {
            if (other.CompareTag("letter"))
            {
                Destroy(gameObject);
            }
        }
    }
}
