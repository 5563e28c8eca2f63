/*
 * Reads an XML document as a stream of element, end-element and text events and builds a tree of
 * ObjectData nodes rooted at a PageData. Along the way it collects font, image and brush resource
 * maps, page sizes and a bookmark tree. OnStartElement creates a node for a known tag, adds it to
 * the node on top of objectStack and pushes it, so later elements nest inside it; OnEndElement
 * pops it again and finishes clips, brushes and pie legends. Resources must come before their use.
 * Fields persist between calls, so maps, sizes and the element counter accumulate on one instance.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace Galvavio.Silverlight
{
    public class SaxParser
    {
        /// <summary>
        /// One entry per page element that carries both w and h; the list is never cleared between
        /// parses.
        /// </summary>
        List<Size> pageDataSizeList = new List<Size>();

        /// <summary>
        /// Open nodes; the top is the parent of the next element. A page's PageData sits at the
        /// bottom with no parent.
        /// </summary>
        Stack<ObjectData> objectStack = new Stack<ObjectData>();

        /// <summary>
        /// Resource maps are keyed by the element's id attribute, and brushes by their BrushId; a
        /// repeated id replaces the earlier entry.
        /// </summary>
        Dictionary<string, FontResource> fontResourceMap = new Dictionary<string, FontResource>();

        Dictionary<string, ImageResource> imageResourceMap = new Dictionary<string, ImageResource>();

        Dictionary<string, SilverlightBrush> brushResourceMap = new Dictionary<string, SilverlightBrush>();

        /// <summary>
        /// Running element counter, never reset. Each node gets the value current at its start tag,
        /// which is then increased, so on a fresh parser the first element gets 0 and the next gets
        /// 1.
        /// </summary>
        int dataId;

        /// <summary>
        /// Set only at a page end tag, so it keeps the previous page until another one closes.
        /// </summary>
        PageData pageData;

        /// <summary>
        /// The first clip closed since the last Parse or ParsePage call.
        /// </summary>
        ClipData pageClip;

        /// <summary>
        /// The most recently closed clip. It is handed to each text, image, line, path, rectangle
        /// and ellipse started after it, and stays null until the first clip closes.
        /// </summary>
        ClipData currentClipObject;

        /// <summary>
        /// The brush whose start tag was seen last; gradient stops are added to it, and it is
        /// registered at its end tag.
        /// </summary>
        SilverlightBrush currentSilverlightBrush;

        /// <summary>
        /// Bookmarks nest on their own stack, apart from objectStack.
        /// </summary>
        Stack<BookmarkNode> bookmarkStack = new Stack<BookmarkNode>();

        /// <summary>
        /// The outermost bookmark closed most recently.
        /// </summary>
        BookmarkNode bookmark;        

        #region Parser Data Methods
        /// <summary>
        /// These getters return the parser's own instances, so callers see later parsing, and any
        /// changes they make affect it.
        /// </summary>
        public Dictionary<string, FontResource> GetFontResourceMap()
        {
            return fontResourceMap;
        }

        public Dictionary<string, ImageResource> GetImageResourceMap()
        {
            return imageResourceMap;
        }

        public PageData GetPageData()
        {
            return pageData;
        }

        public List<Size> GetPageDataSizeList()
        {
            return pageDataSizeList;
        }

        public Dictionary<string, SilverlightBrush> GetBrushResourceMap()
        {
            return brushResourceMap;
        }

        public BookmarkNode GetBookmark()
        {
            return bookmark;
        }
        #endregion

        #region Parse and Events Methods

        /// <summary>
        /// Drives the event methods for each node the reader returns. Clip state is reset first so
        /// clips from an earlier document do not apply.
        /// </summary>
        public void Parse(Stream stm)
        {
            XmlReader xreader = XmlReader.Create(stm);
            currentClipObject = null;
            pageClip = null;
            while (!xreader.EOF)
            {
                xreader.Read();
                switch (xreader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Read before the attribute loop, because MoveToNextAttribute moves the
                        // reader onto attribute nodes, where these properties describe the
                        // attribute instead.
                        bool isEmptyElement = xreader.IsEmptyElement;
                        string currentTag = xreader.LocalName;
                        Dictionary<string, string> attributes = new Dictionary<string, string>();
                        if (xreader.HasAttributes)
                        {
                            while (xreader.MoveToNextAttribute())
                            {
                                // Keys are qualified attribute names; well-formed XML cannot
                                // repeat one.
                                attributes[xreader.Name] = xreader.Value;
                            }
                        }
                        OnStartElement(currentTag, attributes);
                        // Increased after the handler, so the node just created got the old value.
                        dataId++;
                        // A self-closing element produces no end-element node, so the end handler
                        // is called here to keep the stacks balanced.
                        if (isEmptyElement)
                        {
                            OnEndElement(currentTag);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        OnEndElement(xreader.Name);
                        break;
                    case XmlNodeType.Text:
                        OnText(xreader.Value);
                        break;
                    case XmlNodeType.Attribute:
                        break;
                }
            }
        }

        /// <summary>
        /// Looks only at the first page element and returns its w and h without running any handler
        /// or touching parser state. A missing dimension stays 0, a document without a page gives 0
        /// by 0, and the stream is not rewound.
        /// </summary>
        public Size GetPageDimension(Stream stm)
        {
            Size returnSize;
            XmlReader xreader = XmlReader.Create(stm);
            while (!xreader.EOF)
            {
                xreader.Read();
                switch (xreader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xreader.Name.Equals("page"))
                        {
                            returnSize = new Size();
                            while (xreader.MoveToNextAttribute())
                            {
                                if (xreader.Name.Equals("h"))
                                {
                                    returnSize.Height = Convert.ToDouble(xreader.Value, CultureInfo.InvariantCulture);
                                }
                                if (xreader.Name.Equals("w"))
                                {
                                    returnSize.Width = Convert.ToDouble(xreader.Value, CultureInfo.InvariantCulture);
                                }
                            }
                            return returnSize;
                        }
                        break;
                }
            }
            return new Size(0, 0);
        }

        /// <summary>
        /// Runs the same loop as Parse, then rewinds the stream so it can be read again, which
        /// needs a seekable stream. It returns pageData, which is still the previous page if this
        /// stream closed none.
        /// </summary>
        public PageData ParsePage(Stream stream)
        {
            XmlReader xreader = XmlReader.Create(stream);
            currentClipObject = null;
            pageClip = null;
            while (!xreader.EOF)
            {
                xreader.Read();
                switch (xreader.NodeType)
                {
                    case XmlNodeType.Element:
                        bool isEmptyElement = xreader.IsEmptyElement;
                        string currentTag = xreader.LocalName;
                        Dictionary<string, string> attributes = new Dictionary<string, string>();
                        if (xreader.HasAttributes)
                        {
                            while (xreader.MoveToNextAttribute())
                            {
                                attributes[xreader.Name] = xreader.Value;
                            }
                        }
                        OnStartElement(currentTag, attributes);
                        dataId++;
                        if (isEmptyElement)
                        {
                            OnEndElement(currentTag);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        OnEndElement(xreader.Name);
                        break;
                    case XmlNodeType.Text:
                        OnText(xreader.Value);
                        break;
                    case XmlNodeType.Attribute:
                        break;
                }
            }
            stream.Seek(0, SeekOrigin.Begin);
            return pageData;
        }

        public void OnStartElement(string elementName, Dictionary<string, string> attributes)
        {
            switch (elementName)
            {
                // Font resource: missing attributes leave empty strings, false or NaN, and only
                // the exact values "bold" and "italic" set the flags.
                case "fr":
                    string id = string.Empty;
                    string ff = string.Empty;
                    string src = string.Empty;
                    bool fw = false;
                    bool fst = false;
                    double fa = double.NaN;
                    double emSquare = double.NaN;

                    if (attributes.ContainsKey("id"))
                        id = attributes["id"];
                    if (attributes.ContainsKey("ff"))
                        ff = attributes["ff"];
                    if (attributes.ContainsKey("src"))
                        src = attributes["src"];
                    if (attributes.ContainsKey("fw"))
                        if (attributes["fw"] == "bold")
                            fw = true;
                    if (attributes.ContainsKey("fst"))
                        if (attributes["fst"] == "italic")
                            fst = true;
                    if (attributes.ContainsKey("fa"))
                        fa = Convert.ToDouble(attributes["fa"], CultureInfo.InvariantCulture);
                    if (attributes.ContainsKey("emSquare"))
                        emSquare = Convert.ToDouble(attributes["emSquare"], CultureInfo.InvariantCulture);

                    // A repeated id replaces the earlier font in the map, together with any
                    // character widths already stored on it.
                    fontResourceMap[id] = new FontResource(ff, src, fw, fst, fa, emSquare);
                    break;
                case "ir":
                    string imageId = string.Empty;
                    string imageUrl = string.Empty;
                    if (attributes.ContainsKey("id"))
                        imageId = attributes["id"];
                    if (attributes.ContainsKey("src"))
                        imageUrl = attributes["src"];
                    imageResourceMap[imageId] = new ImageResource(imageUrl);
                    break;
                // Starts a brush; it is stored only at its end tag, after its stops have been
                // added.
                case "br":
                    currentSilverlightBrush = new SilverlightBrush(attributes);
                    break;
                case "gp":
                    // Needs a preceding br element, because the stop is added to the brush started
                    // last.
                    currentSilverlightBrush.AddBrushStopPoint(attributes);
                    break;
                // Every attribute other than id is a character width. Its first character is
                // dropped and the rest is read as a byte, so a key like x65 sets the width of
                // character code 65, 'A'. A code above 255 throws, and the font id must already be
                // in the map from an fr element.
                case "fm":
                    string fontId = string.Empty;
                    if (attributes.ContainsKey("id"))
                        fontId = Convert.ToString(attributes["id"]);
                    foreach (string key in attributes.Keys)
                    {
                        if (!key.Equals("id"))
                        {
                            char c = (char)Convert.ToByte(key.Remove(0, 1));
                            fontResourceMap[fontId].charWidth[c] = Convert.ToDouble(attributes[key], CultureInfo.InvariantCulture);
                        }
                    }
                    break;
                case "page":
                    // The size is recorded only when both w and h are present; a literal "NaN"
                    // keeps that dimension NaN.
                    if (attributes.ContainsKey("w") && attributes.ContainsKey("h"))
                    {
                        var width = double.NaN;
                        if (attributes.ContainsKey("w") && attributes["w"] != "NaN")
                        {
                            width = Convert.ToDouble(attributes["w"], CultureInfo.InvariantCulture);
                        }
                        var height = double.NaN;
                        if (attributes.ContainsKey("h") && attributes["h"] != "NaN")
                        {
                            height = Convert.ToDouble(attributes["h"], CultureInfo.InvariantCulture);
                        }
                        pageDataSizeList.Add(new Size(width, height));
                    }
                    // This local shadows the field. The page is pushed with no parent, and the
                    // field is set only when the page end tag pops it.
                    PageData pageData = new PageData(attributes, dataId);
                    objectStack.Push(pageData);
                    break;
                // Each container below is added to the current top and then pushed, so its content
                // nests in it until its end tag pops it.
                case "cell":
                    TableCellData tableCellData = new TableCellData(attributes, dataId);
                    objectStack.Peek().AddChildren(tableCellData);
                    objectStack.Push(tableCellData);
                    break;
                // All three row kinds become a TableRowData.
                case "rowh":
                case "row":
                case "rowf":
                    TableRowData tableRowData = new TableRowData(attributes, dataId);
                    objectStack.Peek().AddChildren(tableRowData);
                    objectStack.Push(tableRowData);
                    break;
                case "table":
                    TableData tableData = new TableData(attributes, dataId);
                    objectStack.Peek().AddChildren(tableData);
                    objectStack.Push(tableData);
                    break;
                case "chart-root":
                    ChartData chartData = new ChartData(dataId);
                    objectStack.Peek().AddChildren(chartData);
                    objectStack.Push(chartData);
                    break;
                case "chart":
                    // Only the listed chart types create a node; any other or missing "t" pushes
                    // the parent again, so the end tag pops that copy and the parent stays on top.
                    if (attributes.ContainsKey("t"))
                    {
                        switch (attributes["t"])
                        {
                            case "pie":
                                PieChartData pieChartData = new PieChartData(dataId);
                                objectStack.Peek().AddChildren(pieChartData);
                                objectStack.Push(pieChartData);
                                break;
                            case "legend":
                                LegendChartData legendChartData = new LegendChartData(dataId);
                                objectStack.Peek().AddChildren(legendChartData);
                                objectStack.Push(legendChartData);
                                break;
                            case "spider":
                                SpiderChartData spiderChartData = new SpiderChartData(dataId);
                                objectStack.Peek().AddChildren(spiderChartData);
                                objectStack.Push(spiderChartData);
                                break;
                            case "plot":
                                PlotChartData plotChartData = new PlotChartData(dataId);
                                objectStack.Peek().AddChildren(plotChartData);
                                objectStack.Push(plotChartData);
                                break;
                            case "bar":
                                BarChartData barChartData = new BarChartData(dataId);
                                objectStack.Peek().AddChildren(barChartData);
                                objectStack.Push(barChartData);
                                break;
                            case "line":
                                LineChartData lineChartData = new LineChartData(dataId);
                                objectStack.Peek().AddChildren(lineChartData);
                                objectStack.Push(lineChartData);
                                break;
                            case "area":
                                AreaChartData areaChartData = new AreaChartData(dataId);
                                objectStack.Peek().AddChildren(areaChartData);
                                objectStack.Push(areaChartData);
                                break;
                            default:
                                objectStack.Push(objectStack.Peek());
                                break;
                        }
                    }
                    else
                    {
                        objectStack.Push(objectStack.Peek());
                    }
                    break;
                case "chart-element":
                    // Same rule as "chart" for a type not listed.
                    if (attributes.ContainsKey("t"))
                    {
                        switch (attributes["t"])
                        {
                            case "s":
                                PieChartSliceData pieChartSliceData = new PieChartSliceData(dataId);
                                objectStack.Peek().AddChildren(pieChartSliceData);
                                objectStack.Push(pieChartSliceData);
                                break;
                            case "l":
                                LegendChartItemData legendChartItemData = new LegendChartItemData(dataId);
                                objectStack.Peek().AddChildren(legendChartItemData);
                                objectStack.Push(legendChartItemData);
                                break;
                            case "ss":
                                SpiderChartSerieData spiderChartSerieData = new SpiderChartSerieData(dataId);
                                objectStack.Peek().AddChildren(spiderChartSerieData);
                                objectStack.Push(spiderChartSerieData);
                                break;
                            case "sa":
                                SpiderChartAxisData spiderChartAxisData = new SpiderChartAxisData(dataId, attributes);
                                objectStack.Peek().AddChildren(spiderChartAxisData);
                                objectStack.Push(spiderChartAxisData);
                                break;
                            case "sd":
                                SpiderChartPointData spiderChartPointData = new SpiderChartPointData(dataId, attributes);
                                objectStack.Peek().AddChildren(spiderChartPointData);
                                objectStack.Push(spiderChartPointData);
                                break;
                            case "be":
                                BarChartElement barChartElement = new BarChartElement(dataId);
                                objectStack.Peek().AddChildren(barChartElement);
                                objectStack.Push(barChartElement);
                                break;
                            case "le":
                                LineChartElement lineChartElement = new LineChartElement(dataId);
                                objectStack.Peek().AddChildren(lineChartElement);
                                objectStack.Push(lineChartElement);
                                break;
                            case "ae":
                                AreaChartElement areaChartElement = new AreaChartElement(dataId);
                                objectStack.Peek().AddChildren(areaChartElement);
                                objectStack.Push(areaChartElement);
                                break;
                            default:
                                objectStack.Push(objectStack.Peek());
                                break;
                        }
                    }
                    else
                    {
                        objectStack.Push(objectStack.Peek());
                    }
                    break;
                // The text content arrives later through OnText while this node is on top.
                case "t":
                    TextData textData = new TextData(attributes, dataId, fontResourceMap);
                    textData.ClipData = currentClipObject;
                    objectStack.Peek().AddChildren(textData);
                    objectStack.Push(textData);
                    break;
                case "img":
                    ImageData imageData = new ImageData(attributes, dataId, imageResourceMap);
                    imageData.ClipData = currentClipObject;
                    objectStack.Peek().AddChildren(imageData);
                    objectStack.Push(imageData);
                    break;
                case "l":
                    LineData lineData = new LineData(attributes, dataId, brushResourceMap);
                    lineData.ClipData = currentClipObject;
                    objectStack.Peek().AddChildren(lineData);
                    objectStack.Push(lineData);
                    break;
                case "mo":
                    // The next three node kinds take only attributes, with no element id, clip or
                    // resource map.
                    PointData pointData = new PointData(attributes);
                    objectStack.Peek().AddChildren(pointData);
                    objectStack.Push(pointData);
                    break;
                case "li":
                    SegmentData segmentData = new SegmentData(attributes);
                    objectStack.Peek().AddChildren(segmentData);
                    objectStack.Push(segmentData);
                    break;
                case "cu":
                    CurveData curveData = new CurveData(attributes);
                    objectStack.Peek().AddChildren(curveData);
                    objectStack.Push(curveData);
                    break;
                case "p":
                    PathData pathData = new PathData(attributes, dataId, brushResourceMap);
                    pathData.ClipData = currentClipObject;
                    objectStack.Peek().AddChildren(pathData);
                    objectStack.Push(pathData);
                    break;
                case "r":
                    RectangleData rectangleData = new RectangleData(attributes, dataId, brushResourceMap);
                    rectangleData.ClipData = currentClipObject;
                    objectStack.Peek().AddChildren(rectangleData);
                    objectStack.Push(rectangleData);
                    break;
                case "e":
                    EllipseData ellipseData = new EllipseData(attributes, dataId, brushResourceMap);
                    ellipseData.ClipData = currentClipObject;
                    objectStack.Peek().AddChildren(ellipseData);
                    objectStack.Push(ellipseData);
                    break;
                // A clip is pushed but added to no parent. Elements inside it become its children,
                // and at its end tag it becomes the current clip.
                case "c":
                    ClipData clipData = new ClipData(dataId);
                    objectStack.Push(clipData);
                    break;
                case "cl":
                    CloseData closeData = new CloseData();
                    objectStack.Peek().AddChildren(closeData);
                    objectStack.Push(closeData);
                    break;
                case "data-point":
                    ChartDataPoint chartDataPoint = new ChartDataPoint(attributes, dataId);
                    objectStack.Peek().AddChildren(chartDataPoint);
                    objectStack.Push(chartDataPoint);
                    break;
                // A bookmark opened with an empty stack starts a new root; otherwise it becomes a
                // child of the open one.
                case "b":
                    BookmarkNode bookmarkNode = new BookmarkNode(attributes);
                    if (bookmarkStack.Count == 0)
                    {
                        bookmarkStack.Push(bookmarkNode);
                    }
                    else
                    {
                        bookmarkStack.Peek().AddChild(bookmarkNode);
                        bookmarkStack.Push(bookmarkNode);
                    }
                    break;
            }
        }

        public void OnEndElement(string elementName)
        {
            switch (elementName)
            {
                case "page":
                    // Pops the root; the cast needs every node pushed inside the page to have been
                    // popped already.
                    pageData = (PageData)objectStack.Pop();
                    break;
                case "t":
                case "img":
                case "l":
                case "mo":
                case "cu":
                case "p":
                case "r":
                case "e":
                case "cl":
                case "li":
                case "rowh":
                case "row":
                case "rowf":
                case "cell":
                case "table":
                case "chart":
                case "chart-element":
                case "data-point":
                case "line":
                case "bar":
                case "area":
                case "be":
                case "le":
                case "ae":
                    // Pops the node its start tag pushed, including the repeated parent that an
                    // unlisted chart type pushed.
                    objectStack.Pop();
                    break;
                case "chart-root":
                    // After the pop, links each legend item to a pie slice when a legend color and
                    // a slice color share a non-empty gradient fill id, or else a non-empty solid
                    // color. Each match assigns again, so the last matching slice wins for an
                    // item. For example, gradient ids 3 and 3 link; when both gradient ids are
                    // empty and the solid colors are equal, they link through the solid color.
                    ChartData chartData = (ChartData)objectStack.Pop();
                    var legendItems = chartData.GetChildrenByType(typeof(LegendChartItemData));
                    var pieSlices = chartData.GetChildrenByType(typeof(PieChartSliceData));
                    foreach (LegendChartItemData legendItem in legendItems)
                    {
                        foreach (var pie in pieSlices)
                        {
                            var pieData = (PieChartSliceData)pie;
                            foreach (var legendColor in legendItem.ColorInfoList)
                            {
                                foreach (var sliceColor in pieData.ColorInfoList)
                                {
                                    if (legendColor.gradientFillId == sliceColor.gradientFillId && !string.IsNullOrEmpty(legendColor.gradientFillId))
                                    {
                                        legendItem.Slice = pieData;
                                        pieData.Legend = legendItem;
                                    }
                                    else
                                    {
                                        if (legendColor.solidFillColor == sliceColor.solidFillColor && !string.IsNullOrEmpty(legendColor.solidFillColor))
                                        {
                                            legendItem.Slice = pieData;
                                            pieData.Legend = legendItem;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                case "c":
                    // Shapes started after this point get the new clip; those started before keep
                    // the one they were given.
                    currentClipObject = (ClipData)objectStack.Pop();
                    // Only the first clip closed in the document is kept as the page clip.
                    if (pageClip == null)
                    {
                        pageClip = currentClipObject;
                    }
                    break;
                case "br":
                    // Registered under the BrushId as text, the key that shape constructors look
                    // up; a repeated id replaces the earlier brush.
                    brushResourceMap[Convert.ToString(currentSilverlightBrush.BrushId)] = currentSilverlightBrush;
                    break;
                case "b":
                    // Only a bookmark closing with nothing open beneath it is kept, so a later
                    // top-level bookmark replaces the earlier tree.
                    if (bookmarkStack.Count == 1)
                    {
                        bookmark = bookmarkStack.Pop();
                    }
                    else
                    {
                        bookmarkStack.Pop();
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets text only when the top node is exactly a TextData, so text outside a text element
        /// is dropped. Each call replaces the text, so when one element yields several text nodes,
        /// only the last remains.
        /// </summary>
        public void OnText(string text)
        {
            if (text.Length > 0)
            {
                if (!String.IsNullOrEmpty(text) && objectStack.Count != 0)
                {
                    if (objectStack.Peek().GetType() == typeof(TextData))
                    {
                        ((TextData)objectStack.Peek()).Text = text;
                    }
                }
            }
        }
        #endregion        
    }
}
