using System;
using System.Linq;
using EduUtils.GameUtil;
using EduUtils.Visual;
using Example;
using Games.cap1.cap1game3;
using Games.cap2.cap2game1;
using Games.cap2.cap2game2;
using MathUtil;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>The bone game (cap1game3), the rebus (cap2game1) and the penguin sums (cap2game2).</summary>
    public class Cap1Cap2Tests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for every test, so this reset runs once before
        /// each one.
        /// </summary>
        public Cap1Cap2Tests()
        {
            Kit.Reset();
        }

        /// <summary>
        /// Makes an object at (x, y) under parent with count children named "0", "1", ..., each
        /// holding a SpriteRenderer, and only then adds T; the dog gets 3 such children and each
        /// penguin look gets 2.
        /// </summary>
        private static T Seq<T>(string name, Transform parent, int count, float x = 0, float y = 0) where T : ObjectSequence
        {
            var go = Scene.Obj(name, parent, x, y);
            for (var i = 0; i < count; i++)
            {
                Scene.Obj(i.ToString(), go.transform).AddComponent<SpriteRenderer>();
            }
            return Scene.Add<T>(go);
        }

        // ---- cap1game3: bones ------------------------------------------------------------------

        private static HighestNumberBoneSelectorGame BoneGame(int boneCount, int lifes)
        {
            var bones = new ClickableBone[boneCount];
            for (var i = 0; i < boneCount; i++)
            {
                // Bone i is centred at x = 2i - 5, so four bones sit at -5, -3, -1 and 1 and eight
                // reach 9; each bone holds two ten-child sequences named tens and units.
                var bone = Scene.Box("Bone " + i, null, 2f * i - 5, 0, 1.5f, 1);
                Scene.Seq("tens", bone.transform, 10);
                Scene.Seq("units", bone.transform, 10);
                bones[i] = Scene.Add<ClickableBone>(bone);
            }
            // Scene.Add takes the component's object followed by pairs of private field name and
            // value; here the dog stands at (0, 4) and the pot at (3, 4).
            return Scene.Add<HighestNumberBoneSelectorGame>(Scene.Obj("Game"),
                "lifeHUD", Scene.Lives(lifes),
                "starsFX", Scene.Effect(),
                "poofFX", Scene.Effect("PoofFX"),
                "dog", Seq<Dog>("Dog", null, 3, 0, 4),
                "bones", bones,
                "potTransform", Scene.Obj("Pot", null, 3, 4).transform);
        }

        /// <summary>
        /// Only bones still active count: the first test expects 2, 3 and then 4 of them in
        /// successive rounds, and a wrongly picked bone to be hidden.
        /// </summary>
        private static ClickableBone[] Shown(HighestNumberBoneSelectorGame game) =>
            Host.GetField<ClickableBone[]>(game, "bones").Where(b => b.gameObject.activeSelf).ToArray();

        private static void Pick(ClickableBone bone)
        {
            Host.Click(bone.gameObject);
            // The jump to the pot, the stars and the fade to the next round.
            Host.RunSeconds(4f);
        }

        [Fact]
        public void PickingTheHighestBoneEveryRoundWinsAndLowBonesLose()
        {
            // Four bones and two lives: the rounds show 2, 3 and 4 bones, and a right pick in each
            // of the three gives 1.
            var game = BoneGame(4, 2);
            Host.Frame();
            for (var count = 2; count <= 4; count++)
            {
                var shown = Shown(game);
                Assert.Equal(count, shown.Length);
                Pick(shown.OrderBy(b => b.currentNumber).Last());
            }
            Assert.Equal(1, Kit.Result);
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Exception"));

            Kit.Reset();
            game = BoneGame(4, 2);
            Host.Frame();
            // Of the first round's 2 bones the lower is picked, which hides it and costs a life;
            // the one bone left is then the right pick, and the lowest of the next round's 3 bones
            // costs the second life, giving 0.
            var low = Shown(game).OrderBy(b => b.currentNumber).First();
            Pick(low);
            Assert.False(low.gameObject.activeSelf);
            Assert.Null(Kit.Result);
            Pick(Shown(game)[0]);
            Pick(Shown(game).OrderBy(b => b.currentNumber).First());
            Assert.Equal(0, Kit.Result);
        }

        [Fact]
        public void AnyBoneWithTheHighestNumberIsRight()
        {
            // Numbers repeat only when the 1..31 pool refills inside a round (the seventh, with 8
            // bones): seeds are tried until such a round shows the highest number twice.
            for (var seed = 0; seed < 200; seed++)
            {
                Kit.Reset();
                // Seeding UnityEngine.Random makes each seed give the same bone numbers on every
                // run, so the search ends on the same seed each time.
                UnityEngine.Random.InitState(seed);
                var game = BoneGame(8, 3);
                Host.Frame();
                // Six right picks reach the seventh round; the asserts below then expect the dog
                // at its second child after 0.2 s, every other bone hidden, all 3 lives kept and a
                // win within 5 more seconds, so the tied round is also the last.
                for (var round = 0; round < 6; round++)
                {
                    Pick(Shown(game).OrderBy(b => b.currentNumber).Last());
                }
                var shown = Shown(game);
                var max = shown.Max(b => b.currentNumber);
                var tied = shown.Where(b => b.currentNumber == max).ToArray();
                if (tied.Length < 2)
                {
                    continue;
                }
                Host.Click(tied[1].gameObject);
                Host.RunSeconds(0.2f);
                Assert.Equal(1, (int)Host.GetField<Dog>(game, "dog").CurrentChildIndex);
                Assert.Equal(new[] { tied[1] }, Shown(game));
                Assert.Equal(3, Host.GetField<int>(Host.GetField<LifeHUD>(game, "lifeHUD"), "lifes"));
                Assert.Equal(1, Kit.RunToEnd(5));
                return;
            }
            // Reached only when none of the 200 seeds gives a tie.
            Assert.Fail("no seed showed a tie");
        }

        // ---- cap2game1: rebus ------------------------------------------------------------------

        private static readonly string[] Letters =
        {
            "a", "ă", "â", "î", "b", "c", "d", "e", "f", "g", "h", "i", "j", "l", "m",
            "n", "o", "p", "r", "s", "ș", "t", "ț", "u", "v", "z"
        };

        private static RebusGame RebusGame(int toAsk, int lifes)
        {
            // Two puzzles share the word urs, once in the forest and once in polar land, and the
            // first rebus test expects to see img-urs with both habitats.
            var puzzles = new (AnimalLivingEnvironment.LivingEnvironment place, string[] words)[]
            {
                (AnimalLivingEnvironment.LivingEnvironment.PĂDURE, new[] { "urs", "lup" }),
                (AnimalLivingEnvironment.LivingEnvironment.POLAR, new[] { "focă", "urs" }),
            };
            // RebusWords is a private nested type, so its array and items are made by reflection
            // and filled by field name; Array.CreateInstance gives an array of that exact type
            // rather than object[], so it can be assigned to the game's field.
            var wordsType = typeof(RebusGame).GetNestedType("RebusWords", System.Reflection.BindingFlags.NonPublic);
            var rebusWords = Array.CreateInstance(wordsType, puzzles.Length);
            var rebuses = new Rebus[puzzles.Length];
            var images = Scene.Obj("Images", null, 0, 5);
            for (var p = 0; p < puzzles.Length; p++)
            {
                var words = Activator.CreateInstance(wordsType);
                Scene.Set(words, "Environment", puzzles[p].place, "Words", puzzles[p].words);
                rebusWords.SetValue(words, p);
                var rebus = Scene.Obj("Rebus " + p);
                // Every rebus starts inactive; the tests find the current one as the single active
                // rebus.
                rebus.SetActive(false);
                foreach (var word in puzzles[p].words)
                {
                    // Each word gets a column holding a border child and then one cell per letter,
                    // so the column for focă has 5 children; each cell's first child is a hidden
                    // sequence over all the letters, which the first rebus test reads back by
                    // name.
                    var column = Scene.Obj(word, rebus.transform);
                    Scene.Obj("border", column.transform);
                    foreach (var _ in word)
                    {
                        var cell = Scene.Obj("cell", column.transform);
                        var letter = Scene.Seq("letter", cell.transform, Letters);
                        letter.gameObject.SetActive(false);
                        Scene.Add<RebusCell>(cell, "letterSequence", letter);
                    }
                    column.AddComponent<RebusColl>();
                }
                rebuses[p] = rebus.AddComponent<Rebus>();
                foreach (var word in puzzles[p].words)
                {
                    // Pictures are named img-<word> and tagged with the habitat through the field
                    // environmnet; with the decoy this makes five pictures, two of them img-lup
                    // and two img-urs.
                    Scene.Add<AnimalLivingEnvironment>(Scene.Obj("img-" + word, images.transform), "environmnet", puzzles[p].place);
                }
            }
            // A decoy picture: the right word in the wrong habitat.
            Scene.Add<AnimalLivingEnvironment>(Scene.Obj("img-lup", images.transform), "environmnet", AnimalLivingEnvironment.LivingEnvironment.POLAR);
            // Eight keys in a row at y = -3, x from -5 to 5.5 in steps of 1.5; each is a sequence
            // over all the letters whose current child names the letter it shows, and its
            // BoxCollider2D is what a click hits.
            var keys = Enumerable.Range(0, 8).Select(i =>
            {
                var key = Scene.Seq("Key " + i, null, Letters);
                key.transform.localPosition = new Vector3(1.5f * i - 5, -3, 0);
                key.gameObject.AddComponent<BoxCollider2D>();
                return key;
            }).ToArray();
            return Scene.Add<RebusGame>(Scene.Obj("Game"),
                "lifeHUD", Scene.Lives(lifes),
                "rebuses", rebuses,
                "rebusWords", rebusWords,
                "keyboardButtons", keys,
                "imageSequence", Scene.Add<ObjectSequence>(images),
                "toAsk", toAsk);
        }

        private static ObjectSequence[] Keys(RebusGame game) =>
            Host.GetField<ObjectSequence[]>(game, "keyboardButtons").Where(k => k.gameObject.activeSelf).ToArray();

        /// <summary>
        /// The word being typed, read from the game's private character array.
        /// </summary>
        private static string Word(RebusGame game) => new string(Host.GetField<char[]>(game, "_currentWordChars"));

        [Fact]
        public void TypingEveryWordOfToAskPuzzlesWins()
        {
            var game = RebusGame(2, 1);
            var image = Host.GetField<ObjectSequence>(game, "imageSequence");
            Host.Frame();
            var seen = new System.Collections.Generic.List<string>();
            // toAsk 2 with two words per puzzle gives four words; each is read after 0.6 s, typed
            // by clicking, for each letter in turn, the first key that shows it, and then given
            // 1.5 s to pass.
            for (var word = 0; word < 4; word++)
            {
                Host.RunSeconds(0.6f);
                var text = Word(game);
                var rebus = Host.GetField<Rebus[]>(game, "rebuses").Single(r => r.gameObject.activeSelf);
                seen.Add(image.CurrentChild.name + "@" + image.CurrentChild.GetComponent<AnimalLivingEnvironment>().environmnet + "/" + rebus.name);
                foreach (var letter in text)
                {
                    Host.Click(Keys(game).First(k => k.CurrentChild.name == letter.ToString()).gameObject);
                }
                // Each cell of the typed word's column must now show its letter: cell i's first
                // child is its letter sequence, whose current child is named text[i].
                Assert.All(rebus.transform.Find(text).GetComponentsInChildren<RebusCell>(),
                    (cell, i) => Assert.Equal(text[i].ToString(), cell.transform.GetChild(0).GetComponent<ObjectSequence>().CurrentChild.name));
                Host.RunSeconds(1.5f);
            }
            Assert.Equal(1, Kit.Result);
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Exception"));
            Assert.Contains("img-urs@PĂDURE/Rebus 0", seen);
            Assert.Contains("img-urs@POLAR/Rebus 1", seen);
            Assert.Contains("img-lup@PĂDURE/Rebus 0", seen);
        }

        [Fact]
        public void WrongKeysCostALifeOncePerLetterUntilTheLivesRunOut()
        {
            var game = RebusGame(2, 2);
            Host.Frame();
            Host.RunSeconds(0.6f);
            // With 2 lives, decoys are keys whose letter is not in the word; clicking the same
            // decoy twice leaves the game running, so the repeat costs nothing, and a second,
            // different decoy ends it with 0.
            var decoys = Keys(game).Where(k => !Word(game).Contains(k.CurrentChild.name)).ToArray();
            Host.Click(decoys[0].gameObject);
            Host.Click(decoys[0].gameObject);
            Assert.Null(Kit.Result);
            Host.Click(decoys[1].gameObject);
            Assert.Equal(0, Kit.Result);
        }

        [Fact]
        public void TheKeyboardHoldsTheWordsLettersAndDistinctDecoys()
        {
            var game = RebusGame(2, 3);
            Host.Frame();
            // Twenty keyboards are checked, and a new game is built whenever one ends, which the
            // first rebus test shows happens after four words.
            for (var i = 0; i < 20; i++)
            {
                var word = Word(game);
                var keys = Keys(game).Select(k => k.CurrentChild.name).ToList();
                Assert.Equal(8, keys.Count);
                foreach (var letter in word)
                {
                    // Remove takes away one key per letter, so a letter used twice must appear on
                    // two keys; with 8 keys a 3-letter word such as urs leaves 5 decoys, which
                    // must all differ and none be in the word.
                    Assert.True(keys.Remove(letter.ToString()), word + " lacks " + letter);
                }
                Assert.Equal(keys.Count, keys.Distinct().Count());
                Assert.DoesNotContain(keys, k => word.Contains(k));
                // Typing the word moves to the next word or puzzle, which draws a new keyboard.
                Host.RunSeconds(0.6f);
                foreach (var letter in word)
                {
                    Host.Click(Keys(game).First(k => k.CurrentChild.name == letter.ToString()).gameObject);
                }
                Host.RunSeconds(1.5f);
                if (Kit.Result != null)
                {
                    Kit.Reset();
                    game = RebusGame(2, 3);
                    Host.Frame();
                }
            }
        }

        // ---- cap2game2: penguins ---------------------------------------------------------------

        private static SimpleCalcGenerator Generator(string name, int firstMin, int firstMax, int secondMin, int secondMax)
        {
            // Each generator is named after its pattern and gets its two term ranges, with the
            // result range set to 1 to 98 for both.
            return Scene.Add<SimpleCalcGenerator>(Scene.Obj(name),
                "firstTermRange", new NumberRange { min = firstMin, max = firstMax },
                "secondTermRange", new NumberRange { min = secondMin, max = secondMax },
                "resultRange", new NumberRange { min = 1, max = 98 });
        }

        /// <summary>
        /// Two generators, ZU+U with 11..89 plus 1..9 and ZU+ZU with 11..59 plus 11..39; the last
        /// test still asks the helper for four patterns.
        /// </summary>
        private static CalcGeneratorHelper Helper() =>
            Scene.Add<CalcGeneratorHelper>(Scene.Obj("Calcs"),
                "calGenerator1", Generator("ZU+U", 11, 89, 1, 9),
                "calGenerator2", Generator("ZU+ZU", 11, 59, 11, 39));

        private static IcePinguinCalcGame PenguinGame(int lifes)
        {
            var pinguins = new IcePinguin[3];
            var fishes = new IceFish[3];
            for (var i = 0; i < 3; i++)
            {
                // Penguins stand at x = -4, 0 and 4 on y = 4, each with three looks of two sprites
                // and a bar 1.5 above it; fishes sit at x = -3, 0 and 3 on y = -2, each with three
                // looks made by Scene.Box.
                var pinguin = Scene.Obj("Pinguin " + i, null, 4f * i - 4, 4);
                var looks = Scene.Obj("Looks", pinguin.transform);
                for (var look = 0; look < 3; look++)
                {
                    Seq<ObjectSequence>("Look " + look, looks.transform, 2);
                }
                pinguins[i] = Scene.Add<IcePinguin>(pinguin,
                    "pinguinSequence", Scene.Add<ObjectSequence>(looks),
                    "pinguinBar", Scene.Add<ScalingBar>(Scene.Obj("Bar", pinguin.transform, 0, 1.5f)));

                var fish = Scene.Obj("Fish " + i, null, 3f * i - 3, -2);
                var fishLooks = Scene.Obj("Looks", fish.transform);
                for (var look = 0; look < 3; look++)
                {
                    Scene.Box("Look " + look, fishLooks.transform, 0, 0, 2, 1);
                }
                fishes[i] = Scene.Add<IceFish>(fish,
                    "fishSequence", Scene.Add<ObjectSequence>(fishLooks),
                    "fishNumberDisplay", Scene.Digits("Number", fish.transform));
            }
            var calc = Scene.Obj("Calc", null, 0, 1);
            return Scene.Add<IcePinguinCalcGame>(Scene.Obj("Game"),
                "lifeHUD", Scene.Lives(lifes),
                "starsFX", Scene.Effect(),
                "icePinguins", pinguins,
                "iceFishes", fishes,
                "calcParent", calc.transform,
                "calcFirstTerm", Scene.Digits("First", calc.transform),
                "calcSecondTerm", Scene.Digits("Second", calc.transform),
                "calcGeneratorHelper", Helper());
        }

        /// <summary>
        /// Picks fishes by whether their number equals the sum of the two shown terms: right keeps
        /// the matching ones, otherwise the others, and which indexes into them, so which = 1 asks
        /// for a second such fish; the click goes to the object holding the first BoxCollider2D
        /// among the fish's children.
        /// </summary>
        private static GameObject Fish(IcePinguinCalcGame game, bool right, int which = 0)
        {
            var sum = Host.GetField<ObjectSequenceNumberDisplay>(game, "calcFirstTerm").currentNumber +
                      Host.GetField<ObjectSequenceNumberDisplay>(game, "calcSecondTerm").currentNumber;
            return Host.GetField<IceFish[]>(game, "iceFishes")
                .Where(f => (Host.GetField<ObjectSequenceNumberDisplay>(f, "fishNumberDisplay").currentNumber == sum) == right)
                .ElementAt(which).GetComponentInChildren<BoxCollider2D>().gameObject;
        }

        [Fact]
        public void FeedingEightRightSumsWinsAndWrongFishesLose()
        {
            var game = PenguinGame(2);
            Host.Frame();
            // Eight right fishes leave no result yet, and Kit.RunToEnd(3) then gives the win.
            for (var sum = 0; sum < 8; sum++)
            {
                // The fishes rise after a delay under a second.
                Host.RunSeconds(1.6f);
                Host.Click(Fish(game, true));
            }
            Assert.Null(Kit.Result);
            Assert.Equal(1, Kit.RunToEnd(3));
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Exception"));

            Kit.Reset();
            game = PenguinGame(2);
            Host.Frame();
            Host.RunSeconds(1.6f);
            var wrong = Fish(game, false);
            // With 2 lives, the same wrong fish clicked twice leaves the game running, and a
            // second wrong fish loses.
            Host.Click(wrong);
            Host.Click(wrong);
            Assert.Null(Kit.Result);
            Host.Click(Fish(game, false, 1));
            Assert.Equal(0, Kit.Result);
        }

        [Fact]
        public void AnEmptiedPenguinBarCostsALifeWithoutAClick()
        {
            var game = PenguinGame(4);
            var lifeHUD = Host.GetField<LifeHUD>(game, "lifeHUD");
            Host.Frame();
            // With no clicks the lives stay at 4 through 19.9 s and are down to 1 by 21.1 s, three
            // lives gone in that window, while the game is still not lost.
            Host.RunSeconds(19.9f);
            Assert.Equal(4, Host.GetField<int>(lifeHUD, "lifes"));
            Host.RunSeconds(1.2f);
            Assert.Equal(1, Host.GetField<int>(lifeHUD, "lifes"));
            Assert.Null(Kit.Result);
        }

        [Fact]
        public void TheFourPatternsGiveTermsOfTheirForms()
        {
            var helper = Helper();
            Host.Frame();
            // Z is a multiple of ten from 10 to 90, U a digit from 1 to 9 and ZU any two-digit
            // number; for Z+U, 30 + 7 passes and 35 + 7 fails.
            bool Z(int n) => n % 10 == 0 && n >= 10 && n <= 90;
            bool U(int n) => n >= 1 && n <= 9;
            bool ZU(int n) => n >= 10 && n <= 99;
            var forms = new (string pattern, Func<int, bool> first, Func<int, bool> second)[]
            {
                ("Z+U", Z, U), ("ZU+U", ZU, U), ("ZU+Z", ZU, Z), ("ZU+ZU", ZU, ZU),
            };
            for (var i = 0; i < 10; i++)
            {
                foreach (var form in forms)
                {
                    helper.GenerateCalc(form.pattern);
                    // Each GenerateCalc is checked on the last two entries of _allCalcs, and the
                    // final count of 80 = 10 rounds × 4 patterns × 2 shows that each call adds
                    // exactly two.
                    Assert.All(helper._allCalcs.Skip(helper._allCalcs.Count - 2), calc =>
                        Assert.True(form.first(calc.FirstTerm) && form.second(calc.SecondTerm) &&
                                    calc.operation == MathOperation.ADDITION, form.pattern + ": " + calc));
                }
            }
            Assert.Equal(80, helper._allCalcs.Count);
        }
    }
}
