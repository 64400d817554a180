/*
 * Runs a subtraction puzzle. Start registers sounds, parks the question and puzzle panels
 * off-screen, hooks each piece's mouse events and calls DoAsk. DoAsk builds one subtraction per
 * piece, each with a different answer, and shows that answer on the piece. AskQuastion then picks
 * a piece through rndQuastion and shows its two operands while the panels tween in.
 * PuzzlePieceClicked compares the click against that piece. A hit hides the piece and asks again;
 * a miss costs a life. When the randomizer has no numbers left, a celebration effect calls
 * GoodEffectDone, which starts a new round or ends the game after toAsk rounds.
 */
using UnityEngine;
using DG.Tweening;
using EduUtils.Interface;
using EduUtils.Visual;
using EduUtils.Events;
using EduUtils.Sound;
using EduUtils.GameUtil;

public class MathPuzzle : MainGameScript
{
    public float moveTime = 1.0f;

    public LifeHUD lifeHUD;
    public AudioClip badSFX;
    public AudioClip goodSFX;
    public ParticleSystemCleaner goodFX;
    [SerializeField]
    private int asked;

    public ObjectSequence[] firstPartQuestionNumbers;
    public ObjectSequence[] secondPartQuestionNumbers;
    public Transform puzzleTransform;
    public GameObject[] puzzlePieces;
    public ObjectSequence image;
    public MultiDimensionalSpriteArray[] puzzleNumbers;
    public Transform questionTransform;
    public bool canClick;
    [HideInInspector]
    public SoundManager sManager;
    [HideInInspector]
    public SoundClip goodSFXClip;
    [HideInInspector]
    public SoundClip badSFXClip;

    Randomizer rndImage;
    Randomizer rndNumber;
    /// <summary>
    /// Draws which piece is asked next. PuzzlePieceClicked checks it for exhaustion after each
    /// correct click, and GoodEffectDone resets it between rounds.
    /// </summary>
    Randomizer rndQuastion;
    Vector3 puzzleOriginalPosition;
    Vector3 questionOriginalPosition;
    /// <summary>
    /// Parallel per-piece arrays rebuilt by each DoAsk, where answers[i] equals
    /// firstPartQuastions[i] minus secondPartQuastions[i].
    /// </summary>
    int[] firstPartQuastions;
    int[] secondPartQuastions;
    int[] answers;
    int currentQuestionIndex;
    /// <summary>
    /// Pieces wrongly clicked for the current question. They are ignored until AskQuastion replaces
    /// the list, so one piece costs at most one life per question.
    /// </summary>
    System.Collections.Generic.List<GameObject> alreadyClicked;

    // Use this for initialization
    void Start()
    {
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        badSFXClip = sManager.addSound(badSFX, "SFX");
        goodSFXClip = sManager.addSound(goodSFX, "SFX");
        // The original positions are saved before the panels are parked off-screen, so later
        // tweens can bring them back to the layout position.
        questionOriginalPosition = questionTransform.position;
        questionTransform.position = new Vector3(-13.0f, questionTransform.position.y, 0.0f);
        puzzleOriginalPosition = puzzleTransform.position;
        puzzleTransform.position = new Vector3(14.0f, puzzleTransform.position.y, 0.0f);
        for (int i = 0; i < puzzlePieces.Length; ++i)
        {
            // Every piece reports to one handler, which identifies the piece by its position in
            // puzzlePieces.
            puzzlePieces[i].AddComponent<MouseEventSystem>().MouseEvent += new GenericMouseEvent<GameObject>.MouseDelegate(this.PuzzlePieceClicked);
        }
        rndImage = new Randomizer(image.children, true);
        rndNumber = new Randomizer(0, 31, true);
        rndQuastion = new Randomizer(puzzlePieces, false);
        DoAsk();
    }

