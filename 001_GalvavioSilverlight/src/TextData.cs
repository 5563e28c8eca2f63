using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Resources;
namespace Galvavio.Silverlight
{
    /// <summary>
    /// Text Data object that has its specific attributes and methods.
    /// </summary>
    public class TextData : ObjectData
    {
        /// <summary>
        /// X Coordinate of the text.
        /// </summary>
        private double m_x;

        /// <summary>
        /// Y Coordinate of the text.
        /// </summary>
        private double m_y;

        /// <summary>
        /// Size of the text.
        /// </summary>
        private double m_size;

        /// <summary>
        /// Ascent of the text.
        /// </summary>
        private double m_ascent;

        /// <summary>
        /// FontFamily of the Text.
        /// </summary>
        private FontFamily m_fontFamily;

        /// <summary>
        /// FontSource object used by newer version of Silverlight 4.0+.
        /// </summary>
        private FontSource m_fontSource;

        /// <summary>
        /// Brush object foer this texts' coloring.
        /// </summary>
        private Brush m_fill;

        /// <summary>
        /// Geometry object used specify a clip parameter for this text.
        /// </summary>
        private Geometry m_clip;

        /// <summary>
        /// ClipData object containing information about the clipping of this element.
        /// </summary>
        private ClipData m_clipData;

        /// <summary>
        /// FontStyle of the Text.
        /// </summary>
        private FontStyle m_fontStyle = FontStyles.Normal;

        /// <summary>
        /// FontWeight of the Text.
        /// </summary>
        private FontWeight m_fontWeight = FontWeights.Normal;

        /// <summary>
        /// The name or identificator for this Text Font.
        /// </summary>
        private string m_fontResourcesID = string.Empty;

