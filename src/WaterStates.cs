/*
 * Runs a word-building round for each picture: the player swaps pairs of shuffled syllable blocks
 * and presses OK to check the word. Start wires the click handlers, records where each word's row
 * begins and parks the picture and the block row off screen. DoAsk picks a picture, shuffles its
 * blocks and slides everything in. Swaps change the order in letters, AlignBlocks re-lays the row
 * from that order, and GetWordBySilabes reads it. A correct word leads through GoodEffectDone to
 * the next picture or the end, while wrong answers cost lives.
 */
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

public class WaterStates : MainGameScript
{
    public LifeHUD lifeHUD;

    public AudioClip badSFX;
    public AudioClip goodSFX;

    [HideInInspector] public SoundManager sManager;
    [HideInInspector] public SoundClip goodSFXClip;
    [HideInInspector] public SoundClip badSFXClip;

    public ParticleSystemCleaner goodFX;
    
    public ObjectSequence image;

    public Transform letterTransform;

    public ObjectSequence letterSequence;

    int imageIndex;

    /// <summary>
    /// letters[i] holds picture i's syllable blocks in their current left-to-right order; lines[i]
    /// holds the separators, and AlignBlocks reads one per gap between blocks.
    /// </summary>
    public MultiDimensionalGameObjectArray[] letters;
    public MultiDimensionalGameObjectArray[] lines;

    public GameObject okButton;

    /// <summary>
    /// Gates syllable clicks and, together with canClickOkButton, the OK button.
    /// </summary>
    public bool canClick = false;

    Randomizer rndImage;
    public float moveTime = 1f;

    Vector3 letterOriginalPosition;
    Vector3 imageOriginalPosition;

    public float []blocksStartingPositions;
    /// <summary>
    /// Turned off by a wrong answer and back on by any syllable click, so the same order cannot be
    /// submitted twice in a row.
    /// </summary>
    bool canClickOkButton = true;
    GameObject clickedSilabe;

    /// <summary>
    /// Lowercased name of the current answer child, compared with the blocks' concatenated
    /// lowercase names.
    /// </summary>
    string correctWord = null;

    // Start is called before the first frame update
    void Start()
    {
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        
        badSFXClip = sManager.addSound(badSFX, "SFX");
        goodSFXClip = sManager.addSound(goodSFX, "SFX");

        // Draws picture indexes from image's children; GoodEffectDone ends the game once it
        // reports no numbers left.
        rndImage = new Randomizer(image.children, false);

        letterOriginalPosition = letterTransform.position;
        // Parks the block row below view (y -7) and, further down, the picture above view (y 10);
        // DoAsk slides both back to the saved positions.
        letterTransform.position = new Vector3(letterTransform.position.x, -7f, 0f);

        for (int i = 0; i < letters.Length; i++)
        {
            for (int j = 0; j < letters[i].Length; j++)
            {
                var mouseEvent = letters[i][j].AddComponent<MouseEventSystem>();
                mouseEvent.MouseEvent += LetterClicked;
            }
        }

        blocksStartingPositions = new float[letters.Length];
        for (int i = 0; i < letters.Length; i++)
        {
            Debug.Log("letters[i][0].transform.position.x: " + letters[i][0].transform.position.x);
            // Each word's row starts at the x of the block that is first in its array at startup,
            // and AlignBlocks lays blocks out from here.
            blocksStartingPositions[i] = letters[i][0].transform.position.x;
        }

        var mouseEventOk = okButton.AddComponent<MouseEventSystem>();
        mouseEventOk.MouseEvent += OkButtonClicked;

        imageOriginalPosition = image.transform.position;
        image.transform.position = new Vector3(image.transform.position.x, 10f, 0f);

        DoAsk();
    }

    /// <summary>
    /// Picture and answer sequences use the same index, so letterSequence's child i is the answer
    /// for picture i.
    /// </summary>
    void DoAsk()
    {
        imageIndex = rndImage.getRandom(false);

        image.setCurrentChildIndex(imageIndex);
        letterSequence.setCurrentChildIndex(imageIndex);

        correctWord = letterSequence.CurrentChild.name.ToLower();

        //begin randomize
        do
        {
            // Fisher–Yates shuffle that swaps both the array entries and their world positions,
            // repeated until the resulting word differs from the answer so a round never opens
            // solved.
            System.Random random = new System.Random();

            int n = letters[imageIndex].Length;
            while (n > 1)
            {
                // random.Next(n--) draws k from 0..n-1 using the old n and then decrements n, so k
                // can equal the new n and leave that entry in place.
                int k = random.Next(n--);

                GameObject savedBlock = letters[imageIndex][n];
                Vector3 pos = letters[imageIndex][n].transform.position;

                letters[imageIndex][n].transform.position = letters[imageIndex][k].transform.position;
                letters[imageIndex][n] = letters[imageIndex][k];
                letters[imageIndex][k].transform.position = pos;
                letters[imageIndex][k] = savedBlock;


            }
        }
        while (GetWordBySilabes() == correctWord);

        // Blocks can differ in size, so the row is re-laid from the sizes to match the shuffled
        // order.
        AlignBlocks();


        letterTransform.DOMove(letterOriginalPosition, moveTime).SetEase(Ease.OutBack);

        // Input opens only once the picture finishes sliding in.
        image.transform.DOMove(imageOriginalPosition, moveTime).SetEase(Ease.OutBack).OnComplete(() =>
        {
            canClickOkButton = true;
            canClick = true;
        });

    }

