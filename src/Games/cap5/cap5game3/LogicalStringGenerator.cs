/*
 * Runs a pattern-completion game made of rounds. Each round picks a named shape row from
 * ShapeSequences and lays it out on a line, with a hidden last shape under a question mark, then
 * offers answer buttons. A correct click reveals the hidden shape and flies a copy of the chosen
 * button to the next cipher slot; once the star effect ends, the next round loads. A wrong click
 * greys that button and costs a life. The game is won when every cipher slot is filled and lost
 * when lives reach zero.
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
using UnityEngine;
using Randomizer = EduUtils.GameUtil.Randomizer;

namespace Games.cap5.cap5game3
{
    public class LogicalStringGenerator : MainGameScript
    {
        #region Components

        [SerializeField] private LifeHUD lifeHUD;

        [SerializeField] private AudioClip clickFXClip;

        [SerializeField] private AudioClip badClickFXClip;
        [SerializeField] private AudioClip goodClickFXClip;

        #endregion

        #region Props

        [SerializeField] private ParticleSystemCleaner starsFX;
        
        [SerializeField] private GameObject questionMarkPrefab;

        [SerializeField] private ObjectSequence shapePrefab;
        /// <summary>
        /// SetAnswerOptions builds three option indexes per round, so this array must hold no more
        /// than three entries; each option's current child is what receives clicks.
        /// </summary>
        [SerializeField] private ObjectSequence[] answerOptions;
        private ShapeSequences _shapeSequences;

        [SerializeField, ReadOnly] private SequenceSet[] _sequenceSet;
        [SerializeField, ReadOnly] private string[] _selectedSequence;

        /// <summary>
        /// Each correct answer fills the next of these slots, so their count is the number of
        /// rounds needed to win.
        /// </summary>
        [SerializeField] private Transform[] cipherTransforms;

        private Randomizer _sequenceRandomizer;
        /// <summary>
        /// Maps each name in a ShapeSequences row to a child index of shapePrefab.
        /// </summary>
        private Dictionary<string,int> _shapeIndex = new Dictionary<string, int>
        {
            {"triunghi",0},
            {"cerc",1},
            { "pătrat",2},
            { "dreptunghi",3},
            { "cub",4},
            { "cuboid",5},
            {"cilindru",6},
            {"sferă",7}
        };
        private GameObject _questionMark;
        /// <summary>
        /// The row's shapes plus, as the final entry, the hidden answer shape; its
        /// CurrentChildIndex is the value a click must match.
        /// </summary>
        List<ObjectSequence> spawnedShapes;
        
        #endregion

        #region Stats
        
        /// <summary>
        /// Set number passed to ShapeSequences; Start sets it to 1, and it grows by one every two
        /// rounds.
        /// </summary>
        private int _setIndex = 0;
        /// <summary>
        /// Counts rounds within the current set; SelectSequence increments it after each load, and
        /// a correct answer resets it once it exceeds 1.
        /// </summary>
        private int _stageIndex = 0;
        /// <summary>
        /// False from a correct click until DistributeShapes builds the next row, so a second
        /// answer cannot count during the reveal.
        /// </summary>
        private bool _canClick = true;
        private int _cipherIndex = 0;

        private SoundManager _sManager;
        private EduUtils.Sound.SoundClip _clickFXSound;
        private EduUtils.Sound.SoundClip _badClickFXSound;
        private EduUtils.Sound.SoundClip _goodClickFXSound;
        
        /// <summary>
        /// Chooses which row position the hidden answer copies: 2 when set, otherwise 1.
        /// </summary>
        private bool _extended;
        /// <summary>
        /// Material taken from the last wrongly clicked option and put back when its grayscale is
        /// removed.
        /// </summary>
        private Material _defaultMaterial;

        #endregion
        
        private void Start()
        {
            _setIndex = 1;
            InitalizeSoundManager();
            LoadSequence();
            MouseEventProccessor.Instance.captureMouseMouveEvents = true;

        }

        #region Sound

        private void InitalizeSoundManager()
        {
            // Resets the shared SoundManager before this game's three clips are registered under
            // "SFX".
            SoundManager.reset();
            this._sManager = SoundManager.getInstance();
            this._clickFXSound = this._sManager.addSound(clickFXClip, "SFX");
            this._goodClickFXSound = this._sManager.addSound(goodClickFXClip, "SFX");
            this._badClickFXSound = this._sManager.addSound(badClickFXClip, "SFX");
        }

        #endregion

        #region Game Logic

        private void HandleSequenceClick(GameObject target,MouseEventType type)
        {
            if(type != MouseEventType.MOUSE_DOWN || !_canClick) return;
            // The click arrives on the option's child object, so the chosen shape index is read
            // from the parent ObjectSequence and compared with the hidden last shape's index.
            int targetIndex = (int)target.transform.parent.GetComponent<ObjectSequence>().CurrentChildIndex;
            int sequenceEnd = (int) spawnedShapes[spawnedShapes.Count - 1].CurrentChildIndex;
            if (targetIndex == sequenceEnd)
            {
                _canClick = false;
                Debug.Log("Correct!");
                //Correct! →  Play effect + next sequence
                _goodClickFXSound.Play();
                _questionMark.SetActive(false);

                spawnedShapes[spawnedShapes.Count - 1].gameObject.SetActive(true);
                // Stage trace: set 1 loads with _stageIndex 0 and leaves it at 1, so the first
                // correct answer keeps the set. The second round leaves it at 2, so its correct
                // answer moves to set 2 and restarts at stage 0.
                if (_stageIndex > 1)
                {
                    //next stage
                    _setIndex++;
                    _stageIndex = 0;
                }

                spawnedShapes[spawnedShapes.Count - 1].transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
                var fx = Instantiate(starsFX, spawnedShapes[spawnedShapes.Count - 1].transform.position, Quaternion.identity);
                // The next round is loaded from EffectDone when the star particles finish, not
                // here.
                fx.ParticleSystemDone += EffectDone;
                // A copy of the clicked child flies to the cipher slot while the original is
                // hidden; the copy has no parent and stays in the scene after the row is rebuilt.
                var newSequence = Instantiate(target, target.transform.position, target.transform.rotation);
                target.SetActive(false);
                newSequence.transform.DOScale(0.25f, 0.5f).SetEase(Ease.Linear);
                newSequence.transform.DOMove(cipherTransforms[_cipherIndex].position, 0.5f).SetEase(Ease.Linear);
                _cipherIndex++;

            }
            else
            {
                Debug.Log("Incorrect!");
                //Incorrect! →  Play effect + grayscale
                target.GetComponent<MouseEventSystem>().MouseEvent -= HandleSequenceClick;
                // AddSequenceAnswerEvents removes the grayscale and gives this material back when
                // the child is shown in a later round.
                _defaultMaterial = target.GetComponent<SpriteRenderer>().material;
                target.AddComponent<EDUGrayscale>();
                _badClickFXSound.Play();
                // The game ends as soon as the life count returned by decreaseLifes is zero or
                // less.
                if (lifeHUD.decreaseLifes() <= 0)
                {
                    Debug.Log("Game Over!");
                    die(MainGameState.STATE_BAD);
                }
            }
        }
        
        
        private void EffectDone(ParticleSystemEvent target)
        {
            // The win check runs only here, after a correct answer's effect, so the last filled
            // slot is seen before the game ends.
            if (_cipherIndex >= cipherTransforms.Length)
            {
                //finished game
                Debug.Log("Game Over!");
                die(MainGameState.STATE_GOOD);
                return;
            }
            LoadSequence();
        }
        
        private void LoadSequence()
        {
            if (spawnedShapes != null)
            {
                //destroy previous sequence
                foreach (var spawnedShape in spawnedShapes)
                {
                    // The row shapes; the question mark, hidden on the right answer, goes below.
                    // DistributeShapes creates both again.
                    Destroy(spawnedShape.gameObject);
                }
                Destroy(_questionMark);

            }

            foreach (var answerOption in answerOptions)
            {
                answerOption.gameObject.SetActive(true);
            }
            
            // Order matters: SelectSequence builds spawnedShapes, which SetAnswerOptions then
            // reads for its option indexes.
            SelectSequence();
            SetAnswerOptions();
        }

        private void AddSequenceAnswerEvents()
        {
            foreach (var answerOption in answerOptions)
            {
                // Grayscale left from a wrong click in an earlier round is removed from whichever
                // child is current now.
                if (answerOption.CurrentChild.TryGetComponent(out EDUGrayscale grayscale))
                {
                    Destroy(grayscale);
                    answerOption.CurrentChild.GetComponent<SpriteRenderer>().material = _defaultMaterial;
                }
                // Removed first, so a child that is current in several rounds is subscribed once.
                answerOption.CurrentChild.gameObject.GetOrAddComponent<MouseEventSystem>().MouseEvent -= HandleSequenceClick;
                answerOption.CurrentChild.gameObject.GetOrAddComponent<MouseEventSystem>().MouseEvent += HandleSequenceClick;
            }
        }

        #region Shape Distribution

        /// <summary>
        /// Builds three distinct option indexes: the shape at position 1 (equal to the answer for
        /// the usual repeating rows) plus two other shapes from the row. A row of only two
        /// distinct shapes takes its third option from all of shapePrefab's shapes.
        /// </summary>
        private void SetAnswerOptions()
        {
            //randmize indexes
            Randomizer randmizer = new Randomizer(spawnedShapes);
            // Position 1 already supplies the first option, and the last entry is its hidden copy,
            // so both are blocked from the random picks.
            randmizer.randomRule.addBlock(1);
            randmizer.randomRule.addBlock(spawnedShapes.Count-1);
            List<int> indexOptions = new List<int>();
            indexOptions.Add((int)spawnedShapes[1].CurrentChildIndex);
            int randomIndex;
            do
            {
                // Loops until it finds a position whose shape differs from the first option; rows
                // repeat shapes, so several positions can hold the same index.
                randomIndex = (int)spawnedShapes[randmizer.getRandom()].CurrentChildIndex;
            } while (randomIndex == indexOptions[0]);

            indexOptions.Add(randomIndex);
            do
            {
                // Once every unblocked position has been drawn, any child of shapePrefab is tried
                // instead.
                randomIndex = randmizer.randomRule.hasNumbersLeft()
                    ? (int)spawnedShapes[randmizer.getRandom()].CurrentChildIndex
                    : UnityEngine.Random.Range(0, shapePrefab.children.Length);
            } while (randomIndex == indexOptions[0] || randomIndex == indexOptions[1]);
            indexOptions.Add(randomIndex);
            
            //randomize indexes
            ArrayUtils.randomizeList(ref indexOptions);

            //set answer options
            for (int i = 0; i < answerOptions.Length; i++)
            {
                // Reads indexOptions, which has three entries, by option position.
                answerOptions[i].setCurrentChildIndex(indexOptions[i]);
                answerOptions[i].transform.DOScale(1, 0.5f).From(0).SetDelay(i * 0.1f).SetEase(Ease.OutBack);
            }
            
            //add click events
            AddSequenceAnswerEvents();
            
        }
        
        private void SelectSequence()
        {
            //get sequence from pool
            _shapeSequences = new ShapeSequences();
            // The first argument is 4 on a set's first round and 5 on its second, chosen by
            // _stageIndex before it is incremented below.
            var sequences = _shapeSequences.GetSequenceOfSet(_stageIndex == 0 ? 4 : 5, _setIndex);
            if (sequences == null)
            {
                Debug.LogError("No sequences found for the given set.");
                return;
            }

            // Each row of the 2D result becomes a SequenceSet entry, because Unity does not
            // serialize multidimensional arrays for the inspector.
            _sequenceSet = new SequenceSet[sequences.GetLength(0)];

            // Create a jagged array where each row represents a sequence and each column represents an element in that sequence.
            for (int i = 0; i < sequences.GetLength(0); i++)
            {
                string[] sequence = new string[sequences.GetLength(1)];
                _sequenceSet[i] = new SequenceSet();
                for (int j = 0; j < sequences.GetLength(1); j++)
                {
                    sequence[j] = sequences[i, j];
                }

                _sequenceSet[i].Sequence = sequence;

            }

            // A new randomizer is made each round, so picks from earlier rounds are not
            // remembered.
            _sequenceRandomizer = new EduUtils.GameUtil.Randomizer(_sequenceSet);
            _selectedSequence = _sequenceSet[_sequenceRandomizer.getRandom()].Sequence;

            Debug.Log($"Selected sequence index [{_sequenceRandomizer.randomRule.getLastBlock()}]: " + string.Join(", ", _selectedSequence));

            int[] sequenceShapeIndex = new int[_selectedSequence.Length];
            
            for (int i = 0; i < _selectedSequence.Length; i++)
            {
                // Every name must be a key of _shapeIndex, or the dictionary lookup throws.
                sequenceShapeIndex[i] = _shapeIndex[_selectedSequence[i]];
            }
            
            DistributeShapes(sequenceShapeIndex);
            _stageIndex++;
        }
        
        
        private void DistributeShapes(int[] shapeIndexes)
        {
            //disstribute shapes on the line
            spawnedShapes = new List<ObjectSequence>();
            
            int count = shapeIndexes.Length;
            float leftEdge = -7f; 
            float rightEdge = 7f; 

            for (int i = 0; i < count; i++)
            {
                var item = Instantiate(shapePrefab);
                item.setCurrentChildIndex(shapeIndexes[i]);
                item.transform.DOScale(1, 0.5f).From(0).SetDelay(i * 0.1f).SetEase(Ease.OutBack);
                spawnedShapes.Add(item);
            }
            
            //add new last item case its the last on wich the player can click
            var lastEmpty = (_extended?Instantiate(spawnedShapes[2]):Instantiate(spawnedShapes[1]));
            spawnedShapes.Add(lastEmpty);
            
            // Spreads all items, hidden one included, across x from -7 to 7: five items sit 3.5
            // units apart, and six sit 2.8 apart.
            float spacing = (rightEdge - leftEdge) / (spawnedShapes.Count - 1);

            for (int i = 0; i < spawnedShapes.Count; i++)
            {
                float xPosition = leftEdge + spacing * i;
                spawnedShapes[i].transform.position = new Vector3(xPosition, -0.45f, 0);
            }
            // The hidden answer stays inactive until a correct click; the question mark takes its
            // place on screen.
            lastEmpty.gameObject.SetActive(false);
            _questionMark = Instantiate(questionMarkPrefab);
            _questionMark.transform.position = lastEmpty.transform.position;
            _canClick = true;
        }
        
        #endregion

        #endregion

    }
    
    
    /// <summary>
    /// Unity does not serialize nested arrays, so each row is wrapped in this class to appear in
    /// the ReadOnly inspector field.
    /// </summary>
    [Serializable]
    public class SequenceSet
    {
        public string[] Sequence;
        
    }
}