    void DoAsk()
    {
        // Each round shows a randomly chosen child of the image sequence.
        image.setCurrentChildIndex(rndImage.getRandom());
        System.Collections.Generic.List<int> numbers = new System.Collections.Generic.List<int>();
        firstPartQuastions = new int[puzzlePieces.Length];
        secondPartQuastions = new int[puzzlePieces.Length];
        answers = new int[puzzlePieces.Length];
        int type,
            answerCat,
            answerRest,
            firstPartQuastionRest,
            secondPartQuastionRest;
        for (int i = 0; i < puzzlePieces.Length; ++i)
        {            
            if (!puzzlePieces[i].activeSelf)
            {
                puzzlePieces[i].SetActive(true);
            }
            if (asked == 0)
            {
                // First round only: a coin flip picks type 0 (two-digit minus one-digit without
                // borrowing) or type 1 (subtracting the whole tens).
                type = (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? 0 : 1);
            }
            else
            {
                // Later rounds use type 2: both operands at least 11, with neither the subtrahend
                // nor its units above the minuend's. For example, 47 - 23 = 24.
                type = 2;
            }
            // The whole pair is regenerated until its answer differs from every earlier piece's
            // answer, so no two pieces show the same value.
            do
            {
                if (type == 0)
                {
                    // The minuend must be at least 11 with non-zero units. For example, 27 has
                    // units 7.
                    do
                    {
                        firstPartQuastions[i] = rndNumber.getRandom();
                        firstPartQuastionRest = firstPartQuastions[i] % 10;
                    } while (firstPartQuastions[i] < 11 || firstPartQuastionRest == 0);
                    // The subtrahend runs from 1 up to the minuend's units. For 27 that is 1 to 7,
                    // so 27 - 5 = 22 stays in the same decade.
                    do
                    {
                        secondPartQuastions[i] = rndNumber.getRandom();
                    } while (secondPartQuastions[i] >= 10 ||
                             secondPartQuastions[i] > firstPartQuastionRest || //not allow to go to the next decade (rest of secondPartQuastion != 0)
                             secondPartQuastions[i] < 1);
                }
                else if (type == 1)
                {
                    do
                    {
                        firstPartQuastions[i] = rndNumber.getRandom();
                    } while (firstPartQuastions[i] < 11);
                    // Integer division drops the units to leave the whole tens. For example, 34
                    // gives 30, and the answer is 4.
                    secondPartQuastions[i] = ((firstPartQuastions[i] / 10) * 10);
                    if (secondPartQuastions[i] < 1)
                    {
                        secondPartQuastions[i] = 1;
                    }
                }
                else
                {
                    do
                    {
                        firstPartQuastions[i] = rndNumber.getRandom();
                    } while (firstPartQuastions[i] < 11);
                    firstPartQuastionRest = firstPartQuastions[i] % 10;
                    // Comparing units as well as the whole values means no borrow is needed. For
                    // example, 52 - 17 is rejected because 7 is greater than 2.
                    do
                    {
                        secondPartQuastions[i] = rndNumber.getRandom();
                        secondPartQuastionRest = secondPartQuastions[i] % 10;
                    } while (secondPartQuastions[i] < 11 ||
                             secondPartQuastions[i] > firstPartQuastions[i] ||
                             secondPartQuastionRest > firstPartQuastionRest);
                    if (secondPartQuastions[i] < 1)
                    {
                        secondPartQuastions[i] = 1;
                    }
                }
                answers[i] = firstPartQuastions[i] - secondPartQuastions[i];
            } while (numbers.Contains(answers[i]));
            numbers.Add(answers[i]);
            Debug.Log("answers[i]: " + answers[i]);
            // Splits the answer into tens and units digit sprites. For example, 22 gives 2 and 2,
            // while 4 gives tens 0, which hides the tens slot instead of showing a leading zero.
            answerCat = answers[i] / 10;
            Debug.Log("cat: " + answerCat);
            answerRest = answers[i] % 10;
            Debug.Log("rest: " + answerRest);
            Debug.Log("=========================");
            if (answerCat == 0)
            {
                (puzzleNumbers[i])[0].gameObject.SetActive(false);
            }
            else
            {
                if (!(puzzleNumbers[i])[0].gameObject.activeSelf)
                {
                    (puzzleNumbers[i])[0].gameObject.SetActive(true);
                }
                (puzzleNumbers[i])[0].setCurrentChildIndex(answerCat);
            }
            (puzzleNumbers[i])[1].setCurrentChildIndex(answerRest);
        }
        // A question is asked only after every piece has its answer displayed.
        AskQuastion();
    }

