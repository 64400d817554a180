/*
 * Runs a pipe-routing puzzle on a grid. The generator lays out a path and returns its start point.
 * Every LateUpdate then traces a chain of pipes from the start collider by checking whether one
 * pipe's output end overlaps the next pipe's end, and lights the pipes in the chain. When the
 * chain's last output touches lastCollider, the grid is locked, a fill bar grows, and after two
 * seconds either a fade starts a new round or the game ends. While the screen is covered, the fade
 * callbacks regenerate the pipes, and rotation is re-enabled once the screen is clear again.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.GameUtil;
using EduUtils.Visual.FadeScreen;
using EduUtils.Visual;
using UnityEngine.Serialization;

namespace Games.cap7.cap7game1
{
    public class PipeGame : MainGameScript
    {
        [SerializeField] private LifeHUD lifeHUD;
        [SerializeField] private AudioClip clickFXClip;
        [SerializeField] private AudioClip winFXClip;
        [SerializeField] private GameObject starsFX;
        [SerializeField] private GridRep grid;
        [SerializeField] private PipePathGenerator pathGenerator;
        [SerializeField] private ObjectSequence robotSequence;
        [SerializeField] private ScalingBar fillBarBottom;
        [SerializeField] private ScalingBar fillBarTop;
        [SerializeField] private int toAsk;
        /// <summary>
        /// Completed rounds, counted in OnLevelComplete and compared with toAsk.
        /// </summary>
        [SerializeField, ReadOnly] private int asked;
        [FormerlySerializedAs("firstCollider"), SerializeField, ReadOnly] private BoxCollider2D startCollider;
        [SerializeField] private BoxCollider2D lastCollider;
        [SerializeField, ReadOnly] private Pipe _firstPipe;
        /// <summary>
        /// Set from a win until the fade covers the screen. While it is set, LateUpdate stops
        /// tracing.
        /// </summary>
        private bool _levelDone;
        private bool _canClick = true;

        private SoundManager _soundManager;
        private SoundClip _clickFX;
        private SoundClip _winFX;
        /// <summary>
        /// Holds each cell's PipeSequence. The Pipe is found on the sequence's parent transform.
        /// </summary>
        private List<ObjectSequence> _allPipes = new List<ObjectSequence>();



        private FadeScreen _fadeScreen;

        private void Awake()
        {
            InitializeFadeScreen();
            InitializeSoundManager();
            InitializePipes();
        }

        private void InitializeFadeScreen()
        {
            // Starts fully clear, so the first round is playable at once.
            _fadeScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
            _fadeScreen.FadeEvent += OnFade;
        }

        private void OnFade(FadeScreen target, FadeState state)
        {
            if (state == FadeState.INVISIBLE)
            {
                // Clicks and rotation come back only once the fade is fully clear again.
                _canClick = true;

                for (int i = 0; i < grid.rows; i++)
                    for (int j = 0; j < grid.cols; j++)
                        grid.getChild(new GridPoint(i, j)).GetComponent<Pipe>().CanRotate = true;

                starsFX.SetActive(false);
                return;
            }

            if (state == FadeState.VISIBLE)
            {
                // Runs while the screen is covered, so the new layout is not seen being built.
                _levelDone = false;
                InitializePipes();
            }
        }

        private void InitializePipes()
        {
            GridPoint firstPipeGridPoint = pathGenerator.Generate();

            // The robot child that shows is picked by the start point's x. Its collider becomes
            // the start collider below, so it has to sit next to the first pipe.
            robotSequence.setCurrentChildIndex(firstPipeGridPoint.x);
            _firstPipe = grid.getChild(firstPipeGridPoint).GetComponent<Pipe>();
            _allPipes.Clear();

            for (int i = 0; i < grid.rows; i++)
            {
                for (int j = 0; j < grid.cols; j++)
                {
                    Pipe pipe = grid.getChild(new GridPoint(i, j)).GetComponent<Pipe>();
                    ObjectSequence sequence = pipe.PipeSequence;

                    // This runs on every re-initialisation, so the old handler is taken off first
                    // and _allPipes is refilled from empty.
                    pipe.OnClick -= OnPipeClick;
                    // Removing the handler before adding it keeps a single subscription across
                    // rounds.
                    pipe.OnClick += OnPipeClick;
                    // Every cell got a shape from the generator, either as part of the path or
                    // through the randomizing step, so SetState has a child sequence to switch.
                    pipe.SetState(0);

                    _allPipes.Add(sequence);
                }
            }

            startCollider = robotSequence.CurrentChild.GetComponent<BoxCollider2D>();
        }

        private void OnPipeClick()
        {
            // Only the sound is gated here. Rotation itself is blocked through each Pipe's
            // CanRotate.
            if (!_canClick)
                return;

            _clickFX.Play();
        }
        private void InitializeSoundManager()
        {
            SoundManager.reset();
            _soundManager = SoundManager.getInstance();

            _clickFX = _soundManager.addSound(clickFXClip);
            _winFX = _soundManager.addSound(winFXClip);
        }

        private void CheckPipes()
        {
            // The end the start collider touches becomes the input. If it touches both ends, end 1
            // wins.
            if (startCollider.bounds.Intersects(_firstPipe.Colliders[0].bounds)
                || startCollider.bounds.Intersects(_firstPipe.Colliders[1].bounds))
            {
                if (startCollider.bounds.Intersects(_firstPipe.Colliders[1].bounds))
                {
                    _firstPipe.inputIndex = 1;
                }
                else
                {
                    _firstPipe.inputIndex = 0;
                }

                // The returned list always starts with the first pipe.
                List<Pipe> pipes = GetConnectedPipes(_firstPipe);

                if (pipes.Count > 0)
                {
                    foreach (ObjectSequence sequence in _allPipes)
                    {
                        Pipe pipe = sequence.transform.parent.GetComponent<Pipe>();

                        // This runs every frame, so a pipe that is rotated out of the chain goes
                        // back to state 0.
                        if (pipes.Contains(pipe))
                        {
                            pipe.SetState(1);
                        }
                        else
                        {
                            pipe.SetState(0);
                        }
                    }

                    // Every pipe in the chain had its input set while it was traced, so this gives
                    // the end that faces away from its input.
                    var lastPipeCollider = getOutputCollider(pipes[pipes.Count - 1]);

                    // Winning means the chain's last output overlaps the exit collider.
                    if (lastPipeCollider.bounds.Intersects(lastCollider.bounds))
                    {
                        for (int i = 0; i < grid.rows; i++)
                            for (int j = 0; j < grid.cols; j++)
                                grid.getChild(new GridPoint(i, j)).GetComponent<Pipe>().CanRotate = false;

                        _canClick = false;

                        Debug.Log("Level Done!");

                        // The bottom bar fills first in two halves, then the top bar does. Wins
                        // one and two fill the bottom bar, and wins three and four fill the top.
                        if (fillBarBottom.precentage < 100)
                            ScaleFillBar(fillBarBottom);
                        else
                            ScaleFillBar(fillBarTop);

                        _levelDone = true;
                        _winFX.Play();
                        starsFX.SetActive(true);

                        // The two-second delay lets the win sound and stars play before the next
                        // round or the end.
                        Invoke(("OnLevelComplete"), 2f);
                    }
                }
            }
            else
            {
                // The start is not connected, so every pipe is drawn unlit.
                _firstPipe.SetState(0);

                for (int i = 0; i < grid.rows; i++)
                    for (int j = 0; j < grid.cols; j++)
                        grid.getChild(new GridPoint(i, j)).GetComponent<Pipe>().SetState(0);
            }
        }

        private void ScaleFillBar(ScalingBar bar)
        {
            float scaleFrom;
            float scaleTo;

            // The tween starts from a fixed 0 or 50, not from the current value, because the
            // getter returns the local scaleFrom. For example, a bar at 50 tweens from 50 to 100
            // over one second.
            if (bar.precentage < 50)
            {
                scaleTo = 50;
                scaleFrom = 0;
            }
            else
            {
                scaleTo = 100;
                scaleFrom = 50;
            }

            DOTween.To(() => scaleFrom, x => bar.precentage = x, scaleTo, 1);
        }


        private void OnLevelComplete()
        {
            asked++;

            if (asked < toAsk)
            {
                // OnFade reacts to the fade's VISIBLE and INVISIBLE states to rebuild the grid and
                // then unlock it.
                _fadeScreen.FadeInOut(0.7f, 0.5f);
            }
            else
            {
                Debug.Log("EDN GAME");
                die(MainGameState.STATE_GOOD);
            }
        }

        /// <summary>
        /// Follows output to input from pipe to pipe, and stops where the chain closes on a pipe
        /// already in it.
        /// </summary>
        private List<Pipe> GetConnectedPipes(Pipe firstPipe)
        {
            // For example, if the first pipe's output touches B and B's output touches C, but C's
            // output touches nothing, the result is [first, B, C]. Stopping at a pipe already in
            // the list keeps a loop of pipes from running forever.
            List<Pipe> connectedPipes = new List<Pipe>();

            connectedPipes.Add(firstPipe);

            List<Pipe> allPipes = new List<Pipe>();

            foreach (ObjectSequence sequence in _allPipes)
            {
                allPipes.Add(sequence.transform.parent.GetComponent<Pipe>());
            }

            Pipe currentPipe = firstPipe;

            // GetConnectedPipe runs twice for each step. It sets the found pipe's inputIndex each
            // time, and both calls see the same overlaps.
            while (GetConnectedPipe(currentPipe, allPipes) != null)
            {
                currentPipe = GetConnectedPipe(currentPipe, allPipes);
                if (connectedPipes.Contains(currentPipe))
                    break;
                connectedPipes.Add(currentPipe);
            }

            return connectedPipes;
        }

        private Pipe GetConnectedPipe(Pipe currentPipe, List<Pipe> allPipes)
        {
            BoxCollider2D colliderToCheck = getOutputCollider(currentPipe);

            if (colliderToCheck != null)
            {
                foreach (Pipe pipe in allPipes)
                {
                    // A pipe's own ends are skipped so its output does not count as its own input.
                    if (pipe == currentPipe)
                        continue;

                    // The first pipe in grid order with an end overlapping this output is taken.
                    if (colliderToCheck.bounds.Intersects(pipe.Colliders[0].bounds)
                    || colliderToCheck.bounds.Intersects(pipe.Colliders[1].bounds))
                    {
                        if (colliderToCheck.bounds.Intersects(pipe.Colliders[1].bounds))
                        {
                            pipe.inputIndex = 1;
                        }
                        else
                        {
                            pipe.inputIndex = 0;
                        }

                        return pipe;
                    }
                }
            }
            else
            {
                // A pipe with no output end is reset to unlit, and the chain ends here.
                currentPipe.SetState(0);
            }

            return null;
        }

        /// <summary>
        /// The output is the end opposite the input. An inputIndex of -1 gives null.
        /// </summary>
        private BoxCollider2D getOutputCollider(Pipe currentPipe)
        {
            if (currentPipe.inputIndex == 0)
                return currentPipe.Colliders[1];
            else if (currentPipe.inputIndex == 1)
                return currentPipe.Colliders[0];
            else
                return null;
        }

        private void LateUpdate()
        {
            // Traces every frame until a win sets _levelDone.
            if (!_levelDone)
                CheckPipes();
        }
    }
}
