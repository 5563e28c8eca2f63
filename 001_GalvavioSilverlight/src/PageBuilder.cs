using System.Collections.Generic;
using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Builds displayable pages: PageHandler holds the split document and parses a page on
    /// request, PluginsBridge turns the parsed objects into elements.
    /// </summary>
    public class PageBuilder
    {
        private PageHandler m_pageHandler;
        private PluginsBridge m_pluginsBridge;

        public PageBuilder()
        {
            m_pageHandler = new PageHandler();
            m_pluginsBridge = new PluginsBridge();
        }

        public int PagesCount()
        {
            return m_pageHandler.PagesCount();
        }

        public Size GetPageSizeByIdx(int pageIdx)
        {
            return m_pageHandler.GetPageSizeByIdx(pageIdx);
        }

        public List<Size> GetPageSizesList()
        {
            return m_pageHandler.GetPageSizesList();
        }

        public Dictionary<string, FontResource> GetFontResourcesMap()
        {
            return m_pageHandler.GetFontResourcesMap();
        }

        public BookmarkNode Bookmark
        {
            get { return m_pageHandler.Bookmark; }
        }

        /// <summary>
        /// Parses page pageIdx again and builds its elements, so every call gives a new
        /// CustomPage, unzoomed, of the page's own size. The first element of the page is its
        /// grid, which holds the elements of all its children.
        /// </summary>
        public CustomPage getBuildPage(int pageIdx)
        {
            PageData pageData = m_pageHandler.GetPageByIdx(pageIdx);
            List<UIElement> pageElements = pageData.GetVisualElement(m_pluginsBridge);
            CustomPage page = new CustomPage(pageElements[0], GetPageSizeByIdx(pageIdx));
            page.PageIdx = pageIdx;
            return page;
        }
    }
}
