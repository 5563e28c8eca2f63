/*
 * Turns a path element's attribute map into stroke, fill, dash and transform settings, then lets a
 * PluginsBridge build the displayed element from them. The constructor builds solid colors
 * directly and looks up gradient brushes in the shared brush map. ClipData must be assigned before
 * GetVisualElement runs, since that method turns it into the Clip geometry before the element is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;

namespace Galvavio.Silverlight {
    public class PathData : ObjectData {
        private double m_strokeWidth;
        private DoubleCollection m_strokeDash;
        private Brush m_stroke;
        private Brush m_fill;
        private String gradientFillId = string.Empty;
        private String solidFillColor = string.Empty;

        private ClipData m_clipData;
        private Geometry m_clip; 

        public PathData(Dictionary<string, string> attributes, int dataId, Dictionary<string, SilverlightBrush> brushResourceMap) {
            this.ID = dataId;

            if(attributes.ContainsKey("sw")) {
                m_strokeWidth = Convert.ToDouble(attributes["sw"], System.Globalization.CultureInfo.InvariantCulture);
            }
            if(attributes.ContainsKey("sda")) {
                m_strokeDash = Util.getDashArray(attributes["sda"]);
            }
            if(attributes.ContainsKey("tr")) {
              // Stored in m_transform, which this class does not declare.
              m_transform = Util.parseTransformAttribute(attributes["tr"]).Matrix;
            }
            if(attributes.ContainsKey("fi")) {
                solidFillColor = attributes["fi"];
                byte[] color = Util.parseColorAttribute(attributes["fi"]);
                // Only the first three color bytes are used; alpha is fixed at 255, and opacity
                // comes separately from fo.
                m_fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, color[0], color[1], color[2]));
            }
            // fo is ignored unless fi has already produced a brush.
            if(attributes.ContainsKey("fo") && m_fill != null) {
                m_fill.Opacity = Convert.ToDouble(attributes["fo"], System.Globalization.CultureInfo.InvariantCulture);
            }
            if(attributes.ContainsKey("st")) {
                byte[] color = Util.parseColorAttribute(attributes["st"]);
                m_stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, color[0], color[1], color[2]));
            }
            if(attributes.ContainsKey("so") && m_stroke != null) {
                m_stroke.Opacity = Convert.ToDouble(attributes["so"], System.Globalization.CultureInfo.InvariantCulture);
            }
            // Read after the solid settings, so a gradient named by fib or stb replaces any fi or
            // st brush, and the opacity set from fo or so stays on the replaced solid brush. An id
            // missing from the map throws KeyNotFoundException.
            if(attributes.ContainsKey("fib")) {
                gradientFillId = attributes["fib"];
                m_fill = brushResourceMap[attributes["fib"]].Brush;
            }
            if(attributes.ContainsKey("stb")) {
                m_stroke = brushResourceMap[attributes["stb"]].Brush;
            }
        }
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge) {
            // The clip is resolved first, so the customization step and the element creation below
            // both see the current Clip.
            m_clip = (Geometry)pluginsBridge.GetVisualElement(m_clipData);

            // Customization runs before the element is built, so any changes it makes to this data
            // appear in the result.
            pluginsBridge.CustomizeObjectData(this);
            UIElement visualElement = (System.Windows.UIElement)pluginsBridge.GetVisualElement(this);

            if(pluginsBridge.RegisterEventsForPath) {
                pluginsBridge.AddEventsToVisualElement(visualElement);
            }

            List<UIElement> elementsList = new List<UIElement>();
            elementsList.Add(visualElement);

            return elementsList;
        }

        public Geometry Clip {
            get { return m_clip; }
            set { m_clip = value; }
        }

        public ClipData ClipData {
            get { return this.m_clipData; }
            set { this.m_clipData = value; }
        }

        public Brush Fill {
            get { return this.m_fill; }
            set { this.m_fill = value; }
        }
        public String GradientFillId {
            get { return this.gradientFillId; }
        }
        /// <summary>
        /// Keeps the raw fi string, which stays empty when fi is absent.
        /// </summary>
        public String SolidFillColor {
            get { return this.solidFillColor; }
        }
        public Brush Stroke {
            get { return this.m_stroke; }
            set { this.m_stroke = value; }
        }
        public double StrokeWidth {
            get { return m_strokeWidth; }
            set { m_strokeWidth = value; }
        }
        public DoubleCollection StrokeDash {
            get { return this.m_strokeDash; }
            set { this.m_strokeDash = value; }
        }
    }
}
