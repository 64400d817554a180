/*
 * Each game is built by a helper that creates, with Scene, the objects its serialized fields ask
 * for, then runs one frame so that it starts. The tests then play it by clicking through Host.
 * Helpers such as Read, Half and Pieces work out the right and wrong moves from the visible board,
 * without relying on the game's own answer. The outcome is read from Kit: Result is expected to be
 * 1 after a win and 0 after a loss, and counted log lines such as "Level Completed" or "Correct"
 * track progress. Because the state is shared and static, loops that build several games call
 * Kit.Reset again before each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EduUtils.GameUtil;
using EduUtils.Visual;
using Example;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The five games in src/: equal sums, math puzzle, money, rounding and syllables, each started as
    /// the engine starts it and played with clicks through the Host.
    /// </summary>
    public class RootGamesTests
    {
        /// <summary>
        /// Letter sequences name their children A..Z, so CurrentChild.name gives the shown capital
        /// letter.
        /// </summary>
        private static readonly string[] Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Select(c => c.ToString()).ToArray();

        public RootGamesTests()
        {
            // Every test starts from an empty scene, log and result.
            Kit.Reset();
        }

        private static T Game<T>(params object[] fields) where T : Component
        {
            // One frame lets Unity run Start on the new game before the test reads its board.
            var game = Scene.Add<T>(Scene.Obj("Game"), fields);
            Host.Frame();
            return game;
        }

        /// <summary>Tens and units digit sequences; a hidden tens digit reads as 0.</summary>
        private static ObjectSequence[] TwoDigits(Transform parent)
        {
            // Each sequence has ten children, one for each digit 0..9.
            return new[] { Scene.Seq("Tens", parent, 10), Scene.Seq("Units", parent, 10) };
        }

        private static int Read(ObjectSequence[] digits)
        {
            // For example, a tens digit showing 3 and a units digit showing 7 read 37; if the tens
            // object is hidden, the same units digit reads 7.
            return (digits[0].gameObject.activeSelf ? 10 * (int)digits[0].CurrentChildIndex : 0) + (int)digits[1].CurrentChildIndex;
        }

        /// <summary>
        /// Only exact matches are counted, so a log line with extra text does not count.
        /// </summary>
        private static int Count(string log) => Kit.Logs.Count(l => l == log);

        // ---- EqualsSumGroupsGame ----

        private static void EqualsSum(int toAsk)
        {
            // The box children are named 1..9 and then "Border", so a box's value is its child
            // index plus one, as Value reads it.
            var box = Host.NewPrefab("Box");
            for (var i = 0; i < 10; i++)
            {
                Scene.Obj(i < 9 ? (i + 1).ToString() : "Border", box.transform).AddComponent<SpriteRenderer>();
            }
            box.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
            var generator = new EqualsSumGroupsGame.RandomNumberGenerator();
            // A single range of 1..9 is written into the generator's private field.
            Scene.Set(generator, "_numberRanges", new[] { new EqualsSumGroupsGame.NumberRange { minValue = 1, maxValue = 9 } });
            // The eight spots get x -7, -5, -3, -1 for i below 4 and 3, 5, 7, 9 after that, so
            // four lie on each side of x 0, which Left depends on.
            Game<EqualsSumGroupsGame>("starsFX", Scene.Effect(), "restulNumber", Scene.Digits("Target", null),
                "boxPrefab", box.AddComponent<ObjectSequence>(), "_randomNumberGenerator", generator, "toAsk", toAsk,
                "boxPositions", Enumerable.Range(0, 8).Select(i => Scene.Obj("Spot", null, i < 4 ? 2 * i - 7 : 2 * i - 5, 0).transform).ToArray(),
                "leftGroupSumDisplay", Scene.Digits("Left", null), "rightGroupSumDisplay", Scene.Digits("Right", null));
        }

        private static List<ObjectSequence> Boxes() =>
            Enumerable.Range(1, 8).Select(i => GameObject.Find("Box " + i).GetComponent<ObjectSequence>()).ToList();

        private static int Value(ObjectSequence box) => (int)box.CurrentChildIndex + 1;

        /// <summary>
        /// The left group is every box with x below 0.
        /// </summary>
        private static List<ObjectSequence> Left(List<ObjectSequence> boxes) => boxes.Where(b => b.transform.position.x < 0).ToList();

        /// <summary>A four-box half with half the total, the one closest to the left side; null if none.</summary>
        private static List<ObjectSequence> Half(List<ObjectSequence> boxes) =>
            Enumerable.Range(0, 256).Select(m => boxes.Where((b, i) => (m >> i & 1) == 1).ToList())
                .Where(s => s.Count == 4 && 2 * s.Sum(Value) == boxes.Sum(Value))
                .OrderByDescending(s => s.Intersect(Left(boxes)).Count()).FirstOrDefault();

        [Fact]
        public void EqualsSumSwappingToEqualSidesForToAskRoundsWins()
        {
            // toAsk is 2, so two solved boards are expected to win.
            EqualsSum(2);
            for (var round = 1; round <= 2; round++)
            {
                var boxes = Boxes();
                // outs are left boxes outside the chosen half, and ins are half boxes on the
                // right. Both lists have the same length because each side holds four boxes. The
                // loop stops early if the level completes, since another equal split may appear
                // before every pair has been swapped.
                var outs = Left(boxes).Except(Half(boxes)).ToList();
                var ins = Half(boxes).Except(Left(boxes)).ToList();
                for (var i = 0; i < outs.Count && Count("Level Completed") < round; i++)
                {
                    Host.Click(outs[i].gameObject);
                    Host.Click(ins[i].gameObject);
                    // Leaves 0.7 seconds after each swap before the next pair is clicked.
                    Host.RunSeconds(0.7f);
                }
                Assert.Equal(round, Count("Level Completed"));
                // Waits between rounds before the next board is read.
                Host.RunSeconds(2.5f);
            }
            // After the last round, a win is expected within five seconds.
            Assert.Equal(1, Kit.RunToEnd(5));
        }

        [Fact]
        public void EqualsSumBoardsHaveASolutionAndNeverStartSolved()
        {
            // Twenty random boards are checked. Each must have some four-box split that halves the
            // total, and the left side must not already hold half.
            for (var run = 0; run < 20; run++)
            {
                Kit.Reset();
                EqualsSum(1);
                var boxes = Boxes();
                Assert.NotNull(Half(boxes));
                // Twice the left sum is compared with the total, so an odd total cannot look equal
                // through integer halving.
                Assert.NotEqual(boxes.Sum(Value), 2 * Left(boxes).Sum(Value));
            }
        }

        // ---- MathPuzzle ----

        private static MathPuzzle Puzzle(int pieces, int lifes)
        {
            var question = Scene.Obj("Question", null, 0, 4);
            var puzzle = Scene.Obj("Puzzle", null, 0, -1);
            var boxes = new GameObject[pieces];
            var numbers = new MultiDimensionalSpriteArray[pieces];
            for (var i = 0; i < pieces; i++)
            {
                // Pieces are spaced 2 apart around 0, so for four pieces x is -3, -1, 1 and 3.
                // Each piece carries its own two-digit number.
                boxes[i] = Scene.Box("Piece " + i, puzzle.transform, 2 * i - pieces + 1, 0, 1.8f, 1.8f);
                numbers[i] = new MultiDimensionalSpriteArray { elements = TwoDigits(boxes[i].transform) };
            }
            // The question shows two two-digit numbers, and two boards are asked.
            return Game<MathPuzzle>("lifeHUD", Scene.Lives(lifes), "goodFX", Scene.Effect(),
                "firstPartQuestionNumbers", TwoDigits(question.transform), "secondPartQuestionNumbers", TwoDigits(question.transform),
                "puzzleTransform", puzzle.transform, "puzzlePieces", boxes, "image", Scene.Seq("Image", puzzle.transform, "owl", "fox"),
                "puzzleNumbers", numbers, "questionTransform", question.transform, "toAsk", 2);
        }

        /// <summary>
        /// Reads the number currently shown on each piece.
        /// </summary>
        private static int[] Answers(MathPuzzle game) => game.puzzleNumbers.Select(n => Read(n.elements)).ToArray();

        private static int Asked(MathPuzzle game)
        {
            // Waits up to ten seconds for the game to accept clicks; the asked answer is the first
            // number minus the second.
            Host.RunUntil(() => game.canClick, 10);
            return Read(game.firstPartQuestionNumbers) - Read(game.secondPartQuestionNumbers);
        }

        private static void SolvePuzzleRound(MathPuzzle game)
        {
            foreach (var _ in game.puzzlePieces)
            {
                var asked = Asked(game);
                // The loop runs once per piece because each right click is expected to clear one.
                // Single throws unless exactly one visible piece holds the answer, so a board with
                // a repeated answer fails here.
                Host.Click(game.puzzlePieces.Where((p, i) => p.activeSelf && Answers(game)[i] == asked).Single());
            }
        }

        [Fact]
        public void MathPuzzleClearingTheBoardForToAskRoundsWins()
        {
            var game = Puzzle(4, 3);
            SolvePuzzleRound(game);
            SolvePuzzleRound(game);
            // Clearing two boards with toAsk 2 is expected to win.
            Assert.Equal(1, Kit.RunToEnd(5));
        }

        [Fact]
        public void MathPuzzleWrongPiecesUntilTheLivesRunOutLose()
        {
            var game = Puzzle(4, 2);
            var asked = Asked(game);
            // The list is built before clicking, so hiding pieces does not change it. With two
            // lives, the first wrong click must leave the game running and the second must lose.
            foreach (var piece in game.puzzlePieces.Where((p, i) => Answers(game)[i] != asked).Take(2).ToList())
            {
                Assert.Null(Kit.Result);
                Host.Click(piece);
            }
            Assert.Equal(0, Kit.Result);
        }

        [Fact]
        public void MathPuzzleAnswersOnOneBoardAreDistinct()
        {
            // Ten pieces, the most the first round's easy kinds can fill; later rounds use another kind.
            var game = Puzzle(10, 3);
            // Checks all ten answers in the first round and again after it is solved.
            Asked(game);
            Assert.Equal(10, Answers(game).Distinct().Count());
            SolvePuzzleRound(game);
            Asked(game);
            Assert.Equal(10, Answers(game).Distinct().Count());
        }

        // ---- MoneyCalcGame ----

        private static MoneyCalcGame Money(int lifes, string notes, int min, int max)
        {
            // Key children are named 0..9, so a key's child index is its digit.
            var key = Host.NewPrefab("Key");
            for (var i = 0; i < 10; i++)
            {
                Scene.Obj(i.ToString(), key.transform).AddComponent<SpriteRenderer>();
            }
            key.AddComponent<BoxCollider2D>();
            // MoneyLevelConfig is a private nested type, so six identical configs are made by
            // reflection, each with note bounds and a comma-separated list of accepted notes.
            var configType = typeof(MoneyCalcGame).GetNestedType("MoneyLevelConfig", BindingFlags.NonPublic);
            var configs = Enumerable.Range(0, 6).Select(_ =>
            {
                var config = Activator.CreateInstance(configType);
                Scene.Set(config, "Min", min, "Max", max, "AcceptedBanknotes", notes);
                return config;
            }).ToArray();
            var typed = Scene.Obj("Typed", null, 0, 3);
            // Banknote children are named by their values, so Total can parse a note's value from
            // its name. Three typed-digit slots have ten children each.
            return Game<MoneyCalcGame>("starsFX", Scene.Effect(), "lifeHud", Scene.Lives(lifes), "moneyLevelConfigs", configs,
                "banknotes", Enumerable.Range(0, 6).Select(i => Scene.Seq("Note " + i, null, "1", "5", "10", "20", "50", "100")).ToArray(),
                "keyPrefab", key.AddComponent<ObjectSequence>(), "keyboardParent", Scene.Obj("Keyboard").transform,
                "removeButton", Scene.Box("Remove", null, -3, -3), "submitButton", Scene.Box("Submit", null, -1, -3),
                "objectSequences", Enumerable.Range(0, 3).Select(i => Scene.Seq("Digit " + i, typed.transform, 10)).ToArray(),
                "startX", 3f, "offsetX", 1.5f, "offsetY", 1.5f);
        }

        private static int Total(MoneyCalcGame game) =>
            Host.GetField<ObjectSequence[]>(game, "banknotes").Where(b => b.gameObject.activeSelf).Sum(b => int.Parse(b.CurrentChild.name));

        private static void Type(string digits, bool submit = true)
        {
            var keys = GameObject.Find("Keyboard").GetComponentsInChildren<ObjectSequence>();
            foreach (var digit in digits)
            {
                // A key is found by the digit it shows, for example '4' - '0' = 4; Single needs
                // exactly one key for each digit.
                Host.Click(keys.Single(k => k.CurrentChildIndex == digit - '0').gameObject);
            }
            if (submit)
            {
                Host.Click(GameObject.Find("Submit"));
            }
        }

        private static void Remove(int times)
        {
            for (var i = 0; i < times; i++)
            {
                Host.Click(GameObject.Find("Remove"));
            }
        }

        [Fact]
        public void MoneyTypingEveryLevelsTotalWins()
        {
            // Notes of 1, 5, 10 and 20, with two or three notes per level.
            var game = Money(3, "1,5,10,20", 2, 3);
            for (var level = 1; level <= 5; level++)
            {
                Assert.Null(Kit.Result);
                // Types the right total and waits three seconds for each of five levels; the game
                // must not end before the fifth.
                Type(Total(game).ToString());
                Host.RunSeconds(3f);
            }
            Assert.Equal(1, Kit.Result);
            Assert.Equal(5, Count("Correct"));
        }

        [Fact]
        public void MoneyWrongTotalsUntilTheLivesRunOutLoseAndARepeatCostsOnce()
        {
            // Totals of twenties and fifties are never 1 or 2.
            Money(2, "20,50", 2, 3);
            // With two lives, typing "1" and submitting it again is expected to cost only one
            // life, since Result stays null. The second distinct wrong answer, 2, then loses.
            Type("1");
            Host.Click(GameObject.Find("Submit"));
            Assert.Null(Kit.Result);
            Remove(1);
            Type("2");
            Assert.Equal(0, Kit.Result);
        }

        [Fact]
        public void MoneyReadsOneTwoAndThreeTypedDigits()
        {
            Money(5, "20,50", 2, 3);
            // Each Type submits and logs what was read. 7 is removed, 42 is typed, then 5 is
            // appended to make 425 across all three slots. Three removals clear it, and "045"
            // reads as 45.
            Type("7");
            Remove(1);
            Type("42");
            Type("5");
            Remove(3);
            Type("045");
            Assert.Equal(new[] { "Written Sum: 7", "Written Sum: 42", "Written Sum: 425", "Written Sum: 45" },
                Kit.Logs.Where(l => l.StartsWith("Written Sum")));
            Assert.Null(Kit.Result);
        }

        [Fact]
        public void MoneyBanknoteTotalIsNeverAboveHundred()
        {
            for (var run = 0; run < 20; run++)
            {
                Kit.Reset();
                // With notes of 20, 50 and 100 and five or six notes, the total is expected to
                // stay within 20..100. The generation log line must end with that same total.
                var total = Total(Money(3, "20,50,100", 5, 6));
                Assert.InRange(total, 20, 100);
                Assert.EndsWith("Total value: " + total, Kit.Logs.Single(l => l.StartsWith("Generated Banknotes")));
            }
        }

        // ---- RoundTheNumberUpOrDown ----

        private static RoundTheNumberUpOrDown Rounding(int pieces, int lifes, params string[] words)
        {
            var question = Scene.Obj("Question", null, 0, 4);
            var puzzle = Scene.Obj("Puzzle");
            var row = Scene.Obj("Word", null, 0, -4);
            var boxes = new GameObject[pieces];
            var leaves = new ObjectSequence[pieces];
            var numbers = new MultiDimensionalSpriteArray[pieces];
            var flying = new ObjectSequence[pieces];
            for (var i = 0; i < pieces; i++)
            {
                // Pieces are spaced 2 apart around 0: for six pieces x runs from -5 to 5.
                var x = 2 * i - pieces + 1;
                boxes[i] = Scene.Box("Piece " + i, puzzle.transform, x, 0, 1.8f, 1.8f);
                leaves[i] = Scene.Seq("Leaf", boxes[i].transform, "green", "yellow");
                numbers[i] = new MultiDimensionalSpriteArray { elements = TwoDigits(boxes[i].transform) };
                // Not a child of the piece, which is hidden before its letter flies.
                flying[i] = Scene.Seq("Letter", Scene.Obj("Slot", puzzle.transform, x, 0).transform, Alphabet);
            }
            // The letter row has one slot for each letter of the longest word.
            var slots = Enumerable.Range(0, words.Max(w => w.Length));
            // One round is asked per word, and the image children are named after the words.
            return Game<RoundTheNumberUpOrDown>("lifeHUD", Scene.Lives(lifes), "goodFX", Scene.Effect(),
                "puzzleTransform", puzzle.transform, "image", Scene.Seq("Image", puzzle.transform, words),
                "imageWords", words.Select(w => Scene.Seq("Words", null, w.ToLower())).ToArray(),
                "puzzlePieces", boxes, "leaves", leaves, "puzzleNumbers", numbers, "puzzleLetters", flying,
                "questionTransform", question.transform, "questionNumbers", new[] { Scene.Seq("Ten", question.transform, 10) },
                "lettersTransform", row.transform, "toAsk", words.Length,
                "letters", slots.Select(i => Scene.Seq("Letter", Scene.Obj("Slot", row.transform, i, 0).transform, Alphabet)).ToArray());
        }

        private static IEnumerable<int> Pieces(RoundTheNumberUpOrDown game, bool good)
        {
            // Also stops waiting when the game has ended, so a finished game does not run to the
            // ten-second timeout.
            Host.RunUntil(() => game.canClick || Kit.Result != null, 10);
            // The question child index is the ten: index 3 asks 30.
            var ten = 10 * (int)game.questionNumbers[0].CurrentChildIndex;
            // A piece is good if its number rounds to that ten: for 30, that is 25..34 but not 30
            // itself.
            return Enumerable.Range(0, game.puzzlePieces.Length).Where(i => game.puzzlePieces[i].activeSelf &&
                good == (Read(game.puzzleNumbers[i].elements) is var n && n >= ten - 5 && n <= ten + 4 && n != ten));
        }

        [Fact]
        public void RoundingEveryWordForToAskRoundsWins()
        {
            var game = Rounding(6, 3, "MAR", "CASA");
            // Seven clicks, one for each letter of MAR and CASA.
            for (var click = 0; click < 7; click++)
            {
                Host.Click(game.puzzlePieces[Pieces(game, true).First()]);
            }
            Assert.Equal(1, Kit.RunToEnd(5));
            // After the win, the image is expected to be shown and the visible flying letters,
            // read left to right, to spell the last word.
            Assert.True(game.image.gameObject.activeSelf);
            Assert.Equal("CASA", string.Concat(game.puzzleLetters.Where(l => l.gameObject.activeSelf)
                .OrderBy(l => l.transform.position.x).Select(l => l.CurrentChild.name)));
        }

        [Fact]
        public void RoundingWrongPiecesUntilTheLivesRunOutLose()
        {
            var game = Rounding(6, 2, "MAR");
            // Two wrong pieces with two lives are expected to lose on the second click.
            foreach (var piece in Pieces(game, false).Take(2).ToList())
            {
                Assert.Null(Kit.Result);
                Host.Click(game.puzzlePieces[piece]);
            }
            Assert.Equal(0, Kit.Result);
        }

        [Fact]
        public void RoundingGoodPiecesAreExactlyThoseThatRoundToTheTen()
        {
            for (var run = 0; run < 10; run++)
            {
                Kit.Reset();
                // Nine letters take every number of q-5..q+4 but q.
                var game = Rounding(12, 3, "ELEFANTUL");
                // Nine good pieces are expected, and they must match the game's private list once
                // that list is sorted.
                var good = Pieces(game, true).ToList();
                Assert.Equal(9, good.Count);
                Assert.Equal(good, Host.GetField<List<int>>(game, "goodLetterIndexes").OrderBy(i => i));
            }
        }

        // ---- WaterStates ----

        private static readonly string[][] Syllables = { new[] { "za", "pa", "da" }, new[] { "a", "bu", "ri" } };

        private static GameObject Sized(GameObject go, float size)
        {
            // The size is handed to ColliderSizaController through its serialized field.
            Scene.Add<ColliderSizaController>(go, "size", size);
            return go;
        }

        private static GameObject Block(string syllable, Transform row, float x)
        {
            // Each block is a 1.5 by 1 box with an inactive shadow child that its SilabeController
            // receives.
            var block = Scene.Box(syllable, row, x, 0, 1.5f, 1);
            var shadow = Scene.Obj("Shadow", block.transform);
            shadow.SetActive(false);
            Scene.Add<SilabeController>(block, "shadow", shadow);
            return Sized(block, 1.5f);
        }

        private static WaterStates Water(int lifes)
        {
            var letterTransform = Scene.Obj("Letters", null, 0, -3);
            var rows = Scene.Obj("Rows", letterTransform.transform);
            // The ObjectSequence is added while the rows object is inactive, so Unity delays its
            // Awake until SetActive(true), when every word row already exists.
            rows.SetActive(false);
            var letters = new MultiDimensionalGameObjectArray[Syllables.Length];
            var lines = new MultiDimensionalGameObjectArray[Syllables.Length];
            for (var w = 0; w < Syllables.Length; w++)
            {
                var row = Scene.Obj(string.Concat(Syllables[w]), rows.transform);
                // Syllable blocks are placed at x -3, -1 and 1.
                letters[w] = new MultiDimensionalGameObjectArray { elements = Syllables[w].Select((s, j) => Block(s, row.transform, 2 * j - 3)).ToArray() };
                // There is one line between each pair of neighbouring syllables, so one fewer than
                // the syllables.
                lines[w] = new MultiDimensionalGameObjectArray { elements = Syllables[w].Skip(1).Select(_ => Sized(Scene.Obj("Line", row.transform), 0.5f)).ToArray() };
            }
            var sequence = rows.AddComponent<ObjectSequence>();
            rows.SetActive(true);
            return Game<WaterStates>("lifeHUD", Scene.Lives(lifes), "goodFX", Scene.Effect(), "image", Scene.Seq("Image", null, "snow", "steam"),
                "letterTransform", letterTransform.transform, "letterSequence", sequence, "letters", letters, "lines", lines,
                "okButton", Scene.Box("OK", null, 5, -5));
        }

        private static List<GameObject> Shown(WaterStates game)
        {
            Host.RunUntil(() => game.canClick, 10);
            // Visible blocks, sorted left to right.
            return game.letters.SelectMany(l => l.elements).Where(b => b.activeInHierarchy).OrderBy(b => b.transform.position.x).ToList();
        }

        [Fact]
        public void WaterStatesOrderingEveryWordWins()
        {
            var game = Water(3);
            for (var round = 0; round < 2; round++)
            {
                Host.RunUntil(() => game.canClick, 10);
                // No block shows its shadow when a round starts.
                Assert.All(game.letters.SelectMany(l => l.elements), b => Assert.False(b.GetComponent<SilabeController>().shadow.activeSelf));
                // The current word is found by matching the sequence's shown child name to the
                // joined syllables.
                var syllables = Syllables.Single(s => string.Concat(s) == game.letterSequence.CurrentChild.name);
                for (var i = 0; i < syllables.Length; i++)
                {
                    var blocks = Shown(game);
                    // A misplaced syllable is fixed by clicking it and then the block that belongs
                    // in its place.
                    if (blocks[i].name != syllables[i])
                    {
                        Host.Click(blocks[i]);
                        Host.Click(blocks.Single(b => b.name == syllables[i]));
                        Host.RunSeconds(0.5f);
                    }
                }
                // A block left selected when the right order is sent must not break the next round.
                Host.Click(Shown(game)[0]);
                // Sends the order while a block is still selected.
                Host.Click(game.okButton);
            }
            Assert.Equal(1, Kit.RunToEnd(5));
            // No log line may mention an exception.
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Exception"));
        }

        [Fact]
        public void WaterStatesWrongOrdersUntilTheLivesRunOutLose()
        {
            var game = Water(2);
            // The starting order is expected to count as wrong. The first OK costs one of two
            // lives. Clicking the same block twice leaves the order unchanged, so the second OK
            // loses.
            var block = Shown(game)[0];
            Host.Click(game.okButton);
            Assert.Null(Kit.Result);
            Host.Click(block);
            Host.Click(block);
            Host.Click(game.okButton);
            Assert.Equal(0, Kit.Result);
        }
    }
}
