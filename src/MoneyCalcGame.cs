/*
 * Runs the money minigame: each level shows random banknotes totalling at most 100, the child
 * types that total on an on-screen keypad, and submitting either advances the level or costs a
 * life. The level configs must be parsed before the first banknotes are drawn. A correct answer
 * plays a star effect whose end starts a fade; the dark point of the fade draws the next
 * banknotes, and the end of the fade unlocks input. _canClick is the shared gate that blocks
 * typing and submitting during that chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EduUtils;
using EduUtils.Common;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;
using Random = UnityEngine.Random;

public class MoneyCalcGame : MainGameScript
{
    [SerializeField] private ParticleSystemCleaner starsFX;

    [SerializeField] private LifeHUD lifeHud;

    [SerializeField] private AudioClip correctAnswerClip;
    [SerializeField] private AudioClip wrongAnswerClip;
    [SerializeField] private AudioClip clickClip;
    [SerializeField] private ObjectSequence[] banknotes;
    [SerializeField] private ObjectSequence keyPrefab;
    [SerializeField] private Transform keyboardParent;

    [SerializeField] private GameObject removeButton;
    [SerializeField] private GameObject submitButton;

    [SerializeField] private ObjectSequence[] objectSequences;

    private int[] _banknotesValues = { 1, 5, 10, 20, 50, 100 };

    private readonly Dictionary<int, int[]> _difficultyBanknotes = new()
    {
    };

    [SerializeField] private float moveOffsetX = 1;

    [SerializeField] private MoneyLevelConfig[] moneyLevelConfigs;

    [SerializeField, ReadOnly] private MoneyLevelConfig _currentLevelConfig;

    [SerializeField] private List<int> _banknotesValuesList = new();
    [SerializeField] private int totalLevels = 5;

    /// <summary>
    /// Also the index into moneyLevelConfigs, so that array needs an entry for every level up to
    /// totalLevels; entry 0 is never used.
    /// </summary>
    [SerializeField] private int level = 1;

    [SerializeField] private float startX, offsetX, offsetY;

    private bool _canClick = true;
    private int currentIndex = 0;

    private int sum => _banknotesValuesList.Sum();

    private EduUtils.Visual.FadeScreen.FadeScreen _fadeScreen;

    private SoundManager _soundManager;
    private SoundClip _correctAnswerSound, _wrongAnswerSound, _clickSound;

    /// <summary>
    /// Last wrong answer submitted on this level, so resubmitting the same wrong number costs no
    /// extra life; it is set back to -1 each time banknotes are drawn.
    /// </summary>
    private int _lastWrongAnswer = -1;

    private void Start()
    {
        // Must run first, since GenerateBanknotesValues needs _difficultyBanknotes filled and
        // otherwise only logs an error.
        InitializeDifficultyLevels();
        GenerateBanknotesValues(level);
        CreateKeyboard();
        _fadeScreen = EduUtils.Visual.FadeScreen.FadeScreen.CreateFadeScreen(EduUtils.Visual.FadeScreen.FadeState.INVISIBLE, "foreground9");

        InitializeSoundManager();

        InitializeEvents();
    }

    private void InitializeSoundManager()
    {
        SoundManager.reset();
        _soundManager = SoundManager.getInstance();

        _correctAnswerSound = _soundManager.addSound(correctAnswerClip, "SFX");
        _wrongAnswerSound = _soundManager.addSound(wrongAnswerClip, "SFX");
        _clickSound = _soundManager.addSound(clickClip, "SFX");
    }

    private void InitializeEvents()
    {
        _fadeScreen.FadeEvent += OnFade;
        removeButton
            .AddComponent<MouseEventSystem>()
            .MouseEvent += (target, type) =>
        {
            if (type == MouseEventType.MOUSE_CLICK && _canClick)
            {
                _clickSound.Play();
                OnRemoveButtonClick();
            }
        };

        submitButton
            .AddComponent<MouseEventSystem>()
            .MouseEvent += (target, type) =>
        {
            if (type == MouseEventType.MOUSE_CLICK && _canClick)
            {
                int writtenSum = GetWrittenSum();
                if (writtenSum < 0)
                {
                    return;
                }

                Debug.Log($"Written Sum: {writtenSum}");

                if (writtenSum == sum)
                {
                    Debug.Log("Correct");
                    var correctFX = Instantiate(starsFX, Vector3.zero, transform.rotation);
                    correctFX.ParticleSystemDone += EffectDone;

                    _correctAnswerSound.Play();

                    // Input stays locked until the star effect ends and the following fade has
                    // turned invisible again in OnFade.
                    _canClick = false;
                }
                else
                {
                    if (writtenSum != _lastWrongAnswer)
                    {
                        _lastWrongAnswer = writtenSum;
                        _wrongAnswerSound.Play();

                        // decreaseLifes reports the lives left; at 0 or below, the round ends with
                        // die(0).
                        if (lifeHud.decreaseLifes() <= 0)
                        {
                            die(MainGameState.STATE_BAD);
                            return;
                        }

                        Debug.Log("Incorrect");
                    }
                }
            }
        };

        MouseEventProccessor.Instance.captureMouseMouveEvents = true;
    }

    private void EffectDone(ParticleSystemEvent target)
    {
        // With level starting at 1 and totalLevels at 5, levels 1 to 5 are played, and finishing
        // level 5 calls die(1) instead of fading.
        if (level < totalLevels)
        {
            level++;
            _banknotesValuesList.Clear();
            // The new banknotes are drawn in OnFade once the screen is dark, so the swap happens
            // out of sight.
            _fadeScreen.FadeInOut(.7f, .5f);
        }
        else
        {
            die(MainGameState.STATE_GOOD);
        }
    }

    private void OnFade(EduUtils.Visual.FadeScreen.FadeScreen target, EduUtils.Visual.FadeScreen.FadeState state)
    {
        if (state == EduUtils.Visual.FadeScreen.FadeState.VISIBLE)
        {
            GenerateBanknotesValues(level);
        }
        else if (state == EduUtils.Visual.FadeScreen.FadeState.INVISIBLE)
        {
            _canClick = true;
        }
    }

    /// <summary>
    /// Reads the typed digits as a number. Slot 0 alone gives a single digit, slots 0 and 1 give
    /// tens and units (3 then 5 gives 35), and all three give hundreds, tens and units. It returns
    /// -1 when no slot is shown, which the submit handler ignores.
    /// </summary>
    private int GetWrittenSum()
    {
        // Check if all objectSequences are active
        if (!objectSequences.All(x => x.gameObject.activeSelf))
        {
            // If the first two sequences are active return their two-digit value
            if (objectSequences[0].gameObject.activeSelf && objectSequences[1].gameObject.activeSelf)                
            {
                return (int)objectSequences[0].CurrentChildIndex * 10 + (int)objectSequences[1].CurrentChildIndex;
            }
            
            // If the first one is active and the other is not return the value of the active one
            if (objectSequences[0].gameObject.activeSelf)
            {
                return (int)objectSequences[0].CurrentChildIndex;
            }
            
            // No sequence is active
            return -1;
        }

        var digits = objectSequences.Select(seq => (int)seq.CurrentChildIndex).ToArray();

        if (digits.SequenceEqual(new int[] { 1, 0, 0 }))
        {
            return 100;
        }

        // Example: digits 0, 4, 5 give 0*100 + 4*10 + 5 = 45, so a leading zero is accepted.
        return digits[0] * 100 + digits[1] * 10 + digits[2];
    }

    private void InitializeDifficultyLevels()
    {
        // Starts at 1 so each level number equals its config index. AcceptedBanknotes text such as
        // "5,10,20" becomes {5, 10, 20}, and a non-numeric entry makes int.Parse throw.
        for (int i = 1; i < moneyLevelConfigs.Length; i++)
        {
            var banknotes = moneyLevelConfigs[i].AcceptedBanknotes
                .Split(',')
                .Select(int.Parse)
                .ToArray();

            _difficultyBanknotes.Add(i, banknotes);
        }
    }

    /// <summary>
    /// Lays out ten keys: digits 1 to 9 in three rows of three starting at (startX, 0.5), each row
    /// offsetY lower, then 0 alone on a fourth row under the middle column. Each key shows child i
    /// % 10, so key 10 shows 0, and HandleKeyClick passes that child index on as the digit.
    /// </summary>
    private void CreateKeyboard()
    {
        float initialX = startX;
        float initialY = 0.5f;
        int offsetValue = 3;

        for (int i = 1; i <= 10; i++)
        {
            if (i == 10)
            {
                initialX = startX + offsetX;
                initialY -= offsetY;
            }

            var key = Instantiate(keyPrefab, new Vector3(initialX, initialY, 0), Quaternion.identity);
            key.gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += HandleKeyClick;
            key.transform.SetParent(keyboardParent);

            key.setCurrentChildIndex(i % 10);

            initialX += offsetX;

            if (i % offsetValue == 0 && i < 9)
            {
                initialX = startX;
                initialY -= offsetY;
            }
        }
    }

    /// <summary>
    /// Ignores input once every digit slot is filled or while _canClick is false; otherwise it
    /// reveals the next slot with the digit and re-spaces the display.
    /// </summary>
    public void OnKeyClick(int number)
    {
        if (currentIndex >= objectSequences.Length)
        {
            return;
        }

        if (!_canClick)
        {
            return;
        }

        _clickSound.Play();
        objectSequences[currentIndex].gameObject.SetActive(true);
        objectSequences[currentIndex].setCurrentChildIndex(number);
        currentIndex++;

        UpdatePositions();
    }

    private void UpdatePositions()
    {
        // With two or three digits shown, slots 0 and 2 sit 0.75 units either side of the centre;
        // with zero or one digit, both return to the centre.
        switch (currentIndex)
        {
            case 2 or 3 :
                objectSequences[0].transform.localPosition = new Vector3(-0.75f, 0, 0);
                objectSequences[2].transform.localPosition = new Vector3(0.75f, 0, 0);
                break;
            default:
                objectSequences[0].transform.localPosition = Vector3.zero;
                objectSequences[2].transform.localPosition = Vector3.zero;
                break;
        }
    }

    public void OnRemoveButtonClick()
    {
        // There is nothing to remove when no digit is shown; otherwise the last shown slot is
        // hidden and becomes the next one to fill.
        if (currentIndex == 0) return;

        currentIndex--;
        objectSequences[currentIndex].gameObject.SetActive(false);

        UpdatePositions();
    }

    private void HandleKeyClick(ObjectSequence target, MouseEventType type)
    {
        if (type == MouseEventType.MOUSE_CLICK)
        {
            OnKeyClick((int)target.CurrentChildIndex);
        }
    }

    /// <summary>
    /// Draws a level's banknotes. It picks a count between the config's Min and Max inclusive,
    /// shuffles the banknote objects so the shown ones change place, and hides every banknote and
    /// typed digit before drawing values from the accepted list. It stops early, rather than
    /// skipping a value, when the next value would push the total past 100: with 50, 50, then 20,
    /// only two notes show, totalling 100.
    /// </summary>
    private void GenerateBanknotesValues(int level)
    {
        _currentLevelConfig = moneyLevelConfigs[level];

        if (!_difficultyBanknotes.TryGetValue(level, out int[] acceptedBanknotes))
        {
            Debug.LogError("Invalid level specified");
            return;
        }

        int banknotesCount = Random.Range(_currentLevelConfig.Min, _currentLevelConfig.Max + 1);

        if (banknotesCount > banknotes.Length)
        {
            Debug.LogError("Invalid banknotes count");
            return;
        }

        ArrayUtils.randomize(ref banknotes);

        foreach (var banknote in banknotes)
        {
            banknote.gameObject.SetActive(false);
        }


        foreach (var obj in objectSequences)
        {
            obj.gameObject.SetActive(false);
        }


        _banknotesValuesList.Clear();

        int total = 0;
        for (int i = 0; i < banknotesCount; i++)
        {
            int randomIndex = Random.Range(0, acceptedBanknotes.Length);
            int banknoteValue = acceptedBanknotes[randomIndex];

            if (total + banknoteValue > 100)
            {
                break;
            }

            _banknotesValuesList.Add(banknoteValue);

            banknotes[i].gameObject.SetActive(true);
            banknotes[i].setCurrentChildIndex(GetChildIndexByBanknoteValue(banknoteValue));

            total += banknoteValue;
        }

        currentIndex = 0; // Reset the current index for new banknote values

        _lastWrongAnswer = -1;

        Debug.Log($"Generated Banknotes: {string.Join(", ", _banknotesValuesList)}. Total value: {total}");
    }

    /// <summary>
    /// Searches each banknote object's children in order and returns the index of the first child
    /// whose name contains the value's decimal digits, or 0 if none does. The caller applies that
    /// index to whichever banknote object it is setting.
    /// </summary>
    private int GetChildIndexByBanknoteValue(int value)
    {
        foreach (var banknote in banknotes)
        {
            for (var i = 0; i < banknote.transform.childCount; i++)
            {
                if (banknote.transform.GetChild(i).name.Contains(value.ToString()))
                {
                    return i;
                }
            }
        }

        return 0;
    }

    [Serializable]
    private class MoneyLevelConfig
    {
        /// <summary>
        /// Min and Max bound the count drawn with Random.Range(Min, Max + 1), so both ends are
        /// possible; the Range attributes only limit the inspector sliders.
        /// </summary>
        [Range(2, 5)]
        public int Min;
        [Range(3, 6)]
        public int Max;
        [Tooltip("Accepted banknotes separated by comma")]
        public string AcceptedBanknotes;
    }
}
