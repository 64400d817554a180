/*
 * Builds one shape-pattern level from an inspector LevelConfig. A run of distinct shape indexes is
 * repeated along a row, and the last slot is covered by a question mark. Three answer buttons
 * offer the missing shape and two others from the run. Clicking the button that shows the hidden
 * shape removes the question mark, grows the hidden shape and sends the button toward the
 * UmbrellaCipher's current slot, where a copy is kept. Start builds only the level at
 * currentLevelIndex, once.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Common;
using EduUtils.GameUtil;
using EduUtils.Visual;
using UnityEngine;
using Randomizer = EduUtils.GameUtil.Randomizer;

namespace Games.cap5.cap5game3
{
    public class ShapePuzzleGame : MonoBehaviour
    {
        #region Serialized Fields

        // Configuration for all levels
        [SerializeField] private LevelConfig[] levelConfigs;
        /// <summary>
        /// Number of distinct shapes in the repeating run; also the range of positions from which
        /// distractors are drawn.
        /// </summary>
        [SerializeField] private int logicalStringLength = 3;
        /// <summary>
        /// Must hold at least three buttons; the array is shuffled on each build, and its first
        /// three entries get the options.
        /// </summary>
        [SerializeField] private ObjectSequence[] answerShapes;
        [SerializeField] private UmbrellaCipher umbrellaCipher;

        // Prefabs
        [SerializeField] private GameObject questionMarkPrefab; // Question Mark
        [SerializeField] private ObjectSequence shapeSequencePrefab;  // Shape Sequence

        // Randomizers
        [SerializeField] private Randomizer _shapeRandomizer;
        #endregion

        #region Console Serialized Fields
        
        [SerializeField, ReadOnly] private int currentLevelIndex = 0;
        [SerializeField, ReadOnly] private LevelConfig currentLevelConfig = null;
        /// <summary>
        /// The last row shape, kept at zero scale; its child index is the one a click must match.
        /// </summary>
        [SerializeField, ReadOnly] private ObjectSequence correctShape = null;
        
        #endregion

        #region Private Fields

        private Transform _questionMarkInstance;

        #endregion
        
        private void Start()
        {
            // Limits draws to indexes from 0 up to half the prefab's child count; the run draws
            // logicalStringLength values from this range.
            _shapeRandomizer = new Randomizer(0,shapeSequencePrefab.children.Length/2,false);
            currentLevelConfig = levelConfigs[currentLevelIndex];
            InitLogicalSequence();
        }
        
        private void OnShapeClick(GameObject target, EduUtils.Events.MouseEventType type)
        {
            if (type != EduUtils.Events.MouseEventType.MOUSE_DOWN) return;
            // Uses the root's ObjectSequence, so each answer button must be a root object with the
            // clicked child under it.
            var shape = target.transform.root.GetComponent<ObjectSequence>();
            // Compares child indexes rather than objects, so any button showing the hidden shape
            // counts as correct.
            if (shape.CurrentChildIndex == correctShape.CurrentChildIndex)
            {
                Debug.Log("Correct");
                
                //reveal question mark
                _questionMarkInstance.DOScale(0, 0.5f).SetEase(Ease.InBack)
                    .OnComplete(()=>Destroy(_questionMarkInstance.gameObject));
                
                //animate the correct shape
                correctShape.transform.DOScale(1, 0.5f).SetDelay(0.5f).SetEase(Ease.InOutBack).OnComplete(()=>
                {
                });

                var shapePosition = shape.transform.position;
                // The button shrinks while it flies to the slot; when the shrink finishes, it is
                // put back at its start position, still at zero scale.
                shape.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack).OnComplete(()=>
                {
                    shape.transform.position = shapePosition;
                });
                shape.transform.DOScale(0, 0.5f).SetDelay(0.5f).SetEase(Ease.InBack);
                
                //move the shape to the correct position
                shape.transform.DOMove(umbrellaCipher.GetCurrentCipherSlot().position, 0.5f).SetEase(Ease.Linear).OnComplete(
                    () =>
                    {
                        // The slot receives a copy made by AddCipher, not the button itself.
                        umbrellaCipher.AddCipher(shape.transform);
                    });


            }
            else
            {
                // A wrong pick has no penalty, and the button stays clickable.
                Debug.Log("Wrong");
                //do nothing
            }
            
        }
        
        
        private void InitLogicalSequence()
        {
            var shapeCount = currentLevelConfig.ShapeCount;
            var useFigures = currentLevelConfig.UseFigures;
            var useBodies = currentLevelConfig.UseBodies;
            var useRandomShapes = currentLevelConfig.UseRandomShapes;
            var sequenceLength = logicalStringLength;
            
            //generate sequence
            var sequece = GetLogicalSequenceIndexes(sequenceLength);
            var index = 0;
            
            
            //shape positions
            var rightSide = 7.5f;
            var leftSide = -7.5f;
            // Spreads ShapeCount positions across x from -7.5 to 7.5; six shapes sit 3 units
            // apart. ShapeCount must be at least 2.
            var distance = (rightSide - leftSide) / (currentLevelConfig.ShapeCount-1 );
            var animSpeed = 0.2f;
            
            //generate shapes
            List<ObjectSequence> shapes = new List<ObjectSequence>();
            for (int i = 0; i < shapeCount; i++)
            {
                Vector3 shapePosition = new Vector3(leftSide + (distance * i), -0.42f, 0);

                //instantinate question mark instead of last shape
                if (i == shapeCount - 1)
                {
                    _questionMarkInstance = Instantiate(questionMarkPrefab, shapePosition, Quaternion.identity).transform;
                    _questionMarkInstance.DOScale(Vector3.one, 0.5f).SetDelay(i*animSpeed).SetEase(Ease.OutBack).From(Vector3.zero);
                }
                
                var shape = Instantiate(shapeSequencePrefab, shapePosition, Quaternion.identity);
                shape.transform.localScale = Vector3.zero;
                shapes.Add(shape); 
                
                
                if(i<shapeCount-1) shape.transform.DOScale(Vector3.one, 0.5f).SetDelay(i*animSpeed).SetEase(Ease.OutBack);
                
                //set shape to the correct item
                shape.setCurrentChildIndex(sequece[index]);
                index++;
                
                //reset indexed back to the 0
                if (index >= sequece.Length)
                {
                    index = 0;
                }
            }
            correctShape = shapes[shapes.Count-1];
            
            //randomize the options
            var randomizer = new Randomizer(0,logicalStringLength-1,false);
            // Positions 0..logicalStringLength-1 hold the run's distinct shapes once each. The
            // answer's place in the run is blocked, so the distractors are the run's two others.
            randomizer.randomRule.addBlock((shapes.Count-1)%logicalStringLength);
            ArrayUtils.randomize(ref answerShapes);
            // Entry 0 is the correct shape; the shuffled answerShapes order decides which button
            // shows it.
            int[] optionsIndexes = {
                (int)shapes[shapes.Count-1].CurrentChildIndex, 
                (int)shapes[randomizer.getRandom()].CurrentChildIndex, 
                (int)shapes[randomizer.getRandom()].CurrentChildIndex};
            for (var i = 0; i < optionsIndexes.Length; i++)
            {
                answerShapes[i].setCurrentChildIndex(optionsIndexes[i]);
                answerShapes[i].transform.DOScale(Vector3.one, 0.5f).SetDelay((i+shapeCount)*animSpeed).From(Vector3.zero).SetEase(Ease.OutBack);
                // Each call adds another subscription to the button's current child.
                answerShapes[i].CurrentChild.GetOrAddComponent<EduUtils.Events.MouseEventSystem>().MouseEvent += OnShapeClick;
                
            }
           
            
        }

        private int[] GetLogicalSequenceIndexes(int length)
        {
            int [] sequence = new int[length];
            for (int i = 0; i < length; i++)
            {
                // _shapeRandomizer repeats no value, so the run's shapes differ; the row repeats the run.
                sequence[i] = _shapeRandomizer.getRandom();
            }
            return sequence;
        }
    }

    /// <summary>
    /// Inspector settings for one level, exposed through read-only properties.
    /// </summary>
    [Serializable]
    public class LevelConfig
    {
        [SerializeField]
        private int shapeCount;
        
        
        [SerializeField] private bool useFigures;
        [SerializeField] private bool useBodies;
        [SerializeField] private bool useRandomShapes;
        
        public int ShapeCount=> shapeCount;
        public bool UseFigures=> useFigures;
        public bool UseRandomShapes => useRandomShapes;
       public bool UseBodies=> useBodies; 
    }
}
