/*
 * Tests an egg-sorting game with three eggs, two rounds to play and two lives. Each move clicks an
 * egg and then one of two hens, and the helper picks the hen from the egg's number. Outcomes are
 * read from Kit.Result, with 1 for a win and 0 for a loss, and from Kit.Logs.
 */
using System.Linq;
using Example;
using Games.cap1.cap1game2;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class EggGameTests
    {
        private readonly EggNumberSorterGame _game;
        private readonly ClickableEgg[] _eggs;
        private readonly ClickableHen[] _hens;

        public EggGameTests()
        {
            Kit.Reset();
            _game = EggScene.Build(eggCount: 3, toAsk: 2, lifes: 2);
            _eggs = Host.GetField<ClickableEgg[]>(_game, "eggs");
            _hens = Host.GetField<ClickableHen[]>(_game, "hens");
            Host.Frame();
        }

        private void Sort(ClickableEgg egg, bool right)
        {
            Host.Click(egg.gameObject);
            var even = egg.Number % 2 == 0;
            // A right answer sends even numbers to hen 0 and odd ones to hen 1; a wrong one swaps
            // them. For example, egg 7 sorted right goes to hen 1.
            Host.Click(_hens[even == right ? 0 : 1].gameObject);
            // The jump to the nest, and after a round the fade to the next.
            Host.RunSeconds(2.5f);
        }

        [Fact]
        public void SortingEveryEggRightForToAskRoundsWins()
        {
            for (var round = 0; round < 2; round++)
            {
                // At the start of every round all eggs are active and numbered 1 to 31.
                Assert.All(_eggs, e => Assert.True(e.gameObject.activeSelf && e.Number >= 1 && e.Number <= 31));
                foreach (var egg in _eggs)
                {
                    Sort(egg, right: true);
                }
            }
            Assert.Equal(1, Kit.RunToEnd());
            Assert.Equal(2, Kit.Logs.Count(l => l == "Next level"));
        }

        [Fact]
        public void WrongHensUntilTheLivesRunOutLose()
        {
            // A wrong hen breaks the egg and costs one of the two lives.
            Sort(_eggs[0], right: false);
            Assert.True(_eggs[0].IsBroken);
            Assert.Null(Kit.Result);
            Sort(_eggs[1], right: false);
            Assert.Equal(0, Kit.Result);
        }

        [Fact]
        public void AHenClickedWithNoEggSelectedChangesNothing()
        {
            var numbers = _eggs.Select(e => e.Number).ToArray();
            Host.Click(_hens[0].gameObject);
            Host.Click(_hens[1].gameObject);
            Host.RunSeconds(2f);
            Assert.Equal(numbers, _eggs.Select(e => e.Number));
            // With no egg selected, hen clicks leave every egg in state 0, active and with the
            // same number.
            Assert.All(_eggs, e => Assert.True(e.State == 0 && e.gameObject.activeSelf));
            Assert.DoesNotContain(Kit.Logs, l => l.Contains("hen selected"));
        }
    }
}
