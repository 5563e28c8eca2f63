namespace Galvavio.Silverlight
{
    /// <summary>
    /// Text search of the viewer (implemented by Search).
    /// </summary>
    public interface ISearch
    {
    }
}
