namespace Galvavio.Silverlight
{
    /// <summary>
    /// Common interface of the nodes of the item tree (see ObjectData), the view of a node that
    /// add-ins are handed through PluginsBridge.
    /// </summary>
    public interface IObjectData
    {
    }
}
