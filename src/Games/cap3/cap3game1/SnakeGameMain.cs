/*
 * Runs the snake game's level and life flow. At start it spawns the first level's tile count from
 * levelSequence and lets the snake move. Each good tile plays a sound. Clearing a level stops the
 * snake, plays a star effect and then fades the screen, and at full black the next level's tiles
 * are spawned and the snake is reset. A wrong tile costs a life, and running out ends the game as
 * a loss, while finishing the last level ends it as a win.
 */
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using UnityEngine;

namespace Games.cap3.cap3game1
{
    public class SnakeGameMain : MainGameScript
    {
        [SerializeField] private LifeHUD lifeHUD;
        [SerializeField] private ParticleSystemCleaner starsFX;

        [SerializeField] private AudioClip clickFxClip;
        [SerializeField] private AudioClip goodFXClip;
        [SerializeField] private AudioClip badFXClip;

        
        [SerializeField] private SnakeController snakeController;
        [SerializeField] private Board board;
        private SoundManager _soundManager;
        /// <summary>
        /// Number of tiles per level, and its length is the number of levels to clear.
        /// </summary>
        [SerializeField] private int[] levelSequence;
        private SoundClip _clickFx;
        private SoundClip _goodFx;
        private SoundClip _badFx;
        /// <summary>
        /// Index of the level being played, incremented as soon as a level is cleared and before
        /// the next level starts.
        /// </summary>
        private int _currentSequenceIndex = 0;
        private FadeScreen _fsScreen;

        private void Start()
        {
            InitializeSoundManager();

            snakeController.OnNumberCollect += OnNumberCollect;
            board.SpawnNumbers(levelSequence[_currentSequenceIndex]);
            
            // The fade screen starts invisible and is only used to cover the switch between
            // levels.
            _fsScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
            _fsScreen.FadeEvent += OnFadeEvent;

            snakeController.IsMoving = true;
        }

        /// <summary>
        /// Relies on the fade reaching FULL_BLACK, when the board is rebuilt out of sight, and then
        /// INVISIBLE, when movement resumes.
        /// </summary>
        private void OnFadeEvent(FadeScreen target, FadeState state)
        {
            if (state == FadeState.INVISIBLE)
            {
                snakeController.IsMoving = true;
            }
            
            else if (state == FadeState.VISIBLE)
            {
                // Uses the index already advanced in OnNumberCollect, so this spawns the next
                // level's tile count.
                board.SpawnNumbers(levelSequence[_currentSequenceIndex]);
                // With the default argument the snake returns to its initial length for each
                // level.
                snakeController.ResetState();
                // A negative x scale matches the rightward heading that ResetState sets, the same
                // sign convention as in SnakeController.Update.
                snakeController.transform.localScale = new Vector3(
                    -1 * Mathf.Abs(snakeController.transform.localScale.x),
                    snakeController.transform.localScale.y,
                    snakeController.transform.localScale.z);
            }
        }

        private void OnNumberCollect(bool good, bool hasNumbersLeft)
        {
            if (good)
            {
                _goodFx.Play();
                
                // The level continues until the last value in the sorted list has been eaten.
                if (hasNumbersLeft) 
                    return;
                
                _currentSequenceIndex++;
                snakeController.StopSnake();
                var starFx = Instantiate(starsFX, Vector3.zero, Quaternion.identity);
                starFx.ParticleSystemDone += OnStarsDone;
            }

            else
            {
                _badFx.Play();
                if (lifeHUD.decreaseLifes() <= 0)
                {
                    die(MainGameState.STATE_BAD);
                }
            }
        }

        /// <summary>
        /// The index was advanced before the stars played, so reaching the array length means the
        /// level just cleared was the last one. With three levels the index is 3 after the third
        /// level, and the game is won.
        /// </summary>
        private void OnStarsDone(EduUtils.Events.ParticleSystemEvent target)
        {
            if (_currentSequenceIndex >= levelSequence.Length)
            {
                Debug.Log("END GAME GOOD!");
                die(MainGameState.STATE_GOOD);
            }
            else
            {
                _fsScreen.FadeInOut(0.7f, 0.5f);
            }
        }

        private void InitializeSoundManager()
        {
            SoundManager.reset();
            _soundManager = SoundManager.getInstance();
            _clickFx = _soundManager.addSound(clickFxClip, "SFX");
            _goodFx = _soundManager.addSound(goodFXClip, "SFX");
            _badFx = _soundManager.addSound(badFXClip, "SFX");
        }
    }
}
