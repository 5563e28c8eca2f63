/*
 * Wraps one rendered page grid in a white frame grid sized to the page, and adds zooming and
 * drag-to-select text highlighting. The constructor numbers each TextBlock tagged with
 * SelectionInfo in child order, then adds a selection canvas and a table highlight canvas to the
 * page grid. After EnableSelection hooks the mouse, a press starts a Selection. Each move
 * recomputes the run of numbered blocks between the pivot and the current point and redraws
 * translucent rectangles, and a release either finishes or cancels the selection. Zoom rescales
 * every child by the ratio of new to old zoom and resizes the frame, and GetSelectedText reads
 * back the highlighted blocks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Browser;



namespace Galvavio.Silverlight
{
    public class CustomPage
    {
        /// <summary>
        /// Page size at zoom 1; Zoom multiplies it to size the frame and the current page size.
        /// </summary>
        Size m_originalSize = new Size();
        /// <summary>
        /// Zoom already applied to the children's transforms; Zoom divides by it to rescale from
        /// the old factor to the new one.
        /// </summary>
        double m_zoom = 1;
        /// <summary>
        /// Side length, multiplied by the zoom, that the page grid is grown to when zooming above
        /// 1.
        /// </summary>
        public const int MaxSize = 5000;

        private Grid m_visualElement;
        private Grid m_frameElement;
        private Canvas tableHighlightCanvas;

        /// <summary>
        /// Page size at the current zoom, kept in step by Zoom but also writable through
        /// CurrentPageWidth and CurrentPageHeight.
        /// </summary>
        private double m_width;
        private double m_height;
        private Canvas selectionCanvas;
        TextBlock selText = new TextBlock();
        /// <summary>
        /// Active drag, or null when none; created on mouse down and dropped again by a click that
        /// did not move.
        /// </summary>
        private Selection selection = null;
        /// <summary>
        /// Blocks highlighted by the last PopulateSelection, always added in ascending index order,
        /// which GetSelectedText relies on to join them in reading order.
        /// </summary>
        List<FrameworkElement> selectedElements = new List<FrameworkElement>();
        /// <summary>
        /// Index to text block; keys run from 0 to count - 1 with no gaps, matching each block's
        /// SelectionIndex.
        /// </summary>
        Dictionary<int, FrameworkElement> selectableElements = new Dictionary<int, FrameworkElement>();
        int crtSelectIndex;
        int pageIdx;
        /// <summary>
        /// Keeps EnableSelection and DisableSelection from subscribing or unsubscribing the
        /// handlers twice.
        /// </summary>
        private bool selectionEnable = false;

        /// <summary>
        /// visualPageData must be a Grid, or the cast throws. The inner grid is set to 10000 square
        /// so content transformed past the page size still has room, while the frame takes the page
        /// size.
        /// </summary>
        public CustomPage(DependencyObject visualPageData, Size visualSize)
		{
            m_visualElement = (Grid)visualPageData;
            m_originalSize = visualSize;
            m_width = m_originalSize.Width;
            m_height = m_originalSize.Height;
            m_frameElement = new Grid();
            m_frameElement.Children.Add(m_visualElement);
            // Tag lets handlers attached to the frame, such as those added through
            // AddMouseButtonDownEventHandler, cast the sender's Tag back to this page.
            m_frameElement.Tag = this;
            m_visualElement.Height = 10000;
            m_visualElement.Width = 10000;
            m_frameElement.Height = m_height;
            m_frameElement.Width = m_width;

            m_visualElement.VerticalAlignment = VerticalAlignment.Top;
            m_visualElement.HorizontalAlignment = HorizontalAlignment.Left;
            // The page's text blocks are registered in reading order, the order the page grid
            // holds them in, so every index between the two ends of a drag exists.
            foreach (UIElement child in m_visualElement.Children)
            {
                TextBlock textBlock = child as TextBlock;
                if (textBlock != null && textBlock.Tag is SelectionInfo)
                {
                    ((SelectionInfo)textBlock.Tag).SelectionIndex = selectableElements.Count;
                    selectableElements.Add(selectableElements.Count, textBlock);
                }
            }
            selectionCanvas = new Canvas();
            tableHighlightCanvas = new Canvas();
            // Both canvases are children of the page grid, so Zoom rescales them with the text and
            // ChildrenCount includes them. Zoom multiplies the children's MatrixTransforms, and an
            // element's RenderTransform is null until set, so they start with an identity one.
            selectionCanvas.RenderTransform = new MatrixTransform();
            tableHighlightCanvas.RenderTransform = new MatrixTransform();
            m_visualElement.Children.Add(selectionCanvas);
            m_visualElement.Children.Add(tableHighlightCanvas);

            m_frameElement.Background = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// The first move after a press turns a pending selection into an active one. Each move
        /// then clears and rebuilds the whole highlight for the new current point, so no rectangle
        /// from an earlier position remains.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (selection == null)
            {
                return;
            }
            if (selection.State == SelectionState.Pending)
            {
                selection.State = SelectionState.Selecting;
            }

            if (selection.State == SelectionState.Selecting)
            {
                selection.Current = e.GetPosition(m_visualElement);
                selectionCanvas.Children.Clear();
                selectedElements.Clear();
                PopulateSelection();
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (selection == null)
            {
                return;
            }
            // A release while still pending, with the current point equal to the pivot, counts as
            // a plain click: the highlight and the selection are cleared.
            if (selection.State == SelectionState.Pending && selection.Pivot == selection.Current)
            {
                selectionCanvas.Children.Clear();
                selectedElements.Clear();
                selection = null;
                return;
            }
            // Any other release keeps the rectangles and selectedElements for GetSelectedText.
            selection.State = SelectionState.Done;
        }

        /// <summary>
        /// Each press replaces the earlier selection; its rectangles stay on screen until the next
        /// move or click clears them.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            selection = new Selection(e.GetPosition(m_visualElement));
        }

        /// <summary>
        /// The new delegates still unsubscribe the old ones, because delegate equality compares
        /// target and method.
        /// </summary>
        public void DisableSelection()
        {
            if (selectionEnable)
            {
                m_visualElement.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseUp);
                m_visualElement.MouseLeftButtonDown -= new MouseButtonEventHandler(OnMouseDown);
                m_visualElement.MouseMove -= new MouseEventHandler(OnMouseMove);
            }
            selectionEnable = false;
        }

        public void EnableSelection()
        {
            if (!selectionEnable)
            {
                m_visualElement.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseUp);
                m_visualElement.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseDown);
                m_visualElement.MouseMove += new MouseEventHandler(OnMouseMove);
            }
            selectionEnable = true;
        }

        /// <summary>
        /// Finds the first and last text blocks of the drag and highlights every numbered block
        /// between them. start is whichever of pivot and current comes first in reading order, as
        /// decided by IsForwardSelection.
        /// </summary>
        private void PopulateSelection()
        {
            Point start = IsForwardSelection ? selection.Pivot : selection.Current;
            Point end = IsForwardSelection ? selection.Current : selection.Pivot;

            // Points are moved from the page grid, where the mouse handlers took them, into the
            // coordinates of the layout root because FindElementsInHostCoordinates takes host
            // coordinates.
            GeneralTransform trans = m_visualElement.TransformToVisual(GetPageGrid());
            start = trans.Transform(start);
            end = trans.Transform(end);

            IEnumerable<UIElement> elStart = VisualTreeHelper.FindElementsInHostCoordinates(start, m_visualElement);
            IEnumerable<UIElement> elEnd = VisualTreeHelper.FindElementsInHostCoordinates(end, m_visualElement);
            // Sentinels that any real index beats, so first or last stays null only when no tagged
            // block is under that point.
            int minIndex = int.MinValue;
            int maxIndex = int.MaxValue;
            FrameworkElement first = null, last = null;
            foreach (var el in elStart)  //find first selected html element (the one with max selectionIndex smaller than the pivot point
            {
                // Only elements whose exact type is TextBlock count, and any non-null Tag is
                // treated as SelectionInfo.
                if (el.GetType() == typeof(TextBlock))
                {
                    TextBlock phraze = (TextBlock)el;
                    if (phraze.Tag != null)
                    {

                        if (((SelectionInfo)phraze.Tag).SelectionIndex > minIndex)
                        {
                            minIndex = ((SelectionInfo)phraze.Tag).SelectionIndex;
                            first = phraze;
                        }
                    }
                }
            }
            foreach (var el in elEnd) //find last selected html element (the one with min selectionIndex bigger than the pivot point
            {
                if (el.GetType() == typeof(TextBlock))
                {
                    TextBlock phraze = (TextBlock)el;
                    if (phraze.Tag != null)
                    {

                        if (((SelectionInfo)phraze.Tag).SelectionIndex < maxIndex)
                        {
                            maxIndex = ((SelectionInfo)phraze.Tag).SelectionIndex;
                            last = phraze;
                        }
                    }
                }
            }
            if (first == null || last == null) //if no first or last is found all htmlElements between pivot point and current point are included
            {
                // Example: a drag that ends in a margin makes a band from the pivot's Y to the
                // current Y across the whole page width. Within that band, the lowest index fills
                // a missing first and the highest fills a missing last.
                Rect rect = new Rect(selection.Pivot, selection.Current);
                rect.X = 0;
                rect.Width = m_frameElement.Width; //the entire width of the page
                // The band is moved into host coordinates by the translation part of trans alone;
                // the cast throws if trans is not a MatrixTransform.
                rect.X += ((MatrixTransform)trans).Matrix.OffsetX;
                rect.Y += ((MatrixTransform)trans).Matrix.OffsetY;
                // A purely horizontal drag gives a band of zero height; it is made one unit tall
                // so it still has an area to hit test.
                if (rect.Height == 0)
                {
                    rect.Height = 1;
                }
                List<UIElement> el = (List<UIElement>)VisualTreeHelper.FindElementsInHostCoordinates(rect, m_visualElement);
                bool nullFirst = first == null;
                bool nullLast = last == null;
                // The sentinels are swapped here because the band search wants the smallest index
                // for first and the largest for last.
                minIndex = int.MaxValue;
                maxIndex = int.MinValue;
                foreach (var e in el)
                {
                    if (e.GetType() == typeof(TextBlock))
                    {
                        TextBlock phraze = (TextBlock)e;
                        if (phraze.Tag != null)
                        {
                            if ((nullFirst && ((SelectionInfo)phraze.Tag).SelectionIndex < minIndex))
                            {
                                minIndex = ((SelectionInfo)phraze.Tag).SelectionIndex;
                                first = phraze;
                            }

                            if ((nullLast && ((SelectionInfo)phraze.Tag).SelectionIndex > maxIndex))
                            {
                                maxIndex = ((SelectionInfo)phraze.Tag).SelectionIndex;
                                last = phraze;
                            }
                        }
                    }
                }
            }

            // Nothing selectable at either end or in the band, so the highlight stays cleared.
            if (first == null || last == null)
            {
                return;
            }
            SelectionInfo firstInfo = (SelectionInfo)first.Tag;
            SelectionInfo lastInfo = (SelectionInfo)last.Tag;
            // first can carry the higher index, for example when the block under the end point
            // comes earlier in child order than the block under the start point. The range is then
            // walked from last to first, and reversed tells AddSelectionRectangle to swap the end
            // points.
            if (firstInfo.SelectionIndex <= lastInfo.SelectionIndex)
            {
                for (int i = firstInfo.SelectionIndex; i <= lastInfo.SelectionIndex; ++i)
                {
                    AddSelectionRectangle(selectableElements[i], i == firstInfo.SelectionIndex, i == lastInfo.SelectionIndex, false);
                }
            }
            else
            {
                for (int i = lastInfo.SelectionIndex; i <= firstInfo.SelectionIndex; ++i)
                {
                    AddSelectionRectangle(selectableElements[i], i == lastInfo.SelectionIndex, i == firstInfo.SelectionIndex, true);
                }
            }
        }


        /// <summary>
        /// Forward means the current point is lower than the pivot, or on the same Y and to its
        /// right; a drag straight up or to the left is backward.
        /// </summary>
        bool IsForwardSelection
        {
            get
            {
                if (selection.Pivot.Y == selection.Current.Y)
                    return (selection.Pivot.X < selection.Current.X);
                return (selection.Pivot.Y < selection.Current.Y);
            }
        }

       
       //Get Rect of an element within the page in page coordinates

        public Rect GetRectInPage(FrameworkElement element)
        {
            // Maps the local corners (0,0) and (ActualWidth, ActualHeight) through the
            // RenderTransform only, so any layout offset is ignored and the transform must be a
            // MatrixTransform. Example: a 100 by 20 block under a pure translation of (50,30)
            // gives the rectangle from (50,30) to (150,50).
            MatrixTransform m = (MatrixTransform)element.RenderTransform;
            Point leftCorner, rightCorner;
            leftCorner = m.Matrix.Transform(new Point(0, 0));
            rightCorner = m.Matrix.Transform(new Point(element.ActualWidth, element.ActualHeight));
            return new Rect(leftCorner, rightCorner);
        }

        /// <summary>
        /// Highlights one block of the range. Only the first and last blocks are trimmed to the
        /// drag's X positions, and only when the point lies inside the block; middle blocks are
        /// highlighted whole.
        /// </summary>
        private void AddSelectionRectangle(FrameworkElement textBlock, bool isFirst, bool isLast, bool reversed)
        {
            selectedElements.Add(textBlock);


            Point start = IsForwardSelection ? selection.Pivot : selection.Current;
            Point end = IsForwardSelection ? selection.Current : selection.Pivot;
            Point temp1;
            // reversed means the range was walked from last to first, so the points are swapped to
            // keep start paired with the block handled as first.
            if (reversed)
            {
                temp1 = start;
                start = end;
                end = temp1;
            }

            Rect rect = GetRectInPage(textBlock);

            Point leftPoint,rightPoint;
            // With a one-block range, the leftmost and rightmost points trim both sides. Example:
            // a block spanning X 100 to 200 with points at X 120 and 170 becomes X 120, width 80,
            // then width 170 - 120 = 50.
            if (isFirst && isLast == true)
            {
                leftPoint = start.X < end.X ? start : end;
                rightPoint = start.X < end.X ? end : start;
                if (rect.Contains(leftPoint))
                {
                    rect.Width = rect.X + rect.Width - leftPoint.X;
                    rect.X = leftPoint.X;
                }
                if (rect.Contains(rightPoint))
                {
                    rect.Width = rightPoint.X - rect.X;
                }
            }
            else if (isFirst && rect.Contains(start))
            {
                // First block only: keep from start to the right edge. Example: X 100, width 100
                // and start at X 130 give X 130, width 70.
                rect.Width = rect.X + rect.Width - start.X;
                rect.X = start.X;
            }
            else if (isLast && rect.Contains(end))
            {
                // Last block only: keep from the left edge to end.
                rect.Width = end.X - rect.X;
            }


            // The rectangle was cut in page-grid coordinates, which are zoomed; the selection
            // canvas is zoomed itself, so it is drawn at the unzoomed size.
            Rectangle highlight = new Rectangle();
            Canvas.SetTop(highlight, rect.Y / m_zoom);
            Canvas.SetLeft(highlight, rect.X / m_zoom);
            highlight.Width = rect.Width / m_zoom;
            highlight.Height = rect.Height / m_zoom;
            highlight.HorizontalAlignment = HorizontalAlignment.Left;
            highlight.VerticalAlignment = VerticalAlignment.Top;
            highlight.Tag = textBlock;

            // An alpha of 50 out of 255 makes the blue fill translucent so the text shows through.
            Color color = Colors.Blue;
            color.A = 50;
            highlight.Fill = new SolidColorBrush(color);
            selectionCanvas.Children.Add(highlight);


        }

        /// <summary>
        /// Walks five parent levels up from the page grid to the grid used as the hit-testing host.
        /// It fails if the page is not nested that deep in FrameworkElements.
        /// </summary>
        private Grid GetPageGrid()
        {
            DependencyObject el = this.m_visualElement.Parent;
            el = ((FrameworkElement)el).Parent;
            el = ((FrameworkElement)el).Parent;
            el = ((FrameworkElement)el).Parent;
            el = ((FrameworkElement)el).Parent;
            el = ((FrameworkElement)el).Parent;

            return (Grid)el;
        }

        /// <summary>
        /// Measures one character in a throwaway TextBlock with the same font settings. The width
        /// is then scaled by the ratio of the block's on-page height to the measured height, so a
        /// block enlarged by its transform reports a wider character. Example: a character measured
        /// 8 wide and 16 high, in a block 32 high on the page, gives 16.
        /// </summary>
        public double GetCharWidthInTextBlock(char c, TextBlock textBlock)
        {
            TextBlock tempTB = new TextBlock();
            tempTB.FontSize = textBlock.FontSize;
            tempTB.FontFamily = textBlock.FontFamily;
            tempTB.FontWeight = textBlock.FontWeight;
            tempTB.FontStyle = textBlock.FontStyle;
            tempTB.FontSource = textBlock.FontSource;
            tempTB.Text = c.ToString();
            tempTB.Arrange(new Rect(0, 0, 0, 0));
            Rect r = this.GetRectInPage(textBlock);
            double width = tempTB.ActualWidth;
            if (r.Height != tempTB.ActualHeight)
            {
                width *= (r.Height / tempTB.ActualHeight);
            }
            return width;
        }

        public Canvas SelectionCanvas
        {
            get
            {
                return selectionCanvas;
            }
            set
            {
                selectionCanvas = value;
            }
        }

        public double CurrentPageWidth
        {
            get
            {
                return m_width;
            }
            set
            {
                m_width = value;
            }
        }


		public double CurrentPageHeight
		{
			get
			{
                return m_height;
			}
            set
            {
                m_height = value;
            }
		}


		public double OriginalPageHeight
		{
			get
			{
                return m_originalSize.Height;
			}
		}
        public double OriginalPageWidth
        {
            get
            {
                return m_originalSize.Width;
            }
        }
    
        public double ZoomScale
        {
            get
            {
                return m_zoom;
            }
            set
            {
                m_zoom = value;
            }
        }

        public int ChildrenCount
        {
            get
            {
                return m_visualElement.Children.Count;
            }
        }

        public object GetVisualElement()
        {
            return m_frameElement;
        }

        /// <summary>
        /// Null when the page grid has no Tag; any Tag of another type makes the cast throw.
        /// </summary>
        public PageData PageData
        {
            get
            {
                if(m_visualElement.Tag == null)
                {
                    return null;
                }
               return ((PageData)(m_visualElement.Tag)); 
            }
        }

        /// <summary>
        /// Rescales relative to the zoom already applied. Going from 1 to 2 multiplies each child
        /// by 2, and going on to 1.5 multiplies by 0.75. The page grid is grown to MaxSize times
        /// the zoom only when the zoom is above 1, and otherwise keeps its size; the frame always
        /// becomes the original size times the zoom.
        /// </summary>
        public void Zoom(double zoom)
        {
            if (m_zoom == zoom)
            {
                return;
            }

            foreach (UIElement child in m_visualElement.Children)
            {
                MatrixTransform rescale = new MatrixTransform();
                rescale.Matrix = new Matrix(zoom / this.m_zoom, 0, 0, zoom / m_zoom, 0, 0);
                child.RenderTransform = Page.multiply((MatrixTransform)child.RenderTransform, rescale);
            }
            this.m_zoom = zoom;
            if (m_zoom > 1)
            {
                m_visualElement.Height = MaxSize * m_zoom;
                m_visualElement.Width = MaxSize * m_zoom;
            }
            this.m_height = this.m_originalSize.Height * m_zoom;
            this.m_width = this.m_originalSize.Width * m_zoom;
            m_frameElement.Height = this.m_originalSize.Height * m_zoom;
            m_frameElement.Width = this.m_originalSize.Width * m_zoom;
        }

        public int PageIdx
        {
            get
            {
                return this.pageIdx;    
            }
            set
            {
                this.pageIdx = value;
            }
        }

        /// <summary>
        /// Handlers go on the outer frame, so the sender they receive is the frame grid whose Tag
        /// is this page.
        /// </summary>
        public void AddMouseButtonDownEventHandler(MouseButtonEventHandler mouseButtonEventHandler)
        {
            this.m_frameElement.MouseLeftButtonDown += mouseButtonEventHandler;
        }

        public void AddMouseEnterEventHandler(MouseEventHandler mouseEnterEventHandler)
        {
            this.m_frameElement.MouseEnter += mouseEnterEventHandler;
        }

        public void AddMouseLeaveEventHandler(MouseEventHandler mouseLeaveEventHandler)
        {
            this.m_frameElement.MouseLeave += mouseLeaveEventHandler;
        }

        public void RemoveMouseButtonDownEventHandler(MouseButtonEventHandler mouseButtonEventHandler)
        {
            this.m_frameElement.MouseLeftButtonDown -= mouseButtonEventHandler;
        }

        public void RemoveMouseEnterEventHandler(MouseEventHandler mouseEnterEventHandler)
        {
            this.m_frameElement.MouseEnter -= mouseEnterEventHandler;
        }

        public void RemoveMouseLeaveEventHandler(MouseEventHandler mouseLeaveEventHandler)
        {
            this.m_frameElement.MouseLeave -= mouseLeaveEventHandler;
        }

        public void RemoveElementFromSelectionCanvas(UIElement element)
        {
            this.selectionCanvas.Children.Remove(element);
        }

        /// <summary>
        /// Text of the highlighted runs in reading order: a run on the baseline of the one before
        /// follows it after a space, any other starts a new line. Empty when nothing is selected.
        /// </summary>
        public string GetSelectedText()
        {
            string text = string.Empty;
            double lastBaseline = 0;
            foreach (FrameworkElement element in selectedElements)
            {
                // Each selected Tag must hold a TextData as GeneratingObject. The baseline is the
                // Y of the text origin after its transform, so two runs join with a space only
                // when their baselines are exactly equal. Example: runs a, b, c with baselines
                // 100, 100, 120 give "a b", then a new line, then "c".
                TextData textData = (TextData)((SelectionInfo)element.Tag).GeneratingObject;
                double baseline = textData.Transform.Transform(new Point(textData.X, textData.Y)).Y;
                if (text.Length > 0)
                {
                    text += baseline == lastBaseline ? " " : Environment.NewLine;
                }
                text += ((TextBlock)element).Text;
                lastBaseline = baseline;
            }
            return text;
        }




    }



}
