namespace Galvavio.Silverlight
{
    /// <summary>
    /// Pending: pressed, not moved yet; Selecting: dragging; Done: released after a drag.
    /// </summary>
    public enum SelectionState
    {
        Pending,
        Selecting,
        Done
    }
}
