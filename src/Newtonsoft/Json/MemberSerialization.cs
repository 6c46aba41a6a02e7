/*
 * Chooses which members are serialized: public ones unless opted out, only opted-in ones, or all
 * fields.
 */
namespace Newtonsoft.Json
{
    public enum MemberSerialization
    {
        OptOut,
        OptIn,
        Fields
    }
}
