/*
 * Holds one bookmark entry built from an attribute map: t gives the label, x and y the destination
 * point and p the page index. Each number is parsed with the invariant culture, so a value such as
 * 12.5 reads the same in any locale.
 */
using System;
using System.Collections.Generic;

namespace Galvavio.Silverlight {
  public class BookmarkNode {
    private int m_pageIdx;
    private double m_destinationX;
    private double m_destinationY;

    private BookmarkNode m_parent;
    private string m_text = string.Empty;
    private List<BookmarkNode> m_children = new List<BookmarkNode>();

    public BookmarkNode(Dictionary<string, string> attributes) {
      if(attributes.ContainsKey("t")) {
        m_text = attributes["t"];
      }
      // The coordinates are read only as a pair; if either key is absent, both stay 0.
      if(attributes.ContainsKey("x") && attributes.ContainsKey("y")) {
        m_destinationX = Convert.ToDouble(attributes["x"], System.Globalization.CultureInfo.InvariantCulture);
        m_destinationY = Convert.ToDouble(attributes["y"], System.Globalization.CultureInfo.InvariantCulture);
      }
      if(attributes.ContainsKey("p")) {
        m_pageIdx = Convert.ToInt32(attributes["p"], System.Globalization.CultureInfo.InvariantCulture);
      }
    }

    public int PageIdx {
      get { return m_pageIdx; }
    }
    public double DestinationX {
      get { return m_destinationX; }
    }
    public double DestiantionY {
      get { return m_destinationY; }
    }
    public string Text {
      get { return m_text; }
    }

    public BookmarkNode Parent {
      get { return m_parent; }
      set { m_parent = value; }
    }
    public List<BookmarkNode> Children {
      get { return m_children; }
    }

    /// <summary>
    /// Links the child back to this node; adding through the Children list directly leaves Parent
    /// unset.
    /// </summary>
    public void AddChild(BookmarkNode child) {
      child.Parent = this;
      m_children.Add(child);
    }
  }
}
