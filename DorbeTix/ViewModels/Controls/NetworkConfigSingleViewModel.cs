/*
 * Keeps one device's network settings as bindable text fields, together with a numeric connection
 * type and an install status, so a view can show and edit a single row. The class has no logic
 * beyond storing values. Nothing here checks the fields against each other, for example that Ip
 * and Gateway share the SubnetMask range.
 */
using DorbeTix.Models.Enums;

namespace DorbeTix.ViewModels.Controls;

/// <summary>
/// NetworkConfigSingleViewModel
/// </summary>
public class NetworkConfigSingleViewModel : ViewModelBase
{
    /// <summary>
    /// One row of network settings. Every setter notifies through SetProperty so bound views
    /// refresh. ConnectType is a plain int with no range check here.
    /// </summary>
    private string _model;

    public string Model
    {
        get => _model;
        set
        {
            SetProperty(ref _model, value);
        }
    }

    private string _ip;

    public string Ip
    {
        get => _ip;
        set
        {
            SetProperty(ref _ip, value);
        }
    }

    private string _subnetMask;

    public string SubnetMask
    {
        get => _subnetMask;
        set
        {
            SetProperty(ref _subnetMask, value);
        }
    }

    private string _gateway;

    public string Gateway
    {
        get => _gateway;
        set
        {
            SetProperty(ref _gateway, value);
        }
    }

    /// <summary>
    /// Port is kept as text, so a caller that needs a number must parse it, and a value such as
    /// "abc" or an empty string is stored as given.
    /// </summary>
    private string _port;

    public string Port
    {
        get => _port;
        set
        {
            SetProperty(ref _port, value);
        }
    }

    private string _sn;

    public string Sn
    {
        get => _sn;
        set
        {
            SetProperty(ref _sn, value);
        }
    }

    private int _connectType;

    public int ConnectType
    {
        get => _connectType;
        set
        {
            SetProperty(ref _connectType, value);
        }
    }

    /// <summary>
    /// Until a caller sets it, this holds the default of InstallStatusEnum, which is the enum's
    /// zero value.
    /// </summary>
    private InstallStatusEnum installStatus;

    public InstallStatusEnum InstallStatus
    {
        get => installStatus;
        set
        {
            SetProperty(ref installStatus, value);
        }
    }
}
