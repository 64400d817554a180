/*
 * Runs a question game: a tablet shows one text and the player presses the plant-part button that
 * matches it. The button's index in partsButtons is compared with the last value drawn by
 * _textRandomizer, so the buttons must be ordered like the tablet's text children. Start registers
 * the handlers and calls DoAsk. A correct press blinks the matching plant part, then either ends
 * the game in the good state when no texts remain or asks again through DoAsk. Wrong presses grey
 * out the button and cost a life, and _canClick blocks presses while the blink runs.
 */
using DG.Tweening;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Events;
using System.Collections.Generic;
using UnityEngine;
using EduUtils.Visual;

namespace EduUtils.Interface
{
    public class PlantPartsAndTheirRoleGame : MainGameScript
    {
        /// <summary>
        /// Starts true, so presses count as soon as Start has asked the first question.
        /// </summary>
        private bool _canClick = true;
        /// <summary>
        /// Wrong buttons for the current question; each is penalised once, greyed out and left out
        /// of hover scaling until DoAsk restores them.
        /// </summary>
        private List<GameObject> _clickedParts = new List<GameObject>();
        
        
        #region Variables

        [SerializeField] private LifeHUD lifeHUD;
        [SerializeField] private ParticleSystemCleaner starsFX;
        [SerializeField] private AudioClip clickFxClip;
        [SerializeField] private AudioClip goodFXClip;
        [SerializeField] private AudioClip badFXClip;
        [SerializeField] private GameObject relistenButton;

        [SerializeField] private GameObject[] plantParts;
        [SerializeField] private GameObject[] partsButtons;
        
        [SerializeField] private ObjectSequence tabletTextSequence;
        [SerializeField] private ObjectSequence tinoHead;

        [SerializeField] private Material defaultMaterial;

        private Randomizer _textRandomizer;

        private SoundManager _sManager;
        private SoundClip _clickFx, _goodFx, _badFx;

        /// <summary>
        /// One flag shared by all buttons, so at most one button is enlarged at a time; EXIT
        /// restores scale only when this is set.
        /// </summary>
        private bool _isScaled = false;
        
        #endregion

        private void Start()
        {
            InitializeSoundManager();

            // Draws over the tablet's text children; the drawn index both selects the shown text
            // and names the correct button.
            _textRandomizer = new Randomizer(tabletTextSequence.children);

            foreach (var button in partsButtons)
            {
                button.AddComponent<MouseEventSystem>().MouseEvent += OnPartsButtonClicked;
            }

            relistenButton.AddComponent<MouseEventSystem>().MouseEvent += (target, type) =>
            {
                switch (type)
                {
                    case MouseEventType.MOUSE_DOWN:
                        if (_canClick)
                        {
                            
                        }
                        break;
                }
            };

            MouseEventProccessor.Instance.captureMouseMouveEvents = true;

            DoAsk();
        }

        private void InitializeSoundManager()
        {
            SoundManager.reset();
            _sManager = SoundManager.getInstance();

            _clickFx = _sManager.addSound(clickFxClip, "SFX");

            _goodFx = _sManager.addSound(goodFXClip, "SFX");
            _badFx = _sManager.addSound(badFXClip, "SFX");
        }

        /// <summary>
        /// Handles presses and hovers for every parts button. A press counts only while _canClick
        /// is true; hover events are handled regardless.
        /// </summary>
        private void OnPartsButtonClicked(GameObject target, MouseEventType type)
        {
            switch (type)
            {
                case MouseEventType.MOUSE_DOWN when _canClick:
                {
                    var index = System.Array.IndexOf(partsButtons, target);

                    // getLastBlock is compared with the value DoAsk last drew, so question and
                    // answer share one index space.
                    if (index == _textRandomizer.randomRule.getLastBlock())
                    {
                        _canClick = false;

                        Debug.Log("Correct");

                        tinoHead.setCurrentChildIndex(1);
                        _goodFx.Play();
                        
                        AnimatePlatPart(plantParts[index]);
                    }
                    else
                    {
                        // Repeat presses on a button already marked wrong do nothing and cost no
                        // further life.
                        if (_clickedParts.Contains(target))
                            return;
                        
                        tinoHead.setCurrentChildIndex(2);
                        
                        _clickedParts.Add(target);
                        target.AddComponent<EDUGrayscale>();
                        
                        _badFx.Play();
                        
                        Debug.Log("Incorrect");

                        // The game ends in the bad state once lives reach zero or below.
                        if (lifeHUD.decreaseLifes() <= 0)
                        {
                            Debug.Log("End game bad!");
                            die(MainGameState.STATE_BAD);
                        }
                    }
                    break;
                }
                case MouseEventType.OVER:
                case MouseEventType.ENTER:
                {
                    // OVER and ENTER both arrive here; the flag keeps repeated OVER events from
                    // restarting the scale tween.
                    if (!_isScaled)
                    {
                        if (!_clickedParts.Contains(target))
                        {
                            _isScaled = true;
                            target.transform.DOScale(1.1f, 0.25f).SetEase(Ease.OutBack);
                        }
                    }
                    break;
                }
                case MouseEventType.EXIT:
                {
                    if (_isScaled)
                    {
                        _isScaled = false;
                        if (!_clickedParts.Contains(target))
                        {
                            // The running scale tween is killed before the reset; otherwise it
                            // would keep enlarging the button after the pointer leaves.
                            target.transform.DOKill();
                            target.transform.localScale = Vector3.one;
                        }
                    }
                    break;
                }
            }
        }
        
        /// <summary>
        /// Blinks the part between full and half opacity over five yoyo loops and then restores
        /// full opacity. After that it finishes the game if the randomizer has no numbers left, or
        /// asks the next question and re-enables presses.
        /// </summary>
        private void AnimatePlatPart(GameObject plantPart)
        {
            var plantRenderer = plantPart.GetComponent<SpriteRenderer>();

            plantRenderer.DOFade(0.5f, 0.25f)
                .SetLoops(5, LoopType.Yoyo)
                .OnComplete(() =>
                {
                    plantRenderer.DOFade(1, 0.5f);

                    if (!_textRandomizer.randomRule.hasNumbersLeft())
                    {
                        Debug.Log("End of game");
                        die(MainGameState.STATE_GOOD);
                    }
                    else
                    {
                        DoAsk();
                        _canClick = true;
                    }
                });
        }

        /// <summary>
        /// Shows a newly drawn text and resets the previous question's wrong buttons: their
        /// grayscale component is removed, the material is set back to defaultMaterial and the
        /// scale to one. The list is then replaced so that every button can be penalised again.
        /// </summary>
        private void DoAsk()
        {
            var index = _textRandomizer.getRandom();
            tabletTextSequence.setCurrentChildIndex(index);

            foreach (var part in _clickedParts)
            {
                if (part.TryGetComponent(out EDUGrayscale grayscale))
                {
                    Destroy(grayscale);
                }

                part.GetComponent<SpriteRenderer>().material = defaultMaterial;
                part.transform.localScale = Vector3.one;
            }
            tinoHead.setCurrentChildIndex(0);

            _clickedParts = new List<GameObject>();
        }
    }
}
