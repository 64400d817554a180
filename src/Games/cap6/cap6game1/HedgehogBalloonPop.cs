/*
 * Runs the balloon-pop game. Clicked needles fly upward and are replaced at their anchor. Balloons
 * popped by an obstacle fill a progress bar, and a full bar wins the game after a two-second
 * delay. Awake sets up sounds, subscribes to the spawner so each new balloon reports its end here,
 * and places one needle under every anchor. Update runs an idle timer that shows hint frames on
 * the owl sequence, and any accepted needle click resets it.
 */
using DG.Tweening;
using EduUtils.Common;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

namespace Games.cap6.cap6game1
{
    public class HedgehogBalloonPop : MainGameScript
    {
        [SerializeField] private AudioClip popFXClip;
        [SerializeField] private AudioClip launchFXClip;
        [SerializeField] private AudioClip badFXClip;
        [SerializeField] private AudioClip winFXClip;
        [SerializeField] private GameObject starsFX;
        [SerializeField] private ParticleSystemCleaner destroyEffect;
        [SerializeField] private BalloonSpawner balloonSpawner;
        [SerializeField] private ObjectSequence owlSequence;
        [SerializeField] private Transform[] needleTransforms;
        [SerializeField] private Transform needlePrefab;
        [SerializeField] private ScalingBar scalingBar; 
        [SerializeField] private float scaleFactor = 0.1f;
        private bool _canClick = true;

        private SoundManager _soundManager;
        private SoundClip _popFX;
        private SoundClip _launchFX;
        private SoundClip _badFX;
        private SoundClip _winFX;
        /// <summary>
        /// Seconds since the last accepted needle click. The three flags let each hint frame be set
        /// only once per idle cycle.
        /// </summary>
        private float _inactiveTime = 0f;
        private bool _firstConditionTriggered = false;
        private bool _secondConditionTriggered = false;
        private bool _thirdConditionTriggered = false;

        private void Awake()
        {
            InitializeSoundManager();
            balloonSpawner.BalloonSpawned += OnBalloonSpawned;
            SpawnNeedles();
        }

        private void InitializeSoundManager()
        {
            SoundManager.reset();
            _soundManager = SoundManager.getInstance();
            _popFX = _soundManager.addSound(popFXClip);
            _launchFX = _soundManager.addSound(launchFXClip);
            _badFX = _soundManager.addSound(badFXClip);
            _winFX = _soundManager.addSound(winFXClip);
        }

        private void OnBalloonSpawned(BalloonMovement ballon)
        {
            ballon.OnDestroy += OnBalloonDestroy;
        }

        private void Update()
        {
            if (!_canClick)
            {
                return;
            }
            _inactiveTime += Time.deltaTime;

            // After 20 seconds the timer and flags reset, so the hint cycle starts over from frame
            // 0.
            if (_inactiveTime > 20f)
            {
               
                _inactiveTime = 0f;
                _firstConditionTriggered = false;
                _secondConditionTriggered = false;
                _thirdConditionTriggered = false;
                return;
            }

            // The branches are exclusive. Between 10 and 15 seconds one of frames 0 or 1 is shown,
            // because Random.Range(0, 2) returns 0 or 1.
            if (_inactiveTime > 10f && _inactiveTime < 15f && !_firstConditionTriggered)
            {
                owlSequence.setCurrentChildIndex(Random.Range(0, 2));
                _firstConditionTriggered = true;
            }
            else if (_inactiveTime >= 15f && !_secondConditionTriggered)
            {
                owlSequence.setCurrentChildIndex(3);
                _secondConditionTriggered = true;
            }
            else if (_inactiveTime < 10f && !_thirdConditionTriggered)
            {
                owlSequence.setCurrentChildIndex(0);
                _thirdConditionTriggered = true;
            }
        }

        private void OnBalloonDestroy(Transform target, bool selfDestroy)
        {
            // Balloons that reached the far edge give no effect, sound or progress.
            if (selfDestroy)
            {
                return;
            }

            Instantiate(destroyEffect, target.position, Quaternion.identity);
            _popFX.Play();
            // With scaleFactor 0.1 each pop adds 10 points, so ten pops fill the bar from zero.
            scalingBar.precentage += scaleFactor * 100;

            // _canClick is false after a win, which stops needle input and the hint timer, and
            // keeps later pops before cleanup from winning again.
            if (scalingBar.precentage >= 100f && _canClick)
            {
                Debug.Log("Win");
                _winFX.Play();
                _canClick = false;
                balloonSpawner.OnWin();
                starsFX.SetActive(true);
                // Invoke by name calls the private OnWin two seconds later, after the stars have
                // been shown.
                Invoke("OnWin", 2f);
                
            }
        }

        private void OnWin()
        {
            die(MainGameState.STATE_GOOD);
        }

        private void SpawnNeedles()
        {
            foreach (Transform needleTransform in needleTransforms)
            {
                var needle = Instantiate(needlePrefab, needleTransform);
                needle.gameObject.AddComponent<MouseEventSystem>().MouseEvent += OnNeedleClick;
            }
        }

        /// <summary>
        /// Used to replace a needle under the same anchor once the launched one finishes its
        /// flight.
        /// </summary>
        private void SpawnNeedle(Transform parent)
        {
            var needle = Instantiate(needlePrefab, parent);
            needle.gameObject.AddComponent<MouseEventSystem>().MouseEvent += OnNeedleClick;
        }

        private void OnNeedleClick(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.MOUSE_CLICK && _canClick)
            {
                _inactiveTime = 0f;
                _firstConditionTriggered = false;
                _secondConditionTriggered = false;
                _thirdConditionTriggered = false;
                
                _launchFX.RelativeVolume = 0.1f;
                _launchFX.Play();
                // Unsubscribing first keeps a needle already in flight from being launched again.
                target.GetComponent<MouseEventSystem>().MouseEvent -= OnNeedleClick;
                float deleteY = 15f;

                // Rises to local Y 15 over half a second. On completion a new needle is made under
                // the same parent before the old one is destroyed.
                target.transform.DOLocalMoveY(deleteY, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    SpawnNeedle(target.transform.parent);
                    Destroy(target);
                });
            }
        }
    }
}
