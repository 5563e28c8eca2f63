using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Continuous view of all pages, one under the other, each followed by a 10-high spacer (the
    /// layout Util computes offsets for). Every page has a placeholder of its zoomed size at child
    /// index 2*i; only the pages of a load window around the current page are built, with text
    /// selection, and shown in place of their placeholders.
    /// </summary>
    public class AllPagesMode
    {
        const double ZoomStep = 0.25;
        const double MinZoom = 0.25;
        const double MaxZoom = 4;

        PageBuilder m_pageBuilder;
        StackPanel m_stackFrame;

        bool m_isOpen;
        int m_currentPageIdx;

        double m_zoom = 1;

        int m_loadPageNumber = 10;
        Dictionary<int, CustomPage> m_pages = new Dictionary<int, CustomPage>();

        public AllPagesMode(PageBuilder pageBuilder, StackPanel stackFrame)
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
            m_stackFrame.Children.Clear();
            InitializeVisualMode();

            m_isOpen = true;
            GoDirectlyToPage(m_currentPageIdx);
        }

        public void Close()
        {
            if (!m_isOpen)
            {
                return;
            }

            EraseAllPages();

            m_stackFrame.Visibility = Visibility.Collapsed;
            Page.scrollViewer.Visibility = Visibility.Collapsed;
            m_isOpen = false;
        }

        /// <summary>
        /// Makes pageIdx the current page and loads the window around it. Called while the user
        /// scrolls, with the page under the scroll position, so it scrolls only when the page is
        /// out of sight (a search hit, Home, End).
        /// </summary>
        public void GoToPage(int pageIdx)
        {
            if (pageIdx < 0 || pageIdx > m_pageBuilder.PagesCount() - 1)
            {
                return;
            }

            m_currentPageIdx = pageIdx;

            // The window holds a quarter before the page and the rest after it, as the pages
            // below the current one are the ones in sight; pages that left it are unloaded.
            int first = pageIdx - m_loadPageNumber / 4;
            int last = first + m_loadPageNumber - 1;
            foreach (int key in new List<int>(m_pages.Keys))
            {
                if (key < first || key > last)
                {
                    ErasePage(key);
                }
            }
            for (int i = first; i <= last; i++)
            {
                LoadPage(i);
            }

            double top = Util.GetScrollOffsetFromPage(m_pageBuilder.GetPageSizesList(), pageIdx, m_zoom, double.MaxValue);
            double bottom = top + m_pageBuilder.GetPageSizeByIdx(pageIdx).Height * m_zoom + 10;
            if (bottom < Page.scrollViewer.VerticalOffset || top > Page.scrollViewer.VerticalOffset + Page.scrollViewer.ViewportHeight)
            {
                ScrollToPage(pageIdx);
            }
        }

        /// <summary>
        /// Goes to the page and scrolls its top into view (thumbnail and bookmark clicks).
        /// </summary>
        public void GoDirectlyToPage(int pageIdx)
        {
            GoToPage(pageIdx);
            ScrollToPage(m_currentPageIdx);
        }

        public void NextPage()
        {
            GoDirectlyToPage(m_currentPageIdx + 1);
        }

        public void PreviousPage()
        {
            GoDirectlyToPage(m_currentPageIdx - 1);
        }

        public void ZoomIn()
        {
            if (m_zoom < MaxZoom)
            {
                SetZoom(m_zoom + ZoomStep);
            }
        }

        public void ZoomOut()
        {
            if (m_zoom > MinZoom)
            {
                SetZoom(m_zoom - ZoomStep);
            }
        }

        /// <summary>
        /// Scrolls to a point of the current page given in page coordinates.
        /// </summary>
        public void ScrollToXY(double x, double y)
        {
            Page.scrollViewer.UpdateLayout();
            Page.scrollViewer.ScrollToHorizontalOffset(x * m_zoom);
            Page.scrollViewer.ScrollToVerticalOffset(Util.GetScrollOffsetFromPage(m_pageBuilder.GetPageSizesList(), m_currentPageIdx, m_zoom, double.MaxValue) + y * m_zoom);
        }

        /// <summary>
        /// The loaded pages, by page index.
        /// </summary>
        public Dictionary<int, CustomPage> GetPages()
        {
            return m_pages;
        }

        private void LoadPage(int pageIdx)
        {
            if (pageIdx < 0 || pageIdx > m_pageBuilder.PagesCount() - 1)
            {
                return;
            }

            if (m_pages.ContainsKey(pageIdx))
            {
                return;
            }

            CustomPage page = m_pageBuilder.getBuildPage(pageIdx);
            page.Zoom(m_zoom);
            page.EnableSelection();
            m_pages.Add(pageIdx, page);
            // The frame goes straight into the stack panel: the page's selection finds the layout
            // root six parents above the page grid.
            m_stackFrame.Children[2 * pageIdx] = (Grid)page.GetVisualElement();
        }

        private void ErasePage(int pageIdx)
        {
            m_pages[pageIdx].DisableSelection();
            m_pages.Remove(pageIdx);
            m_stackFrame.Children[2 * pageIdx] = CreatePlaceholder(pageIdx);
        }

        private void EraseAllPages()
        {
            foreach (CustomPage page in m_pages.Values)
            {
                page.DisableSelection();
            }
            m_pages.Clear();
            m_stackFrame.Children.Clear();
        }

        private void InitializeVisualMode()
        {
            for (int i = 0; i < m_pageBuilder.PagesCount(); i++)
            {
                // The spacer has no width of its own, so it never widens the panel.
                Grid spacer = new Grid();
                spacer.Height = 10;
                m_stackFrame.Children.Add(CreatePlaceholder(i));
                m_stackFrame.Children.Add(spacer);
            }
        }

        private Grid CreatePlaceholder(int pageIdx)
        {
            Grid placeholder = new Grid();
            placeholder.Width = m_pageBuilder.GetPageSizeByIdx(pageIdx).Width * m_zoom;
            placeholder.Height = m_pageBuilder.GetPageSizeByIdx(pageIdx).Height * m_zoom;
            return placeholder;
        }

        /// <summary>
        /// Re-zooms the loaded pages, resizes the placeholders and brings the current page back to
        /// the top.
        /// </summary>
        private void SetZoom(double zoom)
        {
            m_zoom = zoom;
            for (int i = 0; i < m_pageBuilder.PagesCount(); i++)
            {
                if (m_pages.ContainsKey(i))
                {
                    m_pages[i].Zoom(m_zoom);
                }
                else
                {
                    m_stackFrame.Children[2 * i] = CreatePlaceholder(i);
                }
            }
            ScrollToPage(m_currentPageIdx);
        }

        private void ScrollToPage(int pageIdx)
        {
            // Placeholders may have just been added or resized, so the layout is updated first
            // for ScrollableHeight to count them.
            Page.scrollViewer.UpdateLayout();
            Page.scrollViewer.ScrollToVerticalOffset(Util.GetScrollOffsetFromPage(m_pageBuilder.GetPageSizesList(), pageIdx, m_zoom, Page.scrollViewer.ScrollableHeight));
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
