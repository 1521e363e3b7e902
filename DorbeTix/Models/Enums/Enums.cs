namespace DorbeTix.Models.Enums
{
    /// <summary>
    /// Driver state of a printer row.
    /// </summary>
    public enum InstallStatusEnum
    {
        NotInstalled,
        Installing,
        Installed
    }

    /// <summary>
    /// Whether the printer of a row is plugged in.
    /// </summary>
    public enum ConnectStatusEnum
    {
        Disconnected,
        Connected
    }

    /// <summary>
    /// How a PrinterObject reaches its printer.
    /// </summary>
    public enum PrinterPortEnum
    {
        USB,
        COM,
        NET
    }

    /// <summary>
    /// Steps and outcomes of a firmware or font transfer, reported through PrinterHandle.DownloadAction.
    /// </summary>
    public enum DownloadStatusEnum
    {
        Start,
        Progress,
        Success,
        Cancel,
        Exception,
        FileIsNull,
        DataIsMissed,
        SlaveResponseFailed,
        RestartPrinterFailed
    }

    /// <summary>
    /// Result of a setkey. Success is the printer's status byte 0; the negative members never match a
    /// status byte and are the checks CommonCommand.CheckSetKeyStatus makes itself.
    /// </summary>
    public enum SetKeyStatusEnum
    {
        Success = 0,
        LengthError = -1,
        KeyError = -2,
        ValueError = -3
    }

    /// <summary>
    /// State of one diagnosis step.
    /// </summary>
    public enum DiagnosisStepStateEnum
    {
        Wait,
        Running,
        Passed,
        Failed
    }

    /// <summary>
    /// State of a job in a local print queue.
    /// </summary>
    public enum PrintTaskStatusEnum
    {
        Waiting,
        Printing,
        Paused,
        Error,
        Deleting
    }

    /// <summary>
    /// State of a cloud print task as the server reports it (1 = printed).
    /// </summary>
    public enum CloudPrintTaskStatusEnum
    {
        Waiting = 0,
        Printed = 1,
        Cancelled = 2
    }
}
