using System;
using System.Linq;
using Games.cap1.cap1game2;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Plays the egg-sorting game through the stand-in host, one move a line on standard input:
    /// "egg N" clicks egg N, "hen even" / "hen odd" clicks that hen, "wait S" runs S seconds.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var ended = false;
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                ended |= condition.StartsWith("Game ended");
            };
            var game = EggScene.Build(eggCount: 4, toAsk: 2, lifes: 3);
            var eggs = Host.GetField<ClickableEgg[]>(game, "eggs");
            var hens = Host.GetField<ClickableHen[]>(game, "hens");
            Host.Frame();
            var shown = PrintEggs(eggs, "");

            string line;
            while (!ended && (line = Console.ReadLine()) != null)
            {
                var move = line.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (move.Length != 2)
                {
                    continue;
                }
                if (move[0] == "egg" && int.TryParse(move[1], out var egg) && egg >= 0 && egg < eggs.Length)
                {
                    Host.Click(eggs[egg].gameObject);
                }
                else if (move[0] == "hen" && (move[1] == "even" || move[1] == "odd"))
                {
                    Host.Click(hens[move[1] == "even" ? 0 : 1].gameObject);
                    // The jump to the nest, the fade and the next round.
                    Host.RunUntil(() => ended, 2.5f);
                }
                else if (move[0] == "wait" && float.TryParse(move[1], out var seconds))
                {
                    Host.RunUntil(() => ended, seconds);
                }
                shown = PrintEggs(eggs, shown);
            }
        }

        private static string PrintEggs(ClickableEgg[] eggs, string shown)
        {
            var now = "Eggs: " + string.Join("  ", eggs.Select((e, i) => i + "=" + e.Number +
                (!e.gameObject.activeSelf ? " sorted" : e.IsBroken ? " broken" : e.IsSelected ? " selected" : "")));
            if (now != shown)
            {
                Console.WriteLine(now);
            }
            return now;
        }
    }
}
