/*
 * Runs a time-reading quiz: an analog clock shows a random time and the player picks the matching
 * digital clock. Each round DoAsk sets a new time, fills the digital clocks in random order from
 * the answer and decoys, and enables clicks only after every clock has finished its animation. A
 * correct pick starts the next round, or after enough rounds a good ending. A wrong pick costs a
 * life and disables that clock for the round, and running out of lives ends the game badly.
 */
using UnityEngine;
using EduUtils.Interface;
using System.Collections;
using EduUtils.Common;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using System.Linq;

namespace Games.cap6.cap6game2
{
    public class ClockBeeGame : MainGameScript
    {
        [SerializeField] private ParticleSystemCleaner starsFX;
        [SerializeField] private LifeHUD lifeHud;
        [SerializeField] private AudioClip correctAnswerClip;
        [SerializeField] private AudioClip wrongAnswerClip;
        [SerializeField] private ClockController clockController;
        [SerializeField] private DigitalClock[] digitalClocks;
        [SerializeField] private int toAsk;
        [SerializeField,ReadOnly] private int asked;
        [SerializeField,ReadOnly] private string[] _allHours;
        [SerializeField,ReadOnly] private bool _canClick = true;
        
        private SoundManager _soundManager;
        private SoundClip _correctAnswerSound;
        private SoundClip _wrongAnswerSound;
        private SoundClip _clickSound;
        
        private void Start()
        {
            // Clicks stay disabled until WaitClocksReady sees every clock settled.
            _canClick = false;
            clockController.Initialize();
            clockController.OnRotateComplete += () =>
            {
                Debug.Log("Rotate complete!");
            };
            InitializeSoundManager();
            DoAsk();
        }

        private void InitializeSoundManager()
        {
            SoundManager.reset();
            _soundManager = SoundManager.getInstance();
            _correctAnswerSound = _soundManager.addSound(correctAnswerClip, "SFX");
            _wrongAnswerSound = _soundManager.addSound(wrongAnswerClip, "SFX");
        }

        private void DoAsk()
        {
            _canClick = false;
            clockController.SetClock();
            Debug.Log($"Asking Hour: {clockController}");
            // The five decoys plus the correct time give six strings. digitalClocks must not have
            // more entries than that, or indexing fails. Decoys differ from the answer and from
            // each other.
            _allHours = clockController.OtherHoursStrings.Append(clockController.ToString()).ToArray();
            ArrayUtils.randomize(ref _allHours);
            for (int i = 0; i < digitalClocks.Length; i++)
            {
                DigitalClock digitalClock = digitalClocks[i];
                digitalClock.SetTime(_allHours[i]);
                // Handlers are added again each round. A correct pick removes them from all
                // clocks, and a wrong pick removes only the clicked clock's.
                digitalClock.OnCLockClicked += OnClockClicked;
            }
            
            StartCoroutine(WaitClocksReady());
        }

        private IEnumerator WaitClocksReady()
        {
            foreach (DigitalClock clock in digitalClocks)
            {
                // Clocks are checked in order, polling every 0.1 seconds, so the loop ends only
                // when all of them report Ready.
                while (!clock.Ready)
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }
            Debug.Log("Clocks ready!");
            _canClick = true;
        }

        private void OnClockClicked(DigitalClock clock, string timeString)
        {
            if (!_canClick)
            {
                return;
            }
            
            // Both sides use zero-padded "HH:mm", so the string from the clicked clock compares
            // directly with the controller's time.
            if (timeString == clockController.ToString())
            {
                _canClick = false;
                _correctAnswerSound.Play();
                Instantiate(starsFX, clock.transform.position,Quaternion.identity);
                Debug.Log("Correct!");
                for (int i = 0; i < digitalClocks.Length; i++)
                {
                    digitalClocks[i].OnCLockClicked -= OnClockClicked;
                }

                // Post-increment: the first round runs from Start without counting, and correct
                // answers see asked as 0, 1, 2 and so on. With toAsk 3 the fourth correct answer
                // finishes, so toAsk + 1 rounds are played.
                if (asked++ >= toAsk)
                {
                    Invoke("OnFinish",2f);
                }
                else
                {
                    DoAsk();
                }
            }
            else
            {
                Debug.Log("Wrong!");
                _wrongAnswerSound.Play();
                clock.OnCLockClicked -= OnClockClicked;
                // The game ends badly as soon as the value returned by decreaseLifes is zero or
                // less.
                if (lifeHud.decreaseLifes() <= 0)
                {
                    Debug.Log("End game bad!");
                    die(MainGameState.STATE_BAD);
                }
            }
        }

        private void OnFinish()
        {
            Debug.Log("END GAME GOOD!");
            die(MainGameState.STATE_GOOD);
        }
    }
}
