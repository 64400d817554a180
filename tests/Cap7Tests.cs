/*
 * Tests a wind-turbine sum game and a pipe-turning game, building each scene through Scene helpers
 * and seeding UnityEngine.Random so rounds repeat. The wind tests read the asked calc from the
 * active holder or from the game's private _currentCalc field, then click the turbine that shows
 * the answer or a wrong one. The pipe tests work out each pipe's open sides from where its end
 * colliders lie. They search the grid depth-first for a way from the robot's row to the exit and
 * turn pipes by clicking them, then check lighting, the win, the click sounds and the path
 * generator.
 */
using System.Collections.Generic;
using System.Linq;
using EduUtils.GameUtil;
using EduUtils.Visual;
using Games.cap7.cap7game1;
using MathUtil;
using UnityEngine;
using Xunit;
using static Example.Scene;

namespace Program.Tests
{
    public class WindEnergyTests
    {
        private WindEnergyCalcGame _game;
        private WindElement[] _turbines;
        private CalcHolder[] _holders;
        private GameObject[] _lights;

        private void Build(int toAsk, int lifes, int maxTerm)
        {
            Kit.Reset();
            // A fixed seed of 9 makes every draw through UnityEngine.Random follow the same
            // sequence on each run.
            Random.InitState(9);
            _turbines = new WindElement[3];
            for (var i = 0; i < 3; i++)
            {
                // The turbines are 2 by 3 boxes three units apart, at x = -3, 0 and 3 along y =
                // -2.
                var t = Box("turbine" + i, null, i * 3 - 3, -2, 2, 3);
                _turbines[i] = Add<WindElement>(t, "speed", 0.5f, "propellerTransform", Obj("propeller", t.transform),
                    "scalingBar", Add<ScalingBar>(Obj("bar", t.transform)), "numberDisplay", Digits("number", t.transform));
            }
            _holders = new CalcHolder[4];
            for (var i = 0; i < 4; i++)
            {
                var h = Obj("holder" + i);
                // There are four holders, each with two term displays and a two-child operator
                // sequence in which index 1 is minus; exactly one holder is expected to be active
                // per round.
                _holders[i] = Add<CalcHolder>(h, "firstNumberDisplay", Digits("first", h.transform),
                    "secondNumberDisplay", Digits("second", h.transform), "operatorSequence", Seq("op", h.transform, "+", "-"));
            }
            // The city lights start inactive, and the win test counts the active ones.
            _lights = Enumerable.Range(0, 3).Select(i => Obj("light" + i)).ToArray();
            foreach (var light in _lights)
            {
                light.SetActive(false);
            }
            // The result range is one wider than the term ranges: it runs 0 to maxTerm + 1.
            var generator = Add<SimpleCalcGenerator>(Obj("generator"),
                "firstTermRange", new NumberRange { min = 0, max = maxTerm },
                "secondTermRange", new NumberRange { min = 0, max = maxTerm },
                "resultRange", new NumberRange { min = 0, max = maxTerm + 1 });
            _game = Add<WindEnergyCalcGame>(Obj("game"), "starsFX", Effect(), "lifeHud", Lives(lifes),
                "calcTransform", Obj("calc box"), "cityLights", _lights, "calcGenerator", generator,
                "windElements", _turbines, "calcBoxDisplay", Add<CalcBoxDisplay>(Obj("box"), "calcHolders", _holders),
                "toAsk", toAsk);
            Host.Frame();
        }

        /// <summary>
        /// This returns the turbine numbers in turbine order, read from each turbine's private
        /// numberDisplay.
        /// </summary>
        private int[] Numbers() => _turbines.Select(t => Host.GetField<ObjectSequenceNumberDisplay>(t, "numberDisplay").currentNumber).ToArray();

