// Stands in for the speech engine's .NET wrapper, which can't be had: its codes and flags.
using System;

namespace BriteNia.BabTTSNet
{
    /// <summary>
    /// The engine's result codes: 0 is success, errors are negative, a warning is positive.
    /// </summary>
    public enum BabTtsError
    {
        BABTTS_NOERROR = 0,
        BabTts_NoError = 0,
        BabTts_Warning = 1,
        BabTts_WordNotFound = -1,
        BabTts_NotSupported = -2,
        BabTts_InvalidVoice = -3,
        BabTts_NoVoiceOpen = -4,
        BabTts_FileError = -5
    }

    public enum BabTtsOpenModes
    {
        BabTtsUseDefDict = 1
    }

    [Flags]
    public enum BabTtsSpeakFlags
    {
        BabTtsTxtUtf8 = 1,
        BabTtsTagAll = 2,
        BabTtsAsync = 4
    }

    [Flags]
    public enum BabTtsWriteFlags
    {
        BabTtsWriteWav = 1,
        BabTtsTagAll = 2,
        BabTtsAsync = 4
    }

    public enum BabTtsWordType
    {
        BabTtsWordDefault,
        BabTtsWordCheck
    }

    public enum BabTtsDictProcActions
    {
        BabTtsDictProcAccept,
        BabTtsDictProcIgnore,
        BabTtsDictProcAbort
    }

    [Flags]
    public enum BabTtsImportFlags
    {
        BabTtsImportTxtFormat = 1,
        BabTtsImportCheckOnly = 2
    }

    [Flags]
    public enum BabTtsExportFlags
    {
        BabTtsExportTxtFormat = 1
    }
}
