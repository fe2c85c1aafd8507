using System.IO;

namespace MelviRix.iSMARTDAC
{
    /// <summary>
    /// 拖拽效果
    /// </summary>
    public enum DragEffects
    {
        Move,
        Copy
    }

    /// <summary>
    /// Kind of an entry in a file listing; only File entries are downloaded.
    /// </summary>
    public enum FileItemType
    {
        File,
        Directory,
        Link
    }
}
