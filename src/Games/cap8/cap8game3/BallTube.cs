/*
 * Holds one tube's stack of balls, each an ObjectSequence placed under one of a fixed set of slot
 * transforms, filled from the bottom up. A click on the tube raises OnSelect with the top ball (or
 * null when the tube is empty) and the tube itself. The move logic belongs to the listener, which
 * can use CanAcceptBall, GetNextPosition or GetHoverPosition, AddBall and RemoveTopBall.
 */
using System.Linq;
using System.Collections.Generic;
using EduUtils.Events;
using EduUtils.Visual;
using UnityEngine;
using UnityEngine.Events;

namespace Games.cap8.cap8game3
{
    public class BallTube : MonoBehaviour
    {
        public event UnityAction<ObjectSequence, BallTube> OnSelect;

        /// <summary>
        /// Ordered bottom to top: the last entry is the top ball, and each ball's index matches the
        /// slot it sits in.
        /// </summary>
        [SerializeField, ReadOnly]
        private List<ObjectSequence> _balls = new List<ObjectSequence>();
        [SerializeField]
        private Transform[] ballPositions;
        
        void Start()
        {
            // The click listener is added at runtime, so the tube prefab needs no MouseEventSystem
            // of its own.
            gameObject.AddComponent<MouseEventSystem>().MouseEvent += OnTubeClicked;
        }

        void OnTubeClicked(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.MOUSE_CLICK)
            {
                ObjectSequence ball = null;
                if (_balls.Count > 0)
                {
                    ball = _balls[_balls.Count - 1];
                }
                // Unity's object truth test passes a destroyed ball to listeners as a real null.
                OnSelect?.Invoke(ball ? ball : null, this);
            }
        }

        public void AddBall(ObjectSequence ball)
        {
            // A ball offered to a full tube is ignored and keeps its current parent and position.
            if (_balls.Count < ballPositions.Length)
            {
                var targetPosition = ballPositions[_balls.Count];
                targetPosition.gameObject.SetActive(true);
                
                ball.transform.SetParent(targetPosition);
                ball.name = "Ball_" + _balls.Count;
                // Zeroing the local transform snaps the ball onto its slot at unit scale and with
                // no rotation.
                ResetBallTransform(ball);
                _balls.Add(ball);
            }
        }

        public void RemoveTopBall()
        {
            if (_balls.Count > 0) 
            {
                // Only the list entry is removed; the ball object stays under its slot until a
                // later AddBall reparents it.
                _balls.RemoveAt(_balls.Count - 1);
            }
        }

        /// <summary>
        /// True when the tube holds balls and every ball shows the same child index, meaning one
        /// colour; a partly filled tube counts too.
        /// </summary>
        public bool SquenceEqual()
        {
            if (_balls.Count == 0)
            {
                return false;
            }
            var cIndex = _balls[_balls.Count - 1].CurrentChildIndex;
            return _balls.All(e => e.CurrentChildIndex == cIndex);
        }

        public bool CanAcceptBall()
        {
            return _balls.Count < ballPositions.Length;
        }

        public bool IsEmpty()
        {
            return _balls.Count == 0;
        }

        public Vector3 GetNextPosition()
        {
            // The index is clamped to the last slot: with 4 slots and 4 balls this returns slot 3
            // instead of reading past the array.
            return ballPositions[Mathf.Min(_balls.Count, ballPositions.Length - 1)].position;
        }
        public Vector3 GetHoverPosition(float hoverHeight)
        {
  
            int ballIndex = Mathf.Min(_balls.Count, ballPositions.Length - 1);
            if (ballIndex >= 0 && ballIndex < ballPositions.Length)
            {
             
                return ballPositions[ballIndex].position + new Vector3(0, hoverHeight, 0);
            }
            else
            {
                // This branch is reached only when ballPositions is empty, because the clamp then
                // gives -1.
                return transform.position + new Vector3(0, hoverHeight, 0);
            }
        }

        private void ResetBallTransform(ObjectSequence ball)
        {
            ball.transform.localPosition = Vector3.zero;
            ball.transform.localRotation = Quaternion.identity;
            ball.transform.localScale = Vector3.one;
        }
    }
}