        /// <summary>
        /// It returns the first turbine showing the number, and throws when none does, which fails
        /// the test.
        /// </summary>
        private WindElement Turbine(int number) => _turbines.First(t => Host.GetField<ObjectSequenceNumberDisplay>(t, "numberDisplay").currentNumber == number);

        [Fact]
        public void PressingTheTurbineOfTheShownSumEachRoundWins()
        {
            Build(toAsk: 2, lifes: 1, maxTerm: 15);
            for (var round = 0; round < 2; round++)
            {
                // Single fails unless exactly one holder is active.
                var holder = _holders.Single(h => h.gameObject.activeSelf);
                int first = Host.GetField<ObjectSequenceNumberDisplay>(holder, "firstNumberDisplay").currentNumber;
                int second = Host.GetField<ObjectSequenceNumberDisplay>(holder, "secondNumberDisplay").currentNumber;
                var minus = Host.GetField<ObjectSequence>(holder, "operatorSequence").CurrentChildIndex == 1;
                // For 9 - 4 this picks the turbine showing 5, and for 6 + 3 the one showing 9.
                Host.Click(Turbine(minus ? first - second : first + second).gameObject);
                Host.RunSeconds(1.2f);
            }
            Assert.Equal(1, Kit.RunToEnd(5));
            // Two lights must be on after the two rounds.
            Assert.Equal(2, _lights.Count(l => l.activeSelf));
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Exception"));
        }

        [Fact]
        public void EachWrongTurbineCostsOneLifeOnceUntilTheLivesRunOut()
        {
            Build(toAsk: 3, lifes: 2, maxTerm: 15);
            // The asked result is taken from the game's private calc rather than worked out from
            // the holder.
            int result = Host.GetField<SimpleCalc>(_game, "_currentCalc").getResult();
            // A turbine counts as wrong when its entry in Numbers(), matched by IndexOf, differs
            // from the result.
            var wrong = _turbines.Where(t => Numbers()[System.Array.IndexOf(_turbines, t)] != result).ToArray();
            Host.Click(wrong[0].gameObject);
            // Clicking the same wrong turbine again must leave Result null with one of two lives
            // left, so only distinct wrong picks cost lives.
            Host.Click(wrong[0].gameObject);
            Assert.Null(Kit.Result);
            Host.Click(wrong[1].gameObject);
            Assert.Equal(0, Kit.Result);
        }

        [Fact]
        public void DecoysStayNearTheResultAndTheOperatorShowsMinusForASubtraction()
        {
            // A maxTerm of 5 keeps results small, so results of 1 or 2, which use the other decoy
            // bounds, get a chance in twelve rounds; the test asserts at least one came up.
            Build(toAsk: 12, lifes: 1, maxTerm: 5);
            bool sawSubtraction = false, sawSmallResult = false;
            for (var round = 0; round < 12; round++)
            {
                var calc = Host.GetField<SimpleCalc>(_game, "_currentCalc");
                int result = calc.getResult();
                var subtraction = calc.operation == MathOperation.SUBTRACTION;
                var holder = _holders.Single(h => h.gameObject.activeSelf);
                // The operator index must be 1 exactly when the calc is a subtraction.
                Assert.Equal(subtraction ? 1u : 0u, Host.GetField<ObjectSequence>(holder, "operatorSequence").CurrentChildIndex);
                sawSubtraction |= subtraction;
                sawSmallResult |= result == 1 || result == 2;

                var decoys = Numbers().Where(n => n != result).ToArray();
                // There must be two decoys, neither equal to the result nor to each other.
                Assert.Equal(2, decoys.Distinct().Count());
                // A result of 5 allows decoys 3 to 7, a result of 2 allows 0 to 6, and a result of
                // 0 allows 0 to 4.
                int min = result > 2 ? result - 2 : 0, max = result > 2 ? result + 2 : result + 4;
                Assert.All(decoys, d => Assert.InRange(d, min, max));
                Host.Click(Turbine(result).gameObject);
                Host.RunSeconds(1.2f);
            }
            Assert.Equal(1, Kit.RunToEnd(5));
            Assert.True(sawSubtraction && sawSmallResult);
        }
    }
}

