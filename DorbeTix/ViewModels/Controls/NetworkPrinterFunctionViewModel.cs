/*
 * Backs the network-printer panel with one command. It resolves the LAN configuration view model
 * from the service container and asks IGlobalEvent to switch to it, passing the same
 * "AutoInstallViewModel" argument the local panel uses.
 */
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.ViewModels.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.ViewModels.Controls;

/// <summary>
/// NetworkPrinterFunctionViewModel
/// </summary>
public partial class NetworkPrinterFunctionViewModel : ViewModelBase
{
    #region Definition

    private readonly IGlobalEvent _globalEvent;

    #endregion Definition

    #region Constructors

    public NetworkPrinterFunctionViewModel(IGlobalEvent globalEvent)
    {
        _globalEvent = globalEvent;
    }

    #endregion Constructors

    #region Commands

    /// <summary>
    /// LANConfig
    /// </summary>
    [RelayCommand]
    public async Task LANConfig()
    {
        var targetPage = App.Host.Services.GetRequiredService<LANNetworkConfigurationViewModel>();
        await _globalEvent.Exec_ViewSwitch(targetPage, "AutoInstallViewModel");
    }

    #endregion Commands
}
