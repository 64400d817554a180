/*
 * Represents an integer equation with two terms and one of four operations. It is built through
 * Create, which rejects division by zero or with a remainder, or parsed from text by FromString,
 * which also checks the written result against getResult. ToString renders the form a+b=r, and
 * equality is based on that text. HasTrecere finds, column by column, where written addition
 * carries or subtraction borrows: it splits both terms into decimal digits, left-pads the shorter
 * one with zeros and walks from the units column leftwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MathUtil
{
    public class SimpleCalc
    {
        /// <summary>
        /// Outcome codes of FromString; only SUCCES comes with a non-null value.
        /// </summary>
        public enum ParseResult
        {
            SUCCES,
            INVALID_CHAR,
            TO_MANY_OPERATIONS,
            NO_OPERATION,
            NO_EQUAL,
            EMPTY_TERM,
            INVALID_TERM,
            WRONG_RESULT,
            CALC_CREATE_FAILD,
        }

        public MathOperation operation;
        private int firstTerm;
        private int secondTerm;

        public int FirstTerm { get { return firstTerm; } }
        public int SecondTerm { get { return secondTerm; } }

        public static bool Create(int firstTerm, int secondTerm, MathOperation operation, out SimpleCalc calc)
        {
            // The zero check comes first, so the modulo never divides by zero. 8/2 passes, while
            // 7/2 and 5/0 return false with a null calc, so every division stays exact.
            if (operation == MathOperation.DIVISION && (secondTerm == 0 || firstTerm % secondTerm != 0))
            {
                calc = null;
                return false;
            }

            calc = new SimpleCalc(firstTerm, secondTerm, operation);
            return true;
        }

        private SimpleCalc(int firstTerm, int secondTerm, MathOperation operation)
        {
            this.operation = operation;
            this.firstTerm = firstTerm;
            this.secondTerm = secondTerm;
        }

        public override string ToString()
        {
            string op = "";

            switch(operation)
            {
                case MathOperation.ADDITION:
                    op = "+";
                    break;
                case MathOperation.SUBTRACTION:
                    op = "-";
                    break;
                case MathOperation.MULTIPLICATION:
                    op = "*";
                    break;
                case MathOperation.DIVISION:
                    op = "/";
                    break;
                default:
                    break;
            }

            // Example: 12-5 gives "12-5=7"; the result is recomputed on every call.
            return (firstTerm + op + secondTerm + "=" + getResult().ToString());
        }

        public string ToString(bool reverse)
        {
            if (!reverse)
                return ToString();

            string op = "";

            switch (operation)
            {
                case MathOperation.ADDITION:
                    op = "+";
                    break;
                case MathOperation.SUBTRACTION:
                    op = "-";
                    break;
                case MathOperation.MULTIPLICATION:
                    op = "*";
                    break;
                case MathOperation.DIVISION:
                    op = "/";
                    break;
                default:
                    break;
            }
            // The terms are swapped but the result is kept, so 3+4=7 becomes "4+3=7"; this is
            // still a true equation only for addition and multiplication.
            return (secondTerm + op + firstTerm + "=" + getResult().ToString());
        }

        public int getResult()
        {
            // This local delegate shadows the field, so the switch reads the field through
            // this.operation.
            Func<int, int, int> operation = null;
            switch(this.operation)
            {
                case MathOperation.ADDITION:
                    operation = (a, b) => { return a + b; };
                    break;
                case MathOperation.SUBTRACTION:
                    operation = (a, b) => { return a - b; };
                    break;
                case MathOperation.MULTIPLICATION:
                    operation = (a, b) => { return a * b; };
                    break;
                case MathOperation.DIVISION:
                    // Integer division; Create has already ensured it leaves no remainder.
                    operation = (a, b) => { return a / b; };
                    break;
                default:
                    break;
            }

            return operation(firstTerm, secondTerm);
        }

        public bool HasTrecere(out bool[] foundSpots)
        {
            // Multiplication and division are not analysed: the method returns true with an empty
            // spot array.
            if (operation == MathOperation.DIVISION || operation == MathOperation.MULTIPLICATION)
            {
                Debug.LogWarning("trecere check not supported for division and multiplication.");
                foundSpots = new bool[0];
                return true;
            }

            // Digits come most significant first; a term of 0 gives an empty list, which the
            // padding later fills with zeros.
            List<int> firstTermElements = GetIntArray(firstTerm);
            List<int> secondTermElements = GetIntArray(secondTerm);

            switch(operation)
            {
                case MathOperation.ADDITION:
                    return AdditionTrecereCheck(firstTermElements, secondTermElements, out foundSpots);
                default:
                    return SubtractionTrecereCheck(firstTermElements, secondTermElements, out foundSpots);
            }
        }

        protected bool AdditionTrecereCheck(List<int> firstTermElements, List<int> secondTermElements, out bool[] foundSpots)
        {
            // Both lists are left-padded with zeros, so index c refers to the same decimal column
            // in each.
            int length = firstTermElements.Count > secondTermElements.Count ? firstTermElements.Count : secondTermElements.Count;
            PadList(firstTermElements, length);
            PadList(secondTermElements, length);

            foundSpots = new bool[length];
            
            bool result = false;
            bool trecere = false;
            // Example 47+38: the units column gives 7+8=15, which marks spot 1 and carries; the
            // tens column gives 4+1+3=8, which marks nothing. The result is true with spots
            // [false,true].
            for (int c = length - 1; c >= 0; c--)
            {
                int a = firstTermElements[c];
                if (trecere)
                {
                    // A carry can raise a 9 to 10, which forces a carry out of this column
                    // whatever b is.
                    a += 1;
                    trecere = false;
                }

                int b = secondTermElements[c];

                bool tre = (a + b) > 9;
                foundSpots[c] = tre;
                if (tre)
                {
                    result = true;
                    trecere = true;
                }
            }

            return result;
        }

        protected bool SubtractionTrecereCheck(List<int> firstTermElements, List<int> secondTermElements, out bool[] foundSpots)
        {
            int length = firstTermElements.Count > secondTermElements.Count ? firstTermElements.Count : secondTermElements.Count;
            PadList(firstTermElements, length);
            PadList(secondTermElements, length);


            foundSpots = new bool[length];

            bool result = false;
            bool trecere = false;
            for (int c = length - 1; c >= 0; c--)
            {
                int a = firstTermElements[c];
                if (trecere)
                {
                    trecere = false;
                    a -= 1;
                }

                int b = secondTermElements[c];

                // Example 52-17: the units column gives 2-7, which is negative, so spot 1 is
                // marked and 1 is borrowed; the tens column gives 5-1-1=3, which is not. The
                // result is true with spots [false,true].
                bool tre = (a - b) < 0;
                foundSpots[c] = tre;
                if (tre)
                {
                    result = true;
                    trecere = true;
                }
            }

            return result;
        }

        private void PadList(List<int> listToPad, int lengthToPadTo)
        {
            while(listToPad.Count < lengthToPadTo)
            {
                // Zeros are inserted at the front so the units digit stays last.
                listToPad.Insert(0, 0);
            }
        }

        private List<int> GetIntArray(int num)
        {
            List<int> listOfInts = new List<int>();
            // Zero and negative numbers give an empty list; for 305 the loop collects 5,0,3, which
            // the reverse turns into 3,0,5.
            while (num > 0)
            {
                listOfInts.Add(num % 10);
                num = num / 10;
            }
            listOfInts.Reverse();
            return listOfInts;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            SimpleCalc other = (SimpleCalc)obj;
            // Two calcs are equal when their rendered strings match, and that text holds the
            // operation, both terms and the result.
            return ToString() == other.ToString();
        }

        public override int GetHashCode()
        {
            var hashCode = -428123192;
            hashCode = hashCode * -1521134295 + operation.GetHashCode();
            hashCode = hashCode * -1521134295 + firstTerm.GetHashCode();
            hashCode = hashCode * -1521134295 + secondTerm.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(SimpleCalc a, SimpleCalc b)
        {
            bool aNull = false;
            bool bNull = false;
            // Calling ToString on a null operand throws, and the catch records that operand as
            // null. Two nulls compare equal, a single null compares unequal, and otherwise Equals
            // decides.
            try
            {
                a.ToString();
            }
            catch
            {
                aNull = true;
            }
            try
            {
                b.ToString();
            }
            catch
            {
                bNull = true;
            }

            if (aNull || bNull)
                return aNull & bNull;
            return a.Equals(b);
        }

        public static bool operator !=(SimpleCalc a, SimpleCalc b)
        {
            return !(a == b);
        }

        public static ParseResult FromString(string val, out SimpleCalc value)
        {
            List<char> numericTokens = new List<char> { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            List<char> operationTokens = new List<char> { '+', '-', '*', '/' };
            List<char> preProcessingTokens = new List<char>();

            preProcessingTokens.AddRange(numericTokens);
            preProcessingTokens.AddRange(operationTokens);
            preProcessingTokens.Add('=');

            value = null;

            //Preprocessing
            val = val.Replace(':', '/');
            // Colon and x are accepted as division and multiplication signs by rewriting them
            // before any character is checked.
            val = val.Replace('x', '*');

            //Operation Parsre
            int operationCode = -1;
            bool hasEqual = false;
            // Spaces are not allowed characters, so "3 + 4=7" fails with INVALID_CHAR; a leading
            // minus counts as an operation, so "-3+4=1" fails with TO_MANY_OPERATIONS.
            foreach(char chr in val)
            {
                if (!preProcessingTokens.Contains(chr))
                    return ParseResult.INVALID_CHAR;

                if(operationTokens.Contains(chr))
                {
                    if (operationCode == -1)
                    {
                        // The index into operationTokens is later cast to MathOperation, so that
                        // list's order must match the enum's numeric values.
                        operationCode = operationTokens.IndexOf(chr);
                    }
                    else
                        return ParseResult.TO_MANY_OPERATIONS;
                }

                if (chr == '=')
                    hasEqual = true;
            }

            if (operationCode == -1)
                return ParseResult.NO_OPERATION;

            if (!hasEqual)
                return ParseResult.NO_EQUAL;

            string[] split = val.Split('=');
            string lHS = split[0];
            string rHS = split[1];

            // Example "3x4=12": after the rewrite, lHS "3*4" splits into "3" and "4", and rHS is
            // "12".
            string[] op = lHS.Split(operationTokens[operationCode]);
            if (op.Length < 2 || op[0].Trim() == "" || op[1].Trim() == "" || rHS.Trim() == "")
                return ParseResult.EMPTY_TERM;

            int firstTerm, secondTerm, result;
            // Terms too large for an int also end here, as INVALID_TERM.
            if (!int.TryParse(op[0], out firstTerm) || !int.TryParse(op[1], out secondTerm) || !int.TryParse(rHS, out result))
                return ParseResult.INVALID_TERM;

            //result verification is done last
            if (!Create(firstTerm, secondTerm, (MathOperation)operationCode, out value))
                return ParseResult.CALC_CREATE_FAILD;

            // A well-formed but wrong equation such as "3*4=13" sets value back to null before
            // returning.
            if (value.getResult() != result)
            {
                value = null;
                return ParseResult.WRONG_RESULT;
            }

            return ParseResult.SUCCES;
        }
    }
}
