/*
 * Moves a balloon toward a target point every frame, adding a sine wobble to the vertical
 * direction. The balloon is destroyed when it comes within 0.1 units of the target, or when its
 * trigger touches a collider tagged "Obstacle". Either way, OnDestroy reports the balloon's
 * transform: the flag is true when it arrived and false when it was popped.
 */
using DG.Tweening;
using EduUtils.Common;
using EduUtils.Events;
using EduUtils.GameUtil;
using UnityEngine;
using UnityEngine.Events;

namespace Games.cap6.cap6game1
{
    public class BalloonMovement : MonoBehaviour
    {
        private Vector3 targetPosition;
        public float speed = 2f;
        public float irregularity = 0.5f;
        private float randomSpeedOffset;
        public event UnityAction<Transform, bool> OnDestroy;

        private void Start()
        {
            // The wobble frequency is picked once per balloon, between 0.8 and 1.2, so balloons
            // spawned together drift out of phase.
            randomSpeedOffset = Random.Range(0.8f, 1.2f);
            gameObject.AddComponent<ColliderEventSystem>().TriggerEntered += OnBalloonPop;
        }

        private void OnBalloonPop(ColliderEventSystem eventtarget, Collider2D other)
        {
            if (other.CompareTag("Obstacle"))
            {
                OnDestroy?.Invoke(transform, false);
                Destroy(gameObject);
            }
        }

        public void MoveTo(Vector3 target)
        {
            targetPosition = target;
        }

        private void Update()
        {
            Vector3 direction = (targetPosition - transform.position).normalized;

            float irregularOffset = Mathf.Sin(Time.time * randomSpeedOffset) * irregularity;

            // The offset is added after normalizing, so the step is not of fixed length. For
            // direction (1,0), offset 0.5, speed 2 and deltaTime 0.016, the step is (0.032,
            // 0.016).
            Vector3 movement = new Vector3(direction.x,direction.y + irregularOffset, 0) * (speed * Time.deltaTime);

            transform.position += movement;

            if (Vector3.Distance(transform.position, targetPosition) < 0.1f)
            {
                Destroy(gameObject);
                // Destroy takes effect at the end of the frame, so the transform passed to
                // listeners is still usable here.
                OnDestroy?.Invoke(transform, true);
            }
        }
    }
}
