using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Galvavio.Silverlight
{
	/// <summary>
	/// Class that represents GridMode functionalities.
	/// </summary>
    public class GridMode
    {
		/// <summary>
		/// Last focused page id.
		/// </summary>
        private int m_lastFocusedPageIdx = 0;

		/// <summary>
		/// Page builder. Used to build thumbnail pages.
		/// </summary>
        private PageBuilder m_pageBuilder;

		/// <summary>
		/// Docking panel that holds thumbnails.
		/// </summary>
        private StackPanel m_stackFrame;

		/// <summary>
		/// List of page numbers. For "mouseover" effect.
		/// </summary>
        private List<TextBlock> m_pageNumbersList = new List<TextBlock>();

		/// <summary>
		/// Indicates if this mode is open.
		/// </summary>
        private bool m_isOpen = false;

		/// <summary>
		/// Default Zoom factor.
		/// </summary>
        private double m_zoom = 0.4;

		/// <summary>
		/// Number of thumbnail pages in horizontal direction.
		/// </summary>
        private int horizontalThumbnailNumber;

		/// <summary>
		/// Number of thumbnail pages in vertical direction.
		/// </summary>
        private int verticalThumbnailNumber;

		/// <summary>
		/// Pages count to load/render.
		/// </summary>
        private int m_loadPageNumber = 20;

		/// <summary>
		/// Pages already loaded.
		/// </summary>
        private Dictionary<int, CustomPage> m_gridPages = new Dictionary<int, CustomPage>();

		/// <summary>
		/// Id of pages that was last rendered.
		/// </summary>
        private int m_lastPageIdx = 0;

		/// <summary>
		/// Maximum Id of page that was last loaded.
		/// </summary>
        private int m_maxLastPageIdx = 0;

		/// <summary>
		/// Minimum Id of page that was last loaded.
		/// </summary>
        private int m_minLastPageIdx = 0;

		/// <summary>
		/// Current page Idx.
		/// </summary>
        private int m_currentPageIdx;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="pageBuilder">PageBuilder instance.</param>
		/// <param name="stackFrame">Docking panel.</param>
        public GridMode(PageBuilder pageBuilder, StackPanel stackFrame)
        {
            m_pageBuilder = pageBuilder;
            m_stackFrame = stackFrame;

            // The load window can never exceed the document, so with 7 pages m_loadPageNumber
            // becomes 7.
            if (m_loadPageNumber > m_pageBuilder.PagesCount())
            {
                m_loadPageNumber = m_pageBuilder.PagesCount();
            }
        }

		/// <summary>
		/// Open the mode.
		/// </summary>
        public void Open()
        {
            if (m_isOpen)
            {
                return;
            }

            m_stackFrame.Visibility = Visibility.Visible;
            Page.scrollViewer.Visibility = Visibility.Visible;

            // The thumbnail rows are rebuilt on every open, so the old rows must go before
            // InitializeVisualMode appends new ones.
            m_stackFrame.Children.Clear();
            InitializeVisualMode();
            // Page number labels must exist before InitialLoadPage, because LoadPage attaches
            // m_pageNumbersList[pageIdx] to each page.
            InitializePageNumberAnimation();

            InitialLoadPage();
            Page.scrollViewer.ScrollToVerticalOffset(0);
            Page.toolbarCtrl.ComandsOff();
            m_isOpen = true;
        }

		/// <summary>
		/// Close the mode.
		/// </summary>
        public void Close()
        {
            if (!m_isOpen)
            {
                return;
            }

            // Erasing detaches the labels from the page grids before the label list is cleared, so
            // each TextBlock is released from its parent.
            EraseAllPages();
            ErasePageNumberAnimation();

            Page.toolbarCtrl.gridModeBtn.Enabled = true;
            Page.toolbarCtrl.gridModeBtn.IsSelected = false;

            m_stackFrame.Visibility = Visibility.Collapsed;
            Page.scrollViewer.Visibility = Visibility.Collapsed;

            Page.toolbarCtrl.ComandsOn();
            m_isOpen = false;
        }

		/// <summary>
		/// Page.
		/// </summary>
        private Page Page
        {
            get
            {
                FrameworkElement dependencyObj = m_stackFrame;
                // Walks up the visual parents from the stack panel and returns null if the panel
                // is not hosted under a Page.
                while (dependencyObj != null)
                {
                    if (dependencyObj is Page)
                    {
                        return (Page)dependencyObj;
                    }
                    dependencyObj = (FrameworkElement)dependencyObj.Parent;
                }
                return null;
            }
        }

		/// <summary>
		/// Go to specific page.
		/// </summary>
		/// <param name="pageIdx">Index of the page to go to.</param>
        public void GoToPage(int pageIdx)
        {
            if (pageIdx == m_currentPageIdx)
            {
                return;
            }

            m_currentPageIdx = pageIdx;

            // Loads a window around the target with one quarter before and three quarters after
            // it; with 20 pages and target 40 that is pages 35 to 55.
            for (int i = m_currentPageIdx - m_loadPageNumber / 4; i <= m_currentPageIdx + m_loadPageNumber / 4 * 3; ++i)
            {
                LoadPage(i);
            }
        }

		/// <summary>
		/// Initialize visual elements of the mode.
		/// </summary>
        private void InitializeVisualMode()
        {
            double pageWidth = m_pageBuilder.GetPageSizeByIdx(0).Width * m_zoom;
            double pageHeight = m_pageBuilder.GetPageSizeByIdx(0).Height * m_zoom;
            // The column count comes from the first page's size: an 800-wide viewport with
            // 200-wide thumbnails gives (790)/(210) = 3 columns, and a narrower one still 1.
            horizontalThumbnailNumber = Math.Max(1, (int)((Page.scrollablePage.ActualWidth - 10) / (pageWidth + 10)));

            // Rows round up, so 10 pages in 3 columns need 4 rows.
            verticalThumbnailNumber = m_pageBuilder.PagesCount() / horizontalThumbnailNumber;

            if (m_pageBuilder.PagesCount() % horizontalThumbnailNumber != 0)
            {
                verticalThumbnailNumber++;
            }

            Grid grid = new Grid();
            grid.Height = pageHeight;
            grid.Width = 10;

            Grid verticalGrid = new Grid();
            verticalGrid.Height = 10;
            verticalGrid.Width = m_stackFrame.Width;

            for (int i = 0; i < verticalThumbnailNumber; i++)
            {
                StackPanel child = new StackPanel();
                child.Orientation = Orientation.Horizontal;
                child.HorizontalAlignment = HorizontalAlignment.Left;

                for (int j = 0; j < horizontalThumbnailNumber; ++j)
                {
                    // Each row alternates a 10-wide spacer with a placeholder grid, so the slot
                    // for column j is child index 2*j+1.
                    int gridCount = i * horizontalThumbnailNumber + j;

                    grid = new Grid();
                    grid.Height = pageHeight;
                    grid.Width = 10;
                    child.Children.Add(grid);

                    // The last row gets spacers but no placeholders past the final page.
                    if (gridCount < m_pageBuilder.PagesCount())
                    {
                        grid = new Grid();
                        grid.Height = m_pageBuilder.GetPageSizeByIdx(gridCount).Height * m_zoom;
                        grid.Width = m_pageBuilder.GetPageSizeByIdx(gridCount).Width * m_zoom;
                        child.Children.Add(grid);
                    }
                }
                grid = new Grid();
                grid.Height = pageHeight;
                grid.Width = 10;
                child.Children.Add(grid);

                // The stack frame alternates a 10-high spacer with a row, so row i sits at child
                // index 2*i+1.
                verticalGrid = new Grid();
                verticalGrid.Width = m_stackFrame.Width;
                verticalGrid.Height = 10;
                m_stackFrame.Children.Add(verticalGrid);
                m_stackFrame.Children.Add(child);
            }
        }

		/// <summary>
		/// Event handler for mouse in event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void PageMouseIn(object sender, MouseEventArgs e)
        {
            CustomPage page = (CustomPage)((Grid)sender).Tag;
            int pageIdx = page.PageIdx;
            // Highlights the hovered page's number and remembers it so PageMouseOut restores the
            // same label.
            m_pageNumbersList[pageIdx].Foreground = new SolidColorBrush(Color.FromArgb(255, 130, 130, 150));
            m_pageNumbersList[pageIdx].FontSize = 45;
            m_lastFocusedPageIdx = pageIdx;
        }

		/// <summary>
		/// Event handler for mouse out event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void PageMouseOut(object sender, MouseEventArgs e)
        {
            m_pageNumbersList[m_lastFocusedPageIdx].Foreground = new SolidColorBrush(Color.FromArgb(151, 0, 0, 0));
            m_pageNumbersList[m_lastFocusedPageIdx].FontSize = 30;
        }

		/// <summary>
		/// Event handler for page click event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void thumbnailModePageClick(object sender, MouseButtonEventArgs e)
        {
            CustomPage page = (CustomPage)((Grid)sender).Tag;
            int pageIdx = page.PageIdx;

            // Closing first tears down the thumbnails before the one-page mode takes over the
            // view.
            Close();
            Page.onePageMode.Open();
            Page.onePageMode.GoToPage(pageIdx);
            Page.toolbarCtrl.setCurrentPageNumber();
        }

		/// <summary>
		/// Loads a page.
		/// </summary>
		/// <param name="pageIdx">Index of the page to load.</param>
        private void LoadPage(int pageIdx)
        {
            // Out-of-range indices are ignored, so GoToPage can ask for a window that runs past
            // either end.
            if (pageIdx < 0 || pageIdx > m_pageBuilder.PagesCount() - 1)
            {
                return;
            }

            // An already-loaded page is kept as is, so its handlers and label are never attached
            // twice.
            if (m_gridPages.ContainsKey(pageIdx))
            {
                return;
            }

            CustomPage page = m_pageBuilder.getBuildPage(pageIdx);
            page.Zoom(m_zoom);
            page.AddMouseButtonDownEventHandler(thumbnailModePageClick);
            page.AddMouseEnterEventHandler(PageMouseIn);
            page.AddMouseLeaveEventHandler(PageMouseOut);
            ((Grid)page.GetVisualElement()).Children.Add(m_pageNumbersList[pageIdx]);

            // Once the cache is full, at most one page is evicted per load: the highest if it lies
            // outside the window, otherwise the lowest if it does.
            if (m_gridPages.Count > m_loadPageNumber - 1)
            {
                int min = m_pageBuilder.PagesCount();
                int max = -1;
                foreach (int key in m_gridPages.Keys)
                {
                    if (max < key)
                    {
                        max = key;
                    }
                    if (min > key)
                    {
                        min = key;
                    }
                }
                if (max < (m_currentPageIdx - m_loadPageNumber / 4) || max > (m_currentPageIdx + m_loadPageNumber / 4 * 3))
                {
                    ((Grid)m_gridPages[max].GetVisualElement()).Children.Remove(m_pageNumbersList[max]);
                    m_gridPages.Remove(max);
                    ErasePage(max);
                }
                else if (min < m_currentPageIdx - m_loadPageNumber / 4 || min > m_currentPageIdx + m_loadPageNumber / 4 * 3)
                {
                    ((Grid)m_gridPages[min].GetVisualElement()).Children.Remove(m_pageNumbersList[min]);
                    m_gridPages.Remove(min);
                    ErasePage(min);
                }
            }

            // The page is cached before DisplayPage, which reads it back from m_gridPages.
            m_gridPages.Add(pageIdx, page);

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

		/// <summary>
		/// Displays a page.
		/// </summary>
		/// <param name="pageIdx">Index of the page.</param>
        private void DisplayPage(int pageIdx)
        {
            if (pageIdx < 0 || pageIdx >= m_pageBuilder.PagesCount())
            {
                return;
            }

            // With 3 columns, page 7 is in row 2, column 1, which is stack child 5 and row child
            // 3.
            int line = pageIdx / horizontalThumbnailNumber;
            int column = pageIdx % horizontalThumbnailNumber;

            StackPanel linePanel = (StackPanel)m_stackFrame.Children[line * 2 + 1];
            linePanel.Children[2 * column + 1] = (Grid)m_gridPages[pageIdx].GetVisualElement();
        }

		/// <summary>
		/// Erase page.
		/// </summary>
		/// <param name="pageIdx">Index of the page to erase.</param>
        private void ErasePage(int pageIdx)
        {
            if (pageIdx < 0 || pageIdx >= m_pageBuilder.PagesCount())
            {
                return;
            }

            int line = pageIdx / horizontalThumbnailNumber;
            int column = pageIdx % horizontalThumbnailNumber;

            StackPanel linePanel = (StackPanel)m_stackFrame.Children[line * 2 + 1];
            // The slot is refilled with an empty placeholder of the page's thumbnail size so the
            // layout does not shift.
            Grid page = new Grid();
            page.Height = m_pageBuilder.GetPageSizeByIdx(pageIdx).Height * m_zoom;
            page.Width = m_pageBuilder.GetPageSizeByIdx(pageIdx).Width * m_zoom;
            linePanel.Children[2 * column + 1] = page;
        }

		/// <summary>
		/// Initializes load pages.
		/// </summary>
        private void InitialLoadPage()
        {
            for (int i = 0; i < m_loadPageNumber; ++i)
            {
                LoadPage(i);
            }

            // Set after loading, so the eviction test during the initial load uses the value from
            // before.
            m_currentPageIdx = 0;
        }

		/// <summary>
		/// Erase all pages.
		/// </summary>
        private void EraseAllPages()
        {
            foreach (CustomPage page in m_gridPages.Values)
            {
                ((Grid)page.GetVisualElement()).Children.Remove(m_pageNumbersList[page.PageIdx]);
                page.RemoveMouseButtonDownEventHandler(thumbnailModePageClick);
                page.RemoveMouseEnterEventHandler(PageMouseIn);
                page.RemoveMouseLeaveEventHandler(PageMouseOut);
            }
            m_gridPages.Clear();

            // Every stack child is a Panel, either a spacer Grid or a row StackPanel, so clearing
            // them detaches the thumbnails.
            foreach (UIElement element in m_stackFrame.Children)
            {
                ((Panel)element).Children.Clear();
            }
            m_stackFrame.Children.Clear();
        }

		/// <summary>
		/// Initializes page number animation.
		/// </summary>
        private void InitializePageNumberAnimation()
        {
            // Labels are built once per open; Close clears the list so the next open rebuilds
            // them.
            if (m_pageNumbersList.Count == 0)
            {
                for (int i = 0; i < m_pageBuilder.PagesCount(); i++)
                {
                    TextBlock pageNumber = new TextBlock();
                    pageNumber.Text = Convert.ToString(i + 1);
                    pageNumber.Foreground = new SolidColorBrush(Color.FromArgb(152, 0, 0, 0));
                    pageNumber.FontSize = 30;
                    pageNumber.FontWeight = FontWeights.ExtraBold;
                    pageNumber.HorizontalAlignment = HorizontalAlignment.Right;
                    pageNumber.VerticalAlignment = VerticalAlignment.Bottom;

                    m_pageNumbersList.Add(new TextBlock());
                    m_pageNumbersList[i] = pageNumber;

                    // Labels ignore hit testing so they do not block the mouse events of the page
                    // beneath.
                    pageNumber.IsHitTestVisible = false;
                }
            }
        }

		/// <summary>
		/// Erase page number animation.
		/// </summary>
        private void ErasePageNumberAnimation()
        {
            m_pageNumbersList.Clear();
        }

		/// <summary>
		/// [Property] TRUE when mode is open.
		/// </summary>
        public bool IsOpen
        {
            get
            {
                return m_isOpen;
            }
        }

		/// <summary>
		/// [Property] CurrentPageIdx.
		/// </summary>
        public int CurrentPageIdx
        {
            get
            {
                return m_currentPageIdx;
            }
        }

		/// <summary>
		/// [Property] CurrentZoom.
		/// </summary>
        public double CurrentZoom
        {
            get
            {
                return m_zoom;
            }
        }

		/// <summary>
		/// [Property] CurrentHorizontalPageNumber.
		/// </summary>
        public int HorizontalPageNumber
        {
            get
            {
                return horizontalThumbnailNumber;
            }
        }
    }
}
