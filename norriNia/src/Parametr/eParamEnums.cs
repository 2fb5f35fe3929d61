/*
 * Parameter access mode, load and save progress status, and parameter scope selection, each backed
 * by int.
 */
namespace norriNia.Parametr
{
    public enum eMode : int
    {
        None = 0,
        Read = 1,
        Write = 2
    }

    public enum eParamStatus : int
    {
        Undefined = 0,
        ToLoad = 1,
        ToSave = 2,
        Loaded = 3,
        Saved = 4,
        Error = 5
    }

    public enum eParamType : int
    {
        All = 0,
        User = 1
    }
}
