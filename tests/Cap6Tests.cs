/*
 * Drives three chapter-six games by building each scene through Scene helpers, adding the game
 * component last with its serialized fields set by name, and then simulating play with Host.Click
 * and Host frames. The balloon test waits on balloons recorded from the spawner's event and aims
 * needles at a predicted position. The clock and thermometer tests read the question back from the
 * on-screen displays and answer it. Outcomes come from Kit.Result, from the value Kit.RunToEnd
 * returns and from log lines. In the assertions, 0 stands for a loss and 1 for a win.
 */
using System.Collections.Generic;
using System.Linq;
using EduUtils.GameUtil;
using EduUtils.Visual;
using Example;
using Games.cap6.cap6game1;
using Games.cap6.cap6game2;
using Games.cap6.cap6game3;
using MathUtil;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>The balloon game: needles fired under the balloons fill the bar to the win.</summary>
    public class BalloonPopTests
    {
        [Fact]
        public void PoppingBalloonsUntilTheBarIsFullWinsOnce()
        {
            Kit.Reset();
            var balloon = Host.NewPrefab("Balloon");
            // The balloon prefab carries a 1.5 by 1 trigger collider and the BalloonMovement that
            // the spawner is given as its prefab.
            balloon.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1);
            balloon.GetComponent<BoxCollider2D>().isTrigger = true;
            var spawner = Scene.Add<BalloonSpawner>(Scene.Obj("Spawner"), "balloonPrefab", balloon.AddComponent<BalloonMovement>());
            var needle = Host.NewPrefab("Needle");
            needle.tag = "Obstacle";
            needle.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1);
            // Nineteen needle slots sit one unit apart from x = -9 to 9 along y = -4, and the aim
            // below picks the one nearest a predicted x.
            var slots = Enumerable.Range(-9, 19).Select(x => Scene.Obj("Slot", null, x, -4).transform).ToArray();
            var stars = Scene.Obj("Stars");
            // The stars start inactive, so their being active at the end shows the win effect was
            // shown.
            stars.SetActive(false);
            var bar = Scene.Add<ScalingBar>(Scene.Obj("Bar"), "_precentage", 0f);
            // The owl sequence has four children, and index 3 is the last hint awaited below.
            var owl = Scene.Seq("Owl", null, 4);
            Scene.Add<HedgehogBalloonPop>(Scene.Obj("Game"), "starsFX", stars, "destroyEffect", Scene.Effect(),
                "balloonSpawner", spawner, "owlSequence", owl, "needleTransforms", slots,
                "needlePrefab", needle, "scalingBar", bar, "scaleFactor", 0.25f);
            var balloons = new List<BalloonMovement>();
            // Every spawned balloon is recorded. A destroyed one compares equal to null through
            // Unity's object equality, which is how both popped and departed balloons are
            // detected.
            spawner.BalloonSpawned += b => balloons.Add(b);
            // One frame lets the first balloon spawn, so balloons[0] exists when the next wait
            // reads it.
            Host.Frame();
            // The first balloon crosses the sky unpopped: nothing changes.
            Host.RunUntil(() => balloons[0] == null, 15);
            Assert.Equal(0f, bar.precentage);
            // Left idle, the owl gives its last hint at 15 s.
            Host.RunUntil(() => owl.CurrentChildIndex == 3, 10);
            // Time.time may run at most a tenth of a second past 15 s by the frame the hint
            // appears.
            Assert.InRange(Time.time, 15f, 15.1f);

            var popped = 0;
            // Each pass fires at one balloon until the bar reaches 100, and the assertion on
            // popped caps the loop at nine pops.
            while (bar.precentage < 100f)
            {
                // Only balloons with |x| < 8 are targeted, inside the slot row's -9 to 9 span, so
                // a slot lies near the aim.
                Host.RunUntil(() => balloons.Any(b => b != null && Mathf.Abs(b.transform.position.x) < 8), 5);
                var target = balloons.First(b => b != null && Mathf.Abs(b.transform.position.x) < 8);
                var from = target.transform.position;
                // The frame between the two reads gives the balloon's x shift per frame.
                Host.Frame();
                // Aim where the balloon will be when the needle reaches its height.
                var aim = target.transform.position.x + (target.transform.position.x - from.x) * (3 + (from.y + 4) / 0.6f);
                var slot = slots.OrderBy(s => Mathf.Abs(s.position.x - aim)).First();
                Host.Click(slot.GetChild(0).gameObject);
                // Another needle is still in the air when the last balloon pops.
                Host.Click(slots[slot == slots[0] ? 18 : 0].GetChild(0).gameObject);
                // The loop waits up to one unit for the target to be destroyed before counting it
                // as popped.
                Host.RunUntil(() => target == null, 1);
                popped++;
                Assert.True(popped < 10);
            }
            Assert.True(stars.activeSelf);
            // RunToEnd must return 1 and only one Win line may be logged, so a needle still rising
            // after the win must not end the game a second time.
            Assert.Equal(1, Kit.RunToEnd(3));
            Assert.Equal(1, Kit.Logs.Count(l => l == "Win"));
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Exception"));
        }
    }

    /// <summary>The clock game: six digital clocks, one showing the analog clock's time.</summary>
    public class ClockBeeTests
    {
        /// <summary>
        /// This is the analog clock; its ToString is the time string that exactly one digital clock
        /// must show.
        /// </summary>
        private readonly ClockController _controller;
        private readonly DigitalClock[] _clocks;

        public ClockBeeTests()
        {
            Kit.Reset();
            _controller = Scene.Add<ClockController>(Scene.Obj("Clock"), "minuteHand", Scene.Obj("Minute").transform,
                "hourHand", Scene.Obj("Hour").transform);
            _clocks = Enumerable.Range(0, 6).Select(i =>
            {
                // The six clocks are 1.5 by 1 boxes two units apart, from x = -5 to 5 along y =
                // -3.
                var go = Scene.Box("Digital" + i, null, i * 2 - 5, -3, 1.5f, 1);
                return Scene.Add<DigitalClock>(go, "hourDisplay", Scene.Digits("H", go.transform),
                    "minuteDisplay", Scene.Digits("M", go.transform));
            }).ToArray();
        }

        /// <summary>
        /// The game is added after the controller and clocks exist, and the method returns once the
        /// first round's clocks are ready.
        /// </summary>
        private void Start(int toAsk, int lifes)
        {
            Scene.Add<ClockBeeGame>(Scene.Obj("Game"), "starsFX", Scene.Effect(), "lifeHud", Scene.Lives(lifes),
                "clockController", _controller, "digitalClocks", _clocks, "toAsk", toAsk);
            WaitReady();
        }

        private void WaitReady()
        {
            // It counts the ready lines logged so far and waits up to 3 for one more, so the same
            // wait serves the first round and each later one.
            var ready = Kit.Logs.Count(l => l == "Clocks ready!");
            Host.RunUntil(() => Kit.Logs.Count(l => l == "Clocks ready!") > ready, 3);
        }

        private static string Shown(DigitalClock clock)
        {
            // It formats both displays as zero-padded HH:MM, e.g. hour 7 and minute 5 give 07:05,
            // for comparison with the controller's string.
            return $"{Host.GetField<ObjectSequenceNumberDisplay>(clock, "hourDisplay").currentNumber:D2}:" +
                   $"{Host.GetField<ObjectSequenceNumberDisplay>(clock, "minuteDisplay").currentNumber:D2}";
        }

        [Fact]
        public void PickingTheMatchingClockToAskPlusOneTimesWins()
        {
            // With toAsk 1 the loop answers two rounds, because a win takes toAsk plus one correct
            // picks.
            Start(toAsk: 1, lifes: 1);
            for (var round = 0; round < 2; round++)
            {
                // Single also fails the test unless exactly one clock shows the analog time.
                Host.Click(_clocks.Single(c => Shown(c) == _controller.ToString()).gameObject);
                WaitReady();
            }
            Assert.Equal(1, Kit.RunToEnd(3));
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Exception"));
        }

        [Fact]
        public void WrongClocksUntilTheLivesRunOutLose()
        {
            Start(toAsk: 1, lifes: 2);
            // The wrong clocks are chosen once, before any click, so wrong[0] and wrong[1] stay
            // fixed.
            var wrong = _clocks.Where(c => Shown(c) != _controller.ToString()).ToArray();
            Host.Click(wrong[0].gameObject);
            // The wrong clock is off for the round: a second click costs nothing.
            Host.Click(wrong[0].gameObject);
            Assert.Null(Kit.Result);
            Host.Click(wrong[1].gameObject);
            // Kit.Result stays null while a life remains and becomes 0 once the second distinct
            // wrong clock takes the last one.
            Assert.Equal(0, Kit.Result);
        }

        [Fact]
        public void TheDecoyTimesDifferFromTheAnswerAndEachOther()
        {
            // More rounds than the eleven hour groups, so the hour pool refills on the way.
            Start(toAsk: 13, lifes: 1);
            for (var round = 0; round < 14; round++)
            {
                var shown = _clocks.Select(Shown).ToArray();
                // All six shown times must be distinct, and one of them must be the asked time.
                Assert.Equal(6, shown.Distinct().Count());
                Assert.Contains(_controller.ToString(), shown);
                Host.Click(_clocks.Single(c => Shown(c) == _controller.ToString()).gameObject);
                WaitReady();
            }
            Assert.Equal(1, Kit.RunToEnd(3));
        }
    }

    /// <summary>The thermometer game: the missing second term is stepped with + and - and checked.</summary>
    public class ThermometerSumTests
    {
        private readonly GameObject _add;
        private readonly GameObject _sub;
        private readonly GameObject _check;
        /// <summary>
        /// This ten-child sequence holds the player's chosen missing term: its index is the value 0
        /// to 9 that the buttons step.
        /// </summary>
        private readonly ObjectSequence _answer;
        private readonly ObjectSequenceNumberDisplay _first;
        private readonly ObjectSequenceNumberDisplay _result;
        private readonly ObjectSequence _operator;

        public ThermometerSumTests()
        {
            Kit.Reset();
            _add = Scene.Box("Add", null, -3, -4);
            _sub = Scene.Box("Sub", null, -1, -4);
            _check = Scene.Box("Check", null, 1, -4);
            _answer = Scene.Seq("Answer", null, 10);
            _first = Scene.Digits("First", null);
            _result = Scene.Digits("Result", null);
            // The child names + and - are what Answer reads to know the operation.
            _operator = Scene.Seq("Operator", null, "+", "-");
        }

        private void Start(int toAsk, int lifes)
        {
            // The first term runs 10 to 20, the second 0 to 9 and the result 1 to 29, e.g. 15 - 7
            // = 8 or 12 + 9 = 21.
            var generator = Scene.Add<SimpleCalcGenerator>(Scene.Obj("Generator"),
                "firstTermRange", new NumberRange { min = 10, max = 20 }, "secondTermRange", new NumberRange { min = 0, max = 9 },
                "resultRange", new NumberRange { min = 1, max = 29 });
            var equation = Scene.Add<TemperatureCalcEquation>(Scene.Obj("Equation"), "firstTerm", _first,
                "secondTerm", Scene.Seq("Second", null, 10), "operatorSequence", _operator, "resultTerm", _result,
                "questionMark", Scene.Obj("Question"), "squareHolder", Scene.Obj("Square"));
            Scene.Add<TemperatureMathCalcGame>(Scene.Obj("Game"), "starsFX", Scene.Obj("Stars"), "lifeHud", Scene.Lives(lifes),
                "thermometer", Scene.Add<Thermometer>(Scene.Obj("Bar")), "calcGenerator", generator,
                "calcEquation", equation, "temperatureToAddNumber", _answer, "tinoNumber", Scene.Digits("Tino", null),
                "addButton", _add, "subButton", _sub, "checkButton", _check, "toAsk", toAsk);
            // One frame lets the first calc appear before the displays are read.
            Host.Frame();
        }

        /// <summary>Reads the missing term from the equation shown, steps to it and checks.</summary>
        private void Answer(int offset = 0)
        {
            var plus = _operator.CurrentChild.name == "+";
            // It solves for the missing term from the shown numbers: 15 + ? = 21 gives 21 - 15 =
            // 6, and 15 - ? = 8 gives 15 - 8 = 7. The offset shifts the term to a wrong digit, and
            // % 10 wraps it, so 9 + 1 gives 0.
            var term = ((plus ? _result.currentNumber - _first.currentNumber : _first.currentNumber - _result.currentNumber) + offset) % 10;
            // Nine clicks are enough to cross 0 to 9, and the loop stops early once the index
            // matches.
            for (var i = 0; i < 9 && _answer.CurrentChildIndex != term; i++)
            {
                Host.Click(term > _answer.CurrentChildIndex ? _add : _sub);
            }
            Host.Click(_check);
        }

        private void AnswerRight()
        {
            // Calc lines are those containing =. Counting them first lets the wait end on a new
            // calc, or on a set result after the last round, when no new calc comes.
            var asked = Kit.Logs.Count(l => l.Contains("="));
            Answer();
            // The thermometer falls, then the next calc is logged.
            Host.RunUntil(() => Kit.Result != null || Kit.Logs.Count(l => l.Contains("=")) > asked, 5);
        }

        [Fact]
        public void RightAnswersForToAskRoundsWin()
        {
            Start(toAsk: 2, lifes: 1);
            for (var round = 0; round < 2; round++)
            {
                AnswerRight();
            }
            Assert.Equal(1, Kit.RunToEnd(1));
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Exception"));
        }

        [Fact]
        public void WrongChecksUntilTheLivesRunOutLose()
        {
            Start(toAsk: 2, lifes: 2);
            Answer(offset: 1);
            // The same wrong value checked again costs no second life.
            Host.Click(_check);
            Assert.Null(Kit.Result);
            // Offset 2 is one step past the first wrong value, so this is a different wrong
            // answer, and it costs the second life.
            Answer(offset: 2);
            Assert.Equal(0, Kit.Result);
        }

        [Fact]
        public void TheStepsStayWithinZeroToNine()
        {
            Start(toAsk: 2, lifes: 3);
            Host.Click(_sub);
            // Sub at 0 must leave index 0, and eleven Adds must stop at 9, so the stepper clamps
            // at both ends instead of wrapping.
            Assert.Equal(0u, _answer.CurrentChildIndex);
            for (var i = 0; i < 11; i++)
            {
                Host.Click(_add);
            }
            Assert.Equal(9u, _answer.CurrentChildIndex);
        }

        [Fact]
        public void ASubtractionShowsTheMinus()
        {
            // Twelve rounds give room for both operations, and the final count of 2 requires both
            // + and - to have been shown.
            Start(toAsk: 12, lifes: 1);
            var shown = new HashSet<string>();
            for (var round = 0; round < 12; round++)
            {
                // The game logs each calc it asks, e.g. "15-7=8".
                var calc = Kit.Logs.Last(l => l.Contains("="));
                shown.Add(_operator.CurrentChild.name);
                // The operator child on display must appear in the logged calc string.
                Assert.Contains(_operator.CurrentChild.name, calc);
                AnswerRight();
            }
            Assert.Equal(2, shown.Count);
        }
    }
}
