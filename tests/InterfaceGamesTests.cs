/*
 * Tests two quiz games built in code: matching plant parts to a spoken text, and finding the weed
 * among six numbered plants. Each scene is wired from plain objects, and the games' private fields
 * are read back through Host. The weed tests can rebuild the scene under a new seed, which lets
 * one test sample many random rules. Wins and losses are read from Kit.Result and from the
 * LifeHUD's "lifes" field.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Visual;
using Example;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class PlantPartsGameTests
    {
        private readonly ObjectSequence _texts;
        private readonly ObjectSequence _head;
        private readonly GameObject[] _buttons = new GameObject[3];
        private readonly LifeHUD _lives;
        /// <summary>
        /// This instance is later compared by reference with a button's material once its colour is
        /// restored.
        /// </summary>
        private readonly Material _default = new Material(Shader.Find("Sprites/Default"));

        public PlantPartsGameTests()
        {
            Kit.Reset();
            var root = Scene.Obj("PlantParts");
            _texts = Scene.Seq("Tablet", root.transform, 3);
            // The head's expressions sit at indices 0 (neutral), 1 (good) and 2 (bad), so the
            // asserts read 1 after a right click and 2 after a wrong one.
            _head = Scene.Seq("Tino", root.transform, "neutral", "good", "bad");
            var parts = new GameObject[3];
            for (var i = 0; i < 3; i++)
            {
                parts[i] = Scene.Obj("part" + i, root.transform, i * 2, 3);
                parts[i].AddComponent<SpriteRenderer>();
                _buttons[i] = Scene.Box("button" + i, root.transform, i * 2, 0);
            }
            _lives = Scene.Lives(3);
            Scene.Add<PlantPartsAndTheirRoleGame>(root, "lifeHUD", _lives, "relistenButton", Scene.Box("relisten", root.transform, 0, -3),
                "plantParts", parts, "partsButtons", _buttons, "tabletTextSequence", _texts, "tinoHead", _head,
                "defaultMaterial", _default);
            Host.Frame();
        }

        /// <summary>
        /// Text i is answered by button i.
        /// </summary>
        private GameObject Right => _buttons[_texts.CurrentChildIndex];

        /// <summary>
        /// Skips the right button, so Wrong(0) and Wrong(1) are always two different wrong buttons.
        /// </summary>
        private GameObject Wrong(int n) => _buttons.Where(b => b != Right).ElementAt(n);

        [Fact]
        public void AnsweringEveryTextWins()
        {
            var asked = new HashSet<uint>();
            for (var q = 0; q < 3; q++)
            {
                asked.Add(_texts.CurrentChildIndex);
                Host.Hover(Right);
                Host.RunSeconds(0.4f);
                // Hovering enlarges the right button to a scale of 1.1 within 0.4 s.
                Assert.Equal(1.1f, Right.transform.localScale.x, 2);
                Host.Click(Right);
                Assert.Equal(1u, _head.CurrentChildIndex);
                Host.RunSeconds(2f);
            }
            Assert.Equal(3, asked.Count);
            Assert.Equal(1, Kit.Result);
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Exception"));
        }

        [Fact]
        public void WrongButtonsUntilTheLivesRunOutLose()
        {
            Host.Click(Wrong(0));
            // Lives carry over between questions: two wrong clicks, one right answer, then one
            // more wrong click use up all three.
            Host.Click(Wrong(1));
            Assert.Equal(2u, _head.CurrentChildIndex);
            Assert.Null(Kit.Result);
            Host.Click(Right);
            Host.RunSeconds(2f);
            Host.Click(Wrong(0));
            Assert.Equal(0, Kit.Result);
        }

        [Fact]
        public void AWrongButtonClickedTwiceInOneQuestionCostsOneLife()
        {
            var wrong = Wrong(0);
            Host.Click(wrong);
            Host.Click(wrong);
            // The second click on a greyed button does nothing, so three lives drop only to two.
            Assert.Equal(2, Host.GetField<int>(_lives, "lifes"));
            Assert.NotNull(wrong.GetComponent<EDUGrayscale>());
            Host.Click(Right);
            Host.RunSeconds(2f);
            // The next question gives the grey button its colour back.
            Assert.Null(wrong.GetComponent<EDUGrayscale>());
            Assert.Same(_default, wrong.GetComponent<SpriteRenderer>().material);
        }
    }

    public class WeedGameTests
    {
        /// <summary>
        /// Plant i shows its number with tens at index 2i and units at index 2i + 1.
        /// </summary>
        private readonly GameObject[] _numbers = new GameObject[12];
        private readonly GameObject[] _frames = new GameObject[6];
        private readonly GameObject[] _zones = new GameObject[6];
        private readonly GameObject[] _plants = new GameObject[6];
        private readonly AudioClip[] _rules = new AudioClip[23];
        private GameObject _help;
        private GameObject _prop;
        private LifeHUD _lives;

        public WeedGameTests()
        {
            Build(1);
        }

        /// <summary>
        /// Resets Kit and reseeds Random before wiring a fresh scene, so one test can call this
        /// repeatedly for different seeds.
        /// </summary>
        private void Build(int seed)
        {
            Kit.Reset();
            Random.InitState(seed);
            var root = Scene.Obj("Buruieni");
            for (var i = 0; i < 6; i++)
            {
                _numbers[2 * i] = Scene.Seq("tens" + i, root.transform, 10).gameObject;
                _numbers[2 * i + 1] = Scene.Seq("units" + i, root.transform, 10).gameObject;
                _zones[i] = Scene.Box("f" + i, root.transform, i * 2, 0);
                // The highlight frame lies over its zone.
                _frames[i] = Scene.Box("frame" + i, root.transform, i * 2, 0);
                _frames[i].transform.position = new Vector3(i * 2, 0, -1);
                var plant = Scene.Seq("plant" + i, root.transform, 12);
                foreach (var sprite in plant.children)
                {
                    sprite.AddComponent<_2dxFX_Color>();
                }
                _plants[i] = plant.gameObject;
            }
            for (var i = 0; i < 23; i++)
            {
                // Each rule clip is one second of a single channel at 44100 Hz.
                _rules[i] = AudioClip.Create("rule" + i, 44100, 1, 44100, false);
            }
            _help = Scene.Box("help", root.transform, 0, -4);
            _prop = Scene.Obj("prop", root.transform);
            _prop.AddComponent<TextMeshPro>();
            var white = Scene.Obj("white", root.transform).AddComponent<SpriteRenderer>();
            _lives = Scene.Lives(3);
            Scene.Add<MainBuruieni>(root, "numbers", _numbers, "greenHighLight", _frames, "cover", Scene.Obj("cover"),
                "helpBtn", _help, "helpBar", Scene.Obj("helpBar"), "prop", _prop, "plants", _plants,
                "colliderZones", _zones, "white", white, "lifeHUD", _lives, "hangok", _rules);
            Host.Frame();
        }

        /// <summary>Runs until the next round's numbers are shown and clicks are open.</summary>
        private void WaitForRound()
        {
            // Waits for the help button to hide and then show again, which marks a new round.
            Host.RunUntil(() => !_help.activeSelf, 10);
            Host.RunUntil(() => _help.activeSelf, 10);
            Host.RunSeconds(1.1f);
        }

        /// <summary>
        /// For example, tens at index 4 and units at index 7 give 47.
        /// </summary>
        private int Number(int plant) =>
            (int)(_numbers[2 * plant].GetComponent<ObjectSequence>().CurrentChildIndex * 10 +
                  _numbers[2 * plant + 1].GetComponent<ObjectSequence>().CurrentChildIndex);

        /// <summary>
        /// Sprites 9 to 11 of the twelve are weeds.
        /// </summary>
        private bool IsWeed(int plant) => _plants[plant].GetComponent<ObjectSequence>().CurrentChildIndex > 8;

        private void Pick(int plant)
        {
            Host.Hover(_zones[plant]);
            // Hovering a zone must light exactly one frame, its own, before that frame is clicked.
            Assert.Equal(plant, System.Array.FindIndex(_frames, f => f.activeSelf));
            Host.Click(_frames[plant]);
        }

        [Fact]
        public void FindingSevenWeedsWins()
        {
            for (var round = 0; round < 7; round++)
            {
                WaitForRound();
                Assert.Null(Kit.Result);
                // Single requires exactly one weed each round, and the test fails otherwise.
                Pick(Enumerable.Range(0, 6).Single(IsWeed));
            }
            Assert.Equal(1, Kit.RunToEnd(10));
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("Exception"));
        }

        [Fact]
        public void WrongFramesUntilTheLivesRunOutLose()
        {
            WaitForRound();
            var wrong = Enumerable.Range(0, 6).Where(p => !IsWeed(p)).ToArray();
            Pick(wrong[0]);
            // Picking the same wrong plant twice costs one life, so three lives become two, then
            // one, then none.
            Pick(wrong[0]);
            Assert.Equal(2, Host.GetField<int>(_lives, "lifes"));
            Pick(wrong[1]);
            Assert.Null(Kit.Result);
            Pick(wrong[2]);
            Assert.Equal(0, Kit.Result);
        }

        /// <summary>Whether n keeps the rule the help bar reads.</summary>
        private static bool Keeps(string rule, int n)
        {
            // d is the first number in the rule text, or 0 when it has none.
            var d = rule.Any(char.IsDigit) ? int.Parse(Regex.Match(rule, @"\d+").Value) : 0;
            int tens = n / 10, units = n % 10;
            // "impare" is checked before "pare" because it contains "pare".
            if (rule.Contains("impare")) return units % 2 == 1;
            if (rule.Contains("pare")) return units % 2 == 0;
            if (rule.Contains("din zeci")) return units == 0;
            if (rule.Contains("aceeași")) return tens == units;
            if (rule.Contains("Suma")) return tens + units == d;
            // For example, d = 5 keeps 10, 15, 20, 25 and 30.
            if (rule.Contains("Șir")) return n >= 10 && n <= 10 + 4 * d && (n - 10) % d == 0;
            if (rule.Contains("zecilor")) return tens == d;
            Assert.Contains("consecutive", rule);
            // For example, 34 keeps this last rule.
            return units == tens + 1;
        }

        [Fact]
        public void InEveryRuleOnlyTheWeedBreaksItAndTheHelpReadsTheRuleOut()
        {
            var kinds = new HashSet<string>();
            var clips = new Dictionary<string, string>();
            // Tries seeds from 2 up until eight kinds of rule have been seen. Rules are grouped
            // after their digits are stripped, so rules that differ only in a number count as one
            // kind.
            for (var seed = 2; kinds.Count < 8 && seed < 100; seed++)
            {
                Build(seed);
                WaitForRound();
                Host.Click(_help);
                Host.RunSeconds(0.3f);
                var rule = _prop.GetComponent<TextMeshPro>().text;
                // Asking for help plays exactly one clip, and it is one of the rule clips.
                var played = GameObject.Find("SoundManager").GetComponent<AudioSource>().playLog.Single();
                Assert.Contains(played, _rules);
                // The first clip heard for a rule text is stored, and any later build with the
                // same text must play that same clip.
                Assert.Equal(clips.GetValueOrDefault(rule, played.name), clips[rule] = played.name);
                kinds.Add(Regex.Replace(rule, @"\d", ""));
                for (var p = 0; p < 6; p++)
                {
                    // The weed's sprite sits on the one number that breaks the rule.
                    Assert.True(Keeps(rule, Number(p)) != IsWeed(p), rule + ": " + Number(p));
                }
            }
            Assert.Equal(8, kinds.Count);
            // Different rule texts never share a clip.
            Assert.Equal(clips.Count, clips.Values.Distinct().Count());
        }
    }
}
