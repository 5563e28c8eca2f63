/*
 * Two-valued switch, No or Yes, named for matching letter case.
 */
namespace Galvavio.Silverlight
{
    public enum MatchCase
    {
        No,
        Yes
    }
}
