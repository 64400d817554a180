/*
 * Authors' library: what a MathKeyboard key reports. The special keys come first, in the order of
 * MathKeyboard's specialKeys array (it casts a key's array position to this enum); digit keys
 * report NUMBER.
 */
namespace MathUtil
{
    public enum MathKeyType
    {
        DELETE,
        ADD,
        SUBTRACT,
        MULTIPLY,
        DIVIDE,
        EQUAL,
        NUMBER
    }
}
