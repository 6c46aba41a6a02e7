/*
 * Declares an empty public class in the DupeCat.Core namespace.
 */
namespace DupeCat.Core
{
    public class CoreStub
    {
    }
}
