using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The games share the engine's static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>
    /// What every test shares: a clean scene, the game's log and its end. Scenes are built with
    /// Example.Scene, as a game's fields ask, and played through the Host.
    /// </summary>
    public static class Kit
    {
        public static readonly List<string> Logs = new List<string>();

        /// <summary>The game's end, read from MainGameScript.die's log line; null while it runs.</summary>
        public static int? Result;

        public static int Deaths;

        public static void Reset()
        {
            Host.Reset();
            Logs.Clear();
            Result = null;
            Deaths = 0;
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                Logs.Add(condition);
                var match = Regex.Match(condition, @"^Game ended: die\((\d+)\)$");
                if (match.Success)
                {
                    Deaths++;
                    Result = int.Parse(match.Groups[1].Value);
                }
            };
        }

        /// <summary>Runs frames until the game has ended or the time is out; returns the result.</summary>
        public static int? RunToEnd(float maxSeconds = 60)
        {
            Host.RunUntil(() => Result != null, maxSeconds);
            return Result;
        }
    }
}
