/*
 * Runs a thermometer arithmetic quiz. Each round the generator makes an addition or a subtraction,
 * and the equation and its result are shown. The player sets a digit from 0 to 9 with the plus and
 * minus buttons, then presses check. A correct digit plays effects and animates the thermometer by
 * the result before the next round. A wrong digit costs a life, and the game ends badly when lives
 * run out; after toAsk rounds it ends well.
 */
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using MathUtil;
using UnityEngine;

namespace Games.cap6.cap6game3
{
    public class TemperatureMathCalcGame : MainGameScript
    {
        [SerializeField] private GameObject starsFX;
        [SerializeField] private LifeHUD lifeHud;
        [SerializeField] private AudioClip correctAnswerClip;
        [SerializeField] private AudioClip wrongAnswerClip;
        [SerializeField] private AudioClip clickClip;
        [SerializeField] private Thermometer thermometer;
        [SerializeField] private SimpleCalcGenerator calcGenerator;
        [SerializeField] private TemperatureCalcEquation calcEquation;
        [SerializeField] private ObjectSequence temperatureToAddNumber;
        [SerializeField] private ObjectSequenceNumberDisplay tinoNumber;
        [SerializeField] private GameObject addButton, subButton, checkButton;

        private bool _canClick = true;
        /// <summary>
        /// -1 means no wrong guess yet, since digits are 0–9. Checking a wrong 4 twice costs one
        /// life, but 4, then 5, then 4 again costs three.
        /// </summary>
        private int _lastWrongNumber = -1;
        private SimpleCalc _currentCalc;
        private SoundManager _soundManager;
        private SoundClip _correctAnswerSound;
        private SoundClip _wrongAnswerSound;
        private SoundClip _clickSound;
        
        [SerializeField] private int toAsk;
        [SerializeField,ReadOnly] private int asked;
        
        private void Start()
        {
            _lastWrongNumber = -1;
            AddMouseEvent(addButton, 1);
            AddMouseEvent(subButton, -1);
            checkButton.AddComponent<MouseEventSystem>().MouseEvent += CheckCalc;
            InitializeSoundManager();
            GenerateCalc();
        }
        
        private void InitializeSoundManager()
        {
            SoundManager.reset();
            _soundManager = SoundManager.getInstance();
            _correctAnswerSound = _soundManager.addSound(correctAnswerClip, "SFX");
            _wrongAnswerSound = _soundManager.addSound(wrongAnswerClip, "SFX");
            _clickSound = _soundManager.addSound(clickClip, "SFX");
        }

        private void CheckCalc(GameObject target, MouseEventType type)
        {
            if (type != MouseEventType.MOUSE_CLICK || !_canClick) return;
            
            // The selected child index is the player's digit and is compared with the second term.
            if (_currentCalc.SecondTerm == temperatureToAddNumber.CurrentChildIndex)
            {
                _canClick = false;
                Debug.Log("Correct");
                _correctAnswerSound.Play();
                calcEquation.OnAnswer();
                starsFX.SetActive(true);
                // _canClick stays false until the thermometer animation ends and GenerateCalc
                // re-enables input.
                thermometer.SetTemperature(_currentCalc.getResult(),()=>GenerateCalc());
            }else if (temperatureToAddNumber.CurrentChildIndex != _lastWrongNumber )
            {
                _lastWrongNumber = (int)temperatureToAddNumber.CurrentChildIndex;
                _wrongAnswerSound.Play();
                Debug.Log("Incorrect");
                if (lifeHud.decreaseLifes() <= 0)
                {
                    Debug.Log("Game Over Bad");
                    die(MainGameState.STATE_BAD);
                }
            }
        }

        private void AddMouseEvent(GameObject button, int increment)
        {
            // The lambda captures increment, so one handler serves each button.
            button.AddComponent<MouseEventSystem>().MouseEvent += (target, type) =>
            {
                if (type == MouseEventType.MOUSE_CLICK && _canClick)
                {
                    AdjustTemperature(increment);
                }
            };
        }

        private void AdjustTemperature(int increment)
        {
            _clickSound.Play();
            // Clamped to the digit range: plus at 9 stays 9, and minus at 0 stays 0.
            int newNumber = Mathf.Clamp((int)temperatureToAddNumber.CurrentChildIndex + increment, 0, 9);
            SetTemperatureToAdd(newNumber);
        }

        private void SetTemperatureToAdd(int number)
        {
            temperatureToAddNumber.setCurrentChildIndex(number);
        }

        private void GenerateCalc()
        {
            // Post-increment: call k sees asked as k - 1, so with toAsk 5 calls one to five each
            // make a round and the sixth ends the game.
            if (asked++ >= toAsk)
            {
                Debug.Log("Game Over Good");
                die(MainGameState.STATE_GOOD);
                return;
            }
            // Integer Range yields 0 or 1, so exactly one operation is enabled for this round.
            int rnd = Random.Range(0, 2);
            calcGenerator.useAddition = (rnd == 0);
            calcGenerator.useSubstraction = (rnd == 1);
            calcGenerator.Configure();
            _currentCalc = calcGenerator.GenerateCalc(true);
            calcEquation.InitCalc(_currentCalc);
            tinoNumber.setNumber(_currentCalc.getResult());
            // Each round starts with the selection at 0, the thermometer at full scale and the
            // stars hidden.
            SetTemperatureToAdd(0);
            thermometer.ResetThermometer();
            starsFX.SetActive(false);
            Debug.Log(_currentCalc.ToString());
            _canClick = true;
            _lastWrongNumber = -1;
        }
    }
}
