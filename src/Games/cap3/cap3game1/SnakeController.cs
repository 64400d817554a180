/*
 * Moves a grid snake one whole cell per tick and checks that it eats number tiles in ascending
 * order. Update only buffers a perpendicular turn, and FixedUpdate applies it on the next tick,
 * moves the body one step behind the head and rounds the head to integers. Trigger contacts decide
 * the outcome: the right tile grows the snake and reports progress through OnNumberCollect. A
 * wrong tile also reports through the event, and it, an obstacle or a wall sends the snake back to
 * the origin with its length kept. Board reads Occupies to avoid spawning tiles under the snake,
 * and SnakeGameMain starts and stops movement through IsMoving.
 */
using System.Collections;
using System.Collections.Generic;
using EduUtils;
using EduUtils.GameUtil;
using UnityEngine;
using UnityEngine.Events;

namespace Games.cap3.cap3game1
{
    public class SnakeController : MonoBehaviour
    {
        [SerializeField] private Vector2Int direction = Vector2Int.right;
        /// <summary>
        /// Moves per second: with 20 and a multiplier of 1, a tick happens every 1/20 = 0.05 s.
        /// </summary>
        [SerializeField] private float speed = 20.0f;
        [SerializeField] private float speedMultiplier = 1.0f;
        [SerializeField] private int initialSize = 4;

        public bool IsMoving { get; set; } = false;
        
        [SerializeField] private Transform segmentPrefab;
        [SerializeField] private bool moveThroughWalls = false;
        
        /// <summary>
        /// Buffered turn: the last allowed key before a tick wins, and it is zero after StopSnake
        /// and ResetState.
        /// </summary>
        private Vector2Int _input;
        private float _nextUpdate;
        /// <summary>
        /// Index 0 is always the snake's own transform (the head), and the rest are body segments
        /// in order toward the tail.
        /// </summary>
        private readonly List<Transform> _segments = new List<Transform>();
        [SerializeField] private List<int> _numbers = new List<int>();
        /// <summary>
        /// Position in the sorted _numbers of the next value that must be eaten.
        /// </summary>
        private int _currentNumberIndex;
        public event UnityAction<bool, bool> OnNumberCollect;

        private void Start()
        {
            ResetState(true);
        }
        
        public void InitSnake(List<int> numbers)
        {
            // Keeps and sorts the caller's list, so 45, 32, 77 must be eaten as 32, 45, 77.
            _numbers = numbers;
            _numbers.Sort();
            _currentNumberIndex = 0;
        }

