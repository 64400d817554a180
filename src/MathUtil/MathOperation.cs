// Authors' library: the four operations of a SimpleCalc. The order matters: SimpleCalc.FromString
// casts the operator's index in its list '+', '-', '*', '/' to this enum.
namespace MathUtil
{
    public enum MathOperation
    {
        ADDITION,
        SUBTRACTION,
        MULTIPLICATION,
        DIVISION
    }
}
