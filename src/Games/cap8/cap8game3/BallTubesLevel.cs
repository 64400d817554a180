/*
 * Builds and runs a ball-sorting level. InitLevel places tubeCount tubes in a row centered on x =
 * 0, splits the balls among them with DistributeBalls and colors them from a few random ball
 * children. Clicks arrive through each tube's OnSelect: the first lifts a ball to y = 4, and the
 * second sends it across and down into another tube that accepts it, or back into its own. CanSwap
 * blocks input while a ball moves. The level ends when every non-empty tube passes SquenceEqual.
 */
using DG.Tweening;
using Games.cap8.cap8game1;
using UnityEngine;
using UnityEngine.Events;
using EduUtils.Visual;
using EduUtils.GameUtil;
using System.Collections.Generic;

namespace Games.cap8.cap8game3
{
    public class BallTubesLevel : MonoBehaviour
    {
        [SerializeField]
        private float tubeSpacing = 2f;

        [SerializeField]
        private float swapSpeed = 5f;

        [SerializeField]
        private ObjectSequence ballPrefab;

        [SerializeField]
        private BallTube ballTubePrefab;

        [SerializeField]
        private List<BallTube> _tubes = new List<BallTube>();

        [SerializeField, ReadOnly]
        private ObjectSequence _selectedBall = null;

        [SerializeField, ReadOnly]
        private BallTube _selectedTube = null;

        public ObjectSequence SelectedBall => _selectedBall;

        /// <summary>
        /// Local y of every tube.
        /// </summary>
        private const float yPosition = -1.5f;
        private const float hoverHeight = 1f;
        /// <summary>
        /// Color child index for each ball in spawn order, filled in InitLevel.
        /// </summary>
        public List<int> allColors;
        /// <summary>
        /// InitLevel clears this, and this class sets it true again only when a lift or move
        /// finishes, so it must be set from outside before the first click counts.
        /// </summary>
        public bool CanSwap = true;

        private Randomizer _ballRandom;

        public event UnityAction OnLevelComplete;
        /// <summary>
        /// Raised for every click received while CanSwap is true, including clicks that are then
        /// ignored.
        /// </summary>
        public event UnityAction OnClick;

        public void InitLevel(TubeLevelConfig config)
        {
            CanSwap = false;
            var distributeBalls = DistributeBalls(config.tubeCount, config.ballCount);
            // Each pick from colorRandomizer is used as a child index of the ball prefab.
            var colorRandomizer = new Randomizer(ballPrefab.children);

            var colorsForLevel = new List<int>();
            for (int i = 0; i < config.colorCount; i++)
            {
                colorsForLevel.Add(colorRandomizer.getRandom());
            }

            allColors = new List<int>();
            // Each pass adds colorCount entries, until there is one for every ball; with 3 colours
            // and 8 balls that is 9 entries for 8 balls, and the first 8 are used in order.
            for (int i = 0; i < (config.ballCount + config.colorCount - 1) / config.colorCount; i++)
            {
                allColors.AddRange(colorsForLevel);
            }

            // Centers the row: with 4 tubes 2 apart, startX is -3 and the tubes sit at -3, -1, 1
            // and 3.
            float startX = -(config.tubeCount - 1) * tubeSpacing / 2;
            int colorIndex = 0;
            for (int i = 0; i < config.tubeCount; i++)
            {
                BallTube currentTube = Instantiate(ballTubePrefab, transform);

                currentTube.name = string.Format("Tube {0}", i + 1);

                _tubes.Add(currentTube);
                float newPosX = startX + i * tubeSpacing;
                currentTube.transform.localPosition = new Vector3(newPosX, yPosition, 0);
                currentTube.OnSelect += HandleBallSelect;

                for (int j = 0; j < distributeBalls[i]; j++)
                {
                    var ball = Instantiate(ballPrefab, transform);
                    // Balls take colors in order from allColors across all tubes, so colorIndex
                    // ends at ballCount.
                    ball.setCurrentChildIndex(allColors[colorIndex++]);

                    currentTube.AddBall(ball);
                }
            }
        }

