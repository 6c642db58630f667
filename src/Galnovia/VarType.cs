/*
 * An internal tag for a value's primitive type, with none as zero and therefore the default.
 */
namespace Galnovia
{
    internal enum VarType
    {
        none = 0,
        intType = 1,
        floatType = 2,
        stringType = 3,
        boolType = 4,
        longType = 5
    }
}
