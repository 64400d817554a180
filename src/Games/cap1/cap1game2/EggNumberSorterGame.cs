/*
 * Runs an egg-sorting round: the player clicks an egg, then clicks the even or odd hen that
 * matches its number. OnEggSelected keeps at most one selected egg. OnHenSelected checks parity,
 * then either jumps the egg into the hen or breaks it and costs a life. CheckEggs ends the round
 * once every egg has State 1; it then either finishes the game after toAsk rounds or fades out.
 * The fade callback starts the next round while the screen is covered. _levelStarted and
 * _inTransition block clicks during fades and jump animations.
 */
using System.Linq;
using DG.Tweening;
using EduUtils;
using EduUtils.Common;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using UnityEngine;

namespace Games.cap1.cap1game2
{
    public class EggNumberSorterGame : MainGameScript
    {
        [SerializeField] private LifeHUD lifeHUD;

        [SerializeField] private ParticleSystemCleaner starsFX;

        [SerializeField] private AudioClip clickFxClip;

        [SerializeField] private AudioClip goodFXClip;

        [SerializeField] private AudioClip badFXClip;

        [SerializeField] private AudioClip chickenNouseClip;

        [SerializeField] private ClickableEgg[] eggs;

        [SerializeField] private ClickableHen[] hens;

        [SerializeField] [ReadOnly] private ClickableEgg _selectedEgg;

        [SerializeField] [ReadOnly] private ClickableHen _selectedHen;

        /// <summary>
        /// Number of rounds to complete before the game ends well; asked counts rounds finished.
        /// </summary>
        [SerializeField] private int toAsk;

        [SerializeField] [ReadOnly] private int asked;

        private Randomizer _numberRandomizer;


        private SoundManager _soundManager;

        private SoundClip _clickFx;

        private SoundClip _goodFx;

        private SoundClip _badFx;

        private SoundClip _chickenNoiseFx;

        private FadeScreen _fadeScreen;

        /// <summary>
        /// Set false when a round-ending fade begins and true once the fade clears, so clicks are
        /// ignored while the screen is changing.
        /// </summary>
        private bool _levelStarted;

        /// <summary>
        /// Set true only while a correct egg is jumping into a hen; CheckEggs or StartLevel clears
        /// it.
        /// </summary>
        private bool _inTransition;

        private void Start()
        {
            InitializeSoundManager();
            foreach (var clickableEgg in eggs)
            {
                clickableEgg.OnEggSelected += OnEggSelected;
            }


            foreach (var clickableHen in hens)
            {
                clickableHen.OnHenSelected += OnHenSelected;
                clickableHen.OnChickenNoise += () =>
                {
                    // Existing sounds are cleaned up before the cluck plays.
                    _soundManager.CleanUp();
                    _chickenNoiseFx.Play();
                };
            }


            // The fade starts invisible, and the first round is started directly below, so the
            // fade only matters between rounds.
            _fadeScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
            _fadeScreen.FadeEvent += OnFade;

            _numberRandomizer = new Randomizer(1, 31);

            _levelStarted = true;
            StartLevel();
        }

        private void OnFade(FadeScreen target, FadeState state)
        {
            // VISIBLE means the screen is fully covered, so eggs are reset out of sight; clicks
            // resume only when it is INVISIBLE again.
            if (state == FadeState.VISIBLE)
            {
                StartLevel();
            }
            else if (state == FadeState.INVISIBLE)
            {
                _levelStarted = true;
            }
        }

        private void InitializeSoundManager()
        {
            SoundManager.reset();

            _soundManager = SoundManager.getInstance();

            _clickFx = _soundManager.addSound(clickFxClip, "SFX");
            _goodFx = _soundManager.addSound(goodFXClip, "SFX");
            _badFx = _soundManager.addSound(badFXClip, "SFX");
            _chickenNoiseFx = _soundManager.addSound(chickenNouseClip, "SFX");
        }

