/*
 * Chooses how arrays combine during a merge: concatenate, union, replace, or merge item by item.
 */
namespace Newtonsoft.Json.Linq
{
    public enum MergeArrayHandling
    {
        Concat,
        Union,
        Replace,
        Merge
    }
}
