/*
 * Displays one number tile for the snake game and exposes its value through Number, which
 * SnakeController compares against the expected next value. Awake finds the snake, the object
 * named GridArea and the Player-tagged head, so all three must exist when a tile is instantiated.
 * TempDisable turns the tile's collider off for half a second after a wrong bite.
 * RandomizePosition gives an alternative placement that searches for a free cell far enough from a
 * target.
 */
using EduUtils.Visual;
using UnityEngine;
using UnityEngine.Events;

namespace Games.cap3.cap3game1
{
    public class SnakeNumber : MonoBehaviour
    {
        public Collider2D gridArea;
        private SnakeController _snake;
        [SerializeField] private ObjectSequenceNumberDisplay numberDisplay;
        private Transform _snakeHead;

        /// <summary>
        /// Reads the value back from the display, so it is whatever Initialize last set.
        /// </summary>
        public int Number => numberDisplay.currentNumber;
        
        public event UnityAction<int> OnTrigger;

        private void Awake()
        {
            _snake = FindObjectOfType<SnakeController>();
            gridArea = GameObject.Find("GridArea").GetComponent<Collider2D>();
            _snakeHead = GameObject.FindGameObjectWithTag("Player").transform;
        }
        
        public void Initialize(int number, Vector3 position)
        {
            numberDisplay.setNumber(number);
            transform.position = position;
        }

        /// <summary>
        /// Starts at a random whole-number cell inside GridArea and then scans right, wrapping to
        /// the next row and back to the bottom, until the cell is neither under the snake nor
        /// closer than minimumDistance to targetPosition.
        /// </summary>
        private void RandomizePosition(Vector2 targetPosition, float minimumDistance)
        {
            Bounds bounds = this.gridArea.bounds;
            int x = Mathf.RoundToInt(Random.Range(bounds.min.x, bounds.max.x));
            int y = Mathf.RoundToInt(Random.Range(bounds.min.y, bounds.max.y));
            
            Debug.Log(Vector2.Distance(new Vector2(x, y), targetPosition));
            while (_snake.Occupies(x, y) || Vector2.Distance(new Vector2(x, y), targetPosition) < minimumDistance) {
                x++;

                if (x > bounds.max.x) {
                    x = Mathf.RoundToInt(bounds.min.x);
                    y++;
                    if (y > bounds.max.y) {
                        y = Mathf.RoundToInt(bounds.min.y);
                    }
                }
            }

            this.transform.position = new Vector2(x, y);
        }

        public void TempDisable()
        {
            StartCoroutine(TempDisableRoutine());
        }

        /// <summary>
        /// Disables the collider for 0.5 s so that the snake, which is reset after a wrong bite,
        /// cannot trigger the same tile again at once.
        /// </summary>
        private System.Collections.IEnumerator TempDisableRoutine()
        {
            gameObject.GetComponent<Collider2D>().enabled = false;
            yield return new WaitForSeconds(.5f);
            gameObject.GetComponent<Collider2D>().enabled = true;
        }

        /// <summary>
        /// Raises OnTrigger with the tile's value only for colliders tagged Player.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("Player"))
            {
                OnTrigger?.Invoke(numberDisplay.currentNumber);
            }
        }
    }
}
