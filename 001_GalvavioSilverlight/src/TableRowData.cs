/*
 * Builds a table row's visual elements: its children's elements first, then the row's own.
 */
using System.Collections.Generic;
using System.Windows;

namespace Galvavio.Silverlight
{
    public class TableRowData : TableElementData
    {
        #region public_methods
        public TableRowData(Dictionary<string, string> attributes, int dataId)
            : base(attributes, dataId)
        { }

        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            // Customization happens before building, and events are attached to the built row.
            pluginsBridge.CustomizeObjectData(this);
            UIElement thisRow = (UIElement)pluginsBridge.GetVisualElement(this);
            pluginsBridge.AddEventsToVisualElement(thisRow);
            List<UIElement> ret = new List<UIElement>();

            foreach (ObjectData res in m_children)
                ret.AddRange(res.GetVisualElement(pluginsBridge));

            // A null row element is skipped, so the result may hold only the children's elements.
            if (thisRow != null)
                ret.Add(thisRow);

            return ret;
        }
        #endregion public_methods
    }
}
