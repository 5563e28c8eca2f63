/*
 * Builds a table's visual elements: children's elements first, then the table's own.
 */
using System.Collections.Generic;
using System.Windows;

namespace Galvavio.Silverlight
{
    public class TableData : TableElementData
    {
        #region public_methods
        public TableData(Dictionary<string, string> attributes, int dataId)
            : base(attributes, dataId)
        { }

        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            // The bridge customizes the data before the element is built. It then attaches events
            // to that element.
            pluginsBridge.CustomizeObjectData(this);
            UIElement thisTable = (UIElement)pluginsBridge.GetVisualElement(this);
            pluginsBridge.AddEventsToVisualElement(thisTable);
            List<UIElement> ret = new List<UIElement>();

            foreach (ObjectData res in m_children)
                ret.AddRange(res.GetVisualElement(pluginsBridge));

            // A null table element is left out, so the list may hold only child elements.
            if (thisTable != null)
                ret.Add(thisTable);

            return ret;
        }
        #endregion public_methods
    }
}
