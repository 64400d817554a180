/*
 * Shows a calculation with its second term hidden behind a question mark and a square, then
 * reveals that term when answered. InitCalc must run before OnAnswer, because only InitCalc sets
 * the numbers.
 */
using UnityEngine;
using EduUtils.Visual;
using MathUtil;

namespace Games.cap6.cap6game3
{
    public class TemperatureCalcEquation : MonoBehaviour
    {
        [SerializeField] private ObjectSequenceNumberDisplay firstTerm;
        [SerializeField] private ObjectSequence secondTerm;
        [SerializeField] private ObjectSequence operatorSequence;
        [SerializeField] private ObjectSequenceNumberDisplay resultTerm;
        [SerializeField] private GameObject questionMark;
        [SerializeField] private GameObject squareHolder;

        public void InitCalc(SimpleCalc calc)
        {
            firstTerm.setNumber(calc.FirstTerm);
            // Index 0 is used for addition and index 1 for any other operation.
            operatorSequence.setCurrentChildIndex(calc.operation == MathOperation.ADDITION ? 0 : 1);
            // The second term's value is used as a child index, so the sequence needs one child
            // per possible value.
            secondTerm.setCurrentChildIndex(calc.SecondTerm);
            resultTerm.setNumber(calc.getResult());

            // First hide the second term
            questionMark.gameObject.SetActive(true);
            squareHolder.gameObject.SetActive(true);
            secondTerm.gameObject.SetActive(false);
        }

        public void OnAnswer()
        {
            // Show the second term
            secondTerm.gameObject.SetActive(true);

            questionMark.gameObject.SetActive(false);
            squareHolder.gameObject.SetActive(false);
        }
    }
}
