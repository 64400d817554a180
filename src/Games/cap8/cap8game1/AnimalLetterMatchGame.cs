/*
 * Runs a letter-shooting round for one animal name at a time, drawn from two fixed word lists.
 * Start prepares sounds and word counts, then calls InitEllipse, which clears old targets, chooses
 * the list and starts SpawnLetters. That coroutine picks a word, shows its image and letter
 * template, spawns one target per non-space character plus 2 or 3 decoys, and then lets the cannon
 * fire. Each hit target calls OnLetterDestroy: a wanted letter reveals a template slot, and
 * anything else costs a life. When every slot is shown, a stars effect plays and EffectDone starts
 * the next round or ends the game.
 */
using DG.Tweening;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.cap8.cap8game1
{
    public class AnimalLetterMatchGame : MainGameScript
    {
        [SerializeField]
        private ParticleSystemCleaner starsFX;

        [SerializeField]
        private LifeHUD lifeHud;

        [SerializeField]
        private AudioClip correctAnswerClip;

        [SerializeField]
        private AudioClip wrongAnswerClip;

        /// <summary>
        /// Letter templates for the first and second list; only one is shown per round, and its
        /// chosen child holds the slots for the current word.
        /// </summary>
        [SerializeField]
        private ObjectSequence firstCategoryWordSequences;

        [SerializeField]
        private ObjectSequence secondCategoryWordSequences;

        /// <summary>
        /// Holds one child per list (index 0 for _category1, 1 for _category2), each an
        /// ObjectSequence of images chosen with the same getLastBlock value as the template.
        /// </summary>
        [SerializeField]
        private ObjectSequence imageSequence;

        [SerializeField]
        private EllipseLetter letterSequence;

        [SerializeField]
        private Cannon cannon;

        [SerializeField]
        private Transform[] spawnPoints;

        /// <summary>
        /// First-level words; hits are checked with _currentWord.Contains against these exact
        /// lowercase strings, diacritics included.
        /// </summary>
        private readonly string[] _category1 =
        {
            "zimbru", "râs", "jder", "castor", "mistreț", "egretă", "pelican"
        };

        /// <summary>
        /// Second-level words; spaces inside them get no target.
        /// </summary>
        private readonly string[] _category2 =
        {
            "cerb carpatin", "cocoș de munte", "capră neagră", "pisică sălbatică",
            "vultur pleșuv", "stârc roșu", "broască țestoasă"
        };

        /// <summary>
        /// Draws spawn point indices; it is rebuilt at the start of every round in InitEllipse.
        /// </summary>
        private Randomizer pointRandom;

        /// <summary>
        /// Draws word indices from _currentCategory; its getLastBlock value also selects the image
        /// and template child, so those are read after the word is drawn.
        /// </summary>
        private Randomizer _categoryRandomizer;
        private string[] _currentCategory;
        private string _currentWord;

        /// <summary>
        /// 0 while first-list words remain, raised to 1 by UpdateWordCounts; because it is
        /// serialized, an inspector value of 1 or more starts on the second list.
        /// </summary>
        [SerializeField]
        private int _levelIndex = 0;

        /// <summary>
        /// One entry per visible template slot of the current word, filled after the template is
        /// built; a round is complete when no entry is left unactivated.
        /// </summary>
        [SerializeField, ReadOnly]
        private List<WordCategoryDef> _currentWordCategoryDefs = new List<WordCategoryDef>();
        /// <summary>
        /// Rounds left on each list, counted down by UpdateWordCounts.
        /// </summary>
        private int _firstLevelWordsCount;
        private int _secondLevelWordsCount;
        private ObjectSequence _currentWordTemplate;
        private SoundManager _soundManager;

        private SoundClip _correctAnswerSound;
        private SoundClip _wrongAnswerSound;

        private ObjectSequence imageCatSequence;

        private void Start()
        {
            InitializeSoundManager();
            InitializeWordCounts();
            InitEllipse();
        }

        private void InitializeSoundManager()
        {
            SoundManager.reset();
            _soundManager = SoundManager.getInstance();
            _correctAnswerSound = _soundManager.addSound(correctAnswerClip, "SFX");
            _wrongAnswerSound = _soundManager.addSound(wrongAnswerClip, "SFX");
        }

        private void InitEllipse()
        {
            // Removes targets left from the last round, such as decoys that were never hit, before
            // new ones are spawned.
            if (_spawnedObjects.Count > 0)
            {
                foreach (var obj in _spawnedObjects)
                {
                    Destroy(obj);
                }
                _spawnedObjects.Clear();
            }

            // Both templates are hidden so that only the one chosen in ActivateWordTemplate is
            // visible.
            firstCategoryWordSequences.gameObject.SetActive(false);
            secondCategoryWordSequences.gameObject.SetActive(false);

            pointRandom = new Randomizer(spawnPoints);

            // The first list is set here and the second in SpawnLetters, so before _levelIndex
            // reaches 1 only this call picks the list.
            if (_levelIndex < 1)
            {
                SetupCategory(_category1, firstCategoryWordSequences);
            }
            StartCoroutine(SpawnLetters());
        }

        private void InitializeWordCounts()
        {
            // Integer Random.Range excludes its upper bound, so the first list gives 2 or 3 rounds
            // and the second 1 or 2, for 3 to 5 words in all.
            _firstLevelWordsCount = Random.Range(2, 4);
            _secondLevelWordsCount = Random.Range(1, 3);
        }

        private void SetupCategory(string[] category, ObjectSequence wordTemplate)
        {
            // The randomizer is rebuilt only when the list changes, so repeated calls for the same
            // list keep its draw state.
            if (_currentCategory != category)
            {
                _categoryRandomizer = new Randomizer(category);
            }
            _currentCategory = category;
            _currentWordTemplate = wordTemplate;
        }

        private IEnumerator SpawnLetters()
        {
            // The randomizer is made once per category, so no word repeats within the game.
            if (_levelIndex >= 1)
            {
                SetupCategory(_category2, secondCategoryWordSequences);
            }

            _currentWord = _currentCategory[_categoryRandomizer.getRandom()];

            // Image child 0 belongs to the first list and 1 to the second; the picture inside is
            // then chosen with the same getLastBlock value as the template.
            if(_currentCategory == _category1)
            {
                imageSequence.setCurrentChildIndex(0);
            }
            else
            {
                imageSequence.setCurrentChildIndex(1);
            }

            imageCatSequence = imageSequence.CurrentChild.GetComponent<ObjectSequence>();
            imageCatSequence.setCurrentChildIndex(_categoryRandomizer.randomRule.getLastBlock());

            // The nested coroutine spawns all targets and waits for the end of the frame before
            // the template is built.
            yield return SpawnLetterObjects();
            ActivateWordTemplate();
            // Create only sets a flag that WordCreatorHelper handles in its Update, so waiting to
            // the end of the frame lets that Update choose the slot letters before
            // InitializeWordCategoryDefs reads their names.
            yield return new WaitForEndOfFrame();
            InitializeWordCategoryDefs();
            Debug.Log("Word: " + _currentWord);
            // Shooting is enabled only once the slots exist, so no hit arrives before it can be
            // matched.
            cannon.canShoot = true;
        }

        private IEnumerator SpawnLetterObjects()
        {
            foreach (char letter in _currentWord)
            {
                // Spaces get no target, so "cerb carpatin" spawns 12 letter targets.
                if (letter != ' ')
                {
                    int index = pointRandom.getRandom();
                    var point = spawnPoints[index];
                    var newSequence = Instantiate(this.letterSequence, point.position, Quaternion.identity);
                    // Index 0 marks a real letter; EllipseLetter reports hits on it as good.
                    newSequence.SetLetter(letter.ToString(), 0);
                    newSequence.transform.SetParent(point);
                    // Each target reports its hit to OnLetterDestroy before destroying itself.
                    newSequence.OnLetterDestroy += OnLetterDestroy;
                    _spawnedObjects.Add(newSequence.gameObject);
                }
            }

            // Adds 2 or 3 decoys per round, shown with child index 1 and no letter, so hits on
            // them always count as wrong.
            var additionalLetters = Random.Range(2, 4);
            for (int i = 0; i < additionalLetters; i++)
            {
                int index = pointRandom.getRandom();
                var point = spawnPoints[index];
                var newSequence = Instantiate(letterSequence, point.position, Quaternion.identity);
                newSequence.SetLetter("", 1);
                newSequence.transform.SetParent(point);
                newSequence.OnLetterDestroy += OnLetterDestroy;
                _spawnedObjects.Add(newSequence.gameObject);
            }

            yield return new WaitForEndOfFrame();
        }

        private void ActivateWordTemplate()
        {
            // The child index comes from the same getLastBlock value used for the image, keeping
            // the slots and the picture on the same word.
            _currentWordTemplate.gameObject.SetActive(true);
            _currentWordTemplate.setCurrentChildIndex(_categoryRandomizer.randomRule.getLastBlock());
            _currentWordTemplate.CurrentChild.GetComponent<WordCreatorHelper>().Create();
        }

        private void InitializeWordCategoryDefs()
        {
            // GetComponentsInChildren skips inactive objects, so only the slots WordCreatorHelper
            // left active for the word become entries.
            var wordSequences = _currentWordTemplate.CurrentChild.GetComponentsInChildren<ObjectSequence>();
            foreach (var wordSequence in wordSequences)
            {
                // The slot's letter is the third '_'-separated part of its current child's name,
                // lowercased to match the characters of _currentWord; a name with fewer parts
                // throws here.
                var letter = wordSequence.CurrentChild.name.Split('_')[2].ToLower();
                WordCategoryDef def = new WordCategoryDef
                {
                    Letter = letter,
                    WordTransform = wordSequence.transform
                };
                _currentWordCategoryDefs.Add(def);
                // Slots start at zero scale and appear only when Activate tweens them up.
                wordSequence.transform.localScale = Vector3.zero;
            }
        }

        /// <summary>
        /// One template slot: its letter, its transform and whether it has been revealed yet.
        /// </summary>
        [System.Serializable]
        private class WordCategoryDef
        {
            public string Letter;
            public Transform WordTransform;
            public bool IsActivated = false;

            public void Activate()
            {
                // The guard keeps a revealed slot from tweening again.
                if (IsActivated) return;
                WordTransform.DOScale(Vector3.one, 0.25f).From(0).SetEase(Ease.OutBack);
                IsActivated = true;
            }
        }

        /// <summary>
        /// isGood is false for decoys, whose letter is never set, so that branch comes first; a
        /// real letter must also appear in _currentWord to count.
        /// </summary>
        private void OnLetterDestroy(string letter, bool isGood)
        {
            if (!isGood)
            {
                Debug.Log("Bad!");
                _wrongAnswerSound.Play();
                TakeLife();
            }
            else if (_currentWord.Contains(letter))
            {
                Debug.Log("Good!");
                _correctAnswerSound.Play();
                ActivateMatchingLetter(letter);
                CheckCompletion();
            }
            else
            {
                Debug.Log("Bad!");
                _wrongAnswerSound.Play();
                TakeLife();
            }
        }

        private void TakeLife()
        {
            // The value returned by decreaseLifes is compared to zero; at or below zero the game
            // ends as bad.
            if (lifeHud.decreaseLifes() <= 0)
            {
                Debug.Log("Game Over!");
                die(MainGameState.STATE_BAD);
            }
        }

        private void ActivateMatchingLetter(string letter)
        {
            // Takes the first unrevealed slot with that letter, so repeated letters fill their
            // slots one hit at a time: in "cerb carpatin" the first 'c' hit reveals one 'c' slot
            // and the second hit reveals the other. A null result reveals nothing.
            var def = _currentWordCategoryDefs.Find(x => x.Letter == letter && !x.IsActivated);
            def?.Activate();
        }

        private void CheckCompletion()
        {
            // Entries kept from earlier rounds are already activated, so only the current word's
            // slots can stop this check from passing.
            if (_currentWordCategoryDefs.Exists(def => !def.IsActivated))
            {
                return;
            }

            Debug.Log("Finished!");
            // Shooting stops while the effect plays, and the next round starts only in EffectDone
            // once the stars finish.
            cannon.canShoot = false;

            var stars = Instantiate(starsFX, Vector3.zero, Quaternion.identity);
            stars.ParticleSystemDone += EffectDone;
        }

        /// <summary>
        /// The counts are decreased for the finished word before the next word is set up, so the
        /// category switch happens on the word after the first count reaches zero.
        /// </summary>
        private void EffectDone(EduUtils.Events.ParticleSystemEvent target)
        {
            UpdateWordCounts();
            // Both counts at zero means every planned word was spelled; otherwise InitEllipse
            // builds the next round.
            if (_firstLevelWordsCount == 0 && _secondLevelWordsCount == 0)
            {
                Debug.Log("END GAME!");
                die(MainGameState.STATE_GOOD);
            }
            else
            {
                InitEllipse();
            }
        }

        private void UpdateWordCounts()
        {
            // With counts 2 and 1, the first count reaches 0 after word two and _levelIndex
            // becomes 1, so word three comes from _category2 and brings the second count to 0.
            if (_firstLevelWordsCount > 0)
            {
                _firstLevelWordsCount--;
                if (_firstLevelWordsCount == 0)
                {
                    _levelIndex++;
                }
            }
            else if (_secondLevelWordsCount > 0)
            {
                _secondLevelWordsCount--;
            }
        }

        /// <summary>
        /// Targets spawned this round, destroyed at the start of the next one.
        /// </summary>
        private List<GameObject> _spawnedObjects = new List<GameObject>();
    }
}