        private void Update()
        {
            if (!IsMoving)
            {
                return;
            }
            
            // Only turns perpendicular to the current heading are accepted, so the snake can never
            // reverse into its own body.
            if (direction.x != 0f)
            {
                if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow)) {
                    _input = Vector2Int.up;
                } else if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow)) {
                    _input = Vector2Int.down;
                }
            } else if (direction.y != 0f)
            {
                if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow)) {
                    // While moving vertically, turning right makes localScale.x negative and
                    // turning left makes it positive, mirroring the sprite to the new heading.
                    if (transform.localScale.x > 0)
                    {
                        transform.localScale = new Vector3(-1 * Mathf.Abs(transform.localScale.x), transform.localScale.y, 1);
                    }
                    _input = Vector2Int.right;
                } else if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow)) {
                    if (transform.localScale.x < 0)
                    {
                        transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, 1);
                    }
                    _input = Vector2Int.left;
                }
            }
        }

        private void FixedUpdate()
        {
            if (!IsMoving)
            {
                return;
            }
            
            if (Time.time < _nextUpdate) {
                return;
            }

            // The turn is applied only on a tick, so headings change in step with grid moves.
            if (_input != Vector2Int.zero) {
                direction = _input;
            }

            int x;
            int y;

            // Runs from tail to head so that each segment copies its predecessor's position before
            // that predecessor moves.
            for (int i = _segments.Count - 1; i > 0; i--) {
                _segments[i].position = _segments[i - 1].position;
            }

            // Rounding before adding the step keeps the head on integer cells, as Board and
            // Occupies expect.
            x = Mathf.RoundToInt(transform.position.x) + direction.x;
            y = Mathf.RoundToInt(transform.position.y) + direction.y;
            
            transform.position = new Vector2(x, y);

            _nextUpdate = Time.time + (1.0f / (this.speed * this.speedMultiplier));
        }

        /// <summary>
        /// Adds a segment on top of the current tail. It spreads out on the following ticks as the
        /// body shifts, and its collider is switched on one second later.
        /// </summary>
        public void Grow()
        {
            Transform segment = Instantiate(this.segmentPrefab);
            segment.position = _segments[_segments.Count - 1].position;
            _segments.Add(segment);
            StartCoroutine(EnableBodyCollider(segment));
        }
        
        private IEnumerator EnableBodyCollider(Transform target)
        {
            yield return new WaitForSeconds(1f);
            // A reset within that second has destroyed the segment.
            if (target != null)
                target.GetComponent<Collider2D>().enabled = true;
        }

        /// <summary>
        /// Puts the head back at the origin heading right and rebuilds the body. With false, the
        /// same number of body segments is regrown, for example 5 segments regrow 4. With true,
        /// initialSize-1 are grown, so the default gives a 4-part snake.
        /// </summary>
        public void ResetState(bool destroySegments = true)
        {
            direction = Vector2Int.right;
            _input = Vector2Int.zero;
            var storeSegmentCount = _segments.Count - 1;
            transform.position = Vector3.zero;

            // Starts at 1 because entry 0 is the head itself, which must not be destroyed.
            for (int i = 1; i < _segments.Count; i++) {
                Destroy(_segments[i].gameObject);
            }

            _segments.Clear();
            _segments.Add(transform);
            
            if (!destroySegments)
            {
                for (int i = 0; i < storeSegmentCount; i++) {
                    Grow();
                }
            }

            else
            {
                for (int i = 0; i < initialSize - 1; i++) {
                    Grow();
                }
            }
        }

        /// <summary>
        /// Compares rounded positions, so a segment counts as being on the whole-number cell
        /// nearest to it, head included.
        /// </summary>
        public bool Occupies(int x, int y)
        {
            foreach (Transform segment in _segments)
            {
                if (Mathf.RoundToInt(segment.position.x) == x && 
                    Mathf.RoundToInt(segment.position.y) == y)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.CompareTag("Food"))
            {
                SnakeNumber food = other.GetComponent<SnakeNumber>();
                if (food != null)
                {
                    // Only the smallest uncollected value is accepted, and if two tiles show the
                    // same value, either one matches.
                    if (food.Number == _numbers[_currentNumberIndex])
                    {
                        Destroy(other.gameObject);
                        _currentNumberIndex++;
                        // The second argument tells the listener whether the level still has
                        // values left to eat.
                        OnNumberCollect?.Invoke(true, _currentNumberIndex < _numbers.Count);
                        Grow();
                    }
                    else
                    {
                        OnNumberCollect?.Invoke(false, false);
                        Debug.Log("Wrong number!");
                        // The snake is sent home with its length kept, and the wrong tile's
                        // collider is off for 0.5 s.
                        ResetState(false);
                        food.TempDisable();
                    }
                }
            }
            else if (other.gameObject.CompareTag("Obstacle"))
            {
                Debug.Log("Obstacle hit!");
                ResetState(false);
            }
            else if (other.gameObject.CompareTag("Wall")) {
                if (moveThroughWalls) {
                    Traverse(other.transform);
                } else {
                    Debug.Log("Wall hit!");
                    ResetState(false);
                }
            }
        }

        /// <summary>
        /// Moves the head to the opposite side when walls can be passed, mirroring the wall's
        /// position and stepping one cell inward. For a wall at x 9 while heading right, the head
        /// goes to -9+1 = -8.
        /// </summary>
        private void Traverse(Transform wall)
        {
            var pos = transform.position;
            if (this.direction.x != 0f) {
                pos.x = Mathf.RoundToInt(-wall.position.x + this.direction.x);
            } else if (this.direction.y != 0f) {
                pos.y = Mathf.RoundToInt(-wall.position.y + this.direction.y);
            }

            transform.position = pos;
        }

        public void StopSnake()
        {
            IsMoving = false;
            _input = Vector2Int.zero;
        }

        /// <summary>
        /// Seeds the buffer with the current heading so that the first tick keeps the snake's
        /// direction.
        /// </summary>
        public void StartSnake()
        {
            IsMoving = true;
            _input = direction;
        }
    }
}
