using System.Collections.Generic;
using System.Windows;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Has references to all registered plugins. The add-ins found in the add-on assemblies of the
    /// application manifest get the first say, in the order they were found; the default
    /// VisualObjectFactory handles what none of them takes.
    /// </summary>
    public class PluginsBridge
    {
        private List<IAddin> m_addinList;
        private IVisualObjectFactory m_defaultFactory = new VisualObjectFactory();

        public PluginsBridge()
        {
            PluginsHandler pluginsHandler = new PluginsHandler(AppManifestParser.Parser());
            m_addinList = pluginsHandler.GetIAddinList();
        }

        /// <summary>
        /// The first add-in that takes the object ends the round; otherwise the default factory
        /// answers.
        /// </summary>
        public bool CustomizeObjectData(ObjectData objectData)
        {
            foreach (IAddin addin in m_addinList)
            {
                if (addin.CustomizeObjectData(objectData))
                {
                    return true;
                }
            }
            return m_defaultFactory.CustomizeObjectData(objectData);
        }

        /// <summary>
        /// The first element an add-in returns wins; null from every add-in leaves it to the
        /// default factory. A ClipData gives a Geometry, a null object null.
        /// </summary>
        public DependencyObject GetVisualElement(ObjectData objectData)
        {
            foreach (IAddin addin in m_addinList)
            {
                DependencyObject visualElement = addin.GetVisualElement(objectData);
                if (visualElement != null)
                {
                    return visualElement;
                }
            }
            return m_defaultFactory.GetVisualElement(objectData);
        }

        /// <summary>
        /// Every add-in gets the element, so each one attaches its own handlers.
        /// </summary>
        public void AddEventsToVisualElement(UIElement visualElement)
        {
            foreach (IAddin addin in m_addinList)
            {
                addin.AddEventsToVisualElement(visualElement);
            }
        }

        /// <summary>
        /// True when any add-in wants events on text elements.
        /// </summary>
        public bool RegisterEventsForText
        {
            get
            {
                foreach (IAddin addin in m_addinList)
                {
                    if (addin.RegisterEventsForText)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when any add-in wants events on path elements.
        /// </summary>
        public bool RegisterEventsForPath
        {
            get
            {
                foreach (IAddin addin in m_addinList)
                {
                    if (addin.RegisterEventsForPath)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when any add-in wants events on ellipse elements.
        /// </summary>
        public bool RegisterEventsForEllipse
        {
            get
            {
                foreach (IAddin addin in m_addinList)
                {
                    if (addin.RegisterEventsForEllipse)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
