/*
 * Authors' library: base of every mini-game. die(state) ends the game with its result
 * (MainGameState.STATE_GOOD won, STATE_BAD lost); only the first call counts, and it is reported
 * through the log line "Game ended: die(<state>)".
 */
using UnityEngine;

namespace EduUtils.Interface
{
    public static class MainGameState
    {
        public const int STATE_BAD = 0;
        public const int STATE_GOOD = 1;
    }

    public class MainGameScript : MonoBehaviour
    {
        [SerializeField, ReadOnly] private bool gameEnded;
        [SerializeField, ReadOnly] private int gameResult = -1;

        /// <summary>
        /// Ends the game with state; later calls are ignored, since games may keep running after it.
        /// </summary>
        public void die(int state)
        {
            if (gameEnded)
            {
                return;
            }
            gameEnded = true;
            gameResult = state;
            Debug.Log("Game ended: die(" + state + ")");
        }
    }
}
