/*
 * Runs a number-sorting game in rounds. Each round takes one of eight task branches (taskNr 0 to 6
 * plus a final else) and builds six two-digit numbers: five follow the rule and one does not. Each
 * number is shown as two digit sprites above a plant, and the outlier is meant to sit over a plant
 * whose sprite index is above 8; check accepts a click only on the frame over such a plant. Start
 * registers the mouse handlers and calls doGame, which hands on through delayed Invokes and tween
 * callbacks: activateGame, klikk, check, show, plantGoUp and reloadGame. reloadGame either ends
 * the game or fades to white and calls doGame again, while canClick gates clicks and hover
 * highlighting between these steps.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using EduUtils.Common;
using EduUtils.GameUtil;
using EduUtils.Events;
using EduUtils.Visual;
using TMPro;
using EduUtils.Sound;

namespace EduUtils.Interface
{
public class MainBuruieni : MainGameScript
{
    /// <summary>
    /// Twelve digit sprites, two per plant: numbers[2k] shows the tens and numbers[2k+1] the units
    /// of corrNumbers[k], because doGame fills dividedNr in that order.
    /// </summary>
    public GameObject[] numbers = new GameObject[12];
    /// <summary>
    /// Hover highlights, one per zone; they are also the click targets for check, which tells them
    /// apart by their object names frame0 to frame5.
    /// </summary>
    public GameObject[] greenHighLight = new GameObject[6];
    public GameObject cover;
    public GameObject helpBtn;
    public GameObject helpBar;
    public GameObject prop;
    /// <summary>
    /// plants[i] shows the sprite chosen by plantNr[i]; a child index above 8 is what check and
    /// plantGoUp treat as the plant under the outlier.
    /// </summary>
    public GameObject[] plants = new GameObject[6];
    /// <summary>
    /// Hover zones named f0 to f5; highlightTheZone maps each name to the greenHighLight entry with
    /// the same index.
    /// </summary>
    public GameObject[] colliderZones = new GameObject[6];

    public SpriteRenderer white;
    public AudioClip goodFX;
    public AudioClip badFX;

    public LifeHUD lifeHUD;

    /// <summary>
    /// Spoken rule for each task variant, indexed by soundNr (0 to 22), which doGame sets together
    /// with curProp.
    /// </summary>
    public AudioClip[] hangok = new AudioClip[23];

    /// <summary>
    /// False at the start of each round until klikk runs, and set false again by a correct click;
    /// it gates both check and the hover highlighting.
    /// </summary>
    private bool canClick=false;

    /// <summary>
    /// Frames already clicked in this round; check ignores any frame in it, so each wrong frame
    /// costs at most one life.
    /// </summary>
    private List<GameObject> clickedAlready;

    /// <summary>
    /// Rounds completed; reloadGame ends the game in the good state when it reaches 7.
    /// </summary>
    private int counter=0;
    private int taskNr;
    //Randomizer
    Randomizer taskRand = new Randomizer(0, 7);
    /// <summary>
    /// The six numbers of the round: before shuffling, entries 0 to 4 follow the rule and entry 5
    /// is the outlier.
    /// </summary>
    List<int> corrNumbers;
    List<int> dividedNr;
    int goodPlantNr;
    /// <summary>
    /// Sprite source for the five rule-following plants; badPlantRand supplies the sixth, whose
    /// index has to exceed 8 for check to accept it.
    /// </summary>
    Randomizer goodPlantsRand = new Randomizer(0, 8);
    int badPlantNr;
    Randomizer badPlantRand = new Randomizer(9, 11);
    List<int> plantNr;
    /// <summary>
    /// Rule text for the help bar, written to prop only after the bar has finished opening.
    /// </summary>
    string curProp;
    SoundManager sManager;
    SoundClip goodFXClip;
    SoundClip badFXClip;

    AudibleSound curSound;
    int soundNr=0;

    private void Start()
    {
        SoundManager.reset();
        sManager = SoundManager.getInstance();

        goodFXClip = sManager.addSound(goodFX, "SFX");
        badFXClip = sManager.addSound(badFX, "SFX");

        helpBtn.AddComponent<MouseEventSystem>().MouseEvent += helpTextAndSound;

        // Each zone gets a hover handler with move capture turned on, and each highlight gets the
        // click handler.
        for (int i = 0; i < 6; i++)
        {
            greenHighLight[i].GetOrAddComponent<MouseEventSystem>().MouseEvent += check;
            colliderZones[i].GetOrAddComponent<MouseEventSystem>().MouseEvent += highlightTheZone;
            colliderZones[i].GetOrAddComponent<MouseEventProccessor>().captureMouseMouveEvents=true;
        }

        doGame();
    }
  
    /// <summary>
    /// Shows only the highlight under the pointer: all six are hidden first, then the one whose
    /// index matches the zone name (f0 to f5). A zone with any other name leaves all of them
    /// hidden, and nothing changes while canClick is false.
    /// </summary>
    private void highlightTheZone(GameObject target, MouseEventType type)
    {
        if(type == MouseEventType.OVER)
        {
            if (canClick)
            {
                for (int i = 0; i < 6; i++)
                {
                    greenHighLight[i].SetActive(false);
                }

                if (target.name == "f0")
                {
                    greenHighLight[0].SetActive(true);
                }
                else if (target.name == "f1")
                {
                    greenHighLight[1].SetActive(true);
                }
                else if (target.name == "f2")
                {
                    greenHighLight[2].SetActive(true);
                }
                else if (target.name == "f3")
                {
                    greenHighLight[3].SetActive(true);
                }
                else if (target.name == "f4")
                {
                    greenHighLight[4].SetActive(true);
                }
                else if (target.name == "f5")
                {
                    greenHighLight[5].SetActive(true);
                }
            }
            

        }
    }

    private void helpTextAndSound(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.MOUSE_DOWN)
        {
            // The help bar is collapsed to zero height. The rule text is written only once it has
            // fully opened; the rule is read out at once.
            curSound = sManager.addSound(hangok[soundNr], "SFX");
            curSound.Play();
            // The z scale stays 0, the same as the collapsed value that doGame and show set.
            helpBar.transform.DOScale(new Vector3(1.0f, 1.0f, 0.0f), 0.2f).SetEase(Ease.Linear).OnComplete(showText);
        }
    }

    private void showText()
    {
        prop.GetComponent<TextMeshPro>().text = curProp;
    }

    /// <summary>
    /// Builds one round: resets the board, draws the task, fills corrNumbers with five matching
    /// numbers and one outlier, pairs them with plant sprites, splits them into digits and reveals
    /// them after 2 s. It also runs from reloadGame's fade callback, so every list it uses is
    /// created anew here.
    /// </summary>
    private void doGame()
    {
        dividedNr = new List<int>();
        prop.GetComponent<TextMeshPro>().text = "";
        plantNr = new List<int>();
        corrNumbers = new List<int>();
        
        for (int i = 0; i < numbers.Length; i++)
        {
            numbers[i].SetActive(false);
        }
        for (int i = 0; i < 6; i++)
        {
            greenHighLight[i].SetActive(false);
        }
        cover.SetActive(false);
        
        helpBar.transform.localScale = new Vector3(1, 0, 0);
        // The help button stays off until activateGame, so the rule cannot be opened before the
        // numbers appear.
        helpBtn.SetActive(false);

        // Any value without its own branch falls into the final else, the consecutive-digits task.
        taskNr = taskRand.getRandom();

        if(taskNr == 0)
        {
            soundNr = 0;
            curProp = "Numere pare";
            
            Randomizer randomizer = new Randomizer(10, 99);

            // Collects five even values by redrawing: an odd draw undoes the loop step with i--,
            // so the loop ends only after five additions. The next loop adds one odd outlier the
            // same way.
            for (int i = 0; i < 5; i++)
            {
                int nr= randomizer.getRandom();
                if (nr % 2 != 0)
                {
                    i--;
                }
                else
                {
                    corrNumbers.Add(nr);
                }

            }
            for (int i = 0; i < 1; i++)
            {
                int nr = randomizer.getRandom();
                if (nr % 2 == 0)
                {
                    i--;
                }
                else
                {
                    corrNumbers.Add(nr);
                }

            }
        }
        else if(taskNr == 1)
        {
            curProp = "Numere impare";
            soundNr = 1;
            
            Randomizer randomizer = new Randomizer(10, 99);

            // Mirror of task 0: five odd values, then one even outlier.
            for (int i = 0; i < 5; i++)
            {
                int nr = randomizer.getRandom();
                if (nr % 2 == 0)
                {
                    i--;
                }
                else
                {
                    corrNumbers.Add(nr);
                }

            }
            for (int i = 0; i < 1; i++)
            {
                int nr = randomizer.getRandom();
                if (nr % 2 != 0)
                {
                    i--;
                }
                else
                {
                    corrNumbers.Add(nr);
                }

            }
        }
        else if (taskNr == 2)
        {
            curProp = "Numere formate din zeci";
            soundNr = 2;

            List<int> list = new List<int>();

            list.Add(10);
            list.Add(20);
            list.Add(30);
            list.Add(40);
            list.Add(50);
            list.Add(60);
            list.Add(70);
            list.Add(80);
            list.Add(90);

            ArrayUtils.randomizeList(ref list);

            // After shuffling, the first five of the nine multiples of ten are used. The outlier
            // adds a draw from the 1-to-9 randomizer to list[0], e.g. 30 + 7 = 37, which is not a
            // multiple of ten.
            for (int i = 0; i < 5; i++)
            {
                corrNumbers.Add(list[i]);
            }

            Randomizer randomizer = new Randomizer(1, 9);
            int nr = randomizer.getRandom();

            corrNumbers.Add(list[0]+nr);
        }
        else if(taskNr == 3)
        {
            curProp = "Numere care au aceeași cifră la zeci și la unități";
            soundNr = 3;

            List<int> list = new List<int>();

            list.Add(11);
            list.Add(22);
            list.Add(33);
            list.Add(44);
            list.Add(55);
            list.Add(66);
            list.Add(77);
            list.Add(88);
            list.Add(99);

            ArrayUtils.randomizeList(ref list);

            for (int i = 0; i < 5; i++)
            {
                corrNumbers.Add(list[i]);
            }

            // The outlier is list[0] plus a draw from the 2-to-4 randomizer, e.g. 44 + 3 = 47; for
            // 99 it subtracts instead, e.g. 99 - 2 = 97, so the number stays two-digit.
            Randomizer randomizer = new Randomizer(2,4);
            int nr = randomizer.getRandom();
            if (list[0] != 99)
            {
                corrNumbers.Add(list[0] + nr);
            }
            else
            {
                corrNumbers.Add(list[0] - nr);
            }
        }
        else if (taskNr == 4)
        {
            // number selects the digit sum, and each branch lists two-digit values with that sum.
            // The sum-5 list holds exactly five values, so all of them are used.
            Randomizer randomizer = new Randomizer(5, 9);
            int number = randomizer.getRandom();
            List<int> numberList= new List<int>();

            if (number == 5)
            {
                curProp = "Suma cifrelor este 5";
                soundNr = 4;

                numberList.Add(14);
                numberList.Add(41);
                numberList.Add(23);
                numberList.Add(32);
                numberList.Add(50);
            }else if( number == 6)
            {
                curProp = "Suma cifrelor este 6";
                soundNr = 5;

                numberList.Add(33);                
                numberList.Add(15);
                numberList.Add(51);
                numberList.Add(24);
                numberList.Add(42);
                numberList.Add(60);
            }else if (number == 7)
            {
                curProp = "Suma cifrelor este 7";
                soundNr = 6;

                numberList.Add(16);
                numberList.Add(61);
                numberList.Add(25);
                numberList.Add(52);
                numberList.Add(34);
                numberList.Add(43);
                numberList.Add(70);
            }else if( number == 8)
            {
                curProp = "Suma cifrelor este 8";
                soundNr = 7;

                numberList.Add(17);
                numberList.Add(71);
                numberList.Add(26);
                numberList.Add(62);
                numberList.Add(35);
                numberList.Add(53);
                numberList.Add(44);
                numberList.Add(80);
            }
            else
            {
                curProp = "Suma cifrelor este 9";
                soundNr = 8;

                numberList.Add(18);
                numberList.Add(81);
                numberList.Add(27);
                numberList.Add(72);
                numberList.Add(36);
                numberList.Add(63);
                numberList.Add(45);
                numberList.Add(54);
                numberList.Add(90);
            }

            ArrayUtils.randomizeList(ref numberList);

            for (int i = 0; i < 5; i++)
            {
                corrNumbers.Add(numberList[i]);
            }

            // The outlier shifts numberList[0] by 1 to 4, e.g. 23 + 2 = 25, whose digit sum is 7
            // instead of 5.
            Randomizer randomizerTwo = new Randomizer(1, 4);
            int nr = randomizerTwo.getRandom();

            corrNumbers.Add(numberList[0] + nr);
        }
        else if( taskNr == 5)
        {
            // number is the step of the sequence; the final else covers 2 and any value not
            // matched above.
            Randomizer randomizer = new Randomizer(2, 5);
            int number = randomizer.getRandom();
            List<int> numberList = new List<int>();

            // Only numberList[0] is read and this list is never shuffled, so every sequence starts
            // at 10.
            numberList.Add(10);
            numberList.Add(20);
            numberList.Add(30);
            numberList.Add(40);
            numberList.Add(50);
            numberList.Add(60);
            numberList.Add(70);

            if(number == 3)
            {
                curProp = "Șir crescător din 3 în 3";
                soundNr = 9;
                for (int i = 0; i < 5; i++)
                {
                    corrNumbers.Add(numberList[0] + number* i);
                }
            }else if(number == 4)
            {
                curProp = "Șir crescător din 4 în 4";
                soundNr = 10;
                for (int i = 0; i < 5; i++)
                {
                    corrNumbers.Add(numberList[0] + number * i);
                }
            }else if( number == 5)
            {
                curProp = "Șir crescător din 5 în 5";
                soundNr = 11;
                for (int i = 0; i < 5; i++)
                {
                    corrNumbers.Add(numberList[0] + number * i);
                }
            }
            else
            {
                curProp = "Șir crescător din 2 în 2";
                soundNr = 12;
                for (int i = 0; i < 5; i++)
                {
                    corrNumbers.Add(numberList[0] + number * i);
                }
            }

            // The outlier is 10 + step + 1. For example, step 3 gives 10, 13, 16, 19, 22 and the
            // outlier 14, which falls between two sequence values.
            corrNumbers.Add(numberList[0] +(number +1));
        }
        else if( taskNr == 6)
        {
            List<int> numberList = new List<int>();

            numberList.Add(10);
            numberList.Add(20);
            numberList.Add(30);
            numberList.Add(40);
            numberList.Add(50);
            numberList.Add(60);
            numberList.Add(70);
            numberList.Add(80);
            numberList.Add(90);

            ArrayUtils.randomizeList(ref numberList);

            // The shuffled first entry fixes the tens digit; these branches only set the matching
            // text and sound.
            if (numberList[0] == 10)
            {
                curProp = "Numere care au cifra zecilor 1";
                soundNr = 13;
            }
            else if(numberList[0] == 20)
            {
                curProp = "Numere care au cifra zecilor 2";
                soundNr = 14;
            }
            else if(numberList[0] == 30)
            {
                curProp = "Numere care au cifra zecilor 3";
                soundNr = 15;
            }
            else if (numberList[0] == 40)
            {
                curProp = "Numere care au cifra zecilor 4";
                soundNr = 16;
            }
            else if (numberList[0] == 50)
            {
                curProp = "Numere care au cifra zecilor 5";
                soundNr = 17;
            }
            else if (numberList[0] == 60)
            {
                curProp = "Numere care au cifra zecilor 6";
                soundNr = 18;
            }
            else if (numberList[0] == 70)
            {
                curProp = "Numere care au cifra zecilor 7";
                soundNr = 19;
            }
            else if (numberList[0] == 80)
            {
                curProp = "Numere care au cifra zecilor 8";
                soundNr = 20;
            }
            else
            {
                curProp = "Numere care au cifra zecilor 9";
                soundNr = 21;
            }


            // The five matching numbers are the tens value plus 2 to 6, e.g. 40 gives 42 to 46.
            for (int i = 0; i < 5; i++)
            {
                corrNumbers.Add(numberList[0] + (i+2));
            }
            // The outlier moves corrNumbers[0] ten down, e.g. 42 to 32, or ten up when the tens
            // digit is 1 (12 to 22), so it stays two-digit.
            if (numberList[0] > 19)
            {
                corrNumbers.Add(corrNumbers[0] - 10);
            }
            else
            {
                corrNumbers.Add(corrNumbers[0] + 10);
            }
        }
        else
        {
            curProp = "Numere formate din cifre consecutive";
            soundNr = 22;
            
            List<int> list = new List<int>();

            list.Add(12);
            list.Add(23);
            list.Add(34);
            list.Add(45);
            list.Add(56);
            list.Add(67);
            list.Add(78);
            list.Add(89);

            ArrayUtils.randomizeList(ref list);

            for (int i = 0; i < 5; i++)
            {
                corrNumbers.Add(list[i]);
            }

            // The outlier adds a draw from the 1-to-8 randomizer to list[0], e.g. 34 + 5 = 39.
            Randomizer randomizerTwo = new Randomizer(1, 8);
            int nr = randomizerTwo.getRandom();

            corrNumbers.Add(list[0] + nr);
        }
        
        
        //randomizare rand
        for (int i = 0; i < 6; i++)
        {
            // Slots 0 to 4 get sprites from goodPlantsRand and slot 5 from badPlantRand, the same
            // slot as the outlier in corrNumbers before any shuffle.
            if (i < 5)
            {
                goodPlantNr = goodPlantsRand.getRandom();
                plantNr.Add(goodPlantNr);
            }
            else
            {
                badPlantNr = badPlantRand.getRandom();
                plantNr.Add(badPlantNr);
            }
        }
        // Task 5 keeps its order, so the sequence reads ascending and the outlier stays in slot 5
        // with the bad plant. For the other tasks, check judges a click only by the plant's child
        // index, so plantNr has to be moved exactly as corrNumbers was to keep the outlier over
        // the bad plant.
        if( taskNr != 5)
        {
            ArrayUtils.randomizeList(ref corrNumbers);
            ArrayUtils.randomizeListSameOrder(ref plantNr);
        }


        for (int i=0; i < corrNumbers.Count; i++)
        {

            // Splits each number into digit sprite indices, e.g. 47 gives tens 4 and units 7; the
            // integer division already truncates.
            int tens = Mathf.FloorToInt(corrNumbers[i] / 10);
            int units = corrNumbers[i] % 10;
                       
            dividedNr.Add(tens);
            dividedNr.Add(units);

            
            // Each plant shows its drawn sprite and is put back at y -1.83, because plantGoUp
            // moved the previous round's bad plant to y 7.
            plants[i].GetComponent<ObjectSequence>().CurrentChildIndex = (uint)plantNr[i];
            plants[i].transform.position = new Vector3(plants[i].transform.position.x, -1.83f, 0);
        }

        for (int i = 0; i < plants.Length; i++)
        {
            // This runs after the index change above, so the colour effect is turned off on the
            // newly selected child and not on last round's sprite.
            plants[i].GetComponent<ObjectSequence>().CurrentChild.GetComponent<_2dxFX_Color>().enabled = false;
        }

        for (int i = 0; i < numbers.Length; i++)
        {
            // Needs dividedNr to hold at least twelve entries, one per digit sprite; six numbers
            // provide exactly that.
            numbers[i].GetComponent<ObjectSequence>().CurrentChildIndex = (uint)dividedNr[i];


        }
        // A new list each round, so frames clicked in earlier rounds can be clicked again.
        clickedAlready = new List<GameObject>();
        // The board stays without digits for 2 s; activateGame then reveals it and enables clicks
        // 1 s later through klikk.
        Invoke("activateGame", 2f);
    }

    private void activateGame()
    {
        for (int i = 0; i < plants.Length; i++)
        {
            plants[i].GetComponent<ObjectSequence>().CurrentChild.GetComponent<_2dxFX_Color>().enabled = true;
        }
        for (int i = 0; i < numbers.Length; i++)
        {
            numbers[i].SetActive(true);
        }
        cover.SetActive(true);
        helpBtn.SetActive(true);
        // Clicks open only after this extra second, once the numbers, cover and help button are
        // visible.
        Invoke("klikk", 1f);
    }

    private void klikk()
    {
        canClick = true;
    }

    /// <summary>
    /// Judges a press on a highlight frame, which counts as correct when the plant with the same
    /// index has a child index above 8. A correct press plays the good sound, blocks further clicks
    /// and starts show after 0.5 s. A wrong press records the frame and costs a life.
    /// </summary>
    private void check(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.MOUSE_DOWN && canClick && !clickedAlready.Contains(target.gameObject))
        {


            // && binds tighter than ||, so each line pairs one frame name with its own plant.
            if (target.name == "frame0" && plants[0].GetComponent<ObjectSequence>().CurrentChildIndex >8 ||
                target.name == "frame1" && plants[1].GetComponent<ObjectSequence>().CurrentChildIndex > 8 ||
                target.name == "frame2" && plants[2].GetComponent<ObjectSequence>().CurrentChildIndex > 8 ||
                target.name == "frame3" && plants[3].GetComponent<ObjectSequence>().CurrentChildIndex > 8 ||
                target.name == "frame4" && plants[4].GetComponent<ObjectSequence>().CurrentChildIndex > 8 ||
                target.name == "frame5" && plants[5].GetComponent<ObjectSequence>().CurrentChildIndex > 8
            )
            {
                Debug.Log("ok");
                sManager.Play(goodFXClip);
                canClick = false;
                Invoke("show", 0.5f);
            }
            else
            {


                clickedAlready.Add(target);
                // die(MainGameState.STATE_BAD) ends the game when the last life is used.
                if (lifeHUD.decreaseLifes() == 0)
                {
                    Debug.Log("end game bad!");

                    die(MainGameState.STATE_BAD);



                }
                else
                {
                    Debug.Log("bad click");
                    sManager.Play(badFXClip);
                }
            }
            
            clickedAlready.Add(target);
        }
    }

    /// <summary>
    /// Moves each plant whose child index is above 8 up to y 7 over 1 s and calls reloadGame when
    /// its tween completes, so reloadGame runs once for each such plant.
    /// </summary>
    private void plantGoUp()
    {
        for (int i = 0; i < plants.Length; i++)
        {

            if (plants[i].GetComponent<ObjectSequence>().CurrentChildIndex > 8 )
            {
                plants[i].transform.DOMove(new Vector3(plants[i].transform.position.x, 7.0f, 0f), 1f).OnComplete(reloadGame);
            }
        }



    }

    /// <summary>
    /// Clears the board after a correct answer: hides the digits, highlights, cover, help text and
    /// button, and turns off the plant colour effects. It then lifts the plant after 1 s.
    /// </summary>
    private void show()
    {
        for (int i = 0; i < numbers.Length; i++)
        {
            numbers[i].SetActive(false);
        }
        for (int i = 0; i < 6; i++)
        {
            greenHighLight[i].SetActive(false);
            plants[i].GetComponent<ObjectSequence>().CurrentChild.GetComponent<_2dxFX_Color>().enabled = false;
        }
        cover.SetActive(false);

        helpBar.transform.localScale = new Vector3(1, 0, 0);
        prop.GetComponent<TextMeshPro>().text = "";
        helpBtn.SetActive(false);
        Invoke("plantGoUp", 1f);
    }

    /// <summary>
    /// After the seventh completed round the game ends in the good state; otherwise the next round
    /// is built behind a white fade.
    /// </summary>
    private void reloadGame()
    {
        counter++;
        if (counter == 7)
        {
            Debug.Log("END GAME GOOD!!!");

            die(MainGameState.STATE_GOOD);
        }
        else
        {
            // Only the plant randomizers are reset here; taskRand keeps its state across rounds.
            goodPlantsRand.randomRule.Reset();
            badPlantRand.randomRule.Reset();


            white.gameObject.SetActive(true);
            // Both fades start now. The fade to white takes 1 s and calls doGame once opaque, and
            // the fade back out waits that same second, so the new board is built while the screen
            // is covered.
            white.DOFade(1f, 1f).OnComplete(doGame);
            white.DOFade(0f, 1f).SetDelay(1f);
        }
    }
}
}
