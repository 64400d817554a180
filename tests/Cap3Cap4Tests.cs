/*
 * Tests for a snake game, where number tiles must be eaten in ascending order, and for a keypad
 * arithmetic game that plants trees. Both classes build their scenes from prefabs and named fields
 * through the Scene and Host helpers, drive them with simulated keys, clicks and elapsed time, and
 * read the outcome from Kit.Result and Kit.Logs. The snake tests steer with a breadth-first search
 * over grid cells, so the head reaches each tile on a shortest legal path. TileProbe fills a
 * static list that each Build clears before use. The tree tests rebuild the whole scene in the
 * constructor, which xUnit runs once per test.
 */
using System.Collections.Generic;
using System.Linq;
using EduUtils.GameUtil;
using EduUtils.Visual;
using Example;
using Games.cap3.cap3game1;
using Games.cap4.cap4game3;
using MathUtil;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>Scene side: lets the test see the number tiles the board spawns (Awake runs in each copy).</summary>
    public class TileProbe : MonoBehaviour
    {
        /// <summary>
        /// Shared by every test in the process, so Build clears it before the board spawns
        /// anything; entries for eaten tiles stay behind as destroyed objects.
        /// </summary>
        public static readonly List<SnakeNumber> All = new List<SnakeNumber>();

        private void Awake()
        {
            // Awake runs in each spawned copy of the prefab, so every tile the board creates is
            // recorded here.
            All.Add(GetComponent<SnakeNumber>());
        }
    }

    public class SnakeGameTests
    {
        /// <summary>
        /// Steps and StepKeys are parallel: pressing StepKeys[i] should turn the head to Steps[i],
        /// that is up, down, left and right, using a mix of WASD and arrow keys.
        /// </summary>
        private static readonly (int x, int y)[] Steps = { (0, 1), (0, -1), (-1, 0), (1, 0) };
        private static readonly KeyCode[] StepKeys = { KeyCode.W, KeyCode.DownArrow, KeyCode.A, KeyCode.RightArrow };
        private SnakeController _snake;

        private void Build(int[] levels, int lifes, float speed = 10)
        {
            // Kit and the probe list are reset first so logs, results and tiles from an earlier
            // test are not counted here.
            Kit.Reset();
            TileProbe.All.Clear();
            var cell = Host.NewPrefab("Cell");
            cell.AddComponent<SpriteRenderer>();
            var segment = Host.NewPrefab("Segment");
            segment.tag = "Obstacle";
            segment.AddComponent<BoxCollider2D>().enabled = false;
            var tile = Host.NewPrefab("SnakeNumber");
            tile.tag = "Food";
            tile.AddComponent<BoxCollider2D>().isTrigger = true;
            tile.AddComponent<TileProbe>();
            Scene.Add<SnakeNumber>(tile, "numberDisplay", Scene.Digits("Digits", tile.transform));
            // The walls sit at x = ±9 and y = ±5, so the free cells are x in -8..8 and y in -4..4,
            // the same bounds FirstStep searches.
            Scene.Obj("GridArea").AddComponent<BoxCollider2D>().size = new Vector2(17, 9);
            foreach (var (x, y, w, h) in new[] { (9, 0, 1, 11), (-9, 0, 1, 11), (0, 5, 19, 1), (0, -5, 19, 1) })
            {
                Scene.Box("Wall", null, x, y, w, h).tag = "Wall";
            }
            var head = Scene.Obj("Snake");
            head.tag = "Player";
            head.AddComponent<BoxCollider2D>().isTrigger = true;
            _snake = Scene.Add<SnakeController>(head, "segmentPrefab", segment, "speed", speed);
            var board = Scene.Add<Board>(Scene.Obj("Board"), "snakeNumberPrefab", tile, "snakeController", _snake,
                "segmentPrefab", cell, "segmentColors", new[] { Color.white, new Color(0, 0, 0, 1) }, "parent", Scene.Obj("Cells").transform);
            Scene.Add<SnakeGameMain>(Scene.Obj("Game"), "lifeHUD", Scene.Lives(lifes), "starsFX", Scene.Effect(),
                "snakeController", _snake, "board", board, "levelSequence", levels);
            // One frame lets Awake and Start run on the new objects before a test reads the board.
            Host.Frame();
        }

        /// <summary>
        /// Rounds the world position to a whole cell; for example, (2.49, -0.6) becomes (2, -1).
        /// </summary>
        private static (int x, int y) CellOf(Component c) =>
            (Mathf.RoundToInt(c.transform.position.x), Mathf.RoundToInt(c.transform.position.y));

        /// <summary>
        /// Where drops destroyed tiles, which compare equal to null in Unity; sorting by Number
        /// makes index 0 the tile that must be eaten next.
        /// </summary>
        private static List<SnakeNumber> Tiles() => TileProbe.All.Where(t => t != null).OrderBy(t => t.Number).ToList();

        /// <summary>
        /// Steers the head onto the tile as a player does: after each move, the key of the first step
        /// of a shortest path of right-angle turns that keeps off the walls, the other tiles and the body.
        /// </summary>
        private void Eat(SnakeNumber target)
        {
            var goal = CellOf(target);
            // Only "Wrong number!" logs written after this point end the loop, so earlier wrong
            // eats in the same test do not stop it at once.
            var wrongs = Kit.Logs.Count(l => l == "Wrong number!");
            // An off-board start value makes the first pass always compute a step.
            var last = (99, 99);
            Host.RunUntil(() =>
            {
                var at = CellOf(_snake);
                // Steering once per new cell stops the same key from being pressed again every
                // frame while the head crosses a cell.
                if (at != last)
                {
                    last = at;
                    var d = Host.GetField<Vector2Int>(_snake, "direction");
                    var step = FirstStep(at, (d.x, d.y), goal);
                    // A result of -1 means no path exists, and no key is sent; a key is also
                    // skipped when the head already moves that way.
                    if (step >= 0 && Steps[step] != (d.x, d.y))
                    {
                        // The key is held for one frame, so the controller can see it go down and
                        // then up.
                        Host.KeyDown(StepKeys[step]);
                        Host.Frame();
                        Host.KeyUp(StepKeys[step]);
                    }
                }
                // The loop ends either when the target is eaten and destroyed, or when eating it
                // was judged wrong.
                return target == null || Kit.Logs.Count(l => l == "Wrong number!") > wrongs;
            }, 10);
        }

        /// <summary>
        /// Breadth-first search over (cell, heading) states. Reversing is never allowed, cells
        /// outside the walls are never entered, and the cells of the other tiles and the body are
        /// blocked; only the goal is left open. A state is skipped once its (cell, heading) pair
        /// has been reached, because the same cell reached with a different heading allows
        /// different next moves. Each queued state carries the index of the first step, which is
        /// returned when the goal is reached. Example: from (0,0) heading right toward (0,2), the
        /// search reaches (0,1) by going up first, then (0,2), so it returns 0 and the W key is
        /// pressed.
        /// </summary>
        private int FirstStep((int x, int y) from, (int x, int y) dir, (int x, int y) goal)
        {
            var blocked = new HashSet<(int, int)>(Tiles().Select(CellOf));
            blocked.UnionWith(Host.GetField<List<Transform>>(_snake, "_segments").Select(CellOf));
            blocked.Remove(goal);
            var seen = new HashSet<((int, int), (int, int))>();
            var queue = new Queue<((int x, int y) at, (int x, int y) dir, int first)>();
            queue.Enqueue((from, dir, -1));
            while (queue.Count > 0)
            {
                var (at, d, first) = queue.Dequeue();
                for (var i = 0; i < Steps.Length; i++)
                {
                    var next = (x: at.x + Steps[i].x, y: at.y + Steps[i].y);
                    if (Steps[i] == (-d.x, -d.y) || System.Math.Abs(next.x) > 8 || System.Math.Abs(next.y) > 4
                        || blocked.Contains(next) || !seen.Add((next, Steps[i])))
                    {
                        continue;
                    }
                    if (next == goal)
                    {
                        // first is -1 only at the start cell, which happens when the goal is next
                        // to the head.
                        return first < 0 ? i : first;
                    }
                    queue.Enqueue((next, Steps[i], first < 0 ? i : first));
                }
            }
            return -1;
        }

        [Fact]
        public void EatingEveryLevelInAscendingOrderWins()
        {
            // Each level value is the number of tiles spawned for that level: two, then three.
            var levels = new[] { 2, 3 };
            Build(levels, 3);
            foreach (var count in levels)
            {
                // Tiles are read only once the snake is moving, which the test takes as the sign
                // that the level's tiles exist.
                Host.RunUntil(() => _snake.IsMoving, 5);
                var tiles = Tiles();
                Assert.Equal(count, tiles.Count);
                Assert.All(tiles, t => Assert.InRange(t.Number, 31, 99));
                tiles.ForEach(Eat);
                Assert.Empty(Tiles());
            }
            // A result of 1 is a win once the game finishes.
            Assert.Equal(1, Kit.RunToEnd(5));
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Wrong") || l.Contains("Exception"));
        }

        [Fact]
        public void WrongTilesUntilNoLifeIsLeftLose()
        {
            // Two lives and three tiles: eating the highest tile first costs one life without
            // ending the game; eating the middle tile next costs the last life, so the result is
            // 0. Wrongly eaten tiles stay on the board, as the final count shows.
            Build(new[] { 3 }, 2);
            Eat(Tiles()[2]);
            Assert.Null(Kit.Result);
            Eat(Tiles()[1]);
            Assert.Equal(0, Kit.Result);
            Assert.Equal(3, Tiles().Count);
        }

        [Fact]
        public void AHigherTileFirstIsWrongAndTheLowestStaysNext()
        {
            Build(new[] { 3 }, 3);
            var tiles = Tiles();
            Eat(tiles[1]);
            // After a wrong tile the head is back at the origin, and one of three lives is gone.
            Assert.Equal((0, 0), CellOf(_snake));
            Assert.Equal(3, Tiles().Count);
            Assert.Equal(2, Host.GetField<int>(Object.FindObjectOfType<LifeHUD>(), "lifes"));
            // The list read before the wrong eat is reused, so the tiles are now eaten in
            // ascending order, and only the first wrong eat appears in the log.
            tiles.ForEach(Eat);
            Assert.Empty(Tiles());
            Assert.Single(Kit.Logs, l => l == "Wrong number!");
        }

        [Fact]
        public void TheSnakeTurnsOnlyAtRightAngles()
        {
            // Each Move presses one key, runs eight frames and returns the sign of the head's
            // displacement. A key for the opposite of the current heading leaves the heading
            // unchanged: LeftArrow while moving right, S while moving up, RightArrow while moving
            // left and W while moving down.
            Build(new[] { 1 }, 3, speed: 5);
            (int, int) Move(KeyCode key)
            {
                var from = CellOf(_snake);
                Host.PressKey(key);
                Host.Frames(8);
                var to = CellOf(_snake);
                return (System.Math.Sign(to.x - from.x), System.Math.Sign(to.y - from.y));
            }
            Assert.Equal((1, 0), Move(KeyCode.LeftArrow));
            Assert.Equal((1, 0), Move(KeyCode.D));
            Assert.Equal((0, 1), Move(KeyCode.UpArrow));
            Assert.Equal((0, 1), Move(KeyCode.S));
            Assert.Equal((-1, 0), Move(KeyCode.A));
            Assert.Equal((-1, 0), Move(KeyCode.RightArrow));
            Assert.Equal((0, -1), Move(KeyCode.DownArrow));
            Assert.Equal((0, -1), Move(KeyCode.W));
        }

        [Fact]
        public void AWallHitInTheFirstSecondSendsTheSnakeBackHeadingRight()
        {
            Build(new[] { 1 }, 3);
            // Removing every tile leaves nothing to eat, so only the wall can stop the snake on
            // its way up.
            Tiles().ForEach(t => Object.Destroy(t.gameObject));
            Host.PressKey(KeyCode.W);
            Host.RunUntil(() => Kit.Logs.Contains("Wall hit!"), 1);
            // After the wall hit, the first cell the head reaches is (1,0): it starts again from
            // the origin, heading right.
            Host.RunUntil(() => CellOf(_snake) != (0, 0), 1);
            Assert.Equal((1, 0), CellOf(_snake));
            // One more second checks that the reset does not raise an exception later.
            Host.RunSeconds(1);
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Exception"));
        }
    }

    public class PlantedTreeGameTests
    {
        private GameObject[] _keys;
        private GameObject _check;
        private ObjectSequenceNumberDisplay _first;
        private ObjectSequenceNumberDisplay _second;
        private ObjectSequence _sign;
        private ObjectSequence[] _slots;
        private ObjectSequence[] _trees;
        private LifeHUD _lives;

        /// <summary>
        /// Eleven keys in rows of four: for keys 0 to 9 the key index is the digit typed, and key
        /// 10 deletes, as the keypad test shows. Three result slots hold one digit each, with index
        /// 0 as the units. The trees stay inactive until an answer plants them, so activeSelf shows
        /// whether a tree was planted. Two lives are set in the HUD.
        /// </summary>
        public PlantedTreeGameTests()
        {
            Kit.Reset();
            var table = Scene.Obj("Table", null, 6.6f).transform;
            _keys = Enumerable.Range(0, 11).Select(i => Scene.Box("Key" + i, table, i % 4 - 1.5f, -1 - i / 4)).ToArray();
            _check = Scene.Box("Check", table, 2, -4);
            Scene.Obj("Tick", _check.transform).AddComponent<SpriteRenderer>();
            _slots = Enumerable.Range(0, 3).Select(i => Scene.Seq("Slot" + i, table, 10)).ToArray();
            _trees = Enumerable.Range(0, 2).Select(i => Scene.Seq("Tree" + i, null, "oak", "pine")).ToArray();
            var trunks = Enumerable.Range(0, 2).Select(i => Scene.Obj("Trunk" + i, null, -6 + 3 * i, -2)).ToArray();
            foreach (var tree in _trees)
            {
                tree.gameObject.SetActive(false);
            }
            var robot = Scene.Obj("Robot", null, -9, -3);
            var calc = Scene.Add<SimpleCalcGenerator>(Scene.Obj("Calc"), "firstTermRange", new NumberRange { min = 10, max = 99 },
                "secondTermRange", new NumberRange { min = 1, max = 99 }, "resultRange", new NumberRange { min = 0, max = 150 });
            Scene.Add<PlantedTreeMathGame>(Scene.Obj("Game"), "plantFX", Scene.Effect("PlantFX"), "lifeHud", _lives = Scene.Lives(2),
                "trees", _trees, "trunks", trunks, "tableTransform", table,
                "blinkers", Enumerable.Range(0, 3).Select(i => Scene.Obj("Blinker" + i, table, 1 - i)).ToArray(),
                "blinkTarget", Scene.Obj("Cursor", table).transform,
                "plantTreeRobot", Scene.Add<PlantTreeRobot>(robot, "treeSequence", Scene.Seq("Carried", robot.transform, "oak", "pine")),
                "calcGenerator", calc, "numerator", _first = Scene.Digits("First", table, 3),
                "denominator", _second = Scene.Digits("Second", table, 3), "resultSequences", _slots,
                "operatorSign", _sign = Scene.Seq("Sign", table, "plus", "minus"), "checkButton", _check, "tableKeys", _keys);
            Host.Frame();
        }

        /// <summary>
        /// Sign child 0 is taken as addition and any other index as subtraction.
        /// </summary>
        private int Expected() =>
            _sign.CurrentChildIndex == 0 ? _first.currentNumber + _second.currentNumber : _first.currentNumber - _second.currentNumber;

        private void Press(int key)
        {
            Host.Click(_keys[key]);
            // The pause after each click lets the key's effect finish before the next key.
            Host.RunSeconds(0.3f);
        }

        /// <summary>Types the digits as written on the keypad: the units first.</summary>
        private void Type(string digits)
        {
            foreach (var digit in digits.Reverse())
            {
                // Subtracting '0' turns a digit character into its key index; for "45", key 5 is
                // pressed first, then key 4.
                Press(digit - '0');
            }
        }

        private void Check()
        {
            Host.Click(_check);
            // 3.5 seconds covers the check and either the planting or the loss of a life.
            Host.RunSeconds(3.5f);
        }

        /// <summary>What the slots show, hundreds first; empty for a hidden slot.</summary>
        private string Shown() =>
            string.Concat(_slots.Reverse().Select(s => s.gameObject.activeSelf ? s.CurrentChildIndex.ToString() : ""));

        [Fact]
        public void RightAnswersPlantEveryTreeAndWin()
        {
            foreach (var tree in _trees)
            {
                // Expected is read again on each pass, because every tree comes with a new
                // calculation.
                Assert.InRange(Expected(), 0, 150);
                Type(Expected().ToString());
                Check();
                Assert.True(tree.gameObject.activeSelf);
            }
            Assert.Equal(1, Kit.Result);
            Assert.Equal(2, Host.GetField<int>(_lives, "lifes"));
        }

        [Fact]
        public void WrongAnswersUntilTheLivesRunOutLose()
        {
            // Both answers are off by a nonzero amount, so each one costs a life. After the first
            // wrong check, the slots are hidden again and the game goes on; the second uses up the
            // two lives.
            Type((Expected() + 1).ToString());
            Check();
            Assert.Null(Kit.Result);
            Assert.Equal("", Shown());
            Type((Expected() + 2).ToString());
            Check();
            Assert.Equal(0, Kit.Result);
            Assert.False(_trees[0].gameObject.activeSelf);
        }

        [Fact]
        public void TheKeypadTakesThreeDigitsAndTheLastKeyDeletes()
        {
            // Typing "4321" presses 1, 2, 3 and then 4. With three slots, the fourth digit is
            // dropped and "321" shows. Key 10 removes the last digit entered, and extra deletes on
            // empty slots leave them empty, after which a right answer still plants the first
            // tree.
            Type("4321");
            Assert.Equal("321", Shown());
            Press(10);
            Assert.Equal("21", Shown());
            Press(10);
            Assert.Equal("1", Shown());
            Type("5");
            Assert.Equal("51", Shown());
            Press(10);
            Press(10);
            Press(10);
            Assert.Equal("", Shown());
            Type(Expected().ToString());
            Check();
            Assert.True(_trees[0].gameObject.activeSelf);
        }

        [Fact]
        public void AResultWithTheWrongNumberOfDigitsIsWrong()
        {
            var expected = Expected();
            // Gives a string with the wrong number of digits: 47 becomes "047", which has the same
            // value but three digits, and 123 becomes "23".
            Type(expected < 100 ? "0" + expected : (expected % 100).ToString("00"));
            Check();
            Assert.Equal(1, Host.GetField<int>(_lives, "lifes"));
            Assert.False(_trees[0].gameObject.activeSelf);
            // The check button's collider is off once the wrong check is done, yet the next answer
            // can still be checked.
            Assert.False(_check.GetComponent<Collider2D>().enabled);
            Type(expected.ToString());
            Check();
            Assert.True(_trees[0].gameObject.activeSelf);
        }

        /// <summary>
        /// Walks the columns from the units up and returns true at the first column that overflows
        /// past 9 when adding, or goes below 0 when subtracting. Example: 38 + 25 gives 8 + 5 = 13,
        /// so true; 47 - 23 gives 4 and then 2, so false.
        /// </summary>
        private static bool Carries(int a, int b, bool add)
        {
            for (var carry = 0; a > 0 || b > 0; a /= 10, b /= 10)
            {
                var column = add ? a % 10 + b % 10 + carry : a % 10 - b % 10 - carry;
                carry = column > 9 || column < 0 ? 1 : 0;
                if (carry == 1)
                {
                    return true;
                }
            }
            return false;
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void TheGeneratorHonoursItsRangesAndCarryingOptions(bool canCarry, bool mustCarry)
        {
            // Two cases: no carry allowed, and a carry required. After Configure, sixty generated
            // sums must stay in every range and must carry exactly when mustCarry is set.
            var generator = Scene.Add<SimpleCalcGenerator>(Scene.Obj("Generator"), "useSubstraction", true,
                "canHaveTrecere", canCarry, "mustHaveTrecere", mustCarry, "firstTermRange", new NumberRange { min = 20, max = 89 },
                "secondTermRange", new NumberRange { min = 5, max = 60 }, "resultRange", new NumberRange { min = 10, max = 99 });
            generator.Configure();
            for (var i = 0; i < 60; i++)
            {
                var calc = generator.GenerateCalc();
                Assert.InRange(calc.FirstTerm, 20, 89);
                Assert.InRange(calc.SecondTerm, 5, 60);
                Assert.InRange(calc.getResult(), 10, 99);
                Assert.Equal(mustCarry, Carries(calc.FirstTerm, calc.SecondTerm, calc.operation == MathOperation.ADDITION));
            }
        }
    }
}
