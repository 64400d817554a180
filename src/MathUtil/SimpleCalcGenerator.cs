/*
 * Produces random SimpleCalc equations from inspector settings: the enabled operations, the term
 * and result ranges, and rules on carrying or borrowing (trecere) for addition and subtraction.
 * Configure must run first; it builds the operation list and checks that the options fit together,
 * and it marks the generator configured only when every check passes. GenerateCalc then draws
 * terms and an operation until a candidate passes every rule and, when remember is set, has not
 * been handed out before; it gives up after a fixed number of rejections. GenerateCloseNumbers is
 * a separate static helper that returns distinct values near a number within a range.
 */
using EduUtils.GameUtil;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MathUtil
{
    public class SimpleCalcGenerator : MonoBehaviour
    {
        [Header("Operations")]
        public bool useAddition = true;
        public bool useSubstraction = false;
        public bool useMultiplication = false;
        public bool useDivision = false;

        [Header("Options")]
        public bool canHaveTrecere = true;
        /// <summary>
        /// Requires canHaveTrecere; when set, at least one column has to carry or borrow.
        /// </summary>
        public bool mustHaveTrecere = false;

        public bool multiplicationCanInvertTerms = true;

        /// <summary>
        /// Requires an exact trecere pattern given by specialTrecereCheckParams, ordered most
        /// significant column first, with one flag per digit of resultRange.max.
        /// </summary>
        public bool specialTrecereCheck = false;
        public bool[] specialTrecereCheckParams;

        public NumberRange firstTermRange;
        public NumberRange secondTermRange;
        public NumberRange resultRange;

        private Randomizer firstTermRandom = null;
        private Randomizer secondTermRandom = null;
        private Randomizer opRandom = null;

        private bool configured = false;

        private const int MAX_GEN_ITTERATIONS = 1000;

        private List<MathOperation> operations;

        /// <summary>
        /// Text of every equation handed out while remember was set, including the swapped-term
        /// form for addition and multiplication; used to reject repeats.
        /// </summary>
        private List<string> generated = new List<string>();

        public void Configure()
        {
            // Any early return below leaves the generator unconfigured, so GenerateCalc then
            // refuses to run.
            configured = false;
            operations = new List<MathOperation>();

            if (useAddition)
                operations.Add(MathOperation.ADDITION);
            if (useSubstraction)
                operations.Add(MathOperation.SUBTRACTION);
            if (useMultiplication)
                operations.Add(MathOperation.MULTIPLICATION);
            if (useDivision)
                operations.Add(MathOperation.DIVISION);

            if(operations.Count > 0)
                opRandom = Randomizer.CreateRandomizer<RandomizerRules.SemiRandom>(operations, false);
            else
            {
                Debug.LogError("Invalid configuration, no operations where selected!");
                return;
            }

            if(mustHaveTrecere && !canHaveTrecere)
            {
                Debug.LogError("Invalid configuration, mustHaveTrecere means canHaveTrecere must be true.");
                return;
            }

            if(specialTrecereCheck && !canHaveTrecere)
            {
                Debug.LogError("Invalid configuration, canHaveTrecere must be true if specialTrecereCheckParams is true.");
                return;
            }

            if(specialTrecereCheckParams != null && specialTrecereCheckParams.Length != 0 && !specialTrecereCheck)
            {
                Debug.LogError("Invalid configuration, specialTrecereCheck must be true if specialTrecereCheckParams is defined.");
                return;
            }

            if(specialTrecereCheck)
            {
                if (!mustHaveTrecere)
                {
                    Debug.LogError("Invalid configuration, witch specialTrecereCheck mustHaveTrecere must be true.");
                    return;
                }     
                if(specialTrecereCheckParams == null)
                {
                    Debug.LogError("Invalid configuration, canHaveTrecere must be true if specialTrecereCheckParams is true.");
                    return;
                }
                // Example: a resultRange.max of 100 has three digits, so exactly three flags are
                // needed.
                if(specialTrecereCheckParams.Length != resultRange.max.ToString().Length)
                {
                    Debug.LogError("Invalid configuration, specialTrecereCheckParams length must match the maximum number of digits of a possible result. (" + specialTrecereCheckParams.Length + "!=" + resultRange.max.ToString().Length + ")");
                    return;
                }

                bool anyTrue = false;
                foreach(bool b in specialTrecereCheckParams)
                {
                    if (b)
                        anyTrue = true;
                }
                if(!anyTrue)
                {
                    Debug.LogError("Invalid configuration: At least one element in specialTrecereCheckParams must be true!");
                    return;
                }
            }

            if(operations.Contains(MathOperation.DIVISION) || operations.Contains(MathOperation.MULTIPLICATION))
            {
                if(canHaveTrecere || mustHaveTrecere)
                {
                    Debug.LogWarning("Trecere check will not be performed for division and/or multiplication.");
                }
            }

            // Clearing the term randomizers makes the next GenerateCalc rebuild them from the
            // current ranges.
            firstTermRandom = null;
            secondTermRandom = null;

            configured = true;
        }

        public SimpleCalc GenerateCalc(bool remember = true)
        {
            if(!configured)
            {
                Debug.LogError("Must call Configure before generating any calculations!");
                return null;
            }
            if (firstTermRandom == null)
                firstTermRandom = Randomizer.CreateRandomizer<RandomizerRules.SemiRandom>(firstTermRange.min, firstTermRange.max, false);
            if (secondTermRandom == null)
                secondTermRandom = Randomizer.CreateRandomizer<RandomizerRules.SemiRandom>(secondTermRange.min, secondTermRange.max, false);

            SimpleCalc calc = null;

            int its = 0;
            bool valid = false;
            MathOperation op = MathOperation.ADDITION;

            while(!valid)
            {
                valid = true;

                // A range whose min equals max yields that value directly, without using its
                // randomizer.
                int firstTerm = firstTermRange.min == firstTermRange.max ? firstTermRange.min : firstTermRandom.getRandom(false);
                int secondTerm = secondTermRange.min == secondTermRange.max ? secondTermRange.min : secondTermRandom.getRandom(false);
                // The randomizer's value serves as an index into operations.
                op = operations[opRandom.getRandom(true)];
                if(SimpleCalc.Create(firstTerm, secondTerm, op, out calc))
                {
                    // Results outside resultRange are rejected before any trecere work is done.
                    if (!resultRange.verify(calc.getResult(), NumberRange.ComparisonMethod.EQ))
                    {
                        valid = false;
                    }
                    else if(op != MathOperation.MULTIPLICATION && op != MathOperation.DIVISION)
                    {
                        bool[] trecere = null;
                        if (!canHaveTrecere && calc.HasTrecere(out trecere))
                        {
                            valid = false;
                        }

                        // Configure demands mustHaveTrecere whenever specialTrecereCheck is on, so
                        // this call always runs and fills trecere before the pattern check below
                        // reads it.
                        if (mustHaveTrecere && !calc.HasTrecere(out trecere))
                        {
                            valid = false;
                        }

                        if (specialTrecereCheck)
                        {
                            if(trecere.Length > specialTrecereCheckParams.Length)
                            {
                                Debug.LogError("Somethign went wrong, did trecere check for " + trecere.Length + " but only " + specialTrecereCheckParams.Length + " are defined in specialTrecereCheckParams");
                                return null;
                            }

                            // Spots are left-padded with false so both arrays line up on the units
                            // column. With three flags, the [false,true] of 47+38 becomes
                            // [false,false,true], which must then match the flags exactly.
                            if(trecere.Length < specialTrecereCheckParams.Length)
                            {
                                List<bool> trecereList = new List<bool>();
                                trecereList.AddRange(trecere);
                                while (trecereList.Count < specialTrecereCheckParams.Length)
                                    trecereList.Insert(0, false);

                                trecere = trecereList.ToArray();
                            }

                            for (int i = 0; i < trecere.Length; i++) 
                            {
                                if (trecere[i] != specialTrecereCheckParams[i])
                                {
                                    valid = false;
                                }
                            }
                        }
                    }

                    
                }
                else
                {
                    valid = false;
                }

                // A repeat counts as a rejection only when remember is true.
                if (calc != null && (generated.Contains(calc.ToString()) && remember))
                {
                    valid = false;
                }

                if(!valid)
                {
                    its++;
                    // Each rejected candidate counts toward the limit, so a configuration with too
                    // few valid equations returns null after 1000 tries.
                    if (its >= MAX_GEN_ITTERATIONS)
                    {
                        Debug.LogError("MAX_GEN_ITTERATIONS reached, invalid config?");
                        return null;
                    }
                }
            }

            // Half the time a validated product gets its terms swapped; the new Create cannot
            // fail, because only division is ever refused.
            if(op == MathOperation.MULTIPLICATION && multiplicationCanInvertTerms)
            {
                if (UnityEngine.Random.Range(0.0f, 1.0f) <= 0.5f)
                    SimpleCalc.Create(calc.SecondTerm, calc.FirstTerm, op, out calc);
            }

            if (remember)
            {
                generated.Add(calc.ToString());
                if(calc.operation == MathOperation.ADDITION || calc.operation == MathOperation.MULTIPLICATION)
                {
                    // Storing the swapped text as well means that 3+4=7 also blocks 4+3=7 later
                    // on.
                    generated.Add(calc.ToString(true));
                }
            }

            return calc;
        }

        public static List<int> GenerateCloseNumbers(int original, NumberRange range, int count = 2)
        {
            return GenerateCloseNumbers(original, range.min, range.max, count);
        }

        public static List<int> GenerateCloseNumbers(int original, int min, int max, int count = 2)
        {
            // Throws unless count is at least 2, min is not above max, max - min is at least
            // count, and original lies within [min, max].
            if (count < 2)
                throw new Exception("Invalid value for count, must be greater than 2");

            if (min > max)
                throw new Exception("min cannot be smaller than max");

            if (max - min < count)
                throw new Exception("count cannot be smaller than the difference between min and max");

            if(original < min || original > max)
                throw new Exception("Original number isnt in the given range, this can/will caouse an infinte loop!");

            List<int> generated = new List<int>();

            var random = new Randomizer(1, count, false);
            
            // Each round offsets original by a randomizer value with a random sign. The candidate
            // is kept only if it lies in range and is not already in the list, and the loop runs
            // until count distinct values are collected.
            while(generated.Count < count)
            {
                int candidate = original;
                int val = random.getRandom(true);
                if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f)
                    val *= -1;

                candidate += val;

                if(candidate >= min && candidate <= max)
                {
                    if(!generated.Contains(candidate))
                    {
                        generated.Add(candidate);
                    }
                }
            }

            return generated;
        }
    }
}
