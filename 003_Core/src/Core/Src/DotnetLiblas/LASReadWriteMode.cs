namespace Core.Src.DotnetLiblas
{
    public enum LASReadWriteMode
    {
               LASModeRead = 0x0000,             //!< Read mode
               LASModeWrite = 0x0001,            //!< Write mode
               LASModeAppend = 0x0002            //!< Append mode
    }

    enum LASError
    {
        LENone = 0,             //!< No error.
        LEDebug = 1,            //!< Debug.
        LEWarning = 2,          //!< Warning.
        LEFailure = 3,          //!< Failure.
        LEFatal = 4             //!< Fatal.
    }
}
