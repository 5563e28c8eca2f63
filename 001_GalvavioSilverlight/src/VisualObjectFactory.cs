/*
 * Turns parsed page objects into Silverlight elements. GetVisualElement picks a builder from the
 * short runtime type name of the object, and each builder copies size, brush and stroke data onto
 * a new grid, text block, shape or image, storing the source object in Tag. Most builders map the
 * object's origin through its Transform and then rebuild the matrix with that mapped point as the
 * translation, so the element draws from its own local origin but keeps the rotation and scale.
 * GetVisualPath and GetVisualClip turn child point, segment, curve and close records into
 * PathFigures by the same walk.
 */
using System;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;


namespace Galvavio.Silverlight {
    /// <summary>
    /// Maps each parsed page object to a Silverlight element; the ObjectData is stored in Tag (for
    /// text inside a SelectionInfo) so the element can be traced back to its source object.
    /// </summary>
    public class VisualObjectFactory : IVisualObjectFactory {
        public VisualObjectFactory() { }
        /// <summary>
        /// Returns null for a null object and for any type name not listed. The match is on the
        /// plain class name, so a subclass with its own name falls to the default. Cells, rows and
        /// whole tables all go to GetVisualTableElement, which tells them apart again by name.
        /// </summary>
        public DependencyObject GetVisualElement(ObjectData objectData) {

            if (objectData == null) return null;
            switch (objectData.getObjectType.Name) {
                case "TextData":
                    return GetVisualText(objectData);
                case "RectangleData":
                    return GetVisualRectangle(objectData);
                case "ImageData":
                    return GetVisualImage(objectData);
                case "PathData":
                    return GetVisualPath(objectData);
                case "EllipseData":
                    return GetVisualEllipse(objectData);
                case "LineData":
                    return GetVisualLine(objectData);
                case "TableCellData":
                    return GetVisualTableElement(objectData);
                case "TableRowData":
                    return GetVisualTableElement(objectData);
                case "TableData":
                    return GetVisualTableElement(objectData);
                case "ClipData":
                    return GetVisualClip(objectData);
                case "PageData":
                    return GetVisualPage(objectData);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Accepts every object unchanged; it reads and writes nothing.
        /// </summary>
        public bool CustomizeObjectData(ObjectData objectData) { return true; }

        /// <summary>
        /// The page becomes a fixed 10000 by 10000 grid. It has no transform or clip, and it falls
        /// back to a white brush when Backgound is null.
        /// </summary>
        protected internal UIElement GetVisualPage(ObjectData objectData) {
            PageData page = (PageData)objectData;
            Grid ui = new Grid();
            ui.Tag = page;
            ui.Background = page.Backgound == null ? new SolidColorBrush(Colors.White) : page.Backgound;
            ui.Height = 10000;
            ui.Width = 10000;
            return ui;       
        }
        protected internal UIElement GetVisualText(ObjectData objectData) {
            TextData text = (TextData)objectData;
            TextBlock ui = new TextBlock();
            // CustomPage gives the SelectionIndex when it registers the page's text blocks.
            ui.Tag = new SelectionInfo() { GeneratingObject = text };
            ui.VerticalAlignment = VerticalAlignment.Top;
            ui.HorizontalAlignment = HorizontalAlignment.Left;
            ui.TextAlignment = TextAlignment.Left;
            ui.FontSize = text.Size;
            ui.FontFamily = text.FontFamily;
            ui.FontSource = text.FontSource;
            ui.FontStyle = text.FontStyle;
            ui.FontWeight = text.FontWeight;
            ui.Foreground = text.Foreground;
            ui.Text = text.Text;
            MatrixTransform mt = new MatrixTransform();
            mt.Matrix = text.Transform;
            // The anchor is lifted by the ascent plus 2 so the baseline lands at Y. With X=100,
            // Y=50, Ascent=12 and a scale-2 matrix with no offset, the point (100,36) maps to
            // (200,72).
            Point newLoc = mt.Transform(new Point(text.X, text.Y - text.Ascent - 2));
            // Keeps the linear part of Transform and uses the mapped point as the offset. In the
            // example the block draws at (200,72) and is scaled by 2 from its own top-left.
            mt.Matrix = new Matrix(text.Transform.M11, text.Transform.M12, text.Transform.M21, text.Transform.M22, newLoc.X, newLoc.Y);
            ui.RenderTransform = mt;
            // Because the clip geometry is the same instance held by the data object, setting its
            // Transform here also changes text.Clip. If Util.inverse inverts mt, the clip's
            // coordinates end up in the parent's space once the render transform is applied.
            if (text.Clip != null) {
                ui.Clip = text.Clip;
                ui.Clip.Transform = Util.inverse(mt);
            }
            return ui;
        }


        protected internal UIElement GetVisualRectangle(ObjectData objectData) {
            RectangleData rectangle = (RectangleData)objectData;
            Rectangle ui = new Rectangle();
            ui.Tag = rectangle;
            ui.VerticalAlignment = VerticalAlignment.Top;
            ui.HorizontalAlignment = HorizontalAlignment.Left;
            MatrixTransform mt = new MatrixTransform();
            Matrix m = rectangle.Transform;
            mt.Matrix = m;
            // Only the top-left corner is mapped. Width and Height stay in local units and are
            // scaled by the kept linear part, so a 2x matrix draws a 10-wide rectangle 20 wide.
            Point newLoc = mt.Transform(new Point(rectangle.X, rectangle.Y));
            ui.Width = rectangle.Width;
            ui.Height = rectangle.Height;
            ui.Fill = rectangle.Fill;
            ui.Stroke = rectangle.Stroke;
            ui.StrokeThickness = rectangle.StrokeWidth;
            ui.StrokeDashArray = rectangle.StrokeDash;
            mt.Matrix = new Matrix(m.M11, m.M12, m.M21, m.M22, newLoc.X, newLoc.Y);
            ui.RenderTransform = mt;
            if (rectangle.Clip != null) {
                ui.Clip = rectangle.Clip;
                ui.Clip.Transform = Util.inverse(mt);
            }
            return ui;
        }

        protected internal UIElement GetVisualImage(ObjectData objectData) {
            ImageData imageData = (ImageData)objectData;
            Image ui = new Image();
            ui.Tag = imageData;
            MatrixTransform mt = new MatrixTransform();
            Matrix m = imageData.Transform;
            mt.Matrix = m;
            Point newLoc = mt.Transform(new Point(imageData.X, imageData.Y));
            mt.Matrix = new Matrix(m.M11, m.M12, m.M21, m.M22, newLoc.X, newLoc.Y);
            ui.RenderTransform = mt;

            // An empty string decodes to zero bytes. Then the length check leaves Source unset,
            // but the image still gets its size and position. A null string or bad Base64 throws
            // here, before any of that is set.
            byte[] bytes = System.Convert.FromBase64String(imageData.StringImageData);
            var stream = new MemoryStream(bytes);

            if (stream.Length != 0) {
                BitmapImage imgsrc = new BitmapImage();
                imgsrc.SetSource(stream);
                ui.Source = imgsrc;
            }
            // Width and Height apply after the source is set, giving the element box that the
            // image is fitted into.
            ui.Width = imageData.Width;
            ui.Height = imageData.Height;
            ui.HorizontalAlignment = HorizontalAlignment.Left;
            ui.VerticalAlignment = VerticalAlignment.Top;
            if (imageData.Clip != null) {
                ui.Clip = imageData.Clip;
                ui.Clip.Transform = Util.inverse(mt);
            }


            return ui;

        }
        /// <summary>
        /// Unlike the other shapes, a line uses Transform as is, without moving the translation.
        /// The endpoints are given in the line's local space, and no alignment is set.
        /// </summary>
        protected internal UIElement GetVisualLine(ObjectData objectData) {
            var ui = new System.Windows.Shapes.Line();
            LineData lineData = (LineData)objectData;
            ui.Tag = lineData;
            

            MatrixTransform mt = new MatrixTransform();
            Matrix m = lineData.Transform;
            mt.Matrix = m;
            ui.X1 = lineData.LeftX;
            ui.Y1 = lineData.LeftY;
            ui.X2 = lineData.RightX;
            ui.Y2 = lineData.RightY;
            ui.Fill = lineData.Fill;
            ui.Stroke = lineData.Stroke;
            ui.StrokeThickness = lineData.StrokeWidth;
            // Fill has no visible effect on a plain line. The stroke brush and thickness are what
            // draw it.
            ui.RenderTransform = mt;
            if (lineData.Clip != null) {
                ui.Clip = lineData.Clip;
                ui.Clip.Transform = Util.inverse(mt);
            }
            return ui;
        }
        protected internal UIElement GetVisualEllipse(ObjectData  objectData) {
            EllipseData  ellipseData = (EllipseData)objectData;
            Ellipse ui = new System.Windows.Shapes.Ellipse();
            ui.Tag =  ellipseData;
            ui.VerticalAlignment =  VerticalAlignment.Top;
            ui.HorizontalAlignment =  HorizontalAlignment.Left;
            Matrix m =  ellipseData.Transform;
            MatrixTransform mt =  new MatrixTransform();
            mt.Matrix =  m;
            // The top-left of the bounding box is centre minus radius. With CenterX=50,
            // CenterY=40, RadiusX=10, RadiusY=5 the box starts at (40,35) and is 20 by 10 before
            // the transform.
            double x =  ellipseData.CenterX -  ellipseData.RadiusX;
            double y =  ellipseData.CenterY -  ellipseData.RadiusY;
            Point newLoc =  mt.Transform( new Point(x, y));
            ui.Width =  2d *  ellipseData.RadiusX;
            ui.Height =  2d *  ellipseData.RadiusY;
            ui.Fill =  ellipseData.Fill;
            ui.Stroke =  ellipseData.Stroke;
            ui.StrokeThickness =  ellipseData.StrokeWidth;
            ui.StrokeDashArray =  ellipseData.StrokeDash;
            mt.Matrix =  new Matrix(m.M11, m.M12, m.M21, m.M22, newLoc.X, newLoc.Y);
            ui.RenderTransform =  mt;
            if ( ellipseData.Clip != null) {
                ui.Clip =  ellipseData.Clip;
                ui.Clip.Transform =  Util.inverse(mt);
            }
            return  ui;
        }

        protected internal UIElement GetVisualPath(ObjectData objectData) {
            System.Windows.Shapes.Path ui = new System.Windows.Shapes.Path();
            PathData pathData = (PathData)objectData;
            PathGeometry geometry = new System.Windows.Media.PathGeometry();
            ui.Tag = pathData;
            ui.VerticalAlignment = VerticalAlignment.Top;
            ui.HorizontalAlignment = HorizontalAlignment.Left;
            ui.Fill = pathData.Fill;
            ui.Stroke = pathData.Stroke;
            ui.StrokeThickness = pathData.StrokeWidth;
            ui.StrokeDashArray = pathData.StrokeDash;
            MatrixTransform mt = new MatrixTransform();
            mt.Matrix = pathData.Transform;
            // The path's full Transform is its render transform. The figure coordinates below are
            // therefore local and are not shifted by an origin.
            ui.RenderTransform = mt;
            PathFigure pf = new System.Windows.Media.PathFigure();
            // pf is the figure being built, and only commits put figures into geometry. For
            // example, Point(0,0), Segment(10,0), Point(20,20), Segment(30,20) yields two figures.
            // The first is committed open when the second point arrives, and the second is added
            // after the loop.
            foreach (var pathSegmentData in pathData.GetChildren()) {
                switch (pathSegmentData.getObjectType.Name) {
                    case "PointData":
                        // A point on a figure without segments replaces it, so the earlier start
                        // point is dropped and no empty figure is kept. Repeated points thus leave
                        // only the last one.
                        if (pf.Segments.Count == 0) {
                            pf = null;
                            pf = new System.Windows.Media.PathFigure();
                            pf.StartPoint = new System.Windows.Point(((PointData)pathSegmentData).X, ((PointData)pathSegmentData).Y);
                        } else {
                            geometry.Figures.Add(pf);
                            pf = null;
                            pf = new System.Windows.Media.PathFigure();
                            pf.StartPoint = new System.Windows.Point(((PointData)pathSegmentData).X, ((PointData)pathSegmentData).Y);
                        }
                        break;
                    // A segment arriving before any point joins the initial figure, whose
                    // StartPoint defaults to (0,0).
                    case "SegmentData":
                        LineSegment ls = new LineSegment();
                        ls.Point = new Point(((SegmentData)pathSegmentData).X, ((SegmentData)pathSegmentData).Y);
                        pf.Segments.Add(ls);
                        break;
                    // The three curve points are copied as given: two control points and then the
                    // end point of a cubic Bezier.
                    case "CurveData":
                        BezierSegment bs = new BezierSegment();
                        bs.Point1 = ((CurveData)pathSegmentData).Point1;
                        bs.Point2 = ((CurveData)pathSegmentData).Point2;
                        bs.Point3 = ((CurveData)pathSegmentData).Point3;
                        pf.Segments.Add(bs);
                        break;
                    // Closing commits the figure and starts an empty one. A point right after this
                    // just sets that empty figure's start, and the end of the records adds nothing
                    // when earlier figures exist.
                    case "CloseData":
                        pf.IsClosed = true;
                        geometry.Figures.Add(pf);
                        pf = null;
                        pf = new System.Windows.Media.PathFigure();
                        break;
                    default:
                        break;
                }
                
            }
            // After the loop, the pending figure is added when it has segments or when nothing was
            // committed earlier. It stays open like the figures a point commits, unless it is the
            // only one: then it is marked closed so that a single unterminated outline still fills.
            if (geometry.Figures.Count == 0 || pf.Segments.Count > 0) {
                pf.IsClosed = geometry.Figures.Count == 0;
                geometry.Figures.Add(pf);
            }
            ui.Data = geometry;
            if (pathData.Clip != null) {
                ui.Clip = pathData.Clip;
                ui.Clip.Transform = Util.inverse(mt);
            }
            return ui;
        }

        /// <summary>
        /// Cells, rows and tables share one rectangle layout. The mapped TopLeftPoint becomes the
        /// offset in the same way as for rectangles. No clip, stroke or dash is applied here.
        /// </summary>
        protected internal UIElement GetVisualTableElement(ObjectData objectData) {
            TableElementData tableElementData = (TableElementData)objectData;
            Rectangle ui = new System.Windows.Shapes.Rectangle();
            ui.Tag = objectData;
            ui.VerticalAlignment = VerticalAlignment.Top;
            ui.HorizontalAlignment = HorizontalAlignment.Left;
            ui.Height = tableElementData.Height;
            ui.Width = tableElementData.Width;
            Matrix m = tableElementData.Transform;
            Point newLoc = m.Transform(tableElementData.TopLeftPoint);
            Matrix newM = new Matrix(tableElementData.Transform.M11, tableElementData.Transform.M12, tableElementData.Transform.M21, tableElementData.Transform.M22, newLoc.X, newLoc.Y);
            MatrixTransform mt = new MatrixTransform();
            mt.Matrix = newM;
            ui.RenderTransform = mt;
            switch (tableElementData.getObjectType.Name) {
                case "TableCellData":
                    break;
                case "TableRowData":
                    // A row gets a transparent brush, which, unlike the null Fill that cells and
                    // tables keep, makes its area take part in hit testing.
                    ui.Fill = new SolidColorBrush(Colors.Transparent);
                    break;
                case "TableData":
                    break;
                default:
                    break;
            }
            return ui;
        }

        /// <summary>
        /// Returns a PathGeometry rather than an element, which the DependencyObject return type
        /// allows. The figures come from the child records exactly as in GetVisualPath, and no
        /// transform is applied.
        /// </summary>
        protected internal DependencyObject GetVisualClip(ObjectData objectData) {
            System.Windows.Shapes.Path ui = new System.Windows.Shapes.Path();
            ClipData clipData = (ClipData)objectData;
            PathGeometry geometry = new PathGeometry();
            PathFigure pf = new System.Windows.Media.PathFigure();
            foreach (var pathSegmentData in clipData.GetChildren()) {
                switch (pathSegmentData.getObjectType.Name) {
                    case "PointData":
                        if (pf.Segments.Count == 0) {
                            pf = null;
                            pf = new System.Windows.Media.PathFigure();
                            pf.StartPoint = new System.Windows.Point(((PointData)pathSegmentData).X, ((PointData)pathSegmentData).Y);
                        } else {
                            geometry.Figures.Add(pf);
                            pf = null;
                            pf = new System.Windows.Media.PathFigure();
                            pf.StartPoint = new System.Windows.Point(((PointData)pathSegmentData).X, ((PointData)pathSegmentData).Y);
                        }
                        break;
                    case "SegmentData":
                        LineSegment ls = new LineSegment();
                        ls.Point = new Point(((SegmentData)pathSegmentData).X, ((SegmentData)pathSegmentData).Y);
                        pf.Segments.Add(ls);
                        break;
                    case "CurveData":
                        BezierSegment bs = new BezierSegment();
                        bs.Point1 = ((CurveData)pathSegmentData).Point1;
                        bs.Point2 = ((CurveData)pathSegmentData).Point2;
                        bs.Point3 = ((CurveData)pathSegmentData).Point3;
                        pf.Segments.Add(bs);
                        break;
                    case "CloseData":
                        pf.IsClosed = true;
                        geometry.Figures.Add(pf);
                        pf = null;
                        pf = new System.Windows.Media.PathFigure();
                        break;
                    default:
                        break;
                }

            }
            // As for paths, the pending figure is added when it has segments or is the only one,
            // but it is never marked closed.
            if (geometry.Figures.Count == 0 || pf.Segments.Count > 0) {
                geometry.Figures.Add(pf);
            }

          
            return geometry;
        }
    }


    /// <summary>
    /// A holder that keeps the given image source string in a public field.
    /// </summary>
    public class ImageResource {
        public string src;
        public ImageResource(string src) {
            this.src = src;
        }   
    }



}
