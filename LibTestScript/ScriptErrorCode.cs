/*
 * Lists four error codes, with None as the default value zero.
 */
namespace MelviRix.Test.Script
{
    public enum ScriptErrorCode
    {
        None,
        NoInterface,
        NoConstruct,
        Unknown
    }
}
