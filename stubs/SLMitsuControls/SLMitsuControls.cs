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
    /// Two-page book: an even page on the left and the page after it on the right.
    /// </summary>
    public class UCBook : UserControl
    {
        private IDataProvider m_dataProvider;
        private int m_leftPageIdx;
        private bool m_turning;
        private StackPanel m_spread = new StackPanel();
        private ScaleTransform m_fold = new ScaleTransform();

        public UCBook()
        {
            m_spread.Orientation = Orientation.Horizontal;
            m_spread.HorizontalAlignment = HorizontalAlignment.Center;
            m_spread.RenderTransformOrigin = new Point(0.5, 0.5);
            m_spread.RenderTransform = m_fold;
            Content = m_spread;
        }

        /// <summary>
        /// Shows the first two pages of dataProvider.
        /// </summary>
        public void SetData(IDataProvider dataProvider)
        {
            m_dataProvider = dataProvider;
            ShowPages(0);
        }

        /// <summary>
        /// Turns to the next two pages in duration milliseconds; nothing on the last spread.
        /// </summary>
        public void AnimateToNextPage(int duration)
        {
            if (m_leftPageIdx + 2 < m_dataProvider.GetCount())
            {
                Turn(m_leftPageIdx + 2, duration);
            }
        }

        /// <summary>
        /// Turns back two pages in duration milliseconds; nothing on the first spread.
        /// </summary>
        public void AnimateToPreviousPage(int duration)
        {
            if (m_leftPageIdx >= 2)
            {
                Turn(m_leftPageIdx - 2, duration);
            }
        }

        private void ShowPages(int leftPageIdx)
        {
            m_leftPageIdx = leftPageIdx;
            m_spread.Children.Clear();
            for (int i = leftPageIdx; i < leftPageIdx + 2 && i < m_dataProvider.GetCount(); i++)
            {
                m_spread.Children.Add((UIElement)m_dataProvider.GetItem(i));
            }
        }

        /// <summary>
        /// Folds the spread shut in the first half of duration, swaps the pages and unfolds it in
        /// the second half. A turn asked for while one runs is dropped.
        /// </summary>
        private void Turn(int leftPageIdx, int duration)
        {
            if (m_turning)
            {
                return;
            }
            m_turning = true;

            Storyboard foldShut = Fold(1, 0, duration / 2);
            foldShut.Completed += delegate
            {
                ShowPages(leftPageIdx);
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
