/*
 * Runs a keypad arithmetic round loop in which each correct answer plants the next tree and each
 * wrong or malformed answer costs a life. PutQ shows a random addition or subtraction problem.
 * Keypad clicks fill up to three digit slots, whose activation state is the only record of the
 * typed answer, and LateUpdate keeps the blinking cursor on the next free slot. The check button
 * compares the slots with the expected result and then either asks the robot to plant a tree,
 * which slides the table out and back around the next PutQ, or clears the entry and takes a life.
 * The shared _canClick flag blocks all input while a key animation or a planting sequence is
 * running.
 */
using System;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using MathUtil;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Games.cap4.cap4game3
{
    public class PlantedTreeMathGame : MainGameScript
    {
        [SerializeField] private ParticleSystemCleaner plantFX;
        [SerializeField] private ParticleSystemCleaner starsFX;
        [SerializeField] private LifeHUD lifeHud;

        [SerializeField] private AudioClip correctAnswerClip;
        [SerializeField] private AudioClip wrongAnswerClip;
        [SerializeField] private AudioClip clickClip;
        
        /// <summary>
        /// Parallel to trunks: index _treeIndex picks the trunk to replace and the tree to reveal,
        /// and running past the last pair wins the game.
        /// </summary>
        [SerializeField] private ObjectSequence[] trees;
        [SerializeField] private GameObject[] trunks;
        [SerializeField] private Transform tableTransform;
        /// <summary>
        /// Cursor anchor points, one per digit slot; blinkTarget is moved onto
        /// blinkers[_blinkIndex].
        /// </summary>
        [SerializeField] private GameObject[] blinkers;
        [SerializeField] private Transform blinkTarget;
        
        [SerializeField] private PlantTreeRobot plantTreeRobot;
        
        [SerializeField] private SimpleCalcGenerator calcGenerator;
        [SerializeField] private ObjectSequenceNumberDisplay numerator;
        [SerializeField] private ObjectSequenceNumberDisplay denominator;
        /// <summary>
        /// Digit slots, weighted by CalculateResult as ones (0), tens (1) and hundreds (2). An
        /// active slot counts as an entered digit, and its child index is that digit's value.
        /// </summary>
        [SerializeField] private ObjectSequence[] resultSequences;
        [SerializeField] private ObjectSequence operatorSign;
        [SerializeField] private GameObject checkButton;
        [SerializeField] private GameObject[] tableKeys;
        
        private SimpleCalc _currentCalc;

        /// <summary>
        /// Gate for both keypad and check clicks, cleared during key press animations and the whole
        /// planting sequence.
        /// </summary>
        [SerializeField, ReadOnly] private bool _canClick = true;
        /// <summary>
        /// Slot that the next digit fills. It reaches 3 right after a third digit, and LateUpdate
        /// clamps it back to 2 before it is used as an index again.
        /// </summary>
        [SerializeField] private int _blinkIndex;
        private int _resultNumber;
        private int _treeIndex;
        
        private SoundManager _soundManager;
        private SoundClip _correctAnswerSound;
        private SoundClip _wrongAnswerSound;
        private SoundClip _clickSound;

        private void Start()
        {
            InitializeSoundManager();
            
            // A key's position in tableKeys is the digit it types, and the last key acts as delete
            // (see OnTableKeyClicked).
            foreach (var key in tableKeys)
            {
                key.AddComponent<MouseEventSystem>().MouseEvent += OnTableKeyClicked;
            }
            
            checkButton.AddComponent<MouseEventSystem>().MouseEvent += OnCheckButtonClicked;
            InitializeSoundManager();
            PutQ();
        }

        private void InitializeSoundManager()
        {
            SoundManager.reset();
            _soundManager = SoundManager.getInstance();
            _correctAnswerSound = _soundManager.addSound(correctAnswerClip, "SFX");
            _wrongAnswerSound = _soundManager.addSound(wrongAnswerClip, "SFX");
            _clickSound = _soundManager.addSound(clickClip, "SFX");
        }

        private void OnCheckButtonClicked(GameObject target, MouseEventType type)
        {
            // Only the press itself counts, and never while an animation holds _canClick false.
            if (type != MouseEventType.MOUSE_DOWN || !_canClick)
                return;
                
            int expectedResult = _currentCalc.getResult();
            int result = -1;
            
            // The number of entered digits must match the expected result's digit count before any
            // value is compared, so an answer of 07 for 7 goes to the wrong-answer path here.
            if (IsValidResult(expectedResult))
            {
                result = CalculateResult(expectedResult);
            }
            else
            {
                Debug.Log("Invalid Result");
                DeleteAndDeactivate();
                TakeLife();
                return;
            }
            
            Debug.Log($"Result: {result} Expected: {expectedResult}");
            
            if (expectedResult == result)
            {
                // Stays false until the table slides back, or forever if the game is won.
                _canClick = false;
                Debug.Log("Correct");
                
                _correctAnswerSound.Play();

                // The trunk's local position and the tree's current variant index tell the robot
                // where and what to plant. The first callback reads _treeIndex, so it relies on
                // running before the second callback increments it.
                plantTreeRobot.ProccessPlantTree(trunks[_treeIndex].transform.localPosition,
                    (int)trees[_treeIndex].CurrentChildIndex, () =>
                {
                    trees[_treeIndex].gameObject.SetActive(true);
                    trunks[_treeIndex].SetActive(false);
                    Instantiate(plantFX,trunks[_treeIndex].transform.position, Quaternion.identity);

                }, () =>
                {
                    _treeIndex++;
                    if (_treeIndex < trees.Length)
                    {
                        // The table slides to x 12.5 in 0.5 s and PutQ runs on arrival, so the new
                        // problem is swapped in while the table is away. The second tween, delayed
                        // by 0.5 s, brings it back to 6.6 and only then re-enables input.
                        tableTransform.DOMoveX(12.5f, 0.5f).SetEase(Ease.InOutQuad).OnComplete(PutQ);
                        tableTransform.DOMoveX(6.6f, 0.5f).SetEase(Ease.InOutQuad).SetDelay(0.5f).OnComplete(() => _canClick = true);    
                    }

                    else
                    {
                        die(MainGameState.STATE_GOOD);
                        Debug.Log("END GAME GOOD!");
                    }
                });
            }
            else
            {
                DeleteAndDeactivate();
                TakeLife();
            }
            
        }

        /// <summary>
        /// Clears the typed answer after a failed check. Every slot is hidden, the check button is
        /// dimmed to half alpha with its collider off until another key is pressed, and the cursor
        /// goes back to slot 0.
        /// </summary>
        private void DeleteAndDeactivate()
        {
            foreach (var sequence in resultSequences)
            {
                sequence.gameObject.SetActive(false);
            }
            checkButton.GetComponent<SpriteRenderer>().SetColorWithChildren(new Color(1,1,1,0.5f));
            checkButton.GetComponent<Collider2D>().enabled = false;
                        blinkTarget.transform.localPosition = blinkers[0].transform.localPosition;
                        _blinkIndex = 0;
        }

        private void TakeLife()
        {
            _wrongAnswerSound.Play();
            Debug.Log("Wrong");
            // decreaseLifes is used as returning the lives left, so reaching zero ends the game as
            // a loss.
            if (lifeHud.decreaseLifes() <= 0)
            {
                Debug.Log("END GAME BAD!");
                die(MainGameState.STATE_BAD);
            }
        }

        /// <summary>
        /// Checks that the number of active slots equals the digit count of result: one slot below
        /// 10, two below 100, three otherwise. For an expected 47, only slots 0 and 1 may be
        /// active.
        /// </summary>
        private bool IsValidResult(int expectedResult)
        {
            if (expectedResult < 10)
            {
                return resultSequences[0].gameObject.activeSelf && !resultSequences[1].gameObject.activeSelf && !resultSequences[2].gameObject.activeSelf;
            }
            
            else if (expectedResult >= 10 && expectedResult < 100)
            {
                return resultSequences[0].gameObject.activeSelf && resultSequences[1].gameObject.activeSelf && !resultSequences[2].gameObject.activeSelf;
            }
            
            else
            {
                return resultSequences[0].gameObject.activeSelf && resultSequences[1].gameObject.activeSelf && resultSequences[2].gameObject.activeSelf;
            }
        }

        /// <summary>
        /// Rebuilds the entered number with the same digit-count split as IsValidResult, so it must
        /// only be called after that check passes. With expected 47, slot 1 showing 4 and slot 0
        /// showing 7, it gives 4*10+7 = 47.
        /// </summary>
        private int CalculateResult(int expectedResult)
        {
            if (expectedResult < 10)
            {
                return (int)resultSequences[0].CurrentChildIndex;   
            }
            
            else if (expectedResult >= 10 && expectedResult < 100)
            {
                return ((int)resultSequences[1].CurrentChildIndex * 10) + ((int)resultSequences[0].CurrentChildIndex);   
            }

            return ((int)resultSequences[2].CurrentChildIndex * 100) + ((int)resultSequences[1].CurrentChildIndex * 10) + 
                   ((int)resultSequences[0].CurrentChildIndex);
        }

        private void LateUpdate()
        {
            // Clamps a value of 3, left after a third digit, so the cursor and the delete key
            // never index past the last slot.
            _blinkIndex = Mathf.Clamp(_blinkIndex, 0, 2);
            // The cursor is hidden once all three slots are filled, since there is nowhere left to
            // type.
            blinkTarget.gameObject.SetActive(!resultSequences[2].gameObject.activeSelf);
            blinkTarget.localPosition = blinkers[_blinkIndex].transform.localPosition;
        }

        private void PutQ()
        {
            // Random.Range with int bounds excludes the upper bound, so this is an even choice
            // between addition and subtraction.
            var useAddition = Random.Range(0,2) == 0;

            calcGenerator.useAddition = useAddition;
            calcGenerator.useSubstraction = !useAddition;
            
            calcGenerator.Configure();
            
            _currentCalc = calcGenerator.GenerateCalc(true);
            
            numerator.setNumber(_currentCalc.FirstTerm);
            denominator.setNumber(_currentCalc.SecondTerm);
            // Operator sprite index 0 is plus and 1 is minus, matching the choice above.
            operatorSign.setCurrentChildIndex(useAddition ? 0 : 1);
            
            blinkTarget.transform.localPosition = blinkers[0].transform.localPosition;
            
            Debug.Log("Result: " + _currentCalc.getResult());

            // Starts each problem with no digits entered, which IsValidResult and CalculateResult
            // read as an empty answer.
            foreach (ObjectSequence resultSequence in resultSequences)
            {
                resultSequence.gameObject.SetActive(false);
            }
            _blinkIndex = 0;
        }

        private void OnTableKeyClicked(GameObject target, MouseEventType type)
        {
            if (type != MouseEventType.MOUSE_DOWN || !_canClick) 
                return;
            
            // Any key press, delete included, re-enables the check button dimmed by
            // DeleteAndDeactivate.
            checkButton.GetComponent<SpriteRenderer>().SetColorWithChildren(new Color(1,1,1,1f));
            checkButton.GetComponent<Collider2D>().enabled = true;
            
            var index = Array.IndexOf(tableKeys, target);
            _clickSound.Play();
            // Input is blocked for the 0.1 s down and 0.1 s up of the press animation, so keys
            // cannot be pressed faster than one every 0.2 s.
            _canClick = false;
            var animationAmount = 0.1f;
            var y = target.transform.localPosition.y;
            target.transform.DOLocalMoveY(y - animationAmount, 0.1f).OnComplete(() => target.transform.DOLocalMoveY(y, 0.1f).OnComplete(() => _canClick = true));
            // Every key but the last is a digit whose value equals its index.
            if (index < tableKeys.Length - 1)
            {
                // All three slots are full, so further digits are ignored.
                if (resultSequences[2].gameObject.activeSelf) 
                    return;
                
                _resultNumber = _resultNumber * 10 + index;
                resultSequences[_blinkIndex].gameObject.SetActive(true);
                resultSequences[_blinkIndex].setCurrentChildIndex(index);
                _blinkIndex++;
            }
            
            else
            {
                // Delete. With three digits, _blinkIndex was clamped to 2, so only the hundreds
                // slot needs hiding.
                if (resultSequences[2].gameObject.activeSelf)
                {
                    resultSequences[2].gameObject.SetActive(false);
                    return;
                }
                // With fewer digits, _blinkIndex points at the empty next slot. Hiding it is
                // harmless, and the step back then hides the last typed digit. For example, with
                // two digits it hides slot 2, moves to 1 and hides slot 1. With none, the clamp
                // keeps it at 0.
                resultSequences[_blinkIndex].gameObject.SetActive(false);
                _blinkIndex--;
                _blinkIndex = Mathf.Clamp(_blinkIndex, 0, 2);
                resultSequences[_blinkIndex].gameObject.SetActive(false);
            }
        }
    }
}
