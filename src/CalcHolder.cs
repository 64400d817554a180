/*
 * Shows a two-number sum or difference by pushing each operand into its number display and
 * switching the operator sequence to child 0 for MathOperation.ADDITION, otherwise child 1.
 */
using EduUtils.Visual;
using MathUtil;
using UnityEngine;

public class CalcHolder : MonoBehaviour
{
    [SerializeField] private ObjectSequenceNumberDisplay firstNumberDisplay;
    [SerializeField] private ObjectSequenceNumberDisplay secondNumberDisplay;
    [SerializeField] private ObjectSequence operatorSequence;

    public void SetCalc(int firstNumber, int secondNumber, MathOperation operation)
    {
        firstNumberDisplay.setNumber(firstNumber);
        secondNumberDisplay.setNumber(secondNumber);
        operatorSequence.setCurrentChildIndex(operation == MathOperation.ADDITION ? 0 : 1);
    }
}
