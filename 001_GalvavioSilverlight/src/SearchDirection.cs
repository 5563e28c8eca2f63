/*
 * Two directions, Forward and Backward, in which a search can step.
 */
namespace Galvavio.Silverlight
{
    public enum SearchDirection
    {
        Forward,
        Backward
    }
}
