/*
 * Tests for a word search game and for the shape-sequence games. The word search scene is a 6x6
 * grid of tiles, each with one child per letter. Its level configs are instances of the game's
 * non-public nested LevelConfig type, made by reflection, and the tests read the game's private
 * tile groups to learn where the words were placed at random. The shape tests share one shape
 * prefab with eight named children and three clickable option rows. They check the sequence
 * tables, the LogicalStringGenerator rounds, lives and grey-out, and the ShapePuzzleGame's options
 * and its move to the cipher. Fixed random seeds make the runs that depend on placement or option
 * choice repeatable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EduUtils.GameUtil;
using EduUtils.Visual;
using Example;
using Games.cap5.cap5game1;
using Games.cap5.cap5game3;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>The word search (cap5game1): words hidden in a 6x6 letter grid, found by clicking their tiles.</summary>
    public class Cap5WordSearchTests
    {
        /// <summary>
        /// Each tile gets one child named after each of these letters, plus "_", so a tile's
        /// sequence can show any letter a word uses.
        /// </summary>
        private const string Letters = "AĂÂBCDEFGHIJÎLMNOPRSTȚUVZȘ";
        private WordSearchGame _game;
        private GridRep _grid;
        private LifeHUD _lives;
        /// <summary>
        /// One entry per level, holding the TileWord objects listed for that level.
        /// </summary>
        private readonly List<TileWord[]> _tileWords = new List<TileWord[]>();

        public Cap5WordSearchTests()
        {
            // The default scene has two levels: two words, then one.
            Build(new[] { "CAL", "MARE" }, new[] { "SOARE" });
        }

        private void Build(params string[][] levels)
        {
            Kit.Reset();
            _tileWords.Clear();
            _grid = Scene.Obj("Grid").AddComponent<GridRep>();
            // Tiles are centred: row r and column c sit at x = c - 2.5 and y = 2.5 - r, so the
            // grid spans -2.5 to 2.5 on both axes.
            for (var r = 0; r < 6; r++)
            {
                var row = Scene.Obj("Row" + r, _grid.transform);
                for (var c = 0; c < 6; c++)
                {
                    var tile = Scene.Box("Tile", row.transform, c - 2.5f, 2.5f - r);
                    // The tile stays inactive while its children and components are added, so the
                    // components' Awake runs only once all the letter children exist.
                    tile.SetActive(false);
                    foreach (var name in new[] { "_" }.Concat(Letters.Select(l => l.ToString())))
                    {
                        Scene.Obj(name, tile.transform).AddComponent<SpriteRenderer>();
                    }
                    Scene.Set(tile.AddComponent<Tile>(), "tileSequence", tile.AddComponent<ObjectSequence>(), "tileRenderer", tile);
                    tile.SetActive(true);
                }
            }
            // LevelConfig is a non-public nested type, so it is found by name, created with
            // Activator and filled through Scene.Set.
            var configType = typeof(WordSearchGame).GetNestedType("LevelConfig", System.Reflection.BindingFlags.NonPublic);
            var configs = new List<object>();
            foreach (var words in levels)
            {
                var tileWords = words.Select(w =>
                {
                    var go = Scene.Obj(w);
                    var letters = w.Select(l => Scene.Obj(l.ToString(), go.transform).AddComponent<SpriteRenderer>()).ToArray();
                    return Scene.Add<TileWord>(go, "letterRenderers", letters, "truncatedLine", Scene.Obj("Line", go.transform));
                }).ToArray();
                // Only the first level's word labels start active; configs is still empty while
                // that level is being built.
                tileWords.ToList().ForEach(t => t.gameObject.SetActive(configs.Count == 0));
                var config = Activator.CreateInstance(configType);
                Scene.Set(config, "words", words, "tileWords", tileWords);
                configs.Add(config);
                _tileWords.Add(tileWords);
            }
            var stars = Scene.Obj("Stars");
            stars.SetActive(false);
            _lives = Scene.Lives(2);
            _game = Scene.Add<WordSearchGame>(Scene.Obj("Game"), "lifeHUD", _lives, "starsFX", stars, "grid", _grid,
                "levelConfigs", configs);
            Host.Frame();
        }

        /// <summary>The hidden words' tiles, read from the game (placement is random).</summary>
        private Dictionary<string, List<Tile>> Words()
        {
            // Maps each hidden word to its tiles in letter order; ToDictionary throws if two
            // groups hold the same word.
            return Host.GetField<IList>(_game, "_tileGroups").Cast<object>().ToDictionary(
                g => Host.GetField<string>(g, "tileWord"), g => Host.GetField<List<Tile>>(g, "tiles"));
        }

        private Tile OutsideTile()
        {
            var used = Words().Values.SelectMany(t => t).ToList();
            // Scans the grid in row-major order, so index i is row i / 6 and column i % 6, and
            // returns the first tile that belongs to no word; First throws if the words fill all
            // 36 tiles.
            return Enumerable.Range(0, 36).Select(i => _grid[i / 6][i % 6].GetComponent<Tile>()).First(t => !used.Contains(t));
        }

        private static void Click(Tile tile)
        {
            Host.Click(tile.gameObject);
        }

        [Fact]
        public void FindingEveryWordOfEveryLevelWins()
        {
            for (var level = 0; level < 2; level++)
            {
                var words = Words();
                // The game must place exactly the words listed for the current level.
                Assert.Equal(_tileWords[level].Select(t => t.Word), words.Keys);
                foreach (var word in words)
                {
                    // The tiles' current children spell the word, which shows the letters were
                    // written where the game says.
                    Assert.Equal(word.Key, string.Concat(word.Value.Select(t => t.tileSequence.CurrentChild.name)));
                    word.Value.ForEach(Click);
                    Host.Frame();
                    // A finished word locks its tiles, marks its TileWord as found and shows its
                    // strike line.
                    Assert.True(word.Value.All(t => t.IsLocked));
                    var tileWord = _tileWords[level].Single(t => t.Word == word.Key);
                    Assert.True(tileWord.IsFound && tileWord.transform.Find("Line").gameObject.activeSelf);
                }
                // The stars, then the fade to the next level.
                Host.RunSeconds(3.5f);
            }
            Assert.Equal(1, Kit.RunToEnd());
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Exception"));
        }

        [Fact]
        public void TilesOutsideAnyWordUntilTheLivesRunOutLose()
        {
            // The pause after the first miss lets its feedback finish; with two lives, the second
            // miss ends the game with 0.
            Click(OutsideTile());
            Host.RunSeconds(0.2f);
            Assert.Null(Kit.Result);
            Click(OutsideTile());
            Assert.Equal(0, Kit.Result);
        }

        [Fact]
        public void AWrongTileAfterAStartedWordResetsThatWordsTiles()
        {
            var words = Words();
            var mare = words["MARE"];
            Click(mare[0]);
            Click(mare[1]);
            Assert.True(mare[0].IsSelected && mare[1].IsSelected);
            Click(OutsideTile());
            Host.RunSeconds(0.2f);
            // A wrong tile clears the started word's selection and returns its tiles to white.
            Assert.True(mare.All(t => !t.IsSelected && t.GetComponent<SpriteRenderer>().color == Color.white));
            Assert.Equal(1, Host.GetField<int>(_lives, "lifes"));
            // A tile of another word is wrong too: both are reset.
            Click(mare[0]);
            // Starting a second word in the middle of the first is wrong as well, and it costs the
            // last life.
            Click(words["CAL"][0]);
            Host.RunSeconds(0.2f);
            Assert.True(mare.Concat(words["CAL"]).All(t => !t.IsSelected));
            Assert.Equal(0, Kit.Result);
        }

        [Fact]
        public void SixWordsFillingTheGridAreAllPlacedAndFound()
        {
            // Six words of six letters fit a 6x6 grid only as six rows or six columns.
            UnityEngine.Random.InitState(2);
            Build(new[] { "CASTEL", "PISICA", "BALENA", "CAMERA", "FLOARE", "PĂDURE" });
            var words = Words();
            Assert.Equal(6, words.Count);
            foreach (var word in words)
            {
                word.Value.ForEach(Click);
                Host.Frame();
            }
            Assert.Equal(1, Kit.RunToEnd());
        }
    }

    /// <summary>ShapeSequences and the cap5game3 shape games: LogicalStringGenerator and ShapePuzzleGame.</summary>
    public class Cap5LogicalStringTests
    {
        /// <summary>
        /// Flat shapes take indices 0 to 3 and solid shapes 4 to 7, in this order, which fixes
        /// every CurrentChildIndex used below.
        /// </summary>
        private static readonly string[] Flat = { "triunghi", "cerc", "pătrat", "dreptunghi" };
        private static readonly string[] Solid = { "cub", "cuboid", "cilindru", "sferă" };
        private LogicalStringGenerator _game;
        private ObjectSequence[] _options;
        private LifeHUD _lives;

        /// <summary>The shapes in the games' index order (0 triunghi .. 7 sferă), one child each.</summary>
        private static ObjectSequence ShapePrefab()
        {
            var shape = Host.NewPrefab("Shape");
            foreach (var name in Flat.Concat(Solid))
            {
                // The children are created directly instead of through Scene, so each is a bare
                // object with only a SpriteRenderer.
                var child = new GameObject(name);
                child.transform.SetParent(shape.transform);
                child.AddComponent<SpriteRenderer>();
            }
            return shape.AddComponent<ObjectSequence>();
        }

        /// <summary>Three answer options below the row, each a root with a clickable child per shape.</summary>
        private static ObjectSequence[] Options()
        {
            return Enumerable.Range(0, 3).Select(i =>
            {
                // The options sit at x = -3, 0 and 3. Like the tiles, each is built inactive so
                // ObjectSequence wakes up with its children in place.
                var option = Scene.Obj("Option" + i, null, i * 3 - 3, -3.5f);
                option.SetActive(false);
                foreach (var name in Flat.Concat(Solid))
                {
                    Scene.Box(name, option.transform);
                }
                var sequence = option.AddComponent<ObjectSequence>();
                option.SetActive(true);
                return sequence;
            }).ToArray();
        }

        private void Build(int slots, int lifes)
        {
            Kit.Reset();
            _options = Options();
            // One cipher slot per right answer: with six slots, six rounds end in a win.
            var cipher = Enumerable.Range(0, slots).Select(i => Scene.Obj("Slot" + i, null, i - 3, 3.5f).transform).ToArray();
            _lives = Scene.Lives(lifes);
            _game = Scene.Add<LogicalStringGenerator>(Scene.Obj("Game"), "lifeHUD", _lives, "starsFX", Scene.Effect(),
                "questionMarkPrefab", Host.NewPrefab("QuestionMark"), "shapePrefab", ShapePrefab(), "answerOptions", _options,
                "cipherTransforms", cipher);
            Host.Frame();
        }

        /// <summary>
        /// The last spawned shape in the row is the one the right option must match.
        /// </summary>
        private uint Answer => Host.GetField<List<ObjectSequence>>(_game, "spawnedShapes").Last().CurrentChildIndex;

        private void Pick(ObjectSequence option)
        {
            // Clicking the option's current child is the same as clicking the shape it shows.
            Host.Click(option.CurrentChild);
            // The answer's flight and the stars, then the next row.
            Host.RunSeconds(1.5f);
        }

        [Fact]
        public void GetSequenceOfSetGivesEachSetsTablesAndRejectsOthers()
        {
            var sequences = new ShapeSequences();
            for (var set = 1; set <= 3; set++)
            {
                foreach (var length in new[] { 4, 5 })
                {
                    var table = sequences.GetSequenceOfSet(length, set);
                    // Every table has ten rows of the requested length.
                    Assert.Equal(new[] { 10, length }, new[] { table.GetLength(0), table.GetLength(1) });
                    var names = table.Cast<string>().ToList();
                    // Set 1 uses only flat shapes, set 2 only solid ones and set 3 both, and every
                    // row starts and ends with the same shape.
                    Assert.Equal(set != 2, names.Intersect(Flat).Any());
                    Assert.Equal(set != 1, names.Intersect(Solid).Any());
                    Assert.All(names, n => Assert.Contains(n, Flat.Concat(Solid)));
                    Assert.All(Enumerable.Range(0, 10), r => Assert.Equal(table[r, 0], table[r, length - 1]));
                }
            }
            Assert.Equal("Invalid set number.", Assert.Throws<ArgumentException>(() => sequences.GetSequenceOfSet(4, 4)).Message);
            // Set 0 with the unsupported length 6 still reports the set, so the set is checked
            // before the length.
            Assert.Equal("Invalid set number.", Assert.Throws<ArgumentException>(() => sequences.GetSequenceOfSet(6, 0)).Message);
            Assert.Equal("Invalid sequence length.", Assert.Throws<ArgumentException>(() => sequences.GetSequenceOfSet(6, 3)).Message);
        }

        [Fact]
        public void RightAnswersFillingEveryCipherSlotWin()
        {
            // With one life, any wrong pick would end the game, so a win also shows every pick was
            // right.
            Build(slots: 6, lifes: 1);
            for (var round = 0; round < 6; round++)
            {
                Assert.Null(Kit.Result);
                Pick(_options.Single(o => o.CurrentChildIndex == Answer));
            }
            Assert.Equal(1, Kit.Result);
            Assert.Equal(6, Kit.Logs.Count(l => l == "Correct!"));
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Exception"));
        }

        [Fact]
        public void EachWrongClickCostsOneLifeUntilTheyRunOut()
        {
            UnityEngine.Random.InitState(7);
            Build(slots: 6, lifes: 2);
            // Right answers until an option shows, as a wrong answer, a shape it showed in an earlier round.
            var shown = new HashSet<(ObjectSequence, uint)>();
            ObjectSequence again = null;
            for (var round = 0; round < 5 && again == null; round++)
            {
                again = _options.FirstOrDefault(o => o.CurrentChildIndex != Answer && shown.Contains((o, o.CurrentChildIndex)));
                _options.ToList().ForEach(o => shown.Add((o, o.CurrentChildIndex)));
                if (again == null)
                {
                    Pick(_options.Single(o => o.CurrentChildIndex == Answer));
                }
            }
            // Seed 7 is relied on to produce such an option within five rounds.
            Assert.NotNull(again);
            Pick(again);
            // Picking the repeated wrong shape still costs a life, and a different wrong option
            // then costs the last one.
            Assert.Equal(1, Host.GetField<int>(_lives, "lifes"));
            Assert.Null(Kit.Result);
            Pick(_options.First(o => o.CurrentChildIndex != Answer && o != again));
            Assert.Equal(0, Kit.Result);
        }

        [Fact]
        public void AWrongPickShownInALaterRoundIsNoLongerGrey()
        {
            // A wrong click greys the clicked child by swapping its material for one named after
            // EDUGrayscale.ShaderName.
            UnityEngine.Random.InitState(1);
            Build(slots: 6, lifes: 2);
            var child = _options.First(o => o.CurrentChildIndex != Answer).CurrentChild;
            Host.Click(child);
            Host.Frame();
            Assert.Equal(EDUGrayscale.ShaderName, child.GetComponent<SpriteRenderer>().material.name);
            do
            {
                Pick(_options.Single(o => o.CurrentChildIndex == Answer));
            } while (!_options.Any(o => o.CurrentChild == child) && Kit.Result == null);
            Assert.Null(Kit.Result);
            // Once shown again, the grey component is gone and the renderer's material is back to
            // none, as it was built.
            Assert.True(child.GetComponent<EDUGrayscale>() == null);
            // Its own material again (none in this scene).
            Assert.Null(child.GetComponent<SpriteRenderer>().material);
        }

        /// <summary>
        /// Builds a single-level puzzle of five shapes with one cipher slot, and returns the
        /// options and slot through out parameters.
        /// </summary>
        private static ShapePuzzleGame Puzzle(out ObjectSequence[] options, out Transform slot)
        {
            Kit.Reset();
            options = Options();
            slot = Scene.Obj("Slot", null, 0, 3.5f).transform;
            var umbrella = Scene.Add<UmbrellaCipher>(Scene.Obj("Umbrella"), "cipherTransforms", new[] { slot });
            var level = new Games.cap5.cap5game3.LevelConfig();
            Host.SetField(level, "shapeCount", 5);
            var game = Scene.Add<ShapePuzzleGame>(Scene.Obj("Game"), "levelConfigs", new[] { level }, "answerShapes", options,
                "umbrellaCipher", umbrella, "questionMarkPrefab", Host.NewPrefab("QuestionMark"), "shapeSequencePrefab", ShapePrefab());
            Host.Frame();
            return game;
        }

        [Fact]
        public void ShapePuzzleOffersTheAnswerOnceBesideTwoOtherShapes()
        {
            // Over ten seeds, the three options always show three different shapes, and one of
            // them is the correct shape.
            for (var seed = 0; seed < 10; seed++)
            {
                UnityEngine.Random.InitState(seed);
                var game = Puzzle(out var options, out _);
                var shown = options.Select(o => o.CurrentChildIndex).ToList();
                Assert.Equal(3, shown.Distinct().Count());
                Assert.Contains(Host.GetField<ObjectSequence>(game, "correctShape").CurrentChildIndex, shown);
            }
        }

        [Fact]
        public void ShapePuzzleRightOptionReplacesTheQuestionMarkAndGoesToTheCipher()
        {
            var game = Puzzle(out var options, out var slot);
            var correct = Host.GetField<ObjectSequence>(game, "correctShape");
            Host.Click(options.First(o => o.CurrentChildIndex != correct.CurrentChildIndex).CurrentChild);
            Host.RunSeconds(1.5f);
            // A wrong click only logs "Wrong": the slot stays empty and the question mark remains.
            Assert.Contains("Wrong", Kit.Logs);
            Assert.Equal(0, slot.childCount);
            Assert.NotNull(Host.GetField<Transform>(game, "_questionMarkInstance"));
            Host.Click(options.First(o => o.CurrentChildIndex == correct.CurrentChildIndex).CurrentChild);
            Host.RunSeconds(1.5f);
            // Comparing with == here uses Unity's destroyed-object check, so a destroyed question
            // mark counts as null.
            Assert.True(Host.GetField<Transform>(game, "_questionMarkInstance") == null);
            Assert.Equal(Vector3.one, correct.transform.localScale);
            // The correct shape ends at full scale, and a copy showing the same shape lands in the
            // cipher slot.
            Assert.Equal(correct.CurrentChildIndex, slot.GetChild(0).GetComponent<ObjectSequence>().CurrentChildIndex);
        }
    }
}
