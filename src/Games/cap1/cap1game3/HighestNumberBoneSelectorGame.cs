/*
 * Runs a pick-the-highest-number round with bones and a dog. StartLevel shuffles the bones, shows
 * the first bonesCount of them with random numbers, and records those numbers. A correct click on
 * the maximum disables clicks, clears the other bones and jumps the chosen bone into the pot. The
 * finished star effect then either ends the game or grows bonesCount and fades to a new round. A
 * wrong click hides and locks that bone and costs a life, while the player keeps choosing.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using EduUtils;
using EduUtils.Events;
using EduUtils.Common;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using UnityEngine;

namespace Games.cap1.cap1game3
{
    public class HighestNumberBoneSelectorGame : MainGameScript
    {
        [SerializeField] private LifeHUD lifeHUD;

        [SerializeField] private ParticleSystemCleaner starsFX;

        [SerializeField] private ParticleSystemCleaner poofFX;

        [SerializeField] private AudioClip clickFxClip;

        [SerializeField] private AudioClip goodFXClip;

        [SerializeField] private AudioClip badFXClip;

        [SerializeField] private Dog dog;

        [SerializeField] private ClickableBone[] bones;

        [SerializeField] private Transform potTransform;

        /// <summary>
        /// Easing curve used for the bone's jump into the pot.
        /// </summary>
        [SerializeField] private Ease _ease = Ease.OutCubic;

        private SoundManager _soundManager;

        private SoundClip _clickFx;

        private SoundClip _goodFx;

        private SoundClip _badFx;

        private FadeScreen _fadeScreen;

        private Randomizer _numberRandomizer;

        /// <summary>
        /// Cleared during a correct bone's animation and the following fade, and set again when the
        /// fade turns INVISIBLE.
        /// </summary>
        private bool _canClick;

        /// <summary>
        /// Numbers shown this round; the click handler compares against their maximum.
        /// </summary>
        private List<int> _selectedNumbers;

        /// <summary>
        /// Bones shown per round. It starts at 2 and goes up by one after each correct round.
        /// </summary>
        private int bonesCount = 2;

        private void Start()
        {
            InitializeSoundManager();
            _fadeScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
            _fadeScreen.FadeEvent += OnFade;


            foreach (var bone in bones)
            {
                bone.OnBoneSelected += OnBoneClick;
            }

            _numberRandomizer = new Randomizer(1, 31);
            _canClick = true;

            StartLevel();
        }

        private void OnBoneClick(int boneNumber, ClickableBone target)
        {
            if (!_canClick)
            {
                return;
            }


            // check if number is highest
            if (boneNumber == _selectedNumbers.Max())
            {
                // Deactivate other bone 
                _canClick = false;

                Debug.Log("Good");
                foreach (var otherBone in bones)
                {
                    // Hides only bones still active, so bones from earlier rounds that StartLevel
                    // has already hidden get no poof effect.
                    if (otherBone != target && otherBone.gameObject.activeSelf)
                    {
                        Object.Instantiate(poofFX, otherBone.transform.position, Quaternion.identity);
                        otherBone.gameObject.SetActive(false);
                    }
                }


                // Animate dog eating and particles
                target.transform.DOScale(0.5f, 1f).SetDelay(0.5f);


                dog.SetDogState(1);


                target.transform.DOJump(potTransform.position, 4, 1, 1f)
                    .SetDelay(0.5f)
                    .SetEase(_ease)
                    .OnComplete(() =>
                    {
                        Object.Instantiate(starsFX, potTransform.position, Quaternion.identity)
                            .ParticleSystemDone += EffectDone;
                        target.gameObject.SetActive(false);

                        _goodFx.Play();
                    });
            }
            else
            {
                dog.SetDogState(2);

                Debug.Log("Bad");


                // A wrong bone is locked and hidden. Clicking stays enabled so the player
                // can try the remaining bones.
                Object.Instantiate(poofFX, target.transform.position, Quaternion.identity);
                target.Lock();

                if (lifeHUD.decreaseLifes() <= 0)
                {
                    die(MainGameState.STATE_BAD);
                    Debug.Log("END GAME BAD");
                    return;
                }

                _badFx.Play();
            }
        }

        private void EffectDone(ParticleSystemEvent target)
        {
            // With 4 bones, rounds show 2, 3 and then 4 bones; after the 4-bone round this check
            // ends the game, so there are bones.Length − 1 rounds.
            if (bonesCount >= bones.Length)
            {
                Debug.Log("END GAME GOOD!");
                die(MainGameState.STATE_GOOD);
                return;
            }

            bonesCount++;
            _fadeScreen.FadeInOut(0.7f, 0.5f);
        }

        private void OnFade(FadeScreen target, FadeState state)
        {
            switch (state)
            {
                case FadeState.VISIBLE:
                    StartLevel();
                    break;
                case FadeState.IN_TRANSITION:
                    break;
                case FadeState.INVISIBLE:
                    _canClick = true;
                    break;
                default:
                    // Any fade state other than the three handled ones throws.
                    throw new System.ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        private void StartLevel()
        {
            _selectedNumbers = new List<int>();

            // Shuffling the whole array before taking the first bonesCount entries changes which
            // bones and positions appear in each round.
            ArrayUtils.randomize(ref bones);
            foreach (var bone in bones)
            {
                bone.gameObject.SetActive(false);
            }

            // Only the first bonesCount entries of the shuffled array are shown and numbered; all
            // other bones stay hidden from the loop above.
            for (var i = 0; i < bonesCount; i++)
            {
                var bone = bones[i];
                var number = _numberRandomizer.getRandom();

                bone.gameObject.SetActive(i < bonesCount);
                bone.SetBoneNumber(number);
                _selectedNumbers.Add(number);
            }


            // State 0 returns the dog to its starting look after the eating (1) or error (2)
            // states.
            dog.SetDogState(0);
        }

        private void InitializeSoundManager()
        {
            SoundManager.reset();

            _soundManager = SoundManager.getInstance();

            _clickFx = _soundManager.addSound(clickFxClip, "SFX");
            _goodFx = _soundManager.addSound(goodFXClip, "SFX");
            _badFx = _soundManager.addSound(badFXClip, "SFX");
        }
    }
}
