using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// State of one drag over a page: the press point (Pivot), the point the drag has reached
    /// (Current, equal to Pivot until the mouse moves) and how far the drag has gone.
    /// </summary>
    public class Selection
    {
        private Point pivot;
        private Point current;
        private SelectionState state = SelectionState.Pending;

        public Selection(Point pivot)
        {
            this.pivot = pivot;
            this.current = pivot;
        }

        public SelectionState State
        {
            get { return this.state; }
            set { this.state = value; }
        }

        public Point Pivot
        {
            get { return this.pivot; }
        }

        public Point Current
        {
            get { return this.current; }
            set { this.current = value; }
        }
    }
}
