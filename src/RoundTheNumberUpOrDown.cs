/*
 * Runs a rounding game. A multiple of ten is shown, and the player picks the pieces whose numbers
 * round to it, spelling a word one letter per hit. DoAsk picks an unused tens value and takes the
 * word from the name of a random child of imageWords[asked]. It gives one piece per letter a
 * number that rounds to the target and the rest numbers outside that range, placing them through
 * rndPuzzlePiece. PuzzlePieceClicked accepts any listed piece and flies the next letter into
 * place. After the last letter it reveals the image and starts the effect that calls
 * GoodEffectDone. Winning takes toAsk rounds.
 */
using UnityEngine;
using DG.Tweening;
using EduUtils.Interface;
using EduUtils.Visual;
using EduUtils.Events;
using EduUtils.Sound;
using EduUtils.GameUtil;
using System.Collections.Generic;

public class RoundTheNumberUpOrDown : MainGameScript
{
    public float moveTime = 1.0f;

    public LifeHUD lifeHUD;
    public AudioClip badSFX;
    public AudioClip goodSFX;
    public ParticleSystemCleaner goodFX;
    [SerializeField]
    private int asked;

    public Transform puzzleTransform;
    public ObjectSequence image;
    public ObjectSequence[] imageWords;
    public GameObject[] puzzlePieces;
    public ObjectSequence[] leaves;
    public MultiDimensionalSpriteArray[] puzzleNumbers;
    public ObjectSequence[] puzzleLetters;
    public Transform questionTransform;
    public ObjectSequence[] questionNumbers;
    public Transform lettersTransform;
    public ObjectSequence[] letters;
    public bool canClick;
    [HideInInspector]
    public SoundManager sManager;
    [HideInInspector]
    public SoundClip goodSFXClip;
    [HideInInspector]
    public SoundClip badSFXClip;
    
    Randomizer rndImageWord;
    Randomizer rndNumber;
    /// <summary>
    /// Maps each fill step in DoAsk to a piece index in random order. GoodEffectDone resets it
    /// between rounds.
    /// </summary>
    Randomizer rndPuzzlePiece;
    Randomizer rndLeaf;
    Vector3 puzzleOriginalPosition;
    Vector3 questionOriginalPosition;
    Vector3 lettersOriginalPosition;
    int currentQuestionIndex;
    System.Collections.Generic.List<GameObject> alreadyClicked;
    int questionNumber;
    string currentWord;
    /// <summary>
    /// Indices of pieces holding a correctly rounding number. A correct click removes its entry, so
    /// each piece counts once.
    /// </summary>
    List<int> goodLetterIndexes;
    /// <summary>
    /// Position in currentWord of the next letter to reveal.
    /// </summary>
    int currentLetterIndex;

    /// <summary>
    /// Tens digits used by earlier rounds, so no target repeats within a game.
    /// </summary>
    List<int> usedQuestionNumbers = new List<int>();

    // Use this for initialization
    void Start()
    {
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        badSFXClip = sManager.addSound(badSFX, "SFX");
        goodSFXClip = sManager.addSound(goodSFX, "SFX");
        questionOriginalPosition = questionTransform.position;
        questionTransform.position = new Vector3(-13.0f, questionTransform.position.y, 0.0f);
        puzzleOriginalPosition = puzzleTransform.position;
        puzzleTransform.position = new Vector3(14.0f, puzzleTransform.position.y, 0.0f);
        lettersOriginalPosition = lettersTransform.position;
        lettersTransform.position = new Vector3(lettersTransform.position.x, -7.0f, 0.0f);
        for (int i = 0; i < puzzlePieces.Length; ++i)
        {
            puzzlePieces[i].AddComponent<MouseEventSystem>().MouseEvent += new GenericMouseEvent<GameObject>.MouseDelegate(this.PuzzlePieceClicked);
        }
        // Pool for distractor numbers. DoAsk discards any draw that lies inside the target's
        // rounding range.
        rndNumber = new Randomizer(15, 99, true);
        rndPuzzlePiece = new Randomizer(puzzlePieces, false);
        // Leaf variants are drawn from the first leaf sequence's children and applied to every
        // leaf sequence.
        rndLeaf = new Randomizer(leaves[0].children, true);

        DoAsk();
    }

