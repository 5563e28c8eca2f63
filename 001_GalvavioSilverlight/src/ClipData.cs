using System.Collections.Generic;
using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// A clip outline: &lt;c&gt; with the children of a path (mo, li, cu, cl), no attributes. It is
    /// not part of the page tree; the drawables that follow it keep it as their ClipData and get
    /// its Geometry from PluginsBridge.GetVisualElement.
    /// </summary>
    public class ClipData : ObjectData
    {
        public ClipData(int dataId)
        {
            ID = dataId;
        }

        /// <summary>
        /// A clip is no element of its own, so the list is empty.
        /// </summary>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            return new List<UIElement>();
        }
    }
}
