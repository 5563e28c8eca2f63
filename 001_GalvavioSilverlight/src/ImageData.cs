using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Galvavio.Silverlight
{
    /// <summary>
    /// Image: &lt;img x y w h tr id&gt;. x/y is the top-left corner and w/h the size, each pair read
    /// only when both exist; id names an &lt;ir id src&gt; image resource, whose src (base64 image
    /// data) becomes StringImageData. Without a known id the data stays empty and the image gets
    /// no source.
    /// </summary>
    public class ImageData : ObjectData
    {
        double m_x;

        double m_y;

        double m_width;

        double m_height;

        string m_stringImageData = string.Empty;

        ClipData m_clipData;

        Geometry m_clip;

        public ImageData(Dictionary<string, string> attributes, int dataId, Dictionary<string, ImageResource> imageResourceMap)
        {
            ID = dataId;

            if (attributes.ContainsKey("x") && attributes.ContainsKey("y"))
            {
                m_x = Convert.ToDouble(attributes["x"], CultureInfo.InvariantCulture);
                m_y = Convert.ToDouble(attributes["y"], CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("w") && attributes.ContainsKey("h"))
            {
                m_width = Convert.ToDouble(attributes["w"], CultureInfo.InvariantCulture);
                m_height = Convert.ToDouble(attributes["h"], CultureInfo.InvariantCulture);
            }

            if (attributes.ContainsKey("tr"))
            {
                m_transform = Util.parseTransformAttribute(attributes["tr"]).Matrix;
            }

            if (attributes.ContainsKey("id") && imageResourceMap.ContainsKey(attributes["id"]))
            {
                m_stringImageData = imageResourceMap[attributes["id"]].src;
            }
        }

        /// <summary>
        /// Customized first, then the clip and the element are built from the customized values.
        /// </summary>
        public override List<UIElement> GetVisualElement(PluginsBridge pluginsBridge)
        {
            pluginsBridge.CustomizeObjectData(this);
            m_clip = (Geometry)pluginsBridge.GetVisualElement(m_clipData);
            UIElement visualElementData = (UIElement)pluginsBridge.GetVisualElement(this);
            List<UIElement> visualElemenList = new List<UIElement>();
            visualElemenList.Add(visualElementData);
            return visualElemenList;
        }

        #region public properties

        public ClipData ClipData
        {
            get { return m_clipData; }
            set { m_clipData = value; }
        }

        public Geometry Clip
        {
            get { return m_clip; }
            set { m_clip = value; }
        }

        public double X
        {
            get { return m_x; }
            set { m_x = value; }
        }

        public double Y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        public double Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public double Height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        /// <summary>
        /// Base64 image data (png or jpeg).
        /// </summary>
        public string StringImageData
        {
            get { return m_stringImageData; }
        }
        #endregion
    }
}
