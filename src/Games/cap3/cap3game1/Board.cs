/*
 * Builds the checkerboard grid of 1-unit cells for the snake game and places number tiles on
 * random free cells. SpawnBoard must run before positionRandomizer is created, because that
 * randomizer is built over the spawned cell list and its results index into it. SpawnNumbers hands
 * the list of spawned values to SnakeController, which sorts it to set the order of collection.
 */
using System.Collections.Generic;
using EduUtils.GameUtil;
using UnityEngine;

namespace Games.cap3.cap3game1
{
    public class Board : MonoBehaviour
    {
        [SerializeField] private int boardWidth = 17;
        [SerializeField] private int boardHeight = 9;
        [SerializeField] private SnakeNumber snakeNumberPrefab;
        [SerializeField] private SnakeController snakeController;
        [SerializeField] private Transform segmentPrefab;
        [SerializeField] private Color[] segmentColors;
        [SerializeField] private Transform parent;
        private List<Transform> _segments = new List<Transform>();
        /// <summary>
        /// The same list instance is given to SnakeController.InitSnake, which sorts it in place.
        /// </summary>
        [SerializeField] private List<int> _numbers = new List<int>();
        private Randomizer numberRandomizer;
        private Randomizer positionRandomizer;

        private void Awake()
        {
            numberRandomizer = new Randomizer(31, 99);
            SpawnBoard();
            positionRandomizer = new Randomizer(_segments);
        }

        /// <summary>
        /// Called once per level by SnakeGameMain. Each tile's value is drawn from numberRandomizer
        /// and placed on a random free cell.
        /// </summary>
        public void SpawnNumbers(int maxNumbers)
        {
            _numbers.Clear();
            for (int i = 0; i < maxNumbers; i++)
            {
                SnakeNumber food = Instantiate(snakeNumberPrefab);
                int num = numberRandomizer.getRandom();
                food.Initialize(num, GetRandomGridPosition());
                _numbers.Add(num);
            }
            
            snakeController.InitSnake(_numbers);
        }

        /// <summary>
        /// Rejects cells under the snake and the 5x5 block of cells with x and y in -2..2 around
        /// the origin, where the snake respawns, and retries recursively until it finds an accepted
        /// cell.
        /// </summary>
        private Vector3 GetRandomGridPosition()
        {
            var index = positionRandomizer.getRandom();
            // Cell centres are whole numbers (see SpawnBoard), so rounding only removes float
            // error.
            int x = Mathf.RoundToInt(_segments[index].position.x);
            int y = Mathf.RoundToInt(_segments[index].position.y);
            if (snakeController.Occupies(x, y) || (x > -3 && x < 3 && y > -3 && y < 3))
            {
                return GetRandomGridPosition();
            }
            return new Vector3(x, y);
        }

        private void SpawnBoard()
        {
            float segmentSize = 1.0f;
            // Centres the grid on the origin. With 17x9 cells the first centre is (-8.5+0.5,
            // -4.5+0.5) = (-8, -4), so centres cover the integers -8..8 and -4..4 and line up with
            // the snake's rounded moves.
            Vector2 startPosition = new Vector2(-boardWidth / 2f + segmentSize / 2, -boardHeight / 2f + segmentSize / 2);

            for (int y = 0; y < boardHeight; y++)
            {
                for (int x = 0; x < boardWidth; x++)
                {
                    Vector2 position = new Vector2(startPosition.x + x * segmentSize, startPosition.y + y * segmentSize);
                    Transform segment = Instantiate(segmentPrefab, position, Quaternion.identity); // Create the segment
                    _segments.Add(segment);
                    segment.name = $"Square_{y}_{x}";
                    segment.SetParent(parent);
                    // Alternates the two colours by the parity of x+y, so segmentColors needs at
                    // least two entries.
                    segment.GetComponent<SpriteRenderer>().color = (x + y) % 2 == 0 ? segmentColors[0] : segmentColors[1];
                }
            }
        }
    }
}