    void AskQuastion()
    {
        // A fresh list per question makes previously missed pieces clickable again.
        alreadyClicked = new System.Collections.Generic.List<GameObject>();
        // rndQuastion was built from puzzlePieces, and its value is used as the piece index that
        // PuzzlePieceClicked compares against.
        currentQuestionIndex = rndQuastion.getRandom();
        Debug.Log("currentQuestionIndex: " + currentQuestionIndex);
        Debug.Log("firstPartQuastions[currentQuestionIndex]: " + firstPartQuastions[currentQuestionIndex]);
        // The first operand uses the same tens and units split as the answers. For example, 47
        // sets the tens slot to 4 and the units slot to 7, and a tens value of 0 hides the tens
        // slot.
        int cat = firstPartQuastions[currentQuestionIndex] / 10,
            rest = firstPartQuastions[currentQuestionIndex] % 10;
        if (cat == 0)
        {
            firstPartQuestionNumbers[0].gameObject.SetActive(false);
        }
        else
        {
            if (!firstPartQuestionNumbers[0].gameObject.activeSelf)
            {
                firstPartQuestionNumbers[0].gameObject.SetActive(true);
            }
            firstPartQuestionNumbers[0].setCurrentChildIndex(cat);
        }
        firstPartQuestionNumbers[1].setCurrentChildIndex(rest);
        Debug.Log("secondPartQuastions[currentQuestionIndex]: " + secondPartQuastions[currentQuestionIndex]);
        cat = secondPartQuastions[currentQuestionIndex] / 10;
        rest = secondPartQuastions[currentQuestionIndex] % 10;
        if (cat == 0)
        {
            secondPartQuestionNumbers[0].gameObject.SetActive(false);
        }
        else
        {
            if (!secondPartQuestionNumbers[0].gameObject.activeSelf)
            {
                secondPartQuestionNumbers[0].gameObject.SetActive(true);
            }
            secondPartQuestionNumbers[0].setCurrentChildIndex(cat);
        }
        secondPartQuestionNumbers[1].setCurrentChildIndex(rest);
        // Both panels tween to their saved positions. Input unlocks only when the puzzle tween
        // completes, so clicks made during the slide are ignored.
        questionTransform.DOMove(questionOriginalPosition, moveTime).SetEase(Ease.OutBack);
        puzzleTransform.DOMove(puzzleOriginalPosition, moveTime).SetEase(Ease.OutBack).OnComplete(() =>
        {
            canClick = true;
        });
    }

    /* ############# Puzzle Piece Clicked ############# */
    private void PuzzlePieceClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.MOUSE_DOWN)
        {
            // Ignores clicks while canClick is off and on pieces already missed for this question.
            if (canClick && !alreadyClicked.Contains(target)) {
                if (System.Array.IndexOf(puzzlePieces, target) == currentQuestionIndex)
                {
                    // Locks input until the next question's tween finishes or the round ends.
                    canClick = false;
                    Debug.Log("Good Click");
                    sManager.Play(goodSFXClip);
                    Instantiate(goodFX, target.transform.position, Quaternion.identity);
                    target.SetActive(false);
                    // When rndQuastion has nothing left, every piece has been answered. Nine
                    // effects burst at random screen points, plus one at the piece whose
                    // completion drives the next round.
                    if (!rndQuastion.randomRule.hasNumbersLeft())
                    {
                        float x;
                        float y;
                        for (int i = 0; i < 9; ++i)
                        {
                            x = UnityEngine.Random.Range(-8.0f, 8.0f);
                            y = UnityEngine.Random.Range(-3.0f, 5.0f);
                            Instantiate(goodFX, new Vector3(x, y, 0.0f), Quaternion.identity);
                        }
                        Instantiate(goodFX, target.transform.position, Quaternion.identity).ParticleSystemDone += this.GoodEffectDone;

                    }
                    else
                    {
                        AskQuastion();
                    }

                }
                else
                {
                    sManager.Play(badSFXClip);
                    Debug.Log("Bad click");
                    // Losing the last life ends the game as failed. The piece is still recorded as
                    // clicked.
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
        // The increment happens before the check, so with toAsk 2 the second completed round wins.
        asked++;
        if (asked >= toAsk)
        {
            Debug.Log("END GAME GOOD!!!");
            die(MainGameState.STATE_GOOD);
        }
        else
        {
            // The reset lets the next round ask every piece again. The panels then slide back
            // off-screen, and DoAsk runs when the puzzle tween completes.
            rndQuastion.randomRule.Reset();
            questionTransform.DOMove(new Vector3(-13.0f, questionTransform.position.y, 0.0f), moveTime).SetEase(Ease.OutBack);
            puzzleTransform.DOMove(new Vector3(14.0f, puzzleTransform.position.y, 0.0f), moveTime).SetEase(Ease.OutBack).OnComplete(() =>
            {
                DoAsk();
            });
        }
    }

    /// <summary>
    /// Number of full rounds needed to win, compared in GoodEffectDone.
    /// </summary>
    [SerializeField]
    int toAsk = 2;
}
