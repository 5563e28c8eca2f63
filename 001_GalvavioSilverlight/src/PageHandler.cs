/*
 * Loads the packaged "programming.xml" resource once, in the constructor, and cuts its text into
 * resource-group blocks and page blocks. Every resource block is parsed straight away by the
 * single shared SaxParser, which fills the font, image, brush and bookmark data that the lookup
 * methods read back. Each page block is kept as its own UTF-8 memory stream, and only its size is
 * read up front; the full page is parsed only when GetPageByIdx asks for it. Resource groups are
 * all parsed before any page is split.
 */
using System;
using System.Windows;
using System.Windows.Resources;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace Galvavio.Silverlight
{
    public class PageHandler
    {
        #region private_fields
        /// <summary>
        /// Not filled by any code here; pages are kept as streams in m_streamPages instead.
        /// </summary>
        private List<PageData> m_pageDataList = new List<PageData>();
        /// <summary>
        /// Holds one size per entry of m_streamPages, in the same order, so one index serves both
        /// lists.
        /// </summary>
        private List<Size> m_pageDataSize = new List<Size>();
        private List<Stream> m_streamPages = new List<Stream>();
        /// <summary>
        /// Shared by splitting, page parsing and every resource lookup, so its maps hold what the
        /// constructor parsed.
        /// </summary>
        SaxParser parser = new SaxParser();
        #endregion private_fields

        #region public_methods
        public PageHandler()
        {
            StreamResourceInfo streamInfo = Application.GetResourceStream(new Uri("programming.xml", UriKind.Relative));
            Stream xmlStream = streamInfo.Stream;
            SplitXml(xmlStream);
            xmlStream.Seek(0, SeekOrigin.Begin);
            streamInfo.Stream.Dispose();
            xmlStream = null;
        }

        /// <summary>
        /// The page's stored stream is passed to the parser on every call, so the page is parsed on
        /// demand. An index past the last page gives null.
        /// </summary>
        public PageData GetPageByIdx(int pageIdx)
        {
            if (pageIdx > m_streamPages.Count - 1)
                return null;

            return parser.ParsePage(m_streamPages[pageIdx]);
        }

        public Size GetPageSizeByIdx(int pageIdx)
        {
            // An index past the end gives an empty 0 by 0 size rather than throwing.
            if (pageIdx >= m_pageDataSize.Count)
                return new Size(0, 0);
            return m_pageDataSize[pageIdx];
        }

        public List<Size> GetPageSizesList()
        {
            // Returns the live list, so changes made by a caller show up in this handler.
            return m_pageDataSize;
        }

        public Dictionary<string, FontResource> GetFontResourcesMap()
        {
            return parser.GetFontResourceMap();
        }

        /// <summary>
        /// The ContainsKey check turns a missing id into null, where the indexer alone would throw.
        /// </summary>
        public FontResource GetFontResourceByID(string fontResourceId)
        {
            if (!parser.GetFontResourceMap().ContainsKey(fontResourceId))
                return null;
            return parser.GetFontResourceMap()[fontResourceId];
        }

        public ImageResource GetImageResourceByID(string imageResourceId)
        {
            if (!parser.GetImageResourceMap().ContainsKey(imageResourceId))
                return null;
            return parser.GetImageResourceMap()[imageResourceId];
        }

        public SilverlightBrush GetBrushResourceByID(string brushResourceId)
        {
            if (!parser.GetBrushResourceMap().ContainsKey(brushResourceId))
                return null;
            return parser.GetBrushResourceMap()[brushResourceId];
        }

        public int PagesCount()
        {
            // Counts the page streams made by SplitXml.
            return m_streamPages.Count;
        }

        public BookmarkNode Bookmark
        {
            get { return parser.GetBookmark(); }
        }
        #endregion public_methods

        #region private_methods
        private void SplitXml(Stream xmlStream)
        {
            StreamReader xmlReader = new StreamReader(xmlStream);
            string xmlText = xmlReader.ReadToEnd();

            Encoding encoding = Encoding.GetEncoding("utf-8");

            int pageStart = xmlText.IndexOf("<page");
            // When the text has no "</page>", IndexOf gives -1 and pageEnd becomes 6, which the
            // check below reads as a missing closing tag. For "<page a/><page b>…</page>", the
            // second "<page" at 9 comes before pageEnd, so the first page ends at its "/>", at 9.
            int pageEnd = xmlText.IndexOf("</page>") + "</page>".Length;
            //in the case when there is a page tag that is not closed
            int pageSelfClosingTagIndex = xmlText.IndexOf("<page", pageStart + "<page".Length);
            // Another "<page" before the first "</page>", or no "</page>" at all, means this page
            // has no closing tag, so it ends at its own "/>".
            if ((pageSelfClosingTagIndex < pageEnd && pageSelfClosingTagIndex != -1) || (pageStart != -1 && pageEnd < "</page>".Length))
                pageEnd = xmlText.IndexOf("/>", pageStart) + "/>".Length;

            //parse the resource groups
            int resourceStart = xmlText.IndexOf("<rg>");
            int resourceEnd = xmlText.IndexOf("</rg>") + "</rg>".Length;

            // Each block runs from its "<rg>" through its "</rg>" and is parsed into the shared
            // parser before any page is split.
            while (resourceStart > -1)
            {
                string resourceText = xmlText.Substring(resourceStart, resourceEnd - resourceStart);
                // Sizing the array with GetByteCount makes room for multi-byte UTF-8 characters.
                byte[] resources = new byte[encoding.GetByteCount(resourceText)];
                encoding.GetBytes(resourceText, 0, resourceText.Length, resources, 0);
                Stream resourcesStream = new MemoryStream(resources);
                resourcesStream.Seek(0, SeekOrigin.Begin);

                parser.Parse(resourcesStream);

                // The search restarts after the previous block, so blocks are taken in document
                // order and never overlap.
                resourceStart = xmlText.IndexOf("<rg>", resourceEnd);
                if (resourceStart > -1)
                    resourceEnd = xmlText.IndexOf("</rg>", resourceStart) + "</rg>".Length;
            }

            while (pageStart != -1)
            {
                string pageText = xmlText.Substring(pageStart, pageEnd - pageStart);
                byte[] page = new byte[encoding.GetByteCount(pageText)];
                encoding.GetBytes(pageText, 0, pageText.Length, page, 0);
                Stream pageStream = new MemoryStream(page);
                m_streamPages.Add(pageStream);
                // The size is read from the fresh stream, and the stream is then rewound so that
                // the later ParsePage starts from its first byte.
                m_pageDataSize.Add(parser.GetPageDimension(pageStream));
                pageStream.Seek(0, SeekOrigin.Begin);

                // The next page is searched for after the current one ends. The same closing-tag
                // and self-closing rules then decide where it ends.
                pageStart = xmlText.IndexOf("<page", pageEnd);
                if (pageStart != -1)
                {
                    pageEnd = xmlText.IndexOf("</page>", pageStart);
                    if (pageEnd != -1)
                    {
                        pageEnd += "</page>".Length;
                        //in the case when there is a page tag that is not closed
                        pageSelfClosingTagIndex = xmlText.IndexOf("<page", pageStart + "<page".Length);
                        if (pageSelfClosingTagIndex < pageEnd && pageSelfClosingTagIndex != -1)
                            pageEnd = xmlText.IndexOf("/>", pageStart) + "/>".Length;
                    }
                    else
                        pageEnd = xmlText.IndexOf("/>", pageStart) + "/>".Length;
                }
            }
            return;
        }
        #endregion private_methods
    }
}
