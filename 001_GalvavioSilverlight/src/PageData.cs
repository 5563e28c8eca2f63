using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Root of one page: &lt;page w="..." h="..." fi="#RRGGBB"&gt;. w and h (the page size) are read
    /// by SaxParser; fi is the background colour (none = white page).
    /// </summary>
    public class PageData : ObjectData
    {
        private Brush m_background;

        public PageData(Dictionary<string, string> attributes, int dataId)
        {
            ID = dataId;
            if (attributes.ContainsKey("fi"))
            {
                byte[] color = Util.parseColorAttribute(attributes["fi"]);
                m_background = new SolidColorBrush(Color.FromArgb(255, color[0], color[1], color[2]));
            }
        }

        /// <summary>
        /// The page grid comes from the bridge (its Tag is this PageData) and takes the elements of
        /// all children, in child order, so later children are drawn on top. The list holds just
        /// that grid.
        /// </summary>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            pluginsBridge.CustomizeObjectData(this);
            Grid pageGrid = (Grid)pluginsBridge.GetVisualElement(this);
            foreach (ObjectData child in m_children)
            {
                foreach (UIElement element in child.GetVisualElement(pluginsBridge))
                {
                    pageGrid.Children.Add(element);
                }
            }
            List<UIElement> list = new List<UIElement>();
            list.Add(pageGrid);
            return list;
        }

        /// <summary>
        /// Background brush of the page, null when the page has none.
        /// </summary>
        public Brush Backgound
        {
            get { return m_background; }
        }
    }
}
