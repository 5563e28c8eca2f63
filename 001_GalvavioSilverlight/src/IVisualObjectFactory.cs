using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Contract of the factories that turn parsed page objects into Silverlight elements: the
    /// default VisualObjectFactory and the factories of the add-ins.
    /// </summary>
    public interface IVisualObjectFactory
    {
        /// <summary>
        /// Returns the element built for objectData (a Geometry for a ClipData), or null when this
        /// factory builds nothing for it.
        /// </summary>
        DependencyObject GetVisualElement(ObjectData objectData);

        /// <summary>
        /// Lets the factory change objectData before its element is built. Returns true when the
        /// factory has taken the object.
        /// </summary>
        bool CustomizeObjectData(ObjectData objectData);
    }
}
