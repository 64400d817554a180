/*
 * Runs a sorting game: waste spawns on a timer, slides to endPoint, then jumps into whichever
 * dumpster the wheel reports as current. If the dumpster's child index matches the waste's random
 * child index, the correct sound and stars play and the item counts toward maxWasteCount. A
 * mismatch costs a life. Reaching the count or losing the last life ends the game and stops
 * further spawns.
 */
using EduUtils.GameUtil;
using EduUtils.Interface;
using DG.Tweening;
using UnityEngine;
using EduUtils.Sound;
using EduUtils.Visual;

namespace Games.cap8.cap8game2
{
    public class RecyclerGame : MainGameScript
    {
        [SerializeField]
        private ParticleSystemCleaner starsFX;

        [SerializeField]
        private LifeHUD lifeHud;

        [SerializeField]
        private AudioClip correctAnswerClip;

        [SerializeField]
        private AudioClip wrongAnswerClip;

        [SerializeField]
        private DumpstersWheel dumpstersWheel;

        [SerializeField]
        private Transform spawnPoint;

        [SerializeField]
        private Transform endPoint;

        [SerializeField]
        private ObjectSequence wastePrefab;

        [SerializeField]
        private float spawnRate = 2f;

        [SerializeField]
        private int maxWasteCount;

        [SerializeField]
        private float spawnTime;

        /// <summary>
        /// Used as the slide's duration in seconds, so a larger value makes waste move slower.
        /// </summary>
        [SerializeField]
        private float wasteSpeed = 2f;

        private SoundManager _soundManager;

        private SoundClip _correctAnswerSound;
        private SoundClip _wrongAnswerSound;

        private int _sortedWasteCount = 0;

        private void Start()
        {
            InitializeSoundManager();
            // First spawn after spawnTime seconds, then one every spawnRate seconds.
            InvokeRepeating(nameof(SpawnWaste), spawnTime, spawnRate);
        }

        private void InitializeSoundManager()
        {
            SoundManager.reset();
            _soundManager = SoundManager.getInstance();
            _correctAnswerSound = _soundManager.addSound(correctAnswerClip, "SFX");
            _wrongAnswerSound = _soundManager.addSound(wrongAnswerClip, "SFX");
        }

        private void SpawnWaste()
        {
            ObjectSequence waste = Instantiate(wastePrefab, spawnPoint.position, Quaternion.identity);
            // The random child is the waste type; its index must equal a dumpster's child index to
            // count as sorted.
            waste.setRandomCurrentChildIndex();
            waste.transform.DOMove(endPoint.position, wasteSpeed).SetEase(Ease.Linear).OnComplete(() =>
            {
                // The jump target is read when the slide ends, so the player can turn the wheel
                // until then.
                waste.transform.DOJump(dumpstersWheel.CurrentDumpster.Position, 1.5f, 1, .5f).OnComplete(
                    () =>
                    {
                        // CurrentDumpster is read again on landing, so a turn during the
                        // half-second jump decides the match, not the dumpster the waste jumped
                        // toward.
                        if (dumpstersWheel.CurrentDumpster.CurrentIndex == waste.CurrentChildIndex)
                        {
                            Debug.Log("Correct");
                            _correctAnswerSound.Play();
                            Instantiate(starsFX, waste.transform.position, Quaternion.identity);
                            // The pre-increment counts this waste before the check, so with
                            // maxWasteCount 5 the fifth correct item wins.
                            if (++_sortedWasteCount >= maxWasteCount)
                            {
                                Debug.Log("Win");
                                die(MainGameState.STATE_GOOD);
                                // CancelInvoke stops further spawns; waste already moving keeps
                                // animating and still lands.
                                CancelInvoke();
                            }
                        }
                        else
                        {
                            Debug.Log("Incorrect");
                            _wrongAnswerSound.Play();
                            if (lifeHud.decreaseLifes() <= 0)
                            {
                                Debug.Log("Game Over");
                                die(MainGameState.STATE_BAD);
                                CancelInvoke();
                            }
                        }
                        // The waste is removed after scoring either way.
                        Destroy(waste.gameObject);
                    }
                );
            });
            spawnRate = Random.Range(spawnRate - .5f, spawnRate + .5f);
        }
    }
}
