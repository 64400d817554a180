/*
 * Authors' library: draws whole numbers from an inclusive range, or the indexes of a collection,
 * following a rule. The default rule never repeats a value until every value has been drawn; a
 * drawn value becomes a block, and addBlock keeps a value out by hand.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EduUtils.GameUtil
{
    public class Randomizer
    {
        /// <summary>
        /// The rule that holds the drawn and blocked values.
        /// </summary>
        public RandomRule randomRule { get; private set; }

        /// <summary>
        /// When set, a draw with nothing left refills the pool first.
        /// </summary>
        private readonly bool _autoReset;

        /// <summary>
        /// Values from min to max, both included.
        /// </summary>
        public Randomizer(int min, int max, bool autoReset = true)
            : this(new RandomizerRules.NoRepeat(), min, max, autoReset)
        {
        }

        /// <summary>
        /// The indexes of the collection, 0 to Count - 1.
        /// </summary>
        public Randomizer(ICollection items, bool autoReset = true)
            : this(new RandomizerRules.NoRepeat(), 0, items.Count - 1, autoReset)
        {
        }

        private Randomizer(RandomRule rule, int min, int max, bool autoReset)
        {
            rule.SetRange(min, max);
            randomRule = rule;
            _autoReset = autoReset;
        }

        public static Randomizer CreateRandomizer<T>(int min, int max, bool autoReset = true) where T : RandomRule, new()
        {
            return new Randomizer(new T(), min, max, autoReset);
        }

        public static Randomizer CreateRandomizer<T>(ICollection items, bool autoReset = true) where T : RandomRule, new()
        {
            return new Randomizer(new T(), 0, items.Count - 1, autoReset);
        }

        public int getRandom()
        {
            return randomRule.Draw(_autoReset);
        }

        /// <summary>
        /// As getRandom(), and refills the pool when it is empty if autoReset is true, whatever the
        /// constructor said.
        /// </summary>
        public int getRandom(bool autoReset)
        {
            return randomRule.Draw(_autoReset || autoReset);
        }
    }

    /// <summary>
    /// Keeps the blocked values of a Randomizer and decides which values may be drawn next.
    /// </summary>
    public abstract class RandomRule
    {
        private readonly HashSet<int> _manualBlocks = new HashSet<int>();
        private int _lastBlock = -1;

        protected int Min { get; private set; }
        protected int Max { get; private set; }

        internal void SetRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// Keeps value out of every later draw, also after a refill. A value outside the range is
        /// harmless.
        /// </summary>
        public void addBlock(int value)
        {
            _manualBlocks.Add(value);
        }

        /// <summary>
        /// The value returned by the last draw, or -1 before the first one.
        /// </summary>
        public int getLastBlock()
        {
            return _lastBlock;
        }

        public bool hasNumbersLeft()
        {
            return Candidates().Count > 0;
        }

        /// <summary>
        /// Makes the drawn values available again; values blocked by addBlock stay blocked.
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// Whether the rule lets value be drawn now (manual blocks are checked apart).
        /// </summary>
        protected abstract bool IsFree(int value);

        protected abstract void Record(int value);

        internal int Draw(bool refill)
        {
            List<int> candidates = Candidates();
            if (candidates.Count == 0 && refill)
            {
                Reset();
                candidates = Candidates();
            }
            if (candidates.Count == 0)
            {
                throw new InvalidOperationException("Randomizer has no values left in " + Min + ".." + Max);
            }

            int value = candidates[UnityEngine.Random.Range(0, candidates.Count)];
            Record(value);
            _lastBlock = value;
            return value;
        }

        private List<int> Candidates()
        {
            var candidates = new List<int>();
            for (int value = Min; value <= Max; value++)
            {
                if (!_manualBlocks.Contains(value) && IsFree(value))
                {
                    candidates.Add(value);
                }
            }
            return candidates;
        }
    }

    public static class RandomizerRules
    {
        /// <summary>
        /// No value comes twice until all have been drawn.
        /// </summary>
        public class NoRepeat : RandomRule
        {
            private readonly HashSet<int> _drawn = new HashSet<int>();

            public override void Reset()
            {
                _drawn.Clear();
            }

            protected override bool IsFree(int value)
            {
                return !_drawn.Contains(value);
            }

            protected override void Record(int value)
            {
                _drawn.Add(value);
            }
        }

        /// <summary>
        /// Random, but a value drawn recently (within the last half of the range) is not drawn
        /// again; it never runs out, and a one-value range always gives that value.
        /// </summary>
        public class SemiRandom : RandomRule
        {
            private readonly Queue<int> _recent = new Queue<int>();

            public override void Reset()
            {
                _recent.Clear();
            }

            protected override bool IsFree(int value)
            {
                return !_recent.Contains(value);
            }

            protected override void Record(int value)
            {
                _recent.Enqueue(value);
                while (_recent.Count > (Max - Min + 1) / 2)
                {
                    _recent.Dequeue();
                }
            }
        }
    }
}
