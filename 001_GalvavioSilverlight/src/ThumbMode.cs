/*
 * Shows a vertical strip of page thumbnails in a stack panel, keeping only a sliding window of
 * pages built at a time. Open fills the panel with a page-sized placeholder and a 10-high spacer
 * for each page, so page i sits at child 2·i, and then loads the pages around page 0. Loading past
 * the window turns the loaded page farthest at the other end back into a placeholder. All
 * thumbnails share one zoom that fits the widest page into 150 units. Clicking a thumbnail sends
 * its index to whichever of the owning Page's one-page and all-pages modes is open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Browser;
using System.Collections.Generic;


namespace Galvavio.Silverlight
{
    public class ThumbMode
    {
        PageBuilder m_pageBuilder;
        StackPanel m_stackFrame;

        bool m_isOpen;
        int m_currentPageIdx;

        /// <summary>
        /// Highest and lowest loaded indices; NextPage and PreviousPage load one page past these.
        /// </summary>
        int m_maxLastPageIdx;
        int m_minLastPageIdx;

        double m_zoom = 1;
        double thumbnailFrameWidth = 150;

        /// <summary>
        /// Window size, capped at the page count by the constructor.
        /// </summary>
        int m_loadPageNumber = 10;
        /// <summary>
        /// Loaded pages by index. The count never goes above m_loadPageNumber, because a full
        /// window evicts one page before each add.
        /// </summary>
        Dictionary<int, CustomPage> m_pages = new Dictionary<int, CustomPage>();

        /// <summary>
        /// The zoom is fixed here from all page sizes, so every page loaded later is built at it.
        /// </summary>
        public ThumbMode(PageBuilder pageBuilder, StackPanel stackFrame)
        {
            m_pageBuilder = pageBuilder;
            m_stackFrame = stackFrame;
            if (m_loadPageNumber > m_pageBuilder.PagesCount())
            {
                m_loadPageNumber = m_pageBuilder.PagesCount();
            }
            SetThumbnailZoomScale(m_pageBuilder.GetPageSizesList());
        }

        /// <summary>
        /// The placeholders must exist before GoToPage, because DisplayPage replaces the child at
        /// index 2·pageIdx.
        /// </summary>
        public void Open()
        {
            if (m_isOpen)
            {
                return;
            }

            m_stackFrame.Visibility = Visibility.Visible;
            Page.thumbnailScrollViewer.Visibility = Visibility.Visible;
            Page.thumbnailGrid.Visibility = Visibility.Visible;
            Page.thumbanilBorder.Visibility = Visibility.Visible;
            InitializeVisualMode();
            GoToPage(0);
         
            this.m_isOpen = true;
        }

        public void Close()
        {
            if (!m_isOpen)
            {
                return;
            }

            EraseAllPages();

            m_stackFrame.Visibility = Visibility.Collapsed;
            Page.thumbnailScrollViewer.Visibility = Visibility.Collapsed;
            Page.thumbnailGrid.Visibility = Visibility.Collapsed;
            Page.thumbanilBorder.Visibility = Visibility.Collapsed;
            m_isOpen = false;
        }

        public void NextPage()
        {
            if (m_currentPageIdx >= m_pageBuilder.PagesCount() - 1)
            {
                return;
            }

            // Moves one step and loads only the page just past the window edge on that side,
            // instead of recentring the window.
            GoNextPreviousPage(m_currentPageIdx + 1);
        }

        public void PreviousPage()
        {
            if (m_currentPageIdx <= 0)
            {
                return;
            }
            GoNextPreviousPage(m_currentPageIdx - 1);
        }

        /// <summary>
        /// Only the direction matters: any higher index loads m_maxLastPageIdx + 1 and any lower
        /// one loads m_minLastPageIdx - 1. An index that falls out of range is ignored by LoadPage.
        /// </summary>
        public void GoNextPreviousPage(int pageIdx)
        {
            if (pageIdx == m_currentPageIdx)
            {
                return;
            }

            if (pageIdx > m_currentPageIdx) //next page
            {
                LoadPage(m_maxLastPageIdx + 1);
            }
            else //previous page
            {
                LoadPage(m_minLastPageIdx - 1);
            }
            m_currentPageIdx = pageIdx;
            ScrollToPage(pageIdx);
        }

        public void GoToPage(int pageIdx)
        {
            if (pageIdx < 0 || pageIdx > m_pageBuilder.PagesCount() - 1)
            {
                return;
            }

            // Loads from pageIdx - N/2 to pageIdx + N/2 + 1. Example: with N = 10 at page 0 on
            // Open, the negative indices are skipped and pages 0 to 6 are loaded. From an empty
            // window at page 20, the loop covers 15 to 26, and the evictions in LoadPage leave 17
            // to 26 loaded.
            for (int i = pageIdx - m_loadPageNumber / 2; i <= pageIdx + m_loadPageNumber / 2 + 1; i++)
            {
                LoadPage(i);
            }
            m_currentPageIdx = pageIdx;
            ScrollToPage(pageIdx);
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

            CustomPage customPage = m_pageBuilder.getBuildPage(pageIdx);

            customPage.Zoom(m_zoom);
            customPage.AddMouseButtonDownEventHandler(thumbnailFrame_MouseLeftButtonDown);
            customPage.AddMouseEnterEventHandler(pageObject_MouseEnter);

            // With a full window, the page at the far end is evicted. That is the highest key when
            // the new page lies below every loaded key, and the lowest key otherwise. The matching
            // bound then moves one step inward.
            if (m_pages.Count > m_loadPageNumber - 1) //if all pages are loaded
            {
                // The start values are outside every valid key, so any loaded key replaces them.
                int minKey = m_pageBuilder.PagesCount();
                int maxKey = -1;

                foreach (int key in m_pages.Keys)
                {
                    if (maxKey < key)
                    {
                        maxKey = key;
                    }
                    if (minKey > key)
                    {
                        minKey = key;
                    }
                }
                if (pageIdx < minKey) //load previous page
                {
                    m_pages.Remove(maxKey);
                    ErasePage(maxKey);
                    m_maxLastPageIdx = maxKey - 1;
                }
                else  //load next page
                {
                    m_pages.Remove(minKey);
                    ErasePage(minKey);
                    m_minLastPageIdx = minKey + 1;
                }
            }
            m_pages.Add(pageIdx, customPage);
            DisplayPage(pageIdx);
            if (pageIdx > m_maxLastPageIdx)
            {
                m_maxLastPageIdx = pageIdx;
            }
            if (pageIdx < m_minLastPageIdx)
            {
                m_minLastPageIdx = pageIdx;
            }
        }

        private void DisplayPage(int pageIdx)
        {
            if (pageIdx < 0 || pageIdx >= m_pageBuilder.PagesCount())
            {
                return;
            }

            // Even children are page slots and odd ones are the spacers added by
            // InitializeVisualMode.
            m_stackFrame.Children[2 * pageIdx] = (Grid)m_pages[pageIdx].GetVisualElement();
        }

        private void ErasePage(int pageIdx)
        {
            if (pageIdx < 0 || pageIdx >= m_pageBuilder.PagesCount())
            {
                return;
            }

            // The placeholder keeps the thumbnail's zoomed size, so the panel height and the
            // scroll offsets stay the same when a page is unloaded.
            Grid placeholder = new Grid();
            placeholder.Width = m_pageBuilder.GetPageSizeByIdx(pageIdx).Width * m_zoom;
            placeholder.Height = m_pageBuilder.GetPageSizeByIdx(pageIdx).Height * m_zoom;
            m_stackFrame.Children[2 * pageIdx] = placeholder;
        }

        private void EraseAllPages()
        {
            // Clearing the stack panel also removes the placeholders, so Open must rebuild them
            // before loading pages. The window bounds go back to their starting values with the
            // pages.
            m_stackFrame.Children.Clear();
            foreach (CustomPage page in m_pages.Values)
            {
                page.RemoveMouseButtonDownEventHandler(thumbnailFrame_MouseLeftButtonDown);
                page.RemoveMouseEnterEventHandler(pageObject_MouseEnter);
            }
            m_pages.Clear();
            m_maxLastPageIdx = m_minLastPageIdx = 0;
        }

        private void InitializeVisualMode()
        {
            // Spacers are 10 units high whatever the zoom, and only their width follows the page.
            for (int i = 0; i < m_pageBuilder.PagesCount(); i++)
            {
                Grid spacer = new Grid();
                Grid placeholder = new Grid();
                spacer.Height = 10;
                spacer.Width = m_pageBuilder.GetPageSizeByIdx(i).Width * m_zoom;
                placeholder.Height = m_pageBuilder.GetPageSizeByIdx(i).Height * m_zoom;
                placeholder.Width = m_pageBuilder.GetPageSizeByIdx(i).Width * m_zoom;
                m_stackFrame.Children.Add(placeholder);
                m_stackFrame.Children.Add(spacer);
            }
        }

        private void InitialLoadPage()
        {
            for (int i = 0; i < m_loadPageNumber; ++i)
            {
                LoadPage(i);
            }
        }

        private void ScrollToPage(int pageIdx)
        {
            Page.thumbnailScrollViewer.ScrollToVerticalOffset(Util.GetScrollOffsetFromPage(m_pageBuilder.GetPageSizesList(), pageIdx, m_zoom, Page.thumbnailScrollViewer.ScrollableHeight));
        }

        /// <summary>
        /// Finds the owning Page by walking up the parents from the stack panel; returns null if
        /// there is none.
        /// </summary>
        private Page Page
        {
            get
            {
                DependencyObject obj;
                obj = m_stackFrame;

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

        private void pageObject_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Grid)sender).Cursor = Cursors.Hand;
        }

        /// <summary>
        /// sender is a frame grid whose Tag is its CustomPage, so the index used is whatever that
        /// page's PageIdx holds.
        /// </summary>
        private void thumbnailFrame_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CustomPage page = (CustomPage)((Grid)sender).Tag;
            int pageIdx = page.PageIdx;
            // The two modes are checked separately, so each open one moves, and the toolbar page
            // number is refreshed afterwards in every case.
            if (Page.onePageMode.IsOpen)
            {
                Page.onePageMode.GoToPage(pageIdx);
            }
            if (Page.allPagesMode.IsOpen)
            {
                Page.allPagesMode.GoDirectlyToPage(pageIdx);
            }

            Page.toolbarCtrl.setCurrentPageNumber();

        }

        /// <summary>
        /// Example: a widest page of 600 units gives 150 / 600 = 0.25, so every thumbnail is drawn
        /// at a quarter size and the widest one exactly fills the 150-unit frame.
        /// </summary>
        private void SetThumbnailZoomScale(List<Size> pageSizesList)
        {
            double maxWidth = 0;
            foreach (Size size in pageSizesList)
            {
                if (size.Width > maxWidth)
                {
                    maxWidth = size.Width;
                }
            }
            m_zoom = thumbnailFrameWidth / maxWidth;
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
