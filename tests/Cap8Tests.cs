/*
 * Drives three game scenes through simulated input and checks how each one ends: a cannon shooting
 * letter targets, a wheel of recycling bins turned under falling waste, and a ball-sorting puzzle.
 * Each test class builds its whole scene in its constructor. The constructor calls Kit.Reset first
 * and seeds Unity's Random, so the random dealing repeats from run to run. The tests then click,
 * press keys and advance frames through Host, polling with RunUntil and a time limit. They judge
 * the outcome by Kit.Result, where 1 marks a win and 0 a loss, and by the lines in Kit.Logs. The
 * ball-sort tests solve each dealt level with a breadth-first search before clicking the moves in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EduUtils.Visual;
using Example;
using Games.cap8.cap8game1;
using Games.cap8.cap8game2;
using Games.cap8.cap8game3;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

namespace Program.Tests
{
    /// <summary>
    /// Builds a cannon ringed by spawn points, with two categories of seven words and two lives,
    /// then shoots letters or decoys at it.
    /// </summary>
    public class LetterCannonTests
    {
        // The game's words in its order; the templates spell them without spaces.
        private static readonly string[][] Words =
        {
            new[] { "zimbru", "râs", "jder", "castor", "mistreț", "egretă", "pelican" },
            new[] { "cerbcarpatin", "cocoșdemunte", "caprăneagră", "pisicăsălbatică", "vulturpleșuv", "stârcroșu", "broascățestoasă" }
        };

        /// <summary>
        /// Lists every distinct upper-case letter of both word lists in first-seen order, named
        /// "g_&lt;index&gt;_&lt;letter&gt;" so each name is unique. For example, "zimbru" gives
        /// g_0_Z through g_5_U. These names become the children of the letter target and of every
        /// template slot.
        /// </summary>
        private static readonly string[] Glyphs = Words.SelectMany(w => w).SelectMany(w => w.ToUpper()).Distinct()
            .Select((c, i) => "g_" + i + "_" + c).ToArray();

        private readonly Cannon _cannon;
        private readonly Transform[] _points;

        public LetterCannonTests()
        {
            // Reset comes first because every assertion reads Kit.Result and Kit.Logs as the
            // outcome of this one test.
            Kit.Reset();
            // Seed 3 fixes which words and targets the game picks, so the word-count bounds in the
            // tests hold on every run.
            Random.InitState(3);
            var target = Host.NewPrefab("Target");
            target.tag = "letter";
            // The letter target's own sequence holds one child per glyph, and the three decoys
            // follow as a second sequence under the same target.
            var glyphs = Scene.Seq("Letter", target.transform, Glyphs);
            Scene.Seq("Decoy", target.transform, 3);
            target.AddComponent<BoxCollider2D>();
            Host.SetField(target.AddComponent<EllipseLetter>(), "letterSequence", glyphs);
            // The shot is a small trigger box with a Projectile whose rb field points at its own
            // Rigidbody2D.
            var shot = Host.NewPrefab("Shot");
            shot.tag = "bullet";
            var box = shot.AddComponent<BoxCollider2D>();
            box.size = new Vector2(.2f, .2f);
            box.isTrigger = true;
            var projectile = shot.AddComponent<Projectile>();
            projectile.rb = shot.AddComponent<Rigidbody2D>();
            var cannon = Scene.Obj("Cannon");
            // Shots leave from the cannon's own transform at speed 20. The spawn points built next
            // lie 6 units from the origin, 20° apart: point 0 is at (6, 0) and point 9 at (-6, 0).
            _cannon = Scene.Add<Cannon>(cannon, "projectileSpeed", 20f, "spawnPoint", cannon.transform, "projectilePrefab", projectile);
            // 18 points around the cannon: a word's 15 letters and 3 decoys, no shot crossing another target.
            _points = Enumerable.Range(0, 18).Select(i => Scene.Obj("Point" + i, null,
                6 * (float)Math.Cos(i * Math.PI / 9), 6 * (float)Math.Sin(i * Math.PI / 9)).transform).ToArray();
            var images = Scene.Obj("Images");
            // Seven images per category, one for each of the seven words in the matching list.
            Scene.Seq("Category1", images.transform, 7);
            Scene.Seq("Category2", images.transform, 7);
            Scene.Add<AnimalLetterMatchGame>(Scene.Obj("Game"), "starsFX", Scene.Effect(), "lifeHud", Scene.Lives(2),
                "firstCategoryWordSequences", Templates(Words[0]), "secondCategoryWordSequences", Templates(Words[1]),
                "imageSequence", Scene.Add<ObjectSequence>(images), "letterSequence", target, "cannon", _cannon,
                "spawnPoints", _points);
        }

        /// <summary>
        /// Makes one template per word, each with one slot per character, and every slot holds all
        /// the glyphs. For example, "râs" gets slot0 to slot2. The returned sequence lists the
        /// templates in word order.
        /// </summary>
        private static ObjectSequence Templates(string[] words)
        {
            var root = Scene.Obj("Templates");
            foreach (var word in words)
            {
                var template = Scene.Obj(word, root.transform);
                var slots = word.Select((c, i) => Scene.Seq("slot" + i, template.transform, Glyphs)).ToArray();
                Scene.Add<WordCreatorHelper>(template, "word", word, "letters", slots);
            }
            return Scene.Add<ObjectSequence>(root);
        }

        /// <summary>
        /// A child index of 0 counts as a letter target and any other index as a decoy. The null
        /// check drops targets a hit has already destroyed, since Unity's == treats them as null.
        /// </summary>
        private EllipseLetter[] Targets(bool letters)
        {
            return _points.SelectMany(p => p.GetComponentsInChildren<EllipseLetter>())
                .Where(t => t != null && (t.CurrentChildIndex == 0) == letters).ToArray();
        }

        private void Shoot(EllipseLetter target)
        {
            // The scene's animation turns the cannon; the player clicks when it points at the target.
            var d = target.transform.position - _cannon.transform.position;
            // Atan2 gives the angle from +x, and subtracting 90° makes a target straight above the
            // cannon, with d = (0, 6), give a rotation of 0. A target at (6, 0) gives -90°.
            _cannon.transform.rotation = Quaternion.Euler(0, 0, (float)(Math.Atan2(d.y, d.x) * 180 / Math.PI) - 90);
            Host.Click(new Vector2(0, -9));
            // The target is destroyed by the hit; waits up to 2 for that, then fails the test if
            // it never happens.
            Host.RunUntil(() => target == null, 2);
            Assert.True(target == null);
        }

        /// <summary>
        /// One "Word: " log line is written per word shown, so this count is the number of the word
        /// now in play.
        /// </summary>
        private static int WordsShown => Kit.Logs.Count(l => l.StartsWith("Word: "));

        [Fact]
        public void ShootingEveryLetterOfEveryWordWins()
        {
            // Stops once a result exists. Six words is an upper bound on the loop, not a number
            // the game must reach.
            for (var word = 1; Kit.Result == null && word <= 6; word++)
            {
                Host.RunUntil(() => WordsShown == word, 5);
                foreach (var target in Targets(letters: true))
                {
                    Shoot(target);
                }
                // After the last letter, either the game ends or the next word appears.
                Host.RunUntil(() => Kit.Result != null || WordsShown > word, 5);
            }
            Assert.Equal(1, Kit.Result);
            // Seed 3 wins after three to five words.
            Assert.InRange(WordsShown, 3, 5);
            // Spaces are removed from the last shown word before it is compared, since the list
            // spells words without them. A match shows the game had reached the second category.
            Assert.Contains(Words[1], w => Kit.Logs.Last(l => l.StartsWith("Word: ")).Replace(" ", "") == "Word:" + w);
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Bad!") || l.Contains("Exception"));
        }

        [Fact]
        public void ShootingDecoysUntilTheLivesRunOutLoses()
        {
            // With two lives, the first decoy hit leaves the game running and the second ends it
            // with 0.
            Host.RunUntil(() => WordsShown == 1, 5);
            var decoys = Targets(letters: false);
            Shoot(decoys[0]);
            Assert.Null(Kit.Result);
            Shoot(decoys[1]);
            Assert.Equal(0, Kit.Result);
        }
    }

    /// <summary>
    /// Four bins on a clickable wheel each show one kind of waste, and at most three wastes fall
    /// toward the wheel.
    /// </summary>
    public class RecyclerTests
    {
        private readonly GameObject _wheel;
        private readonly Dumpster[] _bins = new Dumpster[4];

        public RecyclerTests()
        {
            Kit.Reset();
            Random.InitState(7);
            // The wheel is a root turning about (0, -5); bin 0 on top, nearest the centre, then clockwise.
            _wheel = Scene.Box("Wheel", null, 0, -5, 3, 3);
            // Bin i sits at (2 sin 90i°, 2 cos 90i°) on the wheel: bin 0 at (0, 2), bin 1 at (2,
            // 0), bin 2 at (0, -2) and bin 3 at (-2, 0). Bin 0 therefore lies at world (0, -3),
            // the point nearest the centre.
            for (var i = 0; i < 4; i++)
            {
                var bin = Scene.Obj("Bin" + i, _wheel.transform, 2 * (float)Math.Sin(i * Math.PI / 2), 2 * (float)Math.Cos(i * Math.PI / 2));
                var kinds = Scene.Obj("Kinds", bin.transform);
                for (var k = 0; k < 4; k++)
                {
                    Scene.Obj("kind" + k, kinds.transform);
                }
                // Each bin's kinds sequence starts at child i, so bin i shows kind i.
                _bins[i] = Scene.Add<Dumpster>(bin, "sequence", Scene.Add<ObjectSequence>(kinds, "currentChildIndex", i));
            }
            var wheel = Scene.Add<DumpstersWheel>(_wheel, "otherWheels", new Transform[0], "dumpsters", _bins);
            var waste = Host.NewPrefab("Waste");
            for (var k = 0; k < 4; k++)
            {
                new GameObject("kind" + k).transform.SetParent(waste.transform);
            }
            // Waste travels from (-8, 2) to (0, 2). At most three wastes are spawned, and there
            // are two lives.
            Scene.Add<RecyclerGame>(Scene.Obj("Game"), "starsFX", Scene.Effect(), "lifeHud", Scene.Lives(2),
                "dumpstersWheel", wheel, "spawnPoint", Scene.Obj("Spawn", null, -8, 2).transform,
                "endPoint", Scene.Obj("End", null, 0, 2).transform, "wastePrefab", waste.AddComponent<ObjectSequence>(),
                "spawnRate", 4f, "maxWasteCount", 3, "spawnTime", .5f);
        }

        private Dumpster Current => _wheel.GetComponent<DumpstersWheel>().CurrentDumpster;

        /// <summary>
        /// Waits up to 5 for a spawned copy of the prefab, which Unity's Instantiate names
        /// "Waste(Clone)".
        /// </summary>
        private static ObjectSequence NextWaste()
        {
            Host.RunUntil(() => GameObject.Find("Waste(Clone)") != null, 5);
            return GameObject.Find("Waste(Clone)").GetComponent<ObjectSequence>();
        }

        [Fact]
        public void TurningTheRightBinUnderEveryWasteWins()
        {
            var kinds = new List<uint>();
            while (Kit.Result == null)
            {
                var waste = NextWaste();
                kinds.Add(waste.CurrentChildIndex);
                // Each click turns the wheel a quarter, and 0.6 s lets the turn finish before the
                // bin is checked again.
                while (Current.CurrentIndex != waste.CurrentChildIndex)
                {
                    Host.Click(_wheel);
                    Host.RunSeconds(.6f);
                }
                // The waste is destroyed once it lands, which frees the name for the next search.
                Host.RunUntil(() => waste == null, 3);
            }
            Assert.Equal(1, Kit.Result);
            // Exactly three wastes, matching maxWasteCount.
            Assert.Equal(3, kinds.Count);
            Assert.True(kinds.Distinct().Count() > 1);
        }

        [Fact]
        public void WasteOfOtherKindsLandingInTheSameBinLoses()
        {
            // With no input, every waste lands in whichever bin is current, so two wrong kinds use
            // up both lives within 30.
            Assert.Equal(0, Kit.RunToEnd(30));
            Assert.Equal(2, Kit.Logs.Count(l => l == "Incorrect"));
            // The game is over: no more waste comes.
            Host.RunSeconds(15);
            Assert.Equal(2, Kit.Logs.Count(l => l == "Incorrect"));
            Assert.Null(GameObject.Find("Waste(Clone)"));
        }

        [Fact]
        public void TheCurrentBinIsTheOneNearestTheCentreAfterATurn()
        {
            // One frame lets the wheel choose its current bin.
            Host.Frame();
            Assert.Same(_bins[0], Current);
            // A click or A/Left turns anticlockwise, D/Right clockwise, a quarter each.
            var turns = new (KeyCode? key, int bin)[] { (null, 1), (KeyCode.D, 0), (KeyCode.RightArrow, 3), (KeyCode.A, 0), (KeyCode.LeftArrow, 1) };
            foreach (var (key, bin) in turns)
            {
                if (key == null)
                {
                    Host.Click(_wheel);
                }
                else
                {
                    Host.PressKey(key.Value);
                }
                Host.RunSeconds(.6f);
                Assert.Same(_bins[bin], Current);
                Assert.Equal(_bins.Min(b => b.Position.magnitude), Current.Position.magnitude);
                // After every quarter turn the current bin rests at y = -5 + 2 = -3.
                Assert.InRange(Current.Position.y, -3.01f, -2.99f);
            }
        }
    }

    /// <summary>
    /// Plays the ball-sort puzzle with four-slot tubes and four colours, reading the dealt balls
    /// straight from private fields.
    /// </summary>
    public class BallSortTests
    {
        private readonly GameObject _stars;
        private readonly BallTubesLevel _level;
        private BallSortPuzzleGame _game;

        public BallSortTests()
        {
            Kit.Reset();
            Random.InitState(7);
            _stars = Scene.Obj("Stars");
            // The inactive Stars object becomes active when a level is complete, so the tests use
            // it as that signal.
            _stars.SetActive(false);
            var ball = Host.NewPrefab("Ball");
            for (var c = 0; c < 4; c++)
            {
                new GameObject("colour" + c).transform.SetParent(ball.transform);
            }
            var tube = Host.NewPrefab("Tube");
            tube.AddComponent<BoxCollider2D>().size = new Vector2(1, 4.4f);
            var slots = new Transform[4];
            for (var i = 0; i < 4; i++)
            {
                slots[i] = new GameObject("Slot" + i).transform;
                slots[i].SetParent(tube.transform);
                // Slots sit 1 apart at local y -1.5, -0.5, 0.5 and 1.5, inside the tube's 4.4-high
                // collider.
                slots[i].localPosition = new Vector3(0, i - 1.5f, 0);
            }
            Host.SetField(tube.AddComponent<BallTube>(), "ballPositions", slots);
            _level = Host.NewPrefab("Level").AddComponent<BallTubesLevel>();
            Scene.Set(_level, "swapSpeed", 20f, "ballPrefab", ball.AddComponent<ObjectSequence>(), "ballTubePrefab", tube.GetComponent<BallTube>());
        }

        /// <summary>
        /// Reads the arguments as triples of tube count, ball count and colour count. For example,
        /// (3, 8, 2, 4, 8, 2, 4, 8, 3) makes three levels, and any leftover values past the last
        /// full triple are ignored.
        /// </summary>
        private void Start(params int[] configs)
        {
            var levels = new TubeLevelConfig[configs.Length / 3];
            for (var i = 0; i < levels.Length; i++)
            {
                levels[i] = new TubeLevelConfig { tubeCount = configs[3 * i], ballCount = configs[3 * i + 1], colorCount = configs[3 * i + 2] };
            }
            _game = Scene.Add<BallSortPuzzleGame>(Scene.Obj("Game"), "_levelChangeDelay", .5f, "stars", _stars, "level", _level, "tubeLevelConfigs", levels);
            Host.Frame();
        }

        private BallTubesLevel Level => Host.GetField<BallTubesLevel>(_game, "_currentLevel");

        private List<BallTube> Tubes => Host.GetField<List<BallTube>>(Level, "_tubes");

        /// <summary>
        /// Gives each ball's colour index in the tube's list order. The solver treats the last
        /// entry as the top ball.
        /// </summary>
        private static List<uint> Balls(BallTube tube) => Host.GetField<List<ObjectSequence>>(tube, "_balls").Select(b => b.CurrentChildIndex).ToList();

        private void Click(BallTube tube)
        {
            Host.Click(tube.gameObject);
            // Waits until the level accepts the next click, or until the stars show that the level
            // is finished.
            Host.RunUntil(() => Level.CanSwap || _stars.activeSelf, 5);
        }

        /// <summary>The fewest moves (from, to) that leave every non-empty tube holding one colour.</summary>
        private static List<(int, int)> Solve(List<List<uint>> start)
        {
            // Searches breadth-first, so the first solved state dequeued is reached in the fewest
            // moves. Each queue entry carries its own copy of the tubes along with the moves that
            // led to it.
            var queue = new Queue<(List<List<uint>> state, List<(int, int)> moves)>();
            var seen = new HashSet<string>();
            queue.Enqueue((start, new List<(int, int)>()));
            while (queue.Count > 0)
            {
                var (state, moves) = queue.Dequeue();
                // Empty tubes pass this check because All on an empty list is true.
                if (state.All(t => t.All(c => c == t[0])))
                {
                    return moves;
                }
                for (var i = 0; i < state.Count; i++)
                {
                    for (var j = 0; j < state.Count; j++)
                    {
                        // A move needs a different, non-empty source tube and a target holding
                        // fewer than four balls.
                        if (i == j || state[i].Count == 0 || state[j].Count == 4)
                        {
                            continue;
                        }
                        var next = state.Select(t => t.ToList()).ToList();
                        next[j].Add(next[i][^1]);
                        next[i].RemoveAt(next[i].Count - 1);
                        // Each state is keyed by its tubes joined into a string, so an arrangement
                        // reached again by another path is not queued twice.
                        if (seen.Add(string.Join("|", next.Select(t => string.Join(",", t)))))
                        {
                            queue.Enqueue((next, moves.Append((i, j)).ToList()));
                        }
                    }
                }
            }
            // Null means no sequence of moves sorts the tubes.
            return null;
        }

        [Fact]
        public void SolvingEveryLevelWins()
        {
            // The last level's colours have 3, 3 and 2 balls: no tube of one colour is full.
            Start(3, 8, 2, 4, 8, 2, 4, 8, 3);
            for (var level = 0; level < 3; level++)
            {
                Host.RunUntil(() => Level.CanSwap, 5);
                var tubes = Tubes;
                foreach (var (from, to) in Solve(tubes.Select(Balls).ToList()))
                {
                    Click(tubes[from]);
                    Click(tubes[to]);
                }
                Assert.True(_stars.activeSelf);
            }
            // With all three levels cleared, the game ends with 1 within 5.
            Assert.Equal(1, Kit.RunToEnd(5));
            Assert.Equal(3, Kit.Logs.Count(l => l == "Level Complete"));
        }

        [Fact]
        public void ABallCannotBeDroppedIntoAFullTube()
        {
            // Two tubes and eight balls fill both tubes, so ball 3 of tube 0 exists and tube 1 has
            // no room.
            Start(2, 8, 2);
            var tubes = Tubes;
            var ball = Host.GetField<List<ObjectSequence>>(tubes[0], "_balls")[3];
            var before = tubes.Select(Balls).ToList();
            Click(tubes[0]);
            // Clicking tube 0 lifts its ball 3 to y = 4.
            Assert.Equal(4, ball.transform.position.y, 3);
            Click(tubes[1]);
            Host.RunSeconds(1);
            // Clicking the full tube leaves the lifted ball in place and changes no tube's
            // contents.
            Assert.Equal(4, ball.transform.position.y, 3);
            Assert.Equal(before, tubes.Select(Balls));
            Click(tubes[0]);
            Assert.Equal(before, tubes.Select(Balls));
            // Clicking the source tube again sets the ball back down at that tube's next position.
            Assert.Equal(tubes[0].GetNextPosition().y, ball.transform.position.y, 3);
        }

        [Theory]
        [InlineData(5, 12, 3)]
        [InlineData(3, 7, 2)]
        [InlineData(2, 6, 1)]
        public void InitLevelDealsTheBallsOfTheColoursOverTheTubes(int tubeCount, int ballCount, int colorCount)
        {
            Start(tubeCount, ballCount, colorCount);
            var tubes = Tubes;
            Assert.Equal(tubeCount, tubes.Count);
            Assert.All(tubes, t => Assert.InRange(Balls(t).Count, 1, 4));
            var colours = tubes.SelectMany(Balls).GroupBy(c => c).ToList();
            Assert.Equal(colorCount, colours.Count);
            Assert.Equal(ballCount, colours.Sum(c => c.Count()));
            // Each colour's count lies between the floor and the ceiling of ballCount /
            // colorCount: 7 balls in 2 colours gives 3 or 4, and 12 in 3 gives exactly 4.
            Assert.All(colours, c => Assert.InRange(c.Count(), ballCount / colorCount, (ballCount + colorCount - 1) / colorCount));
        }
    }
}
