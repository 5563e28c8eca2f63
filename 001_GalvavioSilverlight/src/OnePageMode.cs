using System.Windows;
using System.Windows.Controls;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Shows the current page alone in the stack panel, with text selection on it.
    /// </summary>
    public class OnePageMode
    {
        const double ZoomStep = 0.25;
        const double MinZoom = 0.25;
        const double MaxZoom = 4;

        PageBuilder m_pageBuilder;
        StackPanel m_stackFrame;

        bool m_isOpen;
        int m_currentPageIdx;

        double m_zoom = 1;
        CustomPage m_page;

        public OnePageMode(PageBuilder pageBuilder, StackPanel stackFrame)
        {
            m_pageBuilder = pageBuilder;
            m_stackFrame = stackFrame;
        }

        public void Open()
        {
            if (m_isOpen)
            {
                return;
            }

            m_stackFrame.Visibility = Visibility.Visible;
            Page.scrollViewer.Visibility = Visibility.Visible;
            ShowPage();

            m_isOpen = true;
        }

        public void Close()
        {
            if (!m_isOpen)
            {
                return;
            }

            ErasePage();

            m_stackFrame.Visibility = Visibility.Collapsed;
            Page.scrollViewer.Visibility = Visibility.Collapsed;
            m_isOpen = false;
        }

        public void GoToPage(int pageIdx)
        {
            if (pageIdx < 0 || pageIdx > m_pageBuilder.PagesCount() - 1)
            {
                return;
            }

            // The page already shown is kept, so the highlights Search has put on it stay.
            if (pageIdx == m_currentPageIdx && m_page != null)
            {
                return;
            }

            m_currentPageIdx = pageIdx;
            ShowPage();
        }

        public void NextPage()
        {
            GoToPage(m_currentPageIdx + 1);
        }

        public void PreviousPage()
        {
            GoToPage(m_currentPageIdx - 1);
        }

        public void ZoomIn()
        {
            if (m_zoom < MaxZoom)
            {
                m_zoom += ZoomStep;
                m_page.Zoom(m_zoom);
            }
        }

        public void ZoomOut()
        {
            if (m_zoom > MinZoom)
            {
                m_zoom -= ZoomStep;
                m_page.Zoom(m_zoom);
            }
        }

        /// <summary>
        /// Scrolls to a point of the page given in page coordinates.
        /// </summary>
        public void ScrollToXY(double x, double y)
        {
            // The page may have just been swapped, so the layout is updated before scrolling.
            Page.scrollViewer.UpdateLayout();
            Page.scrollViewer.ScrollToHorizontalOffset(x * m_zoom);
            Page.scrollViewer.ScrollToVerticalOffset(y * m_zoom);
        }

        public CustomPage GetCurrentPage()
        {
            return m_page;
        }

        /// <summary>
        /// Builds the current page and puts its frame straight into the stack panel: the page's
        /// selection finds the layout root six parents above the page grid.
        /// </summary>
        private void ShowPage()
        {
            ErasePage();

            m_page = m_pageBuilder.getBuildPage(m_currentPageIdx);
            m_page.Zoom(m_zoom);
            m_page.EnableSelection();
            m_stackFrame.Children.Add((Grid)m_page.GetVisualElement());
            Page.scrollViewer.ScrollToVerticalOffset(0);
        }

        private void ErasePage()
        {
            if (m_page != null)
            {
                m_page.DisableSelection();
                m_page = null;
            }
            m_stackFrame.Children.Clear();
        }

        private Page Page
        {
            get
            {
                DependencyObject obj = m_stackFrame;
                // Walks up the parents to the Page; null when the panel is not under one.
                while (obj != null)
                {
                    if (obj is Page)
                    {
                        return (Page)obj;
                    }
                    obj = ((FrameworkElement)obj).Parent;
                }
                return null;
            }
        }

        public bool IsOpen
        {
            get
            {
                return m_isOpen;
            }
        }

        public int CurrentPageIdx
        {
            get
            {
                return m_currentPageIdx;
            }
        }

        public double CurrentZoom
        {
            get
            {
                return m_zoom;
            }
        }
    }
}
