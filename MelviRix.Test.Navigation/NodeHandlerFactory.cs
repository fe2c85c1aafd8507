namespace MelviRix.Test.Navigation
{
    /// <summary>
    /// The handler of a plug-in's node type. A handler is a plug-in's, and none ships: no node
    /// type has one.
    /// </summary>
    public static class NodeHandlerFactory
    {
        public static INodeHandler GetHandler(long nodeType)
        {
            return null;
        }
    }
}
