using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SLMitsuControls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Galvavio.Silverlight
{
	/// <summary>
	/// Represents book mode tools.
	/// </summary>
    public class BookMode : IDataProvider
    {
		/// <summary>
		/// Book.
		/// </summary>
        private UCBook m_book;

		/// <summary>
		/// Book grid.
		/// </summary>
        private Grid m_bookGrid;

		/// <summary>
		/// Page builder.
		/// </summary>
        private PageBuilder m_pageBuilder;

		/// <summary>
		/// TRUE if this mode is active.
		/// </summary>
        private bool m_isOpen = false;

		/// <summary>
		/// Page frames.
		/// </summary>
        private Dictionary<int, Grid> m_pagesFrames = new Dictionary<int, Grid>();

		/// <summary>
		/// Default zoom.
		/// </summary>
        private double m_zoom = 1;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="pageBuilder">PageBuilder class instance.</param>
		/// <param name="book">UCBook instance.</param>
		/// <param name="bookGrid">Book grid.</param>
        public BookMode(PageBuilder pageBuilder, UCBook book, Grid bookGrid)
        {
            m_book = book;
            m_bookGrid = bookGrid;
            m_pageBuilder = pageBuilder;
        }

        #region IDataProvider Members

		
		/// <summary>
		/// Implementation of IDataProvider interface.
		/// </summary>
		/// <param name="index">Index of the object to retrieve.</param>
		/// <returns></returns>
        public object GetItem(int index)
        {
            // A cached frame already has its divider line.
            if (m_pagesFrames.ContainsKey(index))
            {
                return m_pagesFrames[index];
            }

            // The page frame must be loaded before the divider line is attached to it.
            LoadPage(index);

            Line line = new Line();
            // Even pages draw the divider at the left edge and odd pages at the right edge.
            if (index % 2 == 0)
            {
                line.X1 = line.X2 = 0;
            }
            else
            {
                line.X1 = line.X2 = m_pagesFrames[index].Width;
            }
            line.Y1 = 0;
            line.Y2 = m_pagesFrames[index].Height;
            line.Stroke = new SolidColorBrush(Colors.Gray);
            line.StrokeThickness = 1;
            // The divider line is added once, to the newly loaded frame.
            m_pagesFrames[index].Children.Add(line);

            return m_pagesFrames[index];
        }

		/// <summary>
		/// Implementation of IDataProvider interface.
		/// </summary>
		/// <returns></returns>
        public int GetCount()
        {
            return m_pageBuilder.PagesCount();
        }

        #endregion

		/// <summary>
		/// Open book mode.
		/// </summary>
        public void Open()
        {
            if (m_isOpen)
            {
                return;
            }

            m_bookGrid.Visibility = Visibility.Visible;
            Page.toolbarCtrl.ComandsOff();
            
            SetSize();
            InitBookView();
           
            m_isOpen = true;
        }


		/// <summary>
		/// Close book mode.
		/// </summary>
        public void Close()
        {
            if (!m_isOpen)
            {
                return;
            }

            UnloadPages();
            Page.toolbarCtrl.ComandsOn();
            
            m_bookGrid.Visibility = Visibility.Collapsed;
            m_isOpen = false;
        }

		/// <summary>
		/// Loads a page.
		/// </summary>
		/// <param name="pageIdx">Index of the page to load.</param>
        private void LoadPage(int pageIdx)
        {
            if (m_pagesFrames.ContainsKey(pageIdx))
            {
                return;
            }

            CustomPage page = m_pageBuilder.getBuildPage(pageIdx);
            page.Zoom(m_zoom);
            Grid grid = new Grid();
            grid.Height = page.CurrentPageHeight;
            grid.Width = page.CurrentPageWidth;

            grid.Children.Add((Grid)page.GetVisualElement());

            // Clicking an even page turns forward and clicking an odd page turns back.
            if (pageIdx % 2 == 0)
            {
                page.AddMouseButtonDownEventHandler(NextPage);
            }
            else
            {
                page.AddMouseButtonDownEventHandler(PreviousPage);
            }

            // At most six frames are held; before adding a seventh, the frame farthest from the
            // direction of travel is dropped.
            if (m_pagesFrames.Count > 5)
            {
                int min = m_pageBuilder.PagesCount();
                int max = -1;
                foreach (int key in m_pagesFrames.Keys)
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
                // Moving backward drops the highest page, otherwise the lowest page is dropped.
                if (pageIdx < min)
                {
                    m_pagesFrames[max].Children.Clear();
                    UnloadPage(max);
                }
                else
                {
                    m_pagesFrames[min].Children.Clear();
                    UnloadPage(min);
                }
            }

            // Added only after eviction, so the min/max scan never sees the new page.
            m_pagesFrames.Add(pageIdx, grid);
        }

		/// <summary>
		/// Unload all pages.
		/// </summary>
        private void UnloadPages()
        {
            foreach (int key in m_pagesFrames.Keys)
            {
                m_pagesFrames[key].MouseLeftButtonDown -= NextPage;
                m_pagesFrames[key].MouseLeftButtonDown -= PreviousPage;
                m_pagesFrames[key].Children.Clear();
            }

            m_pagesFrames.Clear();
        }

		/// <summary>
		/// Unload a page.
		/// </summary>
		/// <param name="pageIdx">Index of the page to unload.</param>
        private void UnloadPage(int pageIdx)
        {
            m_pagesFrames[pageIdx].MouseLeftButtonDown -= NextPage;
            m_pagesFrames[pageIdx].MouseLeftButtonDown -= PreviousPage;
            m_pagesFrames[pageIdx].Children.Clear();
            m_pagesFrames.Remove(pageIdx);
        }
        
		/// <summary>
		/// Initialize book view.
		/// </summary>
        private void InitBookView()
        {
            m_book.SetData(this);
        }

		/// <summary>
		/// Nextpage event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void NextPage(object sender, RoutedEventArgs e)
        {
            // The turn animation is 1500 units long in both directions.
            m_book.AnimateToNextPage(1500);
        }

		/// <summary>
		/// Previospage event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void PreviousPage(object sender, RoutedEventArgs e)
        {
            m_book.AnimateToPreviousPage(1500);
        }

		/// <summary>
		/// Set size of the mode.
		/// </summary>
        private void SetSize()
        {
            // Leaves a 100-unit margin in each direction around the book.
            double width = Page.scrollablePage.ActualWidth - 100;
            double height = Page.scrollablePage.ActualHeight - 100;

            if (Page.thumbMode.IsOpen)
            {
                // The thumbnail panel's width is reclaimed because that mode is closed here.
                width += Page.thumbnailGrid.ActualWidth;
                Page.thumbMode.Close();
            }

            // Starts from 1 on every open and only shrinks, never enlarges: with 1000-wide space
            // and 600-wide pages, zoom becomes 500/600, about 0.83.
            m_zoom = 1;
            if (m_pageBuilder.GetPageSizeByIdx(0).Width > width / 2)
            {
                m_zoom = width / 2 / m_pageBuilder.GetPageSizeByIdx(0).Width;
            }

            if (m_pageBuilder.GetPageSizeByIdx(0).Height > height)
            {
                // Height can lower zoom further but never raise it above the width-based value.
                if (height / m_pageBuilder.GetPageSizeByIdx(0).Height < m_zoom)
                {
                    m_zoom = height / m_pageBuilder.GetPageSizeByIdx(0).Height;
                }
            }

            m_book.Height = m_pageBuilder.GetPageSizeByIdx(0).Height * m_zoom;
            // The book is two first-page widths wide, one per facing page.
            m_book.Width = 2 * m_pageBuilder.GetPageSizeByIdx(0).Width * m_zoom;
        }

		/// <summary>
		/// [Proper] Page.
		/// </summary>
        private Page Page
        {
            get
            {
                // Walks up from the book grid and returns null when no Page encloses it.
                FrameworkElement dependencyObj = m_bookGrid;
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
		/// [Property] TRUE when mode is active.
		/// </summary>
        public bool IsOpen
        {
            get
            {
                return m_isOpen;
            }
        }
    }
}
