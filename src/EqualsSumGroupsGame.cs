/*
 * Runs a puzzle in which eight numbered boxes sit across the left and right halves of the screen,
 * and the player swaps pairs until both halves sum to the same value. RandomNumberGenerator builds
 * two groups of four numbers with equal totals. InitLevel reorders them onto the boxes and rejects
 * layouts that start balanced, and GroupBoxesBySide recomputes each side's total from box x
 * positions. ResetSelection checks the totals after each swap, and a match leads through the star
 * effect and a fade to the next rebuild or to the end after toAsk rounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using EduUtils.Common;
using EduUtils.Events;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class EqualsSumGroupsGame : MainGameScript
{
    [SerializeField] private AudioClip _goodFXClip;
    [SerializeField] private AudioClip _swapFXClip;
    [SerializeField] private AudioClip _clickFXClip;

    [SerializeField] private ParticleSystemCleaner starsFX;
    [SerializeField] private ObjectSequenceNumberDisplay restulNumber;
    [SerializeField] private ObjectSequence boxPrefab;
    [SerializeField] private Transform[] boxPositions;

    /// <summary>
    /// Inclusive bounds for one level's numbers; both ends can be drawn.
    /// </summary>
    [Serializable]
    public class NumberRange
    {
        public int minValue;
        public int maxValue;
    }
    
    /// <summary>
    /// Produces two groups of four numbers inside the current level's range whose totals are equal,
    /// retrying until a valid pair is found.
    /// </summary>
    [Serializable]
    public class RandomNumberGenerator
    {
        /// <summary>
        /// Indexed by level; Init reads the entry at the index it is given, so there must be at
        /// least that many entries.
        /// </summary>
        [SerializeField] private NumberRange[] _numberRanges;
        private int[] firstNumbers = new int[4];
        private int[] secondNumbers = new int[4];
        public int[] SecondNumbers => secondNumbers;
        public int[] FirstNumbers => firstNumbers;
        
        private int minValue = 0;
        private int maxValue = 0;
        
        /// <summary>
        /// Copies the level's bounds, then regenerates both groups until GenerateSecondNumbers
        /// succeeds; the first group is redrawn on every attempt. If the bounds are not strictly
        /// ordered it logs and returns with both arrays left as they were.
        /// </summary>
        public void Init(int levelIndex)
        {
            minValue = _numberRanges[levelIndex].minValue;
            maxValue = _numberRanges[levelIndex].maxValue;

            if (minValue >= maxValue)
            {
                Debug.LogError("minValue must be less than maxValue.");
                return;
            }
        
            bool validSecondGroup = false;
            while (!validSecondGroup)
            {
                GenerateFirstNumbers();
                validSecondGroup = GenerateSecondNumbers();
            }
        }

        private void GenerateFirstNumbers()
        {
            for (int i = 0; i < FirstNumbers.Length; i++)
            {
                // Random.Range with ints excludes the upper bound, hence maxValue + 1 to make it
                // inclusive.
                FirstNumbers[i] = Random.Range(minValue, maxValue + 1);
            }
        }

        /// <summary>
        /// Fills the second group so it has the first group's total: the first three values are
        /// drawn and the last is forced to the remainder, returning false whenever that remainder
        /// cannot fit the range. Example with range 1..9 and first numbers 2,3,4,5 (sum 14): draws
        /// 7 from 1..min(14-3,9)=9 leaving 7, then 3 from 1..5 leaving 4, then 2 from 1..3 leaving
        /// 2, which becomes a valid last value.
        /// </summary>
        private bool GenerateSecondNumbers()
        {
            int sum = 0;
            foreach (var num in FirstNumbers)
            {
                sum += num;
            }

            // Calculate required sum bounds
            int requiredMinSum = minValue * SecondNumbers.Length;
            int requiredMaxSum = maxValue * SecondNumbers.Length;
        
            
            if (sum < requiredMinSum || sum > requiredMaxSum)
            {
                return false; // Try again in the next loop iteration
            }

            // Generate the second group with the same sum, within bounds
            int remainingSum = sum;
            for (int i = 0; i < SecondNumbers.Length - 1; i++)
            {
                int min = minValue;
                // Caps the draw so every later slot can still receive at least minValue; the last
                // slot may still exceed maxValue, which is caught below.
                int max = Mathf.Min(remainingSum - (SecondNumbers.Length - i - 1) * minValue, maxValue);

                if (min > max)
                {
                    return false; // Try again in the next loop iteration
                }

                SecondNumbers[i] = Random.Range(min, max + 1);
                remainingSum -= SecondNumbers[i];
            }
        
            // Ensure the last number is within bounds
            SecondNumbers[^1] = remainingSum;
            // The last value is whatever is left over, so it can land above maxValue when the
            // earlier draws were small.
            if (SecondNumbers[^1] < minValue || SecondNumbers[^1] > maxValue)
            {
                return false; // Try again in the next loop iteration
            }

            return true;
        }
    }

    [SerializeField] private RandomNumberGenerator _randomNumberGenerator;

    /// <summary>
    /// Number of balanced rounds needed before the game ends as a win; asked counts completed
    /// rounds.
    /// </summary>
    [SerializeField] private int toAsk;
    [ReadOnly] [SerializeField] private int asked;

    [SerializeField] private ObjectSequenceNumberDisplay leftGroupSumDisplay;
    [SerializeField] private ObjectSequenceNumberDisplay rightGroupSumDisplay;

    private ObjectSequence _firstSelectedBox;
    private ObjectSequence _secondSelectedBox;
    /// <summary>
    /// Selection outlines, one per box, stored in the same order as _allBoxes so a box's index
    /// there also finds its outline.
    /// </summary>
    private GameObject[] _borderBoxes;

    private List<ObjectSequence> _leftGroupBoxes = new();
    private List<ObjectSequence> _rightGroupBoxes = new();
    private List<ObjectSequence> _allBoxes = new();

    private FadeScreen _fsScreen;
    
    private int _levelIndex = 0;
    /// <summary>
    /// False while a swap animates, and after a round is won until the fade back in ends.
    /// </summary>
    private bool _canClick = true;

    SoundManager _sManager;
    SoundClip _goodFXSoundClip;
    SoundClip _swapFXSoundClip;
    SoundClip _clickFXSoundClip;

    // Start is called before the first frame update
    private void Start()
    {
        InitializeSoundManager();
        
        // The fade screen starts invisible; its events drive the rebuild between rounds.
        _fsScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
        _fsScreen.FadeEvent += OnFadeEvent;

        InitLevel();
    }

    private void InitializeSoundManager()
    {
        SoundManager.reset();
        _sManager = SoundManager.getInstance();
        _goodFXSoundClip = _sManager.addSound(_goodFXClip, "SFX");
        _swapFXSoundClip = _sManager.addSound(_swapFXClip, "SFX");
        _clickFXSoundClip = _sManager.addSound(_clickFXClip, "SFX");
    }

    /// <summary>
    /// When the screen is fully covered, the old boxes are destroyed and a new level is built out
    /// of sight; once it is uncovered again, clicks are re-enabled.
    /// </summary>
    private void OnFadeEvent(FadeScreen target, FadeState state)
    {
        if (state == FadeState.VISIBLE)
        {
            foreach (var box in _allBoxes)
            {
                Destroy(box.gameObject);
            }
            _allBoxes.Clear();
            
            InitLevel();
        }
        else if (state == FadeState.INVISIBLE)
        {
            _canClick = true;
        }
    }

    private void InitLevel()
    {
        _randomNumberGenerator.Init(_levelIndex);

        // All eight numbers are merged and reordered so the two equal-sum groups are mixed across
        // the boxes.
        var numberList = new List<int>(_randomNumberGenerator.FirstNumbers);
        numberList.AddRange(_randomNumberGenerator.SecondNumbers);

        ArrayUtils.randomizeList(ref numberList);

        var firstGroupNumbers = numberList.Take(4).ToList();
        var secondGroupNumbers = numberList.Skip(4).Take(4).ToList();

        var firstGroupSum = GetGroupSum(firstGroupNumbers);
        var secondGroupSum = GetGroupSum(secondGroupNumbers);

        // If the reorder gives the first and last four entries equal totals, start over with fresh
        // numbers so a round never opens already solved.
        if (firstGroupSum == secondGroupSum)
        {
            InitLevel();
            return;
        }

        _borderBoxes = new GameObject[boxPositions.Length];
        for (var i = 0; i < boxPositions.Length; i++)
        {
            var pos = boxPositions[i].position;
            var box = Instantiate(boxPrefab, pos, Quaternion.identity);
            box.name = "Box " + (i + 1);
            // The box's tenth child is kept as its selection outline.
            _borderBoxes[i] = box.transform.GetChild(9).gameObject;
            // The child index is the number minus one; GroupBoxesBySide adds the one back.
            box.setCurrentChildIndex(numberList[i] - 1);
            _allBoxes.Add(box);
        }
        
        // Shows the target each side must reach: one group's total, which is half the sum of all
        // eight numbers.
        restulNumber.setNumber(GetGroupSum(_randomNumberGenerator.FirstNumbers));

        GroupBoxesBySide();

        foreach (var box in _allBoxes)
        {
            // Each rebuild attaches a fresh handler, since the previous boxes were destroyed along
            // with theirs.
            box.gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += OnBoxClick;
        }
    }

    /// <summary>
    /// Lights the clicked box's outline; clicking the already selected box again clears the
    /// selection, and any other click goes on to HandleBoxClick.
    /// </summary>
    private void OnBoxClick(ObjectSequence target, MouseEventType type)
    {
        if (type == MouseEventType.MOUSE_CLICK && _canClick)
        {
            _clickFXSoundClip.Play();
            var boxIndex = Array.IndexOf(_allBoxes.ToArray(), target);
            _borderBoxes[boxIndex].SetActive(true);

            if (_firstSelectedBox != null)
            {
                if (target == _firstSelectedBox)
                {
                    _borderBoxes[boxIndex].SetActive(false);
                    ResetSelection();
                    return;
                }
            }
            else
            {
                if (_secondSelectedBox != null && target == _secondSelectedBox)
                {
                    _borderBoxes[boxIndex].SetActive(false);
                    ResetSelection();
                    return;
                }
            }

            HandleBoxClick(target);
        }
    }

    /// <summary>
    /// The first click stores the box; a second, different box triggers the swap.
    /// </summary>
    private void HandleBoxClick(ObjectSequence clickedBox)
    {
        if (_firstSelectedBox == null)
        {
            _firstSelectedBox = clickedBox;
        }
        else if (_secondSelectedBox == null && clickedBox != _firstSelectedBox)
        {
            _secondSelectedBox = clickedBox;
            SwapBoxes();
        }
        else
        {
            ResetSelection();
        }
    }

    /// <summary>
    /// Blocks input, raises both sprites one sorting step during flight, and jumps each box to the
    /// other's position with opposite arcs so one passes above and the other below. Both tweens
    /// share the same delay and duration, and only the second one's completion regroups the boxes
    /// and resets the selection.
    /// </summary>
    private void SwapBoxes()
    {
        if (_firstSelectedBox != null && _secondSelectedBox != null)
        {
            _canClick = false;
            var firstRenderer = _firstSelectedBox.CurrentChild.GetComponent<SpriteRenderer>();
            var secondRenderer = _secondSelectedBox.CurrentChild.GetComponent<SpriteRenderer>();
            firstRenderer.sortingOrder++;
            secondRenderer.sortingOrder++;

            // Target positions are read now, before the 0.25 s delay lets either box move, so each
            // lands on the other's starting spot.
            _firstSelectedBox.transform.DOJump(_secondSelectedBox.transform.position, 2f, 1, .25f)
                .SetEase(Ease.Linear)
                .SetDelay(.25f)
                .OnComplete(() => { firstRenderer.sortingOrder--; });
            
            _secondSelectedBox.transform.DOJump(_firstSelectedBox.transform.position, -2f, 1, .25f)
                .SetEase(Ease.Linear)
                .SetDelay(.25f)
                .OnComplete(() =>
                {
                    _swapFXSoundClip.Play();
                    secondRenderer.sortingOrder--;
                    // Sides are recomputed from the new x positions before ResetSelection compares
                    // the displayed totals.
                    GroupBoxesBySide();
                    ResetSelection();
                });
        }
    }

    /// <summary>
    /// Clears the selection and all outlines, then compares the totals shown by the two displays;
    /// equal totals start the win effect and keep input blocked, otherwise input is re-enabled.
    /// </summary>
    private void ResetSelection()
    {
        _firstSelectedBox = null;
        _secondSelectedBox = null;

        foreach (var box in _borderBoxes)
        {
            box.SetActive(false);
        }

        if (leftGroupSumDisplay.currentNumber == rightGroupSumDisplay.currentNumber)
        {
            Debug.Log("Level Completed");
            _goodFXSoundClip.Play();
            var stars = Instantiate(starsFX, Vector3.zero, Quaternion.identity);
            stars.ParticleSystemDone += OnStarsDone;
        }
        else
        {
            _canClick = true;
        }
    }

    /// <summary>
    /// Counts the round; once asked reaches toAsk the game ends in the good state, otherwise the
    /// fade in and out triggers the rebuild in OnFadeEvent.
    /// </summary>
    private void OnStarsDone(ParticleSystemEvent target)
    {
        asked++;
        
        if (asked >= toAsk)
        {
            Debug.Log("END GAME GOOD!");
            die(MainGameState.STATE_GOOD);
        }
        else
        {
            _fsScreen.FadeInOut(0.7f, 0.5f);
        }
    }

    /// <summary>
    /// Assigns each box to a side by world x: below 0 is left, 0 and above is right. Each box's
    /// number is its child index plus one, and the two totals go to the displays that
    /// ResetSelection compares.
    /// </summary>
    private void GroupBoxesBySide()
    {
        _leftGroupBoxes.Clear();
        _rightGroupBoxes.Clear();

        foreach (var box in _allBoxes)
        {
            if (box.transform.position.x < 0)
            {
                _leftGroupBoxes.Add(box);
            }
            else
            {
                _rightGroupBoxes.Add(box);
            }
        }

        var leftNumbers = _leftGroupBoxes.Select(box => (int)box.CurrentChildIndex + 1).ToList();
        var rightNumbers = _rightGroupBoxes.Select(box => (int)box.CurrentChildIndex + 1).ToList();

        var leftGroupSum = GetGroupSum(leftNumbers);
        var rightGroupSum = GetGroupSum(rightNumbers);

        leftGroupSumDisplay.setNumber(leftGroupSum);
        rightGroupSumDisplay.setNumber(rightGroupSum);
    }

    private int GetGroupSum(IEnumerable<int> group)
    {
        return group.Sum();
    }
}