        /// <summary>
        /// The string that will be displayed as a text.
        /// </summary>
        private string m_text = string.Empty;
        /// <summary>
        /// Constructor for a TextData object.
        /// </summary>
        /// <param name="attributes">A dictionary containing all the text XML attributes.</param>
        /// <param name="dataId">ID of the dataObject</param>
        /// <param name="fontResourceMap">A font resource dictionary.</param>
        public TextData(Dictionary<string, string> attributes, int dataId, Dictionary<string, FontResource> fontResourceMap)
        {
            // Position is read only when both x and y are present. If either is missing, both stay
            // at 0.
            ID = dataId;
            if (attributes.ContainsKey("x") && attributes.ContainsKey("y"))
            {
                // Invariant culture so that a decimal point parses the same on every locale. Text
                // that is not a number throws FormatException.
                m_x = Convert.ToDouble(attributes["x"], CultureInfo.InvariantCulture);
                m_y = Convert.ToDouble(attributes["y"], CultureInfo.InvariantCulture);
            }
            if (attributes.ContainsKey("fs"))
            {
                m_size = Convert.ToDouble(attributes["fs"], CultureInfo.InvariantCulture);
            }

            // With no f attribute the empty key is used for the font lookup below.
            if (attributes.ContainsKey("f"))
            {
                m_fontResourcesID = attributes["f"];
            }

            // Fallback font with every field empty, false or zero, used when the key is not in the
            // map. It gives no ascent, normal style and weight, and no embedded source.
            FontResource fontResource = new FontResource("", "", false, false, 0.0, 0.0);
            if (fontResourceMap.ContainsKey(m_fontResourcesID))
                fontResource = fontResourceMap[m_fontResourcesID];

            // Ascent is scaled from font units to the text size, e.g. size 12, ascent 800, em
            // square 1000 gives 9.6. A zero em square skips this to avoid dividing by zero, and
            // the ascent stays 0.
            if (fontResource.emSquare != 0.0)
            {
                m_ascent = m_size * fontResource.ascent / fontResource.emSquare;
            }
            if (fontResource.italic)
            {
                m_fontStyle = FontStyles.Italic;
            }
            if (fontResource.bold)
            {
                m_fontWeight = FontWeights.Bold;
            }

            m_fontFamily = new FontFamily(fontResource.familyName);
            // An embedded font source is made only when the resource carries font bytes; otherwise
            // only the family name is used.
            if (fontResource.fontBytes != null)
            {
                m_fontSource = new FontSource(fontResource.fontBytes);
            }

            if (attributes.ContainsKey("tr"))
            {
                m_transform = Util.parseTransformAttribute(attributes["tr"]).Matrix;
            }
            if (attributes.ContainsKey("fi"))
            {
                // Only the first three bytes are used, as red, green and blue; alpha is always
                // 255, so any transparency must come from fo instead.
                byte[] colorBytes = Util.parseColorAttribute(attributes["fi"]);
                m_fill = new SolidColorBrush(Color.FromArgb(255, colorBytes[0], colorBytes[1], colorBytes[2]));
            }
            // Opacity applies only when a fill was parsed. An fo without fi is ignored, since
            // there is no brush to set it on.
            if (attributes.ContainsKey("fo") && m_fill != null)
            {
                m_fill.Opacity = Convert.ToDouble(attributes["fo"], CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Returns a list of generated UIElements for this ObjectData.
        /// </summary>
        /// <param name="pluginsBridge">Has references to all registered plugins.</param>
        /// <returns>A list of generated UyIELements for this ObjectData.</returns>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            m_clip = (Geometry)pluginsBridge.GetVisualElement(m_clipData);
            // Extensions get to change this item before its element is built, so the order of
            // these two calls matters.
            pluginsBridge.CustomizeObjectData(this);
            UIElement visualElement = (UIElement)pluginsBridge.GetVisualElement(this);
            // Event handlers are attached only when the bridge enables them for text.
            if (pluginsBridge.RegisterEventsForText)
            {
                pluginsBridge.AddEventsToVisualElement(visualElement);
            }
            // Always returns exactly one element, unlike container items that return their
            // children's elements.
            List<UIElement> list = new List<UIElement>();
            list.Add(visualElement);
            return list;
        }

        /// <summary>
        /// Getter and Setter for the Clip attribute.
        /// </summary>
        public Geometry Clip
        {
            get { return m_clip; }
            set { m_clip = value; }
        }

        /// <summary>
        /// Getter and Setter for the ClipData object.
        /// </summary>
        public ClipData ClipData
        {
            get { return m_clipData; }
            set { m_clipData = value; }
        }

        /// <summary>
        /// Getter and setter for the Text.
        /// </summary>
        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        /// <summary>
        /// Getter and setter for the X Coordinate.
        /// </summary>
        public double X
        {
            get{return m_x;}
            set{m_x = value;}
        }

        /// <summary>
        /// Getter and setter for the Y Coordinate.
        /// </summary>
        public double Y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        /// <summary>
        /// Getter and setter for the Size attribute.
        /// </summary>
        public double Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        /// <summary>
        /// Getter and setter for the Ascent attribute.
        /// </summary>
        public double Ascent
        {
            get { return m_ascent; }
            set { m_ascent = value; }
        }

        /// <summary>
        /// Getter and setter for the FontFamily object.
        /// </summary>
        public FontFamily FontFamily
        {
            get { return m_fontFamily; }
            set { m_fontFamily = value; }
        }

        /// <summary>
        /// Getter and setter for the FontStyle of the Text.
        /// </summary>
        public FontStyle FontStyle
        {
            get { return m_fontStyle; }
            set { m_fontStyle = value; }
        }

        /// <summary>
        /// Getter and Setter for the FontWeight of the Text.
        /// </summary>
        public FontWeight FontWeight
        {
            get { return m_fontWeight; }
            set { m_fontWeight = value; }
        }

        /// <summary>
        /// Getter and setter for the FontSource of the Text.
        /// </summary>
        public FontSource FontSource
        {
            get { return m_fontSource; }
            set { m_fontSource = value; }
        }

        /// <summary>
        /// Getter and Setter for the foreground color of the Text, Noted as Fill by the SVG syntax.
        /// </summary>
        public Brush Foreground
        {
            get { return m_fill; }
            set { m_fill = value; }
        }
    }

}
