/*
 * Asks toAsk addition or subtraction questions. The three wind elements show the right answer and
 * two nearby numbers in shuffled order. A correct click spins that turbine, lights a city light
 * once its bar is full, and asks the next question once the bar is empty. After the last question
 * the game ends well. A wrong click costs a life once per element, and the game ends badly when no
 * lives are left.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.GameUtil;
using EduUtils.Visual;
using EduUtils.Common;
using MathUtil;

namespace Games.cap7.cap7game1
{
    public class WindEnergyCalcGame : MainGameScript
    {
        [SerializeField] private ParticleSystemCleaner starsFX;
        [SerializeField] private LifeHUD lifeHud;
        [SerializeField] private AudioClip correctAnswerClip;
        [SerializeField] private AudioClip wrongAnswerClip;
        [SerializeField] private Transform calcTransform;
        [SerializeField] private GameObject[] cityLights;
        [SerializeField] private SimpleCalcGenerator calcGenerator;
        [SerializeField] private WindElement[] windElements;
        [SerializeField] private CalcBoxDisplay calcBoxDisplay;
        [SerializeField] private int toAsk;
        [SerializeField, ReadOnly] private int asked;
        private SimpleCalc _currentCalc;
        private bool _canClick = true;
        private List<WindElement> _clickedWindElements = new List<WindElement>();
        private Randomizer _cityLightRandom;

        private SoundManager _soundManager;
        private SoundClip _correctAnswerSound;
        private SoundClip _wrongAnswerSound;


        private void Start()
        {
            // Draws city light indices to turn on after each correct answer.
            _cityLightRandom = new Randomizer(cityLights, false);

            foreach (WindElement windElement in windElements)
            {
                windElement.OnWindElementClicked += WindElementClicked;
                windElement.OnEnergyGiven += WindElementEnergyGiven;
                windElement.OnEnergyFinished += WindElementEnergyFinished;
            }

            InitializeSoundManager();

            // Asked only after the handlers and sounds are ready.
            DoAsk();
        }

        private void InitializeSoundManager()
        {
            SoundManager.reset();
            _soundManager = SoundManager.getInstance();

            _correctAnswerSound = _soundManager.addSound(correctAnswerClip, "SFX");
            _wrongAnswerSound = _soundManager.addSound(wrongAnswerClip, "SFX");
        }

        private void WindElementEnergyFinished()
        {
            // asked is incremented in DoAsk, so the game ends when the turbine of the toAsk-th
            // question has drained.
            if (asked >= toAsk)
            {
                die(MainGameState.STATE_GOOD);
            }
            else
            {
                _canClick = true;
                DoAsk();
            }
        }

        private void WindElementEnergyGiven()
        {
            Debug.Log("Wind Element Energy Given");

            // Once every light has been drawn, the draws start over, so a light that is already on
            // can be picked again.
            if (!_cityLightRandom.randomRule.hasNumbersLeft())
                _cityLightRandom.randomRule.Reset();

            cityLights[_cityLightRandom.getRandom()].SetActive(true);

            // Clearing the list lets wrong clicks on the next question cost lives again.
            _clickedWindElements.Clear();
        }

        private void WindElementClicked(WindElement target, int number)
        {
            if (!_canClick)
                return;

            Debug.Log("Wind Element Clicked: " + number);

            if (number == _currentCalc.getResult())
            {
                _canClick = false;
                _correctAnswerSound.Play();

                Debug.Log("Correct Answer");

                // After a second, the calculation box slides up to y 7, out of the way.
                calcTransform.DOMoveY(7, 0.5f)
                    .SetEase(Ease.OutBack)
                    .SetDelay(1f);

                Instantiate(starsFX, target.transform.position, Quaternion.identity);

                // Clicks stay blocked until this turbine's bar has drained and the next question
                // is asked.
                target.Proccess();
                return;
            }

            // Ignore repeated wrong wind elements
            if (_clickedWindElements.Contains(target))
                return;

            _clickedWindElements.Add(target);
            _wrongAnswerSound.Play();

            // The game ends badly once the count returned from decreaseLifes is zero or less.
            if (lifeHud.decreaseLifes() <= 0)
            {
                _canClick = false;
                die(MainGameState.STATE_BAD);
            }

            Debug.Log("Wrong Answer");
        }

        private void DoAsk()
        {
            // A coin flip makes the generator use only addition or only subtraction for this
            // question.
            bool isAddition = Random.Range(0, 2) == 0;

            calcGenerator.useAddition = isAddition;
            calcGenerator.useSubstraction = !isAddition;
            calcGenerator.Configure();
            _currentCalc = calcGenerator.GenerateCalc(true);
            calcBoxDisplay.Show(_currentCalc);

            int result = _currentCalc.getResult();

            // For a result above 2, the range is result-2 to result+2. Otherwise it is result to
            // result+4, which keeps it out of negative numbers. For example, result 7 gives 5 to
            // 9, and result 1 gives 1 to 5, with the result itself blocked.
            int interval = result > 2 ? 2 : 4;
            Randomizer randomizer = new Randomizer(result - (result > 2 ? interval : 0), result + interval, false);
            randomizer.randomRule.addBlock(_currentCalc.getResult());

            int[] randomNumbers = new int[] { result, randomizer.getRandom(), randomizer.getRandom() };

            // Shuffling moves the correct answer to a random element. The loop below reads up to
            // three numbers, so there must be at most three elements.
            ArrayUtils.randomize(ref randomNumbers);

            for (int i = 0; i < windElements.Length; i++)
                windElements[i].SetCurrentNumber(randomNumbers[i]);

            // The question is counted when it is asked, not when it is answered.
            asked++;

            // The calculation box slides in from y 6 to 4.7.
            calcTransform.DOMoveY(4.7f, 0.5f)
                .SetEase(Ease.OutBack)
                .From(6f);
        }
    }
}
