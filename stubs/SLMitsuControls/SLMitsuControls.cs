// Stand-in for SLMitsuControls.dll, the third-party page-turn book control of the Silverlight
// viewer (001_GalvavioSilverlight): Page.xaml's element "book" (BookMode.cs shows the pages in it)
// and the CornerOrigin that LinearGradientHelper.cs switches on. It holds only what the viewer
// calls, written from those callers, and is built as its own assembly SLMitsuControls.dll
// (Galvavio.Silverlight.csproj does that). Instead of a page curl, UCBook folds the two-page
// spread shut and open again.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SLMitsuControls
{
    /// <summary>
    /// Pages of a UCBook: GetItem returns the element shown for a page index.
    /// </summary>
    public interface IDataProvider
    {
        object GetItem(int index);
        int GetCount();
    }

    /// <summary>
    /// Corner a page turn starts from.
    /// </summary>
    public enum CornerOrigin
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    /// <summary>
    /// Two-page book whose right-hand pages are the even ones: page 0 alone on the right, then
    /// spreads of pages 2s-1 (left) and 2s (right).
    /// </summary>
    public class UCBook : UserControl
    {
        private IDataProvider m_dataProvider;
        private int m_spreadIdx;
        private bool m_turning;
        private Grid m_spread = new Grid();
        private ScaleTransform m_fold = new ScaleTransform();

        public UCBook()
        {
            m_spread.ColumnDefinitions.Add(new ColumnDefinition());
            m_spread.ColumnDefinitions.Add(new ColumnDefinition());
            m_spread.RenderTransformOrigin = new Point(0.5, 0.5);
            m_spread.RenderTransform = m_fold;
            Content = m_spread;
        }

        /// <summary>
        /// Shows the first spread of dataProvider: page 0 alone on the right.
        /// </summary>
        public void SetData(IDataProvider dataProvider)
        {
            m_dataProvider = dataProvider;
            ShowSpread(0);
        }

        /// <summary>
        /// Turns to the next spread in duration milliseconds; nothing on the last spread.
        /// </summary>
        public void AnimateToNextPage(int duration)
        {
            if (2 * m_spreadIdx + 1 < m_dataProvider.GetCount())
            {
                Turn(m_spreadIdx + 1, duration);
            }
        }

        /// <summary>
        /// Turns back one spread in duration milliseconds; nothing on the first spread.
        /// </summary>
        public void AnimateToPreviousPage(int duration)
        {
            if (m_spreadIdx > 0)
            {
                Turn(m_spreadIdx - 1, duration);
            }
        }

        /// <summary>
        /// Shows spread spreadIdx, the right (even) page fetched before the left one.
        /// </summary>
        private void ShowSpread(int spreadIdx)
        {
            m_spreadIdx = spreadIdx;
            m_spread.Children.Clear();
            ShowPage(2 * spreadIdx, 1, HorizontalAlignment.Left);
            ShowPage(2 * spreadIdx - 1, 0, HorizontalAlignment.Right);
        }

        /// <summary>
        /// Puts page pageIdx, when the book has it, against the spine in column column.
        /// </summary>
        private void ShowPage(int pageIdx, int column, HorizontalAlignment alignment)
        {
            if (pageIdx < 0 || pageIdx >= m_dataProvider.GetCount())
            {
                return;
            }
            FrameworkElement page = (FrameworkElement)m_dataProvider.GetItem(pageIdx);
            page.HorizontalAlignment = alignment;
            Grid.SetColumn(page, column);
            m_spread.Children.Add(page);
        }

        /// <summary>
        /// Folds the spread shut in the first half of duration, swaps the pages and unfolds it in
        /// the second half. A turn asked for while one runs is dropped.
        /// </summary>
        private void Turn(int spreadIdx, int duration)
        {
            if (m_turning)
            {
                return;
            }
            m_turning = true;

            Storyboard foldShut = Fold(1, 0, duration / 2);
            foldShut.Completed += delegate
            {
                ShowSpread(spreadIdx);
                Storyboard unfold = Fold(0, 1, duration - duration / 2);
                unfold.Completed += delegate { m_turning = false; };
                unfold.Begin();
            };
            foldShut.Begin();
        }

        private Storyboard Fold(double from, double to, int milliseconds)
        {
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = from;
            animation.To = to;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(milliseconds));
            Storyboard.SetTarget(animation, m_fold);
            Storyboard.SetTargetProperty(animation, new PropertyPath(ScaleTransform.ScaleXProperty));

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            return storyboard;
        }
    }
}
