/*
 * Holds what a view shows about one printer: the model, driver and system names, status text,
 * download addresses, the connection kind with serial number, and the install and connect
 * statuses. Most values go through SetProperty on private fields. No code here ties ConnectType to
 * which of the USB, COM or IP strings is filled, so these can disagree unless the code that fills
 * them keeps them in step.
 */
using DorbeTix.Models.Enums;

namespace DorbeTix.ViewModels.Controls;

/// <summary>
/// PrinterManagementSingleViewModel
/// </summary>
public class PrinterManagementSingleViewModel : ViewModelBase
{
    private string _model;

    public string Model
    {
        get => _model; set
        {
            SetProperty(ref _model, value);
        }
    }
    private string _driverName;

    public string DriverName
    {
        get => _driverName; set
        {
            SetProperty(ref _driverName, value);
        }
    }
    private string _state;

    public string State
    {
        get => _state; set
        {
            SetProperty(ref _state, value);
        }
    }
    /// <summary>
    /// The property has the same name as its enum type, which C# allows. Like InstallStatus below,
    /// it starts at the enum's zero value.
    /// </summary>
    private ConnectStatusEnum _connectStatusEnum;

    public ConnectStatusEnum ConnectStatusEnum
    {
        get => _connectStatusEnum; set
        {
            SetProperty(ref _connectStatusEnum, value);
        }
    }
    private string _version;

    public string Version
    {
        get => _version; set
        {
            SetProperty(ref _version, value);
        }
    }

    /// <summary>
    /// SystemName starts as an empty string, while the other strings start as null.
    /// </summary>
    private string _systemname = "";
    public string SystemName
    {
        get => _systemname; set
        {
            SetProperty(ref _systemname, value);
        }
    }

    private string _description;

    public string Description
    {
        get => _description; set
        {
            SetProperty(ref _description, value);
        }
    }
    private string _url;

    /// <summary>
    /// Url and SilentUrl are stored as plain strings with no format check, so an empty or malformed
    /// address is kept unchanged.
    /// </summary>
    public string Url
    {
        get => _url; set
        {
            SetProperty(ref _url, value);
        }
    }
    private string _silentUrl;

    public string SilentUrl
    {
        get => _silentUrl; set
        {
            SetProperty(ref _silentUrl, value);
        }
    }

    private InstallStatusEnum _installStatus;

    public InstallStatusEnum InstallStatus
    {
        get { return _installStatus; }
        set { SetProperty(ref _installStatus, value); }
    }

    /// <summary>
    /// This is a plain int with no range check, as in the network row model, so any value a caller
    /// assigns is stored and passed on to bound views.
    /// </summary>
    private int _connectType;

    public int ConnectType
    {
        get { return _connectType; }
        set { SetProperty(ref _connectType, value); }
    }

    private string _sn;

    public string SN
    {
        get { return _sn; }
        set { SetProperty(ref _sn, value); }
    }

    /// <summary>
    /// USB, COM and IP are plain auto-properties, so bound views are not told when they change.
    /// </summary>
    public string USB { get; set; }

    public string COM { get; set; }

    public string IP { get; set; }
}
