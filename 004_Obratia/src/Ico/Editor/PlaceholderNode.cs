namespace Obratia.Ico.Editor
{
    /// <summary>
    /// An empty slot of the graph: a node of the same kind that holds no task yet and takes the
    /// next drop of its type.
    /// </summary>
    public class PlaceholderNode : GraphNode
    {
    }
}