        private void OnHenSelected(ClickableHen.NumberType henNumberType, ClickableHen hen)
        {
            if (!_levelStarted || _inTransition)
            {
                return;
            }

            // The hen is stored even when no egg is selected, but nothing else happens in that
            // case.
            _selectedHen = hen;
            if (_selectedEgg)
            {
                // After a wrong answer the broken egg stays selected, so further hen clicks are
                // ignored until another egg is picked.
                if (_selectedEgg.IsBroken)
                {
                    return;
                }

                var correct = false;

                // Parity is checked with %: 14 % 2 == 0 passes EVEN, and 7 % 2 == 1 passes ODD.
                switch (henNumberType)
                {
                    case ClickableHen.NumberType.EVEN:
                        if (_selectedEgg.Number % 2 == 0)
                        {
                            Debug.Log("Correct hen selected");
                            correct = true;
                        }

                        break;
                    case ClickableHen.NumberType.ODD:
                        if (_selectedEgg.Number % 2 != 0)
                        {
                            Debug.Log("Correct hen selected");
                            correct = true;
                        }

                        break;
                }


                if (correct)
                {
                    _goodFx.Play();
                    Instantiate(starsFX, _selectedEgg.transform.position, Quaternion.identity);
                    _selectedEgg.Deselect();
                    _selectedEgg.OnCorrect();
                    // Raises the egg's layer for the jump; InitEgg later restores the saved order.
                    _selectedEgg.SetSortingOrder(5);
                    // The 0.5 second delay plus the 0.5 second jump means about one second during
                    // which clicks are blocked.
                    _inTransition = true;
                    _selectedEgg.transform.DOScale(0.5f, 0.5f).SetDelay(0.5f);
                    _selectedEgg.transform.DOJump(_selectedHen.JumpPosition, 2.5f, 1, 0.5f)
                        .SetDelay(0.5f)
                        .OnComplete(() =>
                        {
                            // The callback reads _selectedEgg rather than a local copy; with
                            // clicks blocked, the field cannot change before it runs.
                            _selectedEgg.gameObject.SetActive(false);
                            _selectedEgg = null;
                            _selectedHen = null;
                            CheckEggs();
                        });
                }
                else
                {
                    // OnBroken sets State to 1, so a broken egg also counts toward ending the
                    // round.
                    _selectedEgg.OnBroken();
                    _selectedHen.OnBad();
                    Debug.Log("Wrong hen selected");
                    // On the last life the game ends at once and returns before the error sound
                    // plays.
                    if (lifeHUD.decreaseLifes() <= 0)
                    {
                        Debug.Log("END GAME BAD");
                        die(MainGameState.STATE_BAD);
                        return;
                    }
                    else
                    {
                        // Breaking the last unsorted egg can finish the round here, just as a
                        // correct answer would.
                        CheckEggs();
                    }

                    _badFx.Play();
                }
            }
        }

        private void CheckEggs()
        {
            // With no eggs configured, All returns true, so every check would count as a finished
            // round.
            if (eggs.All(e => e.State == 1))
            {
                Debug.Log("Next level");
                asked++;
                if (asked >= toAsk)
                {
                    Debug.Log("END GAME GOOD");
                    die(MainGameState.STATE_GOOD);
                }
                else
                {
                    _levelStarted = false;
                    _fadeScreen.FadeInOut(0.7f, 0.5f);
                }
            }
            else
            {
                // Reached after a correct jump or a wrong answer with eggs remaining; it
                // re-enables clicks.
                _inTransition = false;
            }
        }


        private void OnEggSelected(ClickableEgg egg)
        {
            if (!_levelStarted || _inTransition)
            {
                return;
            }

            _clickFx.Play();
            // Clicking the selected egg again deselects it, while clicking another egg moves the
            // selection. The click sound plays in both cases.
            if (_selectedEgg)
            {
                if (_selectedEgg == egg)
                {
                    _selectedEgg.Deselect();
                    _selectedEgg = null;
                    return;
                }

                _selectedEgg.Deselect();
            }

            _selectedEgg = egg;
            _selectedEgg.Select();
        }

        private void StartLevel()
        {
            _selectedEgg = null;
            foreach (var clickableEgg in eggs)
            {
                // Each egg gets a number from the shared randomizer created with 1 and 31 in
                // Start.
                var number = _numberRandomizer.getRandom();
                clickableEgg.InitEgg(number);
            }

            _inTransition = false;
        }
    }
}