namespace Program.Tests
{
    public class PipeGameTests
    {
        /// <summary>
        /// The grid has 3 rows by 4 columns, with the robot at the left of column 0 and the exit at
        /// the right of the bottom-right cell.
        /// </summary>
        private const int Rows = 3, Cols = 4;
        private PipeGame _game;
        private GridRep _grid;
        private ObjectSequence _robot;
        private ScalingBar _bottom;

        // Sides clockwise: up, right, down, left; a click turns a pipe a quarter clockwise (side + 1).
        private static readonly Vector2Int[] Step = { new Vector2Int(-1, 0), new Vector2Int(0, 1), new Vector2Int(1, 0), new Vector2Int(0, -1) };

        /// <summary>One pipe shape: an ObjectSequence of the unlit and lit views, with its two end colliders.</summary>
        private static void Shape(string name, Transform parent, Vector2 end0, Vector2 end1)
        {
            // The shape stays inactive until its views and colliders exist. Unity defers Awake for
            // components added to an inactive object until activation, so the ObjectSequence
            // starts with both views in place.
            var go = Obj(name, parent);
            go.SetActive(false);
            Obj("off", go.transform).AddComponent<SpriteRenderer>();
            Obj("on", go.transform).AddComponent<SpriteRenderer>();
            foreach (var end in new[] { end0, end1 })
            {
                var box = go.AddComponent<BoxCollider2D>();
                box.size = new Vector2(0.2f, 0.2f);
                // The end colliders sit half a unit from the centre: at left and right for the
                // straight pipe, and at left and down for the corner.
                box.offset = end;
            }
            go.AddComponent<ObjectSequence>();
            go.SetActive(true);
        }

        private void Build(int toAsk, int seed)
        {
            Kit.Reset();
            Random.InitState(seed);
            var grid = Obj("grid");
            for (var r = 0; r < Rows; r++)
            {
                // Row r lies at y = -r and column c at x = c, so a higher row number is lower on
                // screen, matching Step's down of row + 1.
                var row = Obj("row" + r, grid.transform, 0, -r);
                for (var c = 0; c < Cols; c++)
                {
                    var cell = Box("pipe" + r + c, row.transform, c);
                    var shapes = Obj("shapes", cell.transform);
                    // Each cell's shape holder is built inactive too, and is activated only after
                    // both shapes and the Pipe are added.
                    shapes.SetActive(false);
                    Shape("straight", shapes.transform, new Vector2(-0.5f, 0), new Vector2(0.5f, 0));
                    Shape("corner", shapes.transform, new Vector2(-0.5f, 0), new Vector2(0, -0.5f));
                    Add<Pipe>(cell, "pipeSequence", shapes.AddComponent<ObjectSequence>());
                    shapes.SetActive(true);
                }
            }
            _grid = grid.AddComponent<GridRep>();
            var robot = Obj("robot");
            robot.SetActive(false);
            for (var r = 0; r < Rows; r++)
            {
                // There is one robot collider per row at x = -0.5, the left edge of column 0; the
                // robot sequence's index is its row, which Route reads.
                Obj("robot" + r, robot.transform, -0.5f, -r).AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
            }
            _robot = robot.AddComponent<ObjectSequence>();
            robot.SetActive(true);
            // The exit sits at (3.5, -2), the right edge of the bottom-right cell, which matches
            // Route's goal of leaving that cell through side 1.
            var exit = Obj("exit", null, Cols - 0.5f, 1 - Rows).AddComponent<BoxCollider2D>();
            exit.size = new Vector2(0.2f, 0.2f);
            var stars = Obj("stars");
            stars.SetActive(false);
            _bottom = Add<ScalingBar>(Obj("bottom"), "_precentage", 0f);
            // The clip is named click, and that name is how the sound check counts plays.
            _game = Add<PipeGame>(Obj("game"), "clickFXClip", AudioClip.Create("click", 4410, 1, 44100, false),
                "starsFX", stars, "grid", _grid, "pathGenerator", Add<PipePathGenerator>(Obj("path"), "gridRep", _grid),
                "robotSequence", _robot, "fillBarBottom", _bottom, "fillBarTop", Add<ScalingBar>(Obj("top"), "_precentage", 0f),
                "toAsk", toAsk, "lastCollider", exit);
            // One frame lets the game lay out the first level before it is routed.
            Host.Frame();
        }