    void DoAsk()
    {
        image.setCurrentChildIndex(asked);
        // A fresh randomizer each round picks one word variant for the current image. The chosen
        // child's uppercased name is the word to spell.
        rndImageWord = new Randomizer(imageWords[asked].children, true);
        imageWords[asked].setCurrentChildIndex(rndImageWord.getRandom());
        currentWord = imageWords[asked].CurrentChild.name.ToUpper();

        int cat, rest, number, j;
        List<int> numbers;
        // The image and answer letters stay hidden until the word is complete.
        image.gameObject.SetActive(false);
        for (int i = 0; i < letters.Length; ++i)
        {
            letters[i].gameObject.SetActive(false);
        }
        //question

        do
        {
            // The integer overload of Random.Range excludes its maximum, so this gives a tens
            // digit from 1 to 9, redrawn until unused. For example, 4 targets 40. The nine digits
            // allow at most nine rounds.
            cat = UnityEngine.Random.Range(1, 10);
        } while (usedQuestionNumbers.Contains(cat));

        usedQuestionNumbers.Add(cat);

        questionNumber = cat*10;
        questionNumbers[0].setCurrentChildIndex(cat);
        numbers = new List<int>();
        goodLetterIndexes = new List<int>();
        // Candidates that round to the target. For example, 35 through 44 round to 40, the same
        // span the distractor filter excludes. The target itself is passed to addBlock.
        Randomizer rndRoundingNumber = new Randomizer(questionNumber-5, questionNumber+4, true);
        rndRoundingNumber.randomRule.addBlock(questionNumber);
        for (int i = 0; i < puzzlePieces.Length; ++i)
        {
            if (!puzzlePieces[i].activeSelf)
            {
                puzzlePieces[i].SetActive(true);
            }
            // A previous correct click moved this letter holder to an answer slot, so it returns
            // to its piece before being hidden.
            if (puzzleLetters[i].transform.localPosition != Vector3.zero)
            {
                puzzleLetters[i].transform.localPosition = Vector3.zero;
            }
            if (puzzleLetters[i].gameObject.activeSelf)
            {
                puzzleLetters[i].gameObject.SetActive(false);
            }
            // Pieces are filled in random order, so the correct pieces are scattered rather than
            // first.
            j = rndPuzzlePiece.getRandom();
            // The first currentWord.Length steps make correct numbers, one per letter. The word
            // can only finish if there are at least that many pieces.
            if (i < currentWord.Length)
            {
                do {
                    number = rndRoundingNumber.getRandom();
                } while (numbers.Contains(number));
                numbers.Add(number);
                cat = number / 10;
                rest = number % 10;
                goodLetterIndexes.Add(j);
            }
            else
            {
                do
                {
                    number = rndNumber.getRandom();
                } while ((number >= (questionNumber - 5) && number <= (questionNumber + 4)) || numbers.Contains(number));
                numbers.Add(number);
                cat = number / 10;
                rest = number % 10;
            }
            // Same digit split as the target. For example, 38 shows 3 and 8, and a tens value of 0
            // hides the tens slot.
            if (cat == 0)
            {
                (puzzleNumbers[j])[0].gameObject.SetActive(false);
            }
            else
            {
                if (!(puzzleNumbers[j])[0].gameObject.activeSelf)
                {
                    (puzzleNumbers[j])[0].gameObject.SetActive(true);
                }
                (puzzleNumbers[j])[0].setCurrentChildIndex(cat);
            }
            (puzzleNumbers[j])[1].setCurrentChildIndex(rest);
            leaves[j].setCurrentChildIndex(rndLeaf.getRandom());
        }
        // Round state resets before the tweens. Input unlocks when the puzzle tween completes.
        currentLetterIndex = 0;
        alreadyClicked = new System.Collections.Generic.List<GameObject>();
        questionTransform.DOMove(questionOriginalPosition, moveTime).SetEase(Ease.OutBack);
        lettersTransform.DOMove(lettersOriginalPosition, moveTime).SetEase(Ease.OutBack);
        puzzleTransform.DOMove(puzzleOriginalPosition, moveTime).SetEase(Ease.OutBack).OnComplete(() =>
        {
            canClick = true;
        });
    }

    /// <summary>
    /// Returns the index of the first child in the first letters sequence whose name starts with
    /// the letter, or 0 when none match.
    /// </summary>
    int GetIndexByLetter(char letter) {
        int idx = 0;
        for(int i = 0; i < (letters[0].children).Length; ++i) {
            if (letters[0].children[i].name[0] == letter) {
                idx = i;
                break;
            }
        }
        return idx;
    }

