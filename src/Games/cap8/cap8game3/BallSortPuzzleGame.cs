/*
 * Runs a sequence of ball-sort levels, one per entry in tubeLevelConfigs. Start sets up the sounds
 * and a fade overlay, then builds the first level from the level prefab. When a level reports
 * completion, the stars show and the win clip plays. After a delay a fade covers the screen; at
 * full cover the old level is destroyed and the next one is built, and moves are re-enabled once
 * the overlay clears. After the last config the game ends in the good state.
 */
using System.Collections;
using EduUtils.Sound;
using EduUtils.Visual.FadeScreen;
using UnityEngine;

namespace Games.cap8.cap8game3
{
    public class BallSortPuzzleGame : EduUtils.Interface.MainGameScript
    {
        [SerializeField]
        private float _levelChangeDelay = 2f;
        
        [SerializeField]
        private GameObject stars;
        [SerializeField]
        private AudioClip winSound;
        [SerializeField]
        private AudioClip clickSound;

        [SerializeField]
        private BallTubesLevel level;
        /// <summary>
        /// Index into tubeLevelConfigs of the level being played; OnLevelDone advances it and
        /// StartLevel reads it.
        /// </summary>
        [SerializeField, ReadOnly]
        private int _levelIndex = 0;

        [SerializeField]
        private TubeLevelConfig[] tubeLevelConfigs;
        private BallTubesLevel _currentLevel;

        private SoundManager _sManager;
        private SoundClip _winClip;
        private SoundClip _clickClip;
        private FadeScreen _fsScreen;
        
        void Start()
        {
            InitializeSoundManager();
            InitializeFadeScreen();
            StartLevel();
        }

        private void InitializeFadeScreen()
        {
            _fsScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
            _fsScreen.FadeEvent += OnFade;
        }

        private void OnFade(FadeScreen target, FadeState state)
        {
            // VISIBLE means the overlay fully covers the scene, so the old level is swapped for
            // the new one out of sight.
            if (state == FadeState.VISIBLE)
            {
                Destroy(_currentLevel.gameObject);
                stars.SetActive(false);
                StartLevel();
            }
            else if(state == FadeState.INVISIBLE)
            {
                // A newly built level accepts no moves until the overlay has faded away again.
                _currentLevel.CanSwap = true;
            }
        }

        private void InitializeSoundManager()
        {
            SoundManager.reset();
            _sManager = SoundManager.getInstance();
            _winClip = _sManager.addSound(winSound, "SFX");
            _clickClip = _sManager.addSound(clickSound, "SFX");
        }

        private void StartLevel()
        {
            // When the index is past the last config, no new level is built.
            if (_levelIndex >= tubeLevelConfigs.Length)
            {
                Debug.LogWarning("Level index exceeds the number of configs");
                return;
            }

            _currentLevel = Instantiate(level);
            _currentLevel.InitLevel(tubeLevelConfigs[_levelIndex]);
            _currentLevel.OnLevelComplete += OnLevelComplete;
            _currentLevel.OnClick += OnClick;

            // Only the first level is unlocked here, because it has no fade before it; later
            // levels appear behind a fade and are unlocked by OnFade on INVISIBLE.
            if (_levelIndex == 0)
            {
                _currentLevel.CanSwap = true;
            }
        }

        private void OnClick()
        {
            _clickClip.Play();
        }

        private void OnLevelComplete() 
        {
            stars.SetActive(true);
            _winClip.Play();
            StartCoroutine(OnLevelDone());
        }

        private IEnumerator OnLevelDone()
        {
            yield return new WaitForSeconds(_levelChangeDelay);
            // The post-increment compares the old index. With 3 configs, finishing index 0 or 1
            // fades to the next level, while finishing index 2 fails the test, leaves the index at
            // 3 and ends the game.
            if (_levelIndex++ < tubeLevelConfigs.Length - 1)
            {
                _fsScreen.FadeInOut(0.7f, 0.5f);
            }
            else 
            {
                Debug.Log("END GAME");
                die(EduUtils.Interface.MainGameState.STATE_GOOD);
            }
        }
    }
}
