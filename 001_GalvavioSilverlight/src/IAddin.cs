using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Entry type of an add-on assembly. PluginsHandler creates every exported type implementing
    /// it (public parameterless constructor needed) and PluginsBridge asks each add-in before the
    /// default VisualObjectFactory.
    /// </summary>
    public interface IAddin : IVisualObjectFactory
    {
        /// <summary>
        /// True when AddEventsToVisualElement is to be called for the elements of texts.
        /// </summary>
        bool RegisterEventsForText { get; }

        /// <summary>
        /// True when AddEventsToVisualElement is to be called for the elements of paths.
        /// </summary>
        bool RegisterEventsForPath { get; }

        /// <summary>
        /// True when AddEventsToVisualElement is to be called for the elements of ellipses.
        /// </summary>
        bool RegisterEventsForEllipse { get; }

        /// <summary>
        /// Attaches the add-in's event handlers to a generated element.
        /// </summary>
        void AddEventsToVisualElement(UIElement visualElement);
    }
}