        /// <summary>
        /// Three cases: with nothing selected, a click on a non-empty tube lifts targetBall; with a
        /// ball selected, a tube that accepts a ball, or the tube the ball came from, receives it;
        /// other clicks do nothing and a lifted ball stays up.
        /// </summary>
        private void HandleBallSelect(ObjectSequence targetBall, BallTube tube)
        {
            if (!CanSwap) return;

            OnClick?.Invoke();

            if (_selectedBall == null && !tube.IsEmpty())
            {
                CanSwap = false;
                _selectedBall = targetBall;
                _selectedTube = tube;

                // The time uses the straight-line distance to the point (0, 4, 0), not the
                // vertical rise, so a ball at (3, 0) with swapSpeed 5 takes 5 / 5 = 1 second to
                // rise 4 units.
                float duration = Vector3.Distance(targetBall.transform.position, new Vector3(0, 4, 0)) / swapSpeed;
                _selectedBall.transform.DOMoveY(4, duration)
                    .SetEase(Ease.Linear)
                    .OnComplete(() => CanSwap = true);
            }
            else if (tube.IsEmpty() && _selectedBall == null)
            {
                return;
            }
            else if (tube.CanAcceptBall() || tube == _selectedTube)
            {
                CanSwap = false;
                MoveBallToTube(_selectedBall, _selectedTube, tube);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Moves the ball in two linear legs, across to the target tube's x and then down to its
        /// next slot's y, appended so they run one after the other. The slot height is read when
        /// the sequence is built, before either tube changes.
        /// </summary>
        private void MoveBallToTube(ObjectSequence ball, BallTube fromTube, BallTube toTube)
        {
            // Calculeaza distanta si viteza miscarii

            float horizontalDistance = Mathf.Abs(ball.transform.position.x - toTube.transform.position.x);
            // Each leg takes a time based on its own length, at swapSpeed units per second.
            float horizontalDuration = horizontalDistance / swapSpeed;

            // Creeaza o secventa de animatie DOTween
            Sequence moveSequence = DOTween.Sequence();

            // Animeaza miscare pe orizontala

            moveSequence.Append(ball.transform.DOMoveX(
                toTube.transform.position.x,
                horizontalDuration
            ).SetEase(Ease.Linear));

            // Animeaza miscare pe verticala
            moveSequence.Append(ball.transform.DOMoveY(
                toTube.GetNextPosition().y,
                Mathf.Abs(ball.transform.position.y - toTube.GetNextPosition().y) / swapSpeed
            ).SetEase(Ease.Linear));

            // Actiuni de finalizare

            moveSequence.OnComplete(() =>
            {
                // The tubes are updated only after the animation, so fromTube still holds the ball
                // during the move; choosing its own tube removes its top ball and re-adds the
                // moving one.
                fromTube.RemoveTopBall();
                toTube.AddBall(ball);
                DeselectBall();
                // Completion is checked after each move, and the check also restores CanSwap when
                // the level is not done.
                CheckTubesForCompletion();
            });
        }

        private void CheckTubesForCompletion()
        {
            bool isFinished = true;
            foreach (var tube in _tubes)
            {
                // Empty tubes count as finished; any non-empty tube that is not uniform keeps the
                // level going.
                if (!tube.IsEmpty() && !tube.SquenceEqual())
                {
                    isFinished = false;
                    break;
                }
            }

            // On completion CanSwap stays false, so no further moves are taken.
            if (isFinished)
            {
                Debug.Log("Level Complete");
                OnLevelComplete?.Invoke();
            }
            else
            {
                CanSwap = true;
            }
        }

        private void DeselectBall()
        {
            _selectedBall = null;
            _selectedTube = null;
        }

        /// <summary>
        /// The first pass gives each tube 1 to maxAllowed balls and keeps one ball in reserve for
        /// every later tube; the while loop then adds leftovers one at a time, in turn, to tubes
        /// under 4. With 3 tubes and 8 balls, tube 0 may take up to min(4, 8 - 2) = 4. Draws of 2,
        /// 1 and 4 leave 1 ball, which goes to tube 0 for a split of 3, 1, 4. ballCount must be at
        /// most 4 per tube for the top-up loop to end.
        /// </summary>
        public List<int> DistributeBalls(int tubeCount, int ballCount)
        {
            List<int> ballDistribution = new List<int>(new int[tubeCount]);
            int maxBallsPerTube = 4;

            int remainingBalls = ballCount;
            for (int i = 0; i < tubeCount; i++)
            {
                if (remainingBalls <= 0) break;

                int maxAllowed = Mathf.Min(maxBallsPerTube, remainingBalls - (tubeCount - i - 1));

                int ballsForTube = UnityEngine.Random.Range(1, maxAllowed + 1);

                ballDistribution[i] = ballsForTube;
                remainingBalls -= ballsForTube;
            }

            while (remainingBalls > 0)
            {
                for (int i = 0; i < tubeCount && remainingBalls > 0; i++)
                {
                    if (ballDistribution[i] < maxBallsPerTube)
                    {
                        ballDistribution[i]++;
                        remainingBalls--;
                    }
                }
            }

            return ballDistribution;
        }
    }
}
