/*
 * Picks one of four calculation layouts by whether each term has two or more digits, shows only
 * that layout and passes it the calculation.
 */
using UnityEngine;
using MathUtil;

namespace Games.cap7.cap7game1
{
    public class CalcBoxDisplay : MonoBehaviour
    {
        [SerializeField] private CalcHolder[] calcHolders;

        public void Show(SimpleCalc calc)
        {
            foreach (CalcHolder calcHolder in calcHolders)
                calcHolder.gameObject.SetActive(false);

            int holderIndex = 0;

            // Together the four branches cover every combination, so one always matches. For
            // example, 12 and 7 gives holder 1, and 4 and 15 gives holder 3. The array therefore
            // needs at least four holders.
            if (calc.FirstTerm >= 10 && calc.SecondTerm >= 10)
                holderIndex = 0;
            else if (calc.FirstTerm >= 10 && calc.SecondTerm < 10)
                holderIndex = 1;
            else if (calc.FirstTerm < 10 && calc.SecondTerm < 10)
                holderIndex = 2;
            else if (calc.FirstTerm < 10 && calc.SecondTerm >= 10)
                holderIndex = 3;

            calcHolders[holderIndex].gameObject.SetActive(true);
            calcHolders[holderIndex].SetCalc(calc.FirstTerm, calc.SecondTerm, calc.operation);
        }
    }
}