        /// <summary>
        /// This is null when the grid has no child at that point, and Route treats null as off the
        /// grid.
        /// </summary>
        private Pipe At(int r, int c) => _grid.getChild(new GridPoint(r, c))?.GetComponent<Pipe>();

        /// <summary>
        /// Lit reads the current shape's own two-child sequence, where index 1 is the on view.
        /// </summary>
        private static bool Lit(Pipe pipe) => pipe.PipeSequence.CurrentChild.GetComponent<ObjectSequence>().CurrentChildIndex == 1;

        /// <summary>The sides a pipe opens to now, read from where its end colliders lie.</summary>
        private static int[] Sides(Pipe pipe) => pipe.Colliders.Select(c =>
        {
            Vector3 d = c.bounds.center - pipe.transform.position;
            // An unturned corner with ends at (-0.5, 0) and (0, -0.5) gives sides 3 and 2, that is
            // left and down.
            return Mathf.Abs(d.x) > Mathf.Abs(d.y) ? (d.x > 0 ? 1 : 3) : (d.y > 0 ? 0 : 2);
        }).ToArray();

        /// <summary>A way from the robot's cell through the pipes as they can be turned to the exit's side of
        /// the last cell: each cell with the clicks it needs and its way out.</summary>
        private List<(Pipe pipe, int clicks, int exit)> Route(int r, int c, int entry, List<(Pipe, int, int)> way)
        {
            var pipe = At(r, c);
            // A cell off the grid, or one already on the way, ends this branch, so the search
            // cannot loop.
            if (pipe == null || way.Any(w => w.Item1 == pipe))
            {
                return null;
            }
            for (var k = 0; k < 4; k++)
            {
                // These are the sides after k more clockwise quarter turns, so k is also the click
                // count; since k rises from 0, the first fit in each branch takes the fewest
                // clicks.
                var sides = Sides(pipe).Select(s => (s + k) % 4).ToArray();
                if (!sides.Contains(entry))
                {
                    continue;
                }
                // Whichever end is not the entry is the way out.
                int exit = sides[0] == entry ? sides[1] : sides[0];
                var longer = way.Append((pipe, k, exit)).ToList();
                // The search finishes only in the bottom-right cell when it leaves through side 1,
                // toward the exit collider.
                if (r == Rows - 1 && c == Cols - 1 && exit == 1)
                {
                    return longer;
                }
                // The next cell is found by Step and entered from the side facing back, so leaving
                // right (1) enters the next cell from its left (3).
                var found = Route(r + Step[exit].x, c + Step[exit].y, (exit + 2) % 4, longer);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private List<(Pipe pipe, int clicks, int exit)> Route() => Route((int)_robot.CurrentChildIndex);

        /// <summary>
        /// The way starts in column 0, entered from the left (3), where the robot's collider for
        /// that row sits.
        /// </summary>
        private List<(Pipe pipe, int clicks, int exit)> Route(int row) => Route(row, 0, 3, new List<(Pipe, int, int)>());

        private static void Turn(Pipe pipe, int clicks)
        {
            for (var i = 0; i < clicks; i++)
            {
                Host.Click(pipe.gameObject);
            }
        }

        [Fact]
        public void TurningThePipesIntoAWayFromTheRobotToTheExitWinsEachRound()
        {
            Build(toAsk: 2, seed: 3);
            var clicks = 0;
            // The loop stops early if a result is set before the second round.
            for (var round = 0; round < 2 && Kit.Result == null; round++)
            {
                // Clicks are relative to each pipe's orientation now, because Sides reads the
                // current collider positions.
                foreach (var step in Route())
                {
                    Turn(step.pipe, step.clicks);
                    clicks += step.clicks;
                }
                // Routing again from the new orientations, every pipe on the way found must be
                // lit.
                Assert.All(Route(), s => Assert.True(Lit(s.pipe)));
                Host.RunSeconds(3.5f);
            }
            Assert.Equal(1, Kit.RunToEnd(5));
            // There must be one Level Done! line per round, and the bottom bar must end at 100.
            Assert.Equal(2, Kit.Logs.Count(l => l == "Level Done!"));
            Assert.Equal(100f, _bottom.precentage);
            // One click sound a turn, in the second round too.
            var sounds = GameObject.Find("SoundManager").GetComponents<AudioSource>().SelectMany(s => s.playLog);
            // Click plays are counted across all SoundManager audio sources, skipping null
            // entries, and must equal the total clicks made in both rounds.
            Assert.Equal(clicks, sounds.Count(c => c != null && c.name == "click"));
        }

        [Fact]
        public void TheGeneratedPathLeadsFromItsStartCellToTheLastColumn()
        {
            Build(toAsk: 1, seed: 1);
            // Generate is called directly under twenty fresh seeds, apart from the game's own
            // rounds.
            var generator = Host.GetField<PipePathGenerator>(_game, "pathGenerator");
            for (var seed = 0; seed < 20; seed++)
            {
                Random.InitState(seed);
                var start = generator.Generate();
                // The returned point's y is the column, which must be 0, and its x is the row
                // handed to Route.
                Assert.Equal(0, start.y);
                Assert.NotNull(Route(start.x));
            }
        }

        [Fact]
        public void AChainBrokenByOneTurnedPipeLightsOnlyThePipesBeforeTheBreak()
        {
            Build(toAsk: 1, seed: 5);
            var route = Route();
            foreach (var s in route) System.Console.WriteLine("DBG " + s.pipe.name + " " + s.clicks + " " + s.exit + " sides " + string.Join(",", Sides(s.pipe)));
            for (var i = route.Count - 1; i >= 0; i--)
            {
                // The last pipe first, one turn past its place, so the chain stops short of the exit.
                Turn(route[i].pipe, i < route.Count - 1 ? route[i].clicks : (route[i].clicks + 1) % 4);
            }
            // These are all cells in row-major order, so n = 5 is row 1, column 1.
            var all = Enumerable.Range(0, Rows * Cols).Select(n => At(n / Cols, n % Cols)).ToList();
            // The lit pipes, in route order, must be exactly the route minus its last pipe, so any
            // lit pipe off the route also fails the test.
            Assert.Equal(route.Take(route.Count - 1).Select(s => s.pipe), all.Where(Lit).OrderBy(p => route.FindIndex(s => s.pipe == p)));
            // A pipe whose quarter turn takes its open end away from the pipe before it.
            int b = route.FindIndex(1, s => Sides(s.pipe).All(side => (side + 1) % 4 != (route[route.IndexOf(s) - 1].exit + 2) % 4));
            // The break must fall neither on the first pipe nor on the already broken last one.
            Assert.InRange(b, 1, route.Count - 2);
            Turn(route[b].pipe, 1);
            Host.Frame();
            // Only the pipes before the break stay lit, and with the chain broken no result is
            // set.
            Assert.Equal(route.Take(b).Select(s => s.pipe), all.Where(Lit).OrderBy(p => route.FindIndex(s => s.pipe == p)));
            Assert.Null(Kit.Result);
        }
    }
}
