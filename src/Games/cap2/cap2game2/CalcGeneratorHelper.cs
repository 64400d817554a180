/*
 * Builds the list of addition exercises for the penguin game. GenerateCalc appends two calcs per
 * recognised pattern to _allCalcs, either from a configured SimpleCalcGenerator or from random
 * tens and units picked here. Unknown patterns add nothing. Callers read _allCalcs in order.
 */
using System.Collections.Generic;
using EduUtils.GameUtil;
using MathUtil;
using UnityEngine;


namespace Games.cap2.cap2game2
{
    public class CalcGeneratorHelper : MonoBehaviour
    {
        [SerializeField] private SimpleCalcGenerator calGenerator1;

        [SerializeField] private SimpleCalcGenerator calGenerator2;

        private Randomizer _calcRandomizer;

        /// <summary>
        /// Both generators are configured here, before any GenerateCalc call uses them.
        /// </summary>
        private void Awake()
        {
            calGenerator1.Configure();
            calGenerator2.Configure();

            _calcRandomizer = new Randomizer(1, 31);
        }

        public void GenerateCalc(string pattern)
        {
            switch (pattern)
            {
                case "Z+U":
                {
                    _allCalcs.AddRange
                        (GeneratePinguinIceCalc(2, true)); //generate 2 calcs that form z + u = ?

                    break;
                }
                case "ZU+U":
                {
                    _allCalcs.AddRange(GeneratePinguinIceCalc(calGenerator1)); //generate zu + u = ?

                    break;
                }
                case "ZU+Z":
                {
                    _allCalcs.AddRange
                        (GeneratePinguinIceCalc(2, false)); //generate 2 calcs that form zu + z = ?

                    break;
                }
                case "ZU+ZU":
                {
                    _allCalcs.AddRange(GeneratePinguinIceCalc(calGenerator2)); //generate  zu + zu = ?
                    break;
                }
            }
        }

        public SimpleCalc[] GeneratePinguinIceCalc(SimpleCalcGenerator calcGenerator)
        {
            // Used for the ZU+U and ZU+ZU patterns: two calcs from the same generator.
            return new[] {calcGenerator.GenerateCalc(true), calcGenerator.GenerateCalc(true)};
        }


        /// <summary>
        ///     generator for Z+U and ZU+Z calcs
        /// </summary>
        /// <param name="count">how many to generate</param>
        /// <param name="zu">whether to generate Z+U form or ZU+Z</param>
        public SimpleCalc[] GeneratePinguinIceCalc(int count, bool zu)
        {
            List<SimpleCalc> tempCalcs = new List<SimpleCalc>();
            int[]            tens  = {10, 20, 30};
            // Draws indices into tens, not the values themselves.
            Randomizer       tensRandomizer = new Randomizer(tens);

            // When true, each calc is a ten (10, 20 or 30) plus a unit from unitRandomizer, e.g.
            // 20 + 7. When false, it is a number from bigNumberRandomizer plus a ten, e.g. 14 +
            // 30.
            if (zu)
            {
                Randomizer unitRandomizer = new Randomizer(1, 9);
                for (int i = 0; i < count; i++)
                {
                    SimpleCalc.Create(tens[tensRandomizer.getRandom()], unitRandomizer.getRandom(),
                        MathOperation.ADDITION, out SimpleCalc calc);
                    tempCalcs.Add(calc);
                }
            }
            else
            {
                Randomizer bigNumberRandomizer = new Randomizer(11, 31);
                bigNumberRandomizer.randomRule.addBlock(10);
                bigNumberRandomizer.randomRule.addBlock(20);
                bigNumberRandomizer.randomRule.addBlock(30);
                for (int i = 0; i < count; i++)
                {
                    SimpleCalc.Create(bigNumberRandomizer.getRandom(), tens[tensRandomizer.getRandom()],
                        MathOperation.ADDITION, out SimpleCalc calc);
                    tempCalcs.Add(calc);
                }
            }

            return tempCalcs.ToArray();
        }

        /// <summary>
        /// Each GenerateCalc call appends to this list, so the order of the calls sets the question
        /// order the game reads by index.
        /// </summary>
        public List<SimpleCalc> _allCalcs = new List<SimpleCalc>();
    }
}