    /* ############# Puzzle Piece Clicked ############# */
    private void PuzzlePieceClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.MOUSE_DOWN)
        {
            if (canClick && !alreadyClicked.Contains(target)) {
                // Correct pieces may be clicked in any order. The letter shown is always the next
                // one in the word, not one tied to the piece.
                int ID = System.Array.IndexOf(puzzlePieces, target);
                if (goodLetterIndexes.Contains(ID))
                {
                    canClick = false;
                    goodLetterIndexes.Remove(ID);
                    Debug.Log("Good Click");
                    sManager.Play(goodSFXClip);
                    Instantiate(goodFX, target.transform.position, Quaternion.identity);
                    target.SetActive(false);
                    // The next answer slot shows the letter. That index is copied to the clicked
                    // piece's letter holder, which then flies to the slot.
                    letters[currentLetterIndex].setCurrentChildIndex(GetIndexByLetter(currentWord[currentLetterIndex]));
                    puzzleLetters[ID].setCurrentChildIndex((int)letters[currentLetterIndex].CurrentChildIndex);
                    puzzleLetters[ID].gameObject.SetActive(true);
                    puzzleLetters[ID].gameObject.transform.DOMove(letters[currentLetterIndex].gameObject.transform.position, moveTime/2).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        // The letter index advances only when the flight ends. canClick stays
                        // false during the flight, so letters cannot be skipped or doubled.
                        currentLetterIndex++;
                        // Word complete: hide the remaining pieces, reveal the image, and launch
                        // nine random effects plus one whose end calls GoodEffectDone.
                        if (currentLetterIndex >= currentWord.Length)
                        {
                            for (int i = 0; i < puzzlePieces.Length; ++i)
                            {
                                if (puzzlePieces[i].gameObject.activeSelf)
                                {
                                    puzzlePieces[i].gameObject.SetActive(false);
                                }
                            }
                            image.gameObject.SetActive(true);
                            float x;
                            float y;
                            for (int i = 0; i < 9; ++i)
                            {
                                x = Random.Range(-8.0f, 8.0f);
                                y = Random.Range(-3.0f, 5.0f);
                                Instantiate(goodFX, new Vector3(x, y, 0.0f), Quaternion.identity);
                            }
                            Instantiate(goodFX, target.transform.position, Quaternion.identity).ParticleSystemDone += this.GoodEffectDone;
                        }
                        else
                        {
                            canClick = true;
                        }
                    });
                }
                else
                {
                    sManager.Play(badSFXClip);
                    Debug.Log("Bad click");
                    // Losing the last life ends the game as failed. The missed piece is still
                    // recorded.
                    if (lifeHUD.decreaseLifes() <= 0)
                    {
                        canClick = false;
                        Debug.Log("END GAME BAD!!!");
                        die(MainGameState.STATE_BAD);
                    }
                    alreadyClicked.Add(target);
                }
            }
        }
    }

    void GoodEffectDone(EduUtils.Events.ParticleSystemEvent target)
    {
        // The increment happens before the check, so with toAsk 3 the third finished word wins.
        asked++;
        if (asked >= toAsk)
        {
            Debug.Log("END GAME GOOD!!!");
            die(MainGameState.STATE_GOOD);
        }
        else
        {
            // The reset lets the next round reuse every piece. The panels slide out, and DoAsk
            // runs after the puzzle tween completes.
            rndPuzzlePiece.randomRule.Reset();
            questionTransform.DOMove(new Vector3(-13.0f, questionTransform.position.y, 0.0f), moveTime).SetEase(Ease.OutBack);
            lettersTransform.DOMove(new Vector3(lettersTransform.position.x, -7.0f, 0.0f), moveTime).SetEase(Ease.OutBack);
            puzzleTransform.DOMove(new Vector3(14.0f, puzzleTransform.position.y, 0.0f), moveTime).SetEase(Ease.OutBack).OnComplete(() =>
            {
                DoAsk();
            });
        }
    }
    
    /// <summary>
    /// Number of words needed to win. It cannot exceed the number of image and imageWords entries
    /// or the nine tens digits.
    /// </summary>
    [SerializeField]
    int toAsk = 3;
}
