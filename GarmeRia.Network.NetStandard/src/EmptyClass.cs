/*
 * Declares an empty public class that has no members or behavior.
 */
namespace GarmeRia.Network.NetStandard
{
    public class EmptyClass
    {
    }
}
