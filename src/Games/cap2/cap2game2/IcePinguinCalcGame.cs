/*
 * Runs the penguin feeding game. Each question shows a sum and one fish per candidate answer.
 * Picking the fish with the right result feeds the current penguin, refilling its bar, and moves
 * on to the next question and the next penguin in turn. A wrong fish, or a bar that runs out,
 * costs a life. The calcs come from CalcGeneratorHelper, and the game is won two seconds after the
 * last one is answered.
 */
using System.Linq;
using EduUtils.Common;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using DG.Tweening;
using MathUtil;
using UnityEngine;

namespace Games.cap2.cap2game2
{
    public class IcePinguinCalcGame : MainGameScript
    {
        [SerializeField] private LifeHUD lifeHUD;

        private Randomizer _pinguinRandomizer;

        private Randomizer _fishRandomizer;

        [SerializeField] private ParticleSystemCleaner starsFX;

        [SerializeField] private AudioClip clickFxClip, goodFXClip, badFXClip;

        [SerializeField] private IcePinguin[] icePinguins;

        [SerializeField] private IceFish[] iceFishes;


        [SerializeField] private Transform calcParent;

        [SerializeField] private ObjectSequenceNumberDisplay calcFirstTerm,
            calcSecondTerm;

        [SerializeField] private CalcGeneratorHelper calcGeneratorHelper;

        private int _pinguinIndex;

        private int _calcIndex;
        
        private SoundManager _soundManager;
        private SoundClip _clickFx, _goodFx, _badFx;
        private IceFish _lastClickedFish;
        private bool _canClick = true;
        
        
        
        void Start()
        {
            _pinguinRandomizer = new Randomizer(icePinguins);
            _fishRandomizer = new Randomizer(iceFishes);
            // Fish and penguins are paired by index here, so there must be at least as many fish
            // as penguins.
            for (int i = 0; i < icePinguins.Length; i++)
            {
                IcePinguin pinguin = icePinguins[i];
                iceFishes[i].FishClick += OnFishClick;
                pinguin.InitPinguin(_pinguinRandomizer.getRandom());
                pinguin.OnSad += OnPinguinSad;
            }

            // Four patterns with two calcs each give eight questions, asked in this order.
            calcGeneratorHelper.GenerateCalc("Z+U");
            calcGeneratorHelper.GenerateCalc("ZU+U");

            calcGeneratorHelper.GenerateCalc("ZU+Z");
            calcGeneratorHelper.GenerateCalc("ZU+ZU");
            InitializeSoundManager();
            DoAsk();
        }

        private void InitializeSoundManager()
        {
            SoundManager.reset();
            _soundManager = SoundManager.getInstance();
            _clickFx = _soundManager.addSound(clickFxClip, "SFX");
            _goodFx = _soundManager.addSound(goodFXClip, "SFX");
            _badFx = _soundManager.addSound(badFXClip, "SFX");
        }

        private void OnFishClick(int number, IceFish target)
        {
            // Ignores clicks once the game is finishing, and repeat clicks on the fish picked
            // last; DoAsk clears _lastClickedFish for each question.
            if (_lastClickedFish == target || !_canClick)
            {
                return;
            }
            _lastClickedFish = target;
            if (calcGeneratorHelper._allCalcs[_calcIndex].getResult() == number)
            {
                _goodFx.Play();
               
                icePinguins[_pinguinIndex].OnCalcComplete();
                // A copy flies to a point 2.5 units above the penguin and is destroyed, while the
                // real fish stays hidden until the next DoAsk.
                Transform tempFish = Instantiate(target).transform;
                
                target.gameObject.SetActive(false);
                
                tempFish.DOScale(.5f, .5f);
                Vector3 icePinguinPos = icePinguins[_pinguinIndex].transform.position;
                Vector3 icePos = new Vector3(icePinguinPos.x, icePinguinPos.y + 2.5f, icePinguinPos.z);
                Instantiate(starsFX, icePinguins[_pinguinIndex].transform.position, Quaternion.identity);
                tempFish.DOJump(icePos, 1, 1, .5f).OnComplete(() =>
                {
                    Destroy(tempFish.gameObject);
                }); 
                _calcIndex++;
                // Penguins are fed in turn, wrapping back to the first after the last.
                if (_pinguinIndex < icePinguins.Length - 1)
                {
                    _pinguinIndex++;
                }
                else
                {
                    _pinguinIndex = 0;
                }

                if (_calcIndex >= calcGeneratorHelper._allCalcs.Count)
                {
                    _canClick = false;
                    // OnFinish runs by name 2 seconds later, after the 0.5 s jump has ended.
                    Invoke("OnFinish",2);
                    
                }
                else
                {
                    DoAsk();
                }
            }
            else
            {
                target.OnBad();
                // A wrong pick turns the current penguin sad and goes through the same life loss
                // as an empty bar.
                icePinguins[_pinguinIndex].SetPinguinState(1);
                OnPinguinSad();
            }
        }

        void OnFinish()
        {
            Debug.Log("END GAME GOOD!");
            die(MainGameState.STATE_GOOD);
        }

        public void DoAsk()
        {
            SimpleCalc calc = calcGeneratorHelper._allCalcs[_calcIndex];

            // There are only three candidates, so iceFishes may hold at most three fish. For
            // example, 34 gives 34, 35 and 33, in shuffled order.
            int[] results = GetCloseResults(calc.getResult());
            ArrayUtils.randomize(ref results);
            // A fresh randomizer for each question picks every fish's picture again.
            _fishRandomizer = new Randomizer(iceFishes);
            for (int i = 0; i < iceFishes.Length; i++)
            {
                IceFish fish = iceFishes[i];
                fish.gameObject.SetActive(true);
                fish.InitFish(_fishRandomizer.getRandom(), results[i]);
            }

            calcParent.transform.DOScale(1, .5f).From(0).SetEase(Ease.OutBack);

            calcFirstTerm.setNumber(calc.FirstTerm);
            calcSecondTerm.setNumber(calc.SecondTerm);

            _lastClickedFish = null;
            
            UpdateSecondTermPosition(calc);
            
        }


        private void UpdateSecondTermPosition(SimpleCalc calc)
        {
            if (calc.SecondTerm < 10)
            {
                calcSecondTerm.numbers[1].transform.localPosition = new Vector3(.16f, 0, 0);
            }
            else
            {
                calcSecondTerm.numbers[1].transform.localPosition = new Vector3(.55f, 0, 0);
            }
        }

        private int[] GetCloseResults(int result)
        {
            return new[] {result, result + 1, result - 1};
        }

        /// <summary>
        /// Shared by the bar timeout and by wrong answers; each call removes one life.
        /// </summary>
        void OnPinguinSad()
        {
            _badFx.Play();
            Debug.Log("Pinguin is sad");
            if (lifeHUD.decreaseLifes() <= 0)
            {
                Debug.Log("END GAME BAD!");
                die(MainGameState.STATE_BAD);
            }
        }
    }
}
