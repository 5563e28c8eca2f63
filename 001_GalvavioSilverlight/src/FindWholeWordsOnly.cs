/*
 * Two-valued flag, No or Yes, for whole-word-only text matching.
 */
namespace Galvavio.Silverlight
{
    public enum FindWholeWordsOnly
    {
        No,
        Yes
    }
}
