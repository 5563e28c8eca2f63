/*
 * Hosts the viewer: it owns one PageBuilder shared by every view mode and by the bookmark and
 * thumbnail panels, loads localized labels, and routes mouse, keyboard and search input to
 * whichever mode is open. Navigation and zoom requests go to the one-page or all-pages mode, and
 * the toolbar is then refreshed from the new state. Scroll handlers read the scroll offset back
 * into a page index, so the current page follows the scroll position. Dragging with the left
 * button scrolls the view. Ctrl is tracked across KeyDown and KeyUp so that Ctrl+plus, Ctrl+minus
 * and Ctrl+C can be told apart from the plain keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Shapes;

using System.Windows.Browser;
using System.IO;

namespace Galvavio.Silverlight {
    public partial class Page :System.Windows.Controls.UserControl {
        /// <summary>
        /// Localized message text, read from the messageTextBoxText resource in the constructor.
        /// </summary>
        public string messageTextBoxText = null;
        public List<Rectangle> rectList = new List<Rectangle>();

        /// <summary>
        /// Set on Ctrl KeyDown and cleared on Ctrl KeyUp; gates the zoom and copy shortcuts.
        /// </summary>
        private bool ctrlPress = false;
        /// <summary>
        /// True between a left-button press on the page frame and the button's release; while it is
        /// true, mouse moves scroll the view.
        /// </summary>
        private bool mouseMoving = false;
        /// <summary>
        /// Pointer position at the last press, relative to StackFrame; drag distances are measured
        /// from it.
        /// </summary>
        private double offSetX;
        private double offSetY;

        private TextResource textResource;
        
        public PageBuilder pageBuilder = null;
        public BookMode bookMode = null;
        public GridMode gridMode = null;
        public OnePageMode onePageMode = null;
        public AllPagesMode allPagesMode = null;
        public ThumbMode thumbMode = null;
        public BookmarkMode bookmarkMode = null;

        public Search search = null;

        public Page(string languageId)
        {
            // Named XAML elements such as book, StackFrame and toolbarCtrl exist only after this
            // call.
            InitializeComponent();

            pageBuilder = new PageBuilder();
            search = new Search(this);

            // All modes share one PageBuilder, and the grid, one-page and all-pages modes draw
            // into the same StackFrame.
            bookMode = new BookMode(pageBuilder, book, bookGrid);
            gridMode = new GridMode(pageBuilder, StackFrame);
            onePageMode = new OnePageMode(pageBuilder, StackFrame);
            allPagesMode = new AllPagesMode(pageBuilder, StackFrame);
            thumbMode = new ThumbMode(pageBuilder, thumbnailFrame);
            bookmarkMode = new BookmarkMode(pageBuilder, bookmarkFrame);

            StackFrame.Background.Opacity = 0;
            thumbnailFrame.Background.Opacity = 0;

            //get in the language XML file textResources values from the current language id:
            string path = "languageXML.xml";
           
            // The language file is read as an application resource and parsed for the given
            // language id.
            var uri = new Uri(path, UriKind.Relative);
            StreamResourceInfo info = System.Windows.Application.GetResourceStream(uri);
            Stream stream = info.Stream;
           
            languageXMLParser lxp = new languageXMLParser();
            lxp.parse(stream, languageId);

            textResource = lxp.getTextResources();

            toolbarCtrl.pageTxtBox.Text = "1 of " + pageBuilder.PagesCount().ToString();
            thumbnailTitle.Text = textResource.textResourceText["thumbnailtitle_tooltip"];
            bookmarkTitle.Text = textResource.textResourceText["bookmarktitle_tooltip"];
            messageTextBoxText = textResource.textResourceText["messageTextBoxText"];
           
            toolbarCtrl.setTooltipByLanguage();
            toolbarCtrl.setCurrentPageNumber();
            
            // The all-pages view is opened last, after the toolbar has its labels and page number.
            allPagesMode.Open();
        }

        /// <summary>
        /// Keeps the current page in step with the scroll offset while the pointer moves, using the
        /// same gap of 10 between pages that the other scroll handlers pass.
        /// </summary>
        private void ScrollViewer_MouseMove(object sender, MouseEventArgs e) {
            if(allPagesMode.IsOpen) {
                int pageNo = Util.GetPageFromScrollPosition(pageBuilder.GetPageSizesList(), scrollViewer.VerticalOffset, allPagesMode.CurrentZoom, 10);
                if(allPagesMode.CurrentPageIdx != pageNo) {
                    allPagesMode.GoToPage(pageNo);
                    toolbarCtrl.setCurrentPageNumber();
                }
            }

            if(gridMode.IsOpen) {
                double offset = scrollViewer.VerticalOffset;
                // Grid rows are taken as the first page's height at the current zoom plus a gap of
                // 10. Example: a height of 800 at zoom 0.5 gives rows of 410, so an offset of 900
                // is row 2, and with 3 pages per row the page index becomes 6.
                int pageLine = (int)(offset / (pageBuilder.GetPageSizeByIdx(0).Height * gridMode.CurrentZoom + 10));
                if(gridMode.HorizontalPageNumber * pageLine != gridMode.CurrentPageIdx) {
                    gridMode.GoToPage(pageLine * gridMode.HorizontalPageNumber);
                }
            }
        }

        public void showGalvavioInformation() {
            if (infoGrid.Visibility == System.Windows.Visibility.Collapsed) {
                infoGrid.Visibility = System.Windows.Visibility.Visible;
                hiperlinkButton.NavigateUri = new System.Uri("http://www.docviewer.example");
            }
            else {
                infoGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        //method returns the current total pages count
        public int getPageCount() {
            return pageBuilder.PagesCount();
        }
        //method returns the current page list
        public Dictionary<int, CustomPage> GetPages() {
            // In one-page mode the map holds just the shown page, keyed by its index; with neither
            // one-page nor all-pages mode open, the result is null.
            if(onePageMode.IsOpen) {
                Dictionary<int, CustomPage> pagesList = new Dictionary<int, CustomPage>();
                pagesList.Add(onePageMode.GetCurrentPage().PageIdx, onePageMode.GetCurrentPage());

                return pagesList;
            }
            if(allPagesMode.IsOpen) {
                return allPagesMode.GetPages();
            }
            return null;
        }
        //method returns the currently viewed page number
        public int getCurrentPageNumber() {
            // Falls back to the all-pages index whenever one-page mode is closed, including when
            // another mode is open.
            if (onePageMode.IsOpen) {
                return onePageMode.CurrentPageIdx;
            }
            return allPagesMode.CurrentPageIdx;
        }
        //method returns the current zoom value
        public double getCurrentZoom() {
            // Returned as a percentage: a zoom factor of 1.25 gives 125.
            if (onePageMode.IsOpen) {
                return onePageMode.CurrentZoom * 100;
            }
            return allPagesMode.CurrentZoom * 100;
        }

        //method returns a textResource object that contains the site text elements for the current language
        public TextResource getTextResources() {
            return textResource;
        }
        
        /// <summary>
        /// Repeats the search in the direction last set on the search object.
        /// </summary>
        public void searchOnKeyDown() {
            if(search.SearchDirection == SearchDirection.Forward) {
                FindNext();
            }
            else {
                FindPrevious();
            }
        }

        private void infoButtonClick(object sender, RoutedEventArgs e) {
            infoGrid.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            mouseMoving = false;
        }

        private void PageFrame_MouseMove(object sender, MouseEventArgs e) {
            if(mouseMoving) {
                // Each move scrolls by a fifth of the distance from the press point, opposite to
                // the pointer's movement. offSetX and offSetY are not updated here, so holding the
                // pointer 50 pixels right of the press point scrolls 10 pixels left on every move
                // event.
                Point p = e.GetPosition(StackFrame);

                double finalOffSetX = p.X - offSetX;
                double finalOffSetY = p.Y - offSetY;

                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - finalOffSetX / 5);
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - finalOffSetY / 5);
            }
        }

        private void PageFrame_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // A press clears the search highlight rectangles before the drag starts.
            search.ClearPagesForFindRectangles();

            mouseMoving = true;
            Point p = e.GetPosition(StackFrame);
            offSetX = p.X;
            offSetY = p.Y;
        }

        private void LayoutRoot_KeyDown(object sender, KeyEventArgs e) {
            switch(e.Key) {
                case Key.F3:
                    // F3 repeats the search only in the one-page and all-pages views, in the
                    // direction last used.
                    if(!onePageMode.IsOpen && !allPagesMode.IsOpen)
                        break;
                    if(search.SearchDirection == SearchDirection.Forward) {
                        FindNext();
                        toolbarCtrl.setCurrentPageNumber();
                    }
                    else {
                        FindPrevious();
                        toolbarCtrl.setCurrentPageNumber();
                    }
                    break;
                case Key.PageDown:
                    if(onePageMode.IsOpen)
                        onePageMode.NextPage();
                    if(allPagesMode.IsOpen)
                        allPagesMode.NextPage();
                    toolbarCtrl.setCurrentPageNumber();
                    break;
                case Key.PageUp:
                    if(onePageMode.IsOpen)
                        onePageMode.PreviousPage();
                    if(allPagesMode.IsOpen)
                        allPagesMode.PreviousPage();
                    toolbarCtrl.setCurrentPageNumber();
                    break;
                case Key.Down:
                    // Arrow keys scroll by 50 pixels in any mode.
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 50);
                    break;
                case Key.Up:
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 50);
                    break;
                case Key.Right:
                    scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 50);
                    break;
                case Key.Left:
                    scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 50);
                    break;
                case Key.Home:
                    if(onePageMode.IsOpen)
                        onePageMode.GoToPage(0);
                    if(allPagesMode.IsOpen)
                        allPagesMode.GoToPage(0);
                    toolbarCtrl.setCurrentPageNumber();
                    // Home and End also refresh the toolbar's zoom display.
                    toolbarCtrl.setCurrentZoom(); 
                    break;
                case Key.End:
                    if(onePageMode.IsOpen)
                        onePageMode.GoToPage(pageBuilder.PagesCount() - 1);
                    if(allPagesMode.IsOpen)
                        allPagesMode.GoToPage(pageBuilder.PagesCount() - 1);
                    toolbarCtrl.setCurrentPageNumber();
                    toolbarCtrl.setCurrentZoom();
                    break;
                case Key.Add:
                    // Plus and minus change the zoom only while Ctrl is held.
                    if(ctrlPress) {
                        if(onePageMode.IsOpen) {
                            onePageMode.ZoomIn();
                        }
                        if(allPagesMode.IsOpen) {
                            allPagesMode.ZoomIn();
                        }
                        toolbarCtrl.setCurrentZoom();
                    }
                    break;
                case Key.Subtract:
                    if(ctrlPress) {
                        if(onePageMode.IsOpen) {
                            onePageMode.ZoomOut();
                        }
                        if(allPagesMode.IsOpen) {
                            allPagesMode.ZoomOut();
                        }
                        toolbarCtrl.setCurrentZoom();
                    }
                    break;
                case Key.Ctrl:
                    ctrlPress = true;
                    break;
                case Key.C:
                    if(ctrlPress) {
                        copyText();
                    }
                    break;
            }
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e) {
            //if Ctrl key is unpressed
            if(e.Key == Key.Ctrl) {
                ctrlPress = false;
            }
        }

        private void scrollViewer_KeyUp(object sender, KeyEventArgs e) {
            
            // After keys that move the scroll position in the all-pages view, the page index is
            // read back from the new offset; in other modes the key is replayed through the
            // KeyDown switch.
            if(e.Key == Key.PageDown || e.Key == Key.PageUp || e.Key == Key.Up || e.Key == Key.Down)  {
                if(allPagesMode.IsOpen) {
                    int pageNo = Util.GetPageFromScrollPosition(pageBuilder.GetPageSizesList(), scrollViewer.VerticalOffset, allPagesMode.CurrentZoom, 10);
                    
                    //remember the new page no.
                    allPagesMode.GoToPage(pageNo);
                    //update current page number
                    toolbarCtrl.setCurrentPageNumber();
                    toolbarCtrl.scrollPagesBtn.Enabled = true;
                }
                else {
                    LayoutRoot_KeyDown(sender, e);
                }
            }

            // Home and End are always replayed through the KeyDown switch.
            if (e.Key == Key.Home || e.Key == Key.End) {
                this.LayoutRoot_KeyDown(sender, e);
            }
            
            //update current page number
            toolbarCtrl.setCurrentPageNumber();
        }

        private void copyText() {
            // When nothing is selected, or no one-page or all-pages view is open, an empty string
            // is still sent to the clipboard.
            string textToCopy = string.Empty;

            // The selections of the shown pages, in page order, one page's text per line.
            Dictionary<int, CustomPage> pages = GetPages();
            if (pages != null) {
                foreach (CustomPage customPage in pages.Values.OrderBy(p => p.PageIdx)) {
                    string selectedText = customPage.GetSelectedText();
                    if (selectedText.Length > 0) {
                        // A newline is inserted only between non-empty selections, so two selected
                        // pages give two lines with no trailing break.
                        textToCopy += (textToCopy.Length > 0 ? Environment.NewLine : string.Empty) + selectedText;
                    }
                }
            }
            // Silverlight asks the user once for clipboard access; a refusal throws.
            try {
                Clipboard.SetText(textToCopy);
            }
            catch (System.Security.SecurityException) {
            }
        }

        /// <summary>
        /// Combines two affine matrices into a new transform that applies transform1 and then
        /// transform2. Both inputs are left unchanged.
        /// </summary>
        public static MatrixTransform multiply(MatrixTransform transform1, MatrixTransform transform2) {

            // Example: if m1 scales by 2 and m2 moves 5 along x, the result has M11 = 2, M22 = 2
            // and OffsetX = 5, so the point (1, 0) becomes (2, 0) and then (7, 0).
            Matrix m1 = transform1.Matrix;
            Matrix m2 = transform2.Matrix;

            double a, b, c, d, e, f, g, h, i, j, k, l;
            a = m1.M11;
            b = m1.M12;
            c = m1.M21;
            d = m1.M22;
            e = m1.OffsetX;
            f = m1.OffsetY;
            g = m2.M11;
            h = m2.M12;
            i = m2.M21;
            j = m2.M22;
            k = m2.OffsetX;
            l = m2.OffsetY;

            //Create a new Transform
            Matrix newM = new Matrix();
            // Silverlight transforms row vectors, so this is the product m1 × m2: the 2×2 part of
            // m1 is applied first, then that of m2.
            newM.M11 = a * g + b * i;
            newM.M12 = a * h + b * j;
            newM.M21 = c * g + d * i;
            newM.M22 = c * h + d * j;
            // The offset row is m1's offset taken through m2, plus m2's offset.
            newM.OffsetX = e * g + f * i + k;
            newM.OffsetY = e * h + f * j + l;


            return new MatrixTransform() { Matrix = newM };
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

        }

        private void GalvavioInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            showGalvavioInformation();
        }

        /// <summary>
        /// The search text is read from the toolbar on every call, and the direction is stored so
        /// that F3 and searchOnKeyDown repeat it.
        /// </summary>
        public void FindNext() {
            string searchText = toolbarCtrl.getSearchText();
            search.SearchDirection = SearchDirection.Forward;

            search.Find(searchText);
        }

        public void FindPrevious() {
            string searchText = toolbarCtrl.getSearchText();
            search.SearchDirection = SearchDirection.Backward;

            search.Find(searchText);
        }

        private void thumbnailScrollViewer_MouseMove(object sender, MouseEventArgs e) {
            if(thumbMode.IsOpen) {
                // Applies the main view's scroll-to-page mapping to the thumbnail list, at the
                // thumbnails' own zoom.
                int pageNo = Util.GetPageFromScrollPosition(pageBuilder.GetPageSizesList(), thumbnailScrollViewer.VerticalOffset, thumbMode.CurrentZoom, 10);
                if(thumbMode.CurrentPageIdx != pageNo) {
                    thumbMode.GoToPage(pageNo);
                }
            }
        }
        private void thumbnailScrollViewer_KeyUp(object sender, KeyEventArgs e) {
        }

        private void bookmarkScrollViewer_MouseMove(object sender, MouseEventArgs e) {
        }
        private void bookmarkScrollViewer_KeyUp(object sender, KeyEventArgs e) {
        }

        /// <summary>
        /// Closes the thumbnail panel if it is open, otherwise the bookmark panel, and flips the
        /// matching toolbar button's selection; the flip happens even when the bookmark panel was
        /// already closed.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if(thumbMode.IsOpen) {
                thumbMode.Close();
                toolbarCtrl.thumbnailPagesBtn.IsSelected = !toolbarCtrl.thumbnailPagesBtn.IsSelected;
            }
            else {
                bookmarkMode.Close();
                toolbarCtrl.bookmarkBtn.IsSelected = !toolbarCtrl.bookmarkBtn.IsSelected;
            }
        }
    }
}
