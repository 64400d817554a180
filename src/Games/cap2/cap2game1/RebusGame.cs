/*
 * Runs the rebus word game. A rebus is drawn at random, and its rebusWords entry at the same index
 * lists the words to solve in order. For each word, the keyboard buttons show its letters mixed
 * with filler letters; a right click hides the button and reveals the letter, while a wrong click
 * costs a life. After the last word, the rebus counts toward toAsk and a fade brings in a new
 * rebus, or the game ends won.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Common;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;


namespace Games.cap2.cap2game1
{
    public class RebusGame : MainGameScript
    {
        [SerializeField] private LifeHUD lifeHUD;

        [SerializeField] private ParticleSystemCleaner starsFX;

        [SerializeField] private AudioClip clickFxClip, goodFXClip, badFXClip;

        /// <summary>
        /// rebuses and rebusWords are parallel arrays, both indexed by the randomizer's last pick,
        /// so entry i of rebusWords must describe rebus i.
        /// </summary>
        [SerializeField] private Rebus[] rebuses;


        [SerializeField] private RebusWords[] rebusWords;


        [SerializeField] private ObjectSequence[] keyboardButtons;


        [SerializeField] private ObjectSequence imageSequence;


        /// <summary>
        /// toAsk is how many rebuses must be finished to win; asked counts the ones finished so
        /// far.
        /// </summary>
        [SerializeField] private int toAsk, asked;

        private Randomizer _rebusRandom;


        /// <summary>
        /// Buttons already penalised for the current letter. The list is cleared on each correct
        /// letter, so a given wrong button costs at most one life per letter.
        /// </summary>
        private readonly List<ObjectSequence> _clickedLetters = new();

        [SerializeField] [ReadOnly] private char[] _currentWordChars;

        private int _currentLetterIndex;

        private int _wordIndex;

        /// <summary>
        /// Pool for filler letters. StartRebusGame skips any letter already in the word or already
        /// picked.
        /// </summary>
        private readonly char[] allowedChars =
        {
            'a', 'ă', 'â', 'î', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', 'l', 'm',
            'n', 'o', 'p', 'r', 's', 'ș', 't', 'ț', 'u', 'v', 'z'
        };

        /// <summary>
        /// Letters placed on the buttons, one per button: the word's letters first, then the
        /// fillers, then shuffled.
        /// </summary>
        private char[] completedChars;


        private Rebus _currentRebus;

        private bool _canClick = true;


        private SoundManager _soundManager;
        private SoundClip _clickFx, _goodFx, _badFx;

        private FadeScreen _fadeScreen;
        
        void Start()
        {
            InitializeSoundManager();
            _rebusRandom = new Randomizer(rebuses);
            foreach (ObjectSequence item in keyboardButtons)
            {
                item.gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += OnLetterButtonClick;
            }

            foreach (Rebus rebus in rebuses)
            {
                // Runs when a word column completes: it resets the letter position and moves to
                // the next word of the current rebus.
                rebus.OnCollComplete += () =>
                {
                    _currentLetterIndex = 0;
                    _wordIndex++;
                    // Past the last word, the rebus is done, so clicks stop and the keyboard
                    // hides. With toAsk 3, the third finished rebus ends the game won instead of
                    // fading.
                    if (_wordIndex >= rebusWords[_rebusRandom.randomRule.getLastBlock()].Words.Length)
                    {
                        _canClick = false;
                        asked++;
                        if (asked >= toAsk)
                        {
                            Debug.Log("END GAME GOOD!");
                            die(MainGameState.STATE_GOOD);
                            return;
                        }

                        foreach (ObjectSequence button in keyboardButtons)
                        {
                            button.gameObject.SetActive(false);
                        }

                        _fadeScreen.FadeInOut(.7f, .5f);
                        Debug.Log("Rebus complete");
                    }
                    else
                    {
                        StartRebusGame();
                    }
                };
            }

            _fadeScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
            _fadeScreen.FadeEvent += OnFade;
            GetRandomRebus();
        }

        private void OnFade(FadeScreen target, FadeState state)
        {
            switch (state)
            {
                case FadeState.VISIBLE:
                    _wordIndex = 0;
                    GetRandomRebus();
                
                    break;
                case FadeState.INVISIBLE:
                    _canClick = true;
                    break;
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

        private void OnLetterButtonClick(ObjectSequence target, MouseEventType type)
        {
            if (type == MouseEventType.MOUSE_CLICK && _canClick)
            {
                // A button is right when its shown child's name, lowercased, equals the expected
                // letter.
                if (target.CurrentChild.name.ToLower() == _currentWordChars[_currentLetterIndex].ToString())
                {
                    _clickedLetters.Clear();
                    Debug.Log("Good!");
                    _goodFx.Play();
                    target.gameObject.SetActive(false);
                    _currentLetterIndex++;
                    // The button's child index is passed on as the letter index, so letter
                    // children must be in the same order on the buttons and on the rebus cells.
                    rebuses[_rebusRandom.randomRule.getLastBlock()].ShowRebusLetter((int) target.CurrentChildIndex);
                }
                else
                {
                    if (_clickedLetters.Contains(target))
                    {
                        return;
                    }
                    target.transform.DOShakeRotation(.5f, 10, 20);
                    _clickedLetters.Add(target);
                    // decreaseLifes returns the lives left; zero or fewer ends the game lost.
                    if (lifeHUD.decreaseLifes() <= 0)
                    {
                        Debug.Log("END GAME BAD!");
                        die(MainGameState.STATE_BAD);
                    }
                    else
                    {
                        _badFx.Play();
                        Debug.Log("Bad!");
                    }
                }
            }
        }

        public void GetRandomRebus()
        {
            if (_currentRebus != null)
            {
                _currentRebus.gameObject.SetActive(false);
            }

            // Draws a new rebus index, which getLastBlock then returns for every later lookup in
            // rebuses and rebusWords.
            _rebusRandom.getRandom();
            _currentRebus = rebuses[_rebusRandom.randomRule.getLastBlock()];
            _currentRebus.gameObject.SetActive(true);
            StartRebusGame();
        }

        private void StartRebusGame()
        {
            _currentWordChars = rebusWords[_rebusRandom.randomRule.getLastBlock()].Words[_wordIndex].ToCharArray();
            // Tracks every letter on the keyboard so fillers never repeat a letter; repeated
            // letters in the word itself are kept.
            var usedChars = new HashSet<char>(_currentWordChars);

            int targetLength = keyboardButtons.Length;
            int currentLength = _currentWordChars.Length;


            // The word must not be longer than the button count, or the copy throws. With 8
            // buttons and a 3-letter word, 5 fillers are added.
            completedChars = new char[targetLength];
            Array.Copy(_currentWordChars, completedChars, _currentWordChars.Length);


            // Keeps drawing until every button has a letter; a drawn letter that is already used
            // is discarded and drawn again.
            while (currentLength < targetLength)
            {
                char randomChar = allowedChars[Random.Range(0, allowedChars.Length)];
                if (usedChars.Contains(randomChar))
                {
                    continue;
                }

                completedChars[currentLength] = randomChar;
                usedChars.Add(randomChar);
                currentLength++;
            }

            rebuses[_rebusRandom.randomRule.getLastBlock()].InitRebus();

            ArrayUtils.randomize(ref completedChars);
            for (int i = 0; i < keyboardButtons.Length; i++)
            {
                ObjectSequence letterSequence = keyboardButtons[i];
                letterSequence.gameObject.SetActive(true);
                letterSequence.transform.DOScale(1, .5f).SetEase(Ease.InOutBack).From(0, true).SetDelay(i * .01f);
                int childIndex = GetLetterChildIndex(letterSequence, i);
                letterSequence.setCurrentChildIndex(childIndex);
            }

            imageSequence.setCurrentChildIndex(GetImageChildIndex());
        }

        /// <summary>
        /// Finds the image for the current word. The part of a child's name after the first '-'
        /// must equal the word, ignoring case, and its environment must match the entry's. Returns
        /// -1 when no child matches.
        /// </summary>
        private int GetImageChildIndex()
        {
            string word = rebusWords[_rebusRandom.randomRule.getLastBlock()].Words[_wordIndex];
            for (var i = 0; i < imageSequence.children.Length; i++)
            {
                AnimalLivingEnvironment.LivingEnvironment imageEnvironment =
                    imageSequence.children[i].GetComponent<AnimalLivingEnvironment>().environmnet;
                if (imageSequence.children[i].name.Split("-")[1].ToLower() == word.ToLower() &&
                    imageEnvironment == rebusWords[_rebusRandom.randomRule.getLastBlock()].Environment)
                {
                    return i;
                }
            }

            return -1;
        }

        private int GetLetterChildIndex(ObjectSequence letterSequence, int charIndex)
        {
            for (var i = 0; i < letterSequence.children.Length; i++)
            {
                if (letterSequence.children[i].name.ToLower() == completedChars[charIndex].ToString().ToLower())
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// One entry per rebus, at the same index as that rebus. Its Words are solved in order, one
        /// per column.
        /// </summary>
        [Serializable]
        private class RebusWords
        {
            public string Name;

            public AnimalLivingEnvironment.LivingEnvironment Environment;

            public string[] Words;
        }
    }
}
