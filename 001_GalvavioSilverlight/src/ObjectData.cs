using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
namespace Galvavio.Silverlight
{
    /// <summary>
    /// Base of the item tree. Each node holds its children in insertion order and a back reference
    /// to its parent; render order and lookups follow that order.
    /// </summary>
    public abstract class ObjectData : IObjectData
    {
        /// <summary>
        /// Parent ObjectData of this instance.
        /// </summary>
        private ObjectData m_parent;

        /// <summary>
        /// Id that identified this ObjectData
        /// </summary>
        protected int ID;

        /// <summary>
        /// List of children of this instance of ObjectData.
        /// </summary>
        protected List<ObjectData> m_children = new List<ObjectData>();

        /// <summary>
        /// Current transform Matrix of this object.
        /// </summary>
        protected Matrix m_transform = Matrix.Identity;
        /// <summary>
        /// Protected constructor.
        /// </summary>
        protected ObjectData()
        {
        }

        /// <summary>
        /// Returns a list of generated UIElements for this ObjectData.
        /// </summary>
        /// <param name="pluginsBridge">Has references to all registered plugins.</param>
        /// <returns>A list of generated UyIELements for this ObjectData.</returns>
        public abstract List<UIElement> GetVisualElement(PluginsBridge pluginsBridge);

        /// <summary>
        /// Principal method for adding children to this instance of ObjectData.
        /// </summary>
        /// <param name="child">the ObjectData that is added to this instance as a child.</param>
        public virtual void AddChildren(ObjectData child)
        {
            // Appending and then setting Parent keeps both directions of the link in step. A child
            // added under two parents stays in both lists but reports only the last one as Parent.
            m_children.Add(child);
            child.Parent = this;
        }

        /// <summary>
        /// Getter for ID identifier.
        /// </summary>
        public int getID { get { return ID; } }

        /// <summary>
        /// Getter for Type of this instance.
        /// </summary>
        public Type getObjectType { get { return this.GetType(); } }

        /// <summary>
        /// Getter and Setter for parent of this ObjectData.
        /// </summary>
        public ObjectData Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        /// <summary>
        /// Returns a child of this ObjectData instance by Index.
        /// </summary>
        /// <param name="childIdx">Index of the child in List.</param>
        /// <returns>A reference of the child</returns>
        public ObjectData GetChildByIdx(int childIdx)
        {
            // Only the upper bound is checked, so an index at or past Count returns null, while a
            // negative index throws from the list indexer.
            if (childIdx < m_children.Count) 
            {
                return m_children[childIdx];
            }
            return null;
        }

        /// <summary>
        /// Returns a child of this ObjectData instance by Id.
        /// </summary>
        /// <param name="childId">ID of the child in List.</param>
        /// <returns>A reference of the child</returns>
        public ObjectData GetChildById(int childId)
        {
            // Depth-first, pre-order search that includes this node itself, so passing this node's
            // own ID returns this. With duplicate IDs the first match in child order wins.
            if (ID == childId)
            {
                return this;
            }
            foreach (ObjectData current in m_children)
            {
                // Recursing into each child searches the whole subtree, not just direct children.
                ObjectData childById = current.GetChildById(childId);
                if (childById != null)
                {
                    return childById;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns all children of this object.
        /// </summary>
        /// <returns>Returns a list of ObjectData as children.</returns>
        public List<ObjectData> GetChildren()
        {
            // The live list is returned, not a copy, so changes made by the caller alter this
            // node's children without setting Parent.
            return m_children;
        }

        /// <summary>
        /// Returns all children of this object by a filter.
        /// </summary>
        /// <param name="type">Type that need to apply to the filter.</param>
        /// <returns>A list of ObjectData objects that pass the filter.</returns>
        public List<ObjectData> GetChildrenByType(Type type)
        {
            List<ObjectData> list = new List<ObjectData>();
            foreach (ObjectData current in this.m_children)
            {
                // Exact type match only: instances of subclasses of the given type are not
                // included.
                if (current.getObjectType == type)
                {
                    list.Add(current);
                }
                // Descends whether or not the current child matched, so matching descendants of
                // matching nodes are included too, in pre-order. This node itself is never
                // included.
                list.AddRange(current.GetChildrenByType(type));
            }
            return list;
        }

        /// <summary>
        /// Get the number of children of this ObjectData instance.
        /// </summary>
        public int ChidrenCount { get { return m_children.Count; } }

        /// <summary>
        /// Getter and setter for Transform of this ObjectData.
        /// </summary>
        public Matrix Transform
        {
            get { return m_transform; }
            set { m_transform = value; }
        }
    }
}
