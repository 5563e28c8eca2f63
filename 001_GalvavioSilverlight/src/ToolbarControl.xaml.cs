using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Toolbar of the Page (toolbarCtrl): switches the display modes (one page, all pages, grid,
    /// book) and the side panels (thumbnails, bookmarks), pages, zooms, searches and shows the
    /// current page and zoom.
    /// </summary>
    public partial class ToolbarControl : UserControl
    {
        public ToolbarControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the buttons' tooltips from the language file.
        /// </summary>
        public void setTooltipByLanguage()
        {
            Dictionary<string, string> text = Page.getTextResources().textResourceText;

            ToolTipService.SetToolTip(onePageBtn, text["onepage_tooltip"]);
            ToolTipService.SetToolTip(scrollPagesBtn, text["allpages_tooltip"]);
            ToolTipService.SetToolTip(gridModeBtn, text["grid_tooltip"]);
            ToolTipService.SetToolTip(bookModeBtn, text["book_tooltip"]);
            ToolTipService.SetToolTip(thumbnailPagesBtn, text["thumbnailtitle_tooltip"]);
            ToolTipService.SetToolTip(bookmarkBtn, text["bookmarktitle_tooltip"]);
            ToolTipService.SetToolTip(previousPageBtn, text["previouspage_tooltip"]);
            ToolTipService.SetToolTip(nextPageBtn, text["nextpage_tooltip"]);
            ToolTipService.SetToolTip(zoomOutBtn, text["zoomout_tooltip"]);
            ToolTipService.SetToolTip(zoomInBtn, text["zoomin_tooltip"]);
            ToolTipService.SetToolTip(searchTxtBox, text["search_tooltip"]);
            ToolTipService.SetToolTip(findPreviousBtn, text["findprevious_tooltip"]);
            ToolTipService.SetToolTip(findNextBtn, text["findnext_tooltip"]);
            ToolTipService.SetToolTip(infoBtn, text["info_tooltip"]);
        }

        /// <summary>
        /// Shows "current of count" in the page box.
        /// </summary>
        public void setCurrentPageNumber()
        {
            pageTxtBox.Text = (Page.getCurrentPageNumber() + 1).ToString() + " of " + Page.getPageCount().ToString();
        }

        /// <summary>
        /// Shows the zoom in percent.
        /// </summary>
        public void setCurrentZoom()
        {
            zoomTxt.Text = Math.Round(Page.getCurrentZoom()).ToString() + "%";
        }

        public string getSearchText()
        {
            return searchTxtBox.Text;
        }

        /// <summary>
        /// Grid and book modes have no current page to page, zoom or search in, so these commands
        /// are off while one of them is open.
        /// </summary>
        public void ComandsOff()
        {
            SetCommandsEnabled(false);
        }

        public void ComandsOn()
        {
            SetCommandsEnabled(true);
        }

        private void SetCommandsEnabled(bool enabled)
        {
            previousPageBtn.Enabled = enabled;
            nextPageBtn.Enabled = enabled;
            zoomOutBtn.Enabled = enabled;
            zoomInBtn.Enabled = enabled;
            searchTxtBox.IsEnabled = enabled;
            findPreviousBtn.Enabled = enabled;
            findNextBtn.Enabled = enabled;
        }

        /// <summary>
        /// The Page starts in all-pages mode before the toolbar is shown.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ShowMode(scrollPagesBtn);
        }

        private void onePageBtn_Click(object sender, RoutedEventArgs e)
        {
            int pageIdx = Page.getCurrentPageNumber();
            CloseModes();
            Page.onePageMode.Open();
            Page.onePageMode.GoToPage(pageIdx);
            ShowMode(onePageBtn);
        }

        private void scrollPagesBtn_Click(object sender, RoutedEventArgs e)
        {
            int pageIdx = Page.getCurrentPageNumber();
            CloseModes();
            Page.allPagesMode.Open();
            Page.allPagesMode.GoDirectlyToPage(pageIdx);
            ShowMode(scrollPagesBtn);
        }

        private void gridModeBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseModes();
            Page.gridMode.Open();
            ShowMode(gridModeBtn);
        }

        /// <summary>
        /// Book mode closes the thumbnails panel to make room for the book.
        /// </summary>
        private void bookModeBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseModes();
            Page.bookMode.Open();
            ShowMode(bookModeBtn);
            ShowPanels();
        }

        /// <summary>
        /// Thumbnails and bookmarks share the side panel: opening one closes the other.
        /// </summary>
        private void thumbnailPagesBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Page.thumbMode.IsOpen)
            {
                Page.thumbMode.Close();
            }
            else
            {
                Page.bookmarkMode.Close();
                Page.thumbMode.Open();
            }
            ShowPanels();
        }

        /// <summary>
        /// A document without bookmarks leaves the panel closed.
        /// </summary>
        private void bookmarkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Page.bookmarkMode.IsOpen)
            {
                Page.bookmarkMode.Close();
            }
            else
            {
                Page.thumbMode.Close();
                Page.bookmarkMode.Open();
            }
            ShowPanels();
        }

        private void previousPageBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Page.onePageMode.IsOpen)
                Page.onePageMode.PreviousPage();
            if (Page.allPagesMode.IsOpen)
                Page.allPagesMode.PreviousPage();
            setCurrentPageNumber();
        }

        private void nextPageBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Page.onePageMode.IsOpen)
                Page.onePageMode.NextPage();
            if (Page.allPagesMode.IsOpen)
                Page.allPagesMode.NextPage();
            setCurrentPageNumber();
        }

        private void zoomOutBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Page.onePageMode.IsOpen)
                Page.onePageMode.ZoomOut();
            if (Page.allPagesMode.IsOpen)
                Page.allPagesMode.ZoomOut();
            setCurrentZoom();
        }

        private void zoomInBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Page.onePageMode.IsOpen)
                Page.onePageMode.ZoomIn();
            if (Page.allPagesMode.IsOpen)
                Page.allPagesMode.ZoomIn();
            setCurrentZoom();
        }

        /// <summary>
        /// Enter in the search box repeats the search in the last direction.
        /// </summary>
        private void searchTxtBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Page.searchOnKeyDown();
                setCurrentPageNumber();
            }
        }

        private void findPreviousBtn_Click(object sender, RoutedEventArgs e)
        {
            Page.FindPrevious();
            setCurrentPageNumber();
        }

        private void findNextBtn_Click(object sender, RoutedEventArgs e)
        {
            Page.FindNext();
            setCurrentPageNumber();
        }

        private void infoBtn_Click(object sender, RoutedEventArgs e)
        {
            Page.showGalvavioInformation();
        }

        /// <summary>
        /// The four display modes share the main area: only one is open at a time.
        /// </summary>
        private void CloseModes()
        {
            Page.onePageMode.Close();
            Page.allPagesMode.Close();
            Page.gridMode.Close();
            Page.bookMode.Close();
        }

        /// <summary>
        /// Marks the button of the open mode and switches it off; the others are on.
        /// </summary>
        private void ShowMode(ToolbarButton modeBtn)
        {
            foreach (ToolbarButton button in new ToolbarButton[] { onePageBtn, scrollPagesBtn, gridModeBtn, bookModeBtn })
            {
                button.IsSelected = button == modeBtn;
                button.Enabled = button != modeBtn;
            }
            setCurrentPageNumber();
            setCurrentZoom();
        }

        private void ShowPanels()
        {
            thumbnailPagesBtn.IsSelected = Page.thumbMode.IsOpen;
            bookmarkBtn.IsSelected = Page.bookmarkMode.IsOpen;
        }

        /// <summary>
        /// The Page this toolbar sits in, found through the parents as the modes do.
        /// </summary>
        private Page Page
        {
            get
            {
                FrameworkElement parent = this;
                while (parent != null)
                {
                    if (parent is Page)
                    {
                        return (Page)parent;
                    }
                    parent = (FrameworkElement)parent.Parent;
                }
                return null;
            }
        }
    }
}