    /// <summary>
    /// The first click marks a block with its shadow, clicking it again clears the mark, and
    /// clicking another block swaps the two entries in letters and re-lays the row. Each of these
    /// re-enables the OK button.
    /// </summary>
    void LetterClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.MOUSE_CLICK && canClick == true)
        {
            int indexOfClick = System.Array.IndexOf(letters[imageIndex].elements, target);

            var silabeScript = target.GetComponent<SilabeController>();

            if (clickedSilabe == null)
            {
                canClick = false;

                clickedSilabe = letters[imageIndex][indexOfClick];

                silabeScript.shadow.SetActive(true);

                canClickOkButton = true;
                canClick = true;
            }
            else
            {
                if (clickedSilabe == target)
                {
                    canClick = false;

                    silabeScript.shadow.SetActive(false);

                    clickedSilabe = null;

                    canClickOkButton = true;
                    canClick = true;
                }
                else
                {

                    canClick = false;

                    clickedSilabe.GetComponent<SilabeController>().shadow.SetActive(false);

                    int indexOfLastClicked = System.Array.IndexOf(letters[imageIndex].elements, clickedSilabe);

                    GameObject objClicked = letters[imageIndex][indexOfLastClicked];

                    // Only the array entries are exchanged; AlignBlocks then moves the blocks to
                    // match.
                    letters[imageIndex][indexOfLastClicked] = letters[imageIndex][indexOfClick];

                    letters[imageIndex][indexOfClick] = objClicked;

                    AlignBlocks();

                    clickedSilabe = null;

                    canClickOkButton = true;
                    canClick = true;


                }
            }
        }
    }

    /// <summary>
    /// Places blocks left to right from the recorded start: each block goes at posX, posX advances
    /// by its size, the separator after it goes there, and posX advances by the separator's size.
    /// Example: a start of -3, blocks of size 2 and separators of 0.5 put block 0 at -3, separator
    /// 0 at -1 and block 1 at -0.5.
    /// </summary>
    void AlignBlocks()
    {
        float posX = blocksStartingPositions[imageIndex];

        for (int i = 0; i < letters[imageIndex].Length; i++)
        {
            letters[imageIndex][i].transform.DOMoveX(posX, moveTime / 3f).SetEase(Ease.OutBack);

            if (i < letters[imageIndex].Length - 1)
            {
                var sizeScript = letters[imageIndex][i].GetComponent<ColliderSizaController>();
                posX += sizeScript.size;

                lines[imageIndex][i].transform.DOMoveX(posX, moveTime / 3f).SetEase(Ease.OutBack);
                var sizeScriptLine = lines[imageIndex][i].GetComponent<ColliderSizaController>();
                posX += sizeScriptLine.size;
            }
        }
    }

    /// <summary>
    /// Concatenates the lowercased block names in current order; this is the word checked against
    /// correctWord.
    /// </summary>
    string GetWordBySilabes()
    {
        string word = string.Empty;
        for (int i = 0; i < letters[imageIndex].Length; i++)
        {
            word += letters[imageIndex][i].name.ToLower();
        }

        return word;
    }

    /// <summary>
    /// A matching word locks input, clears any selection, plays the good sound and ten effects, and
    /// only the effect at the button leads on through GoodEffectDone. A wrong word costs a life and
    /// disables OK until a syllable is clicked, and at zero lives the game ends in the bad state.
    /// </summary>
    void OkButtonClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.MOUSE_CLICK && canClick && canClickOkButton)
        {


            if (GetWordBySilabes() == correctWord)
            {
                canClick = false;

                if (clickedSilabe != null)
                {
                    clickedSilabe.GetComponent<SilabeController>().shadow.SetActive(false);
                    clickedSilabe = null;
                }

                Debug.Log("Good Click");
                sManager.Play(goodSFXClip);

                float randx;
                float randY;

                // Nine extra effects scatter between x -8..8 and y -3..5; their completion is not
                // listened to.
                for (int i = 0; i < 9; i++)
                {
                    randx = Random.Range(-8f, 8f);
                    randY = Random.Range(-3f, 5f);

                    Instantiate(goodFX, new Vector3(randx, randY, 0f), Quaternion.identity);
                }


                var fxInstance = Instantiate(goodFX, target.transform.position, Quaternion.identity);

                fxInstance.ParticleSystemDone += GoodEffectDone;
            }
            else
            {

                canClickOkButton = false;

                sManager.Play(badSFXClip);

                Debug.Log("Bad click");

                int livesLeft = lifeHUD.decreaseLifes();

                if (livesLeft <= 0)
                {
                    canClick = false;

                    Debug.Log("END GAME BAD!!!");
                    die(MainGameState.STATE_BAD);
                }
            }
        }
    }

    /// <summary>
    /// Ends the game when the randomizer has no pictures left; otherwise it slides the picture and
    /// blocks off screen in half the move time and asks the next one.
    /// </summary>
    void GoodEffectDone(ParticleSystemEvent target)
    {
        if (rndImage.randomRule.hasNumbersLeft() == false)
        {
            Debug.Log("END GAME GOOD!!!");
            die(MainGameState.STATE_GOOD);
        }
        else
        {
            letterTransform.DOMove(new Vector3(letterTransform.position.x, -7f, 0f), moveTime / 2f).SetEase(Ease.Linear);
            image.transform.DOMove(new Vector3(image.transform.position.x, 10f, 0f), moveTime / 2f).SetEase(Ease.Linear).OnComplete(() =>
            {
                DoAsk();
            });
        }
    }
}
