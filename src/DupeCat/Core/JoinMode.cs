/*
 * Four join modes with implicit values 0 to 3, so default(JoinMode) is SafeRecycleBin.
 */
namespace DupeCat.Core
{
    public enum JoinMode
    {
        SafeRecycleBin,
        Nuclear,
        MoveAndHardlink,
        InPlaceHardlink
    }
}
