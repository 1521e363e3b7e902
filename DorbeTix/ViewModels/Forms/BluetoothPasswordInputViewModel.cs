/*
 * Asks for a Bluetooth password on behalf of the install view. Confirm raises IsInstalling, pauses
 * so the UI can update, passes Password to OnPasswordEntered, and then switches back to the
 * auto-install view. Cancel switches back without calling the callback.
 */
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.ViewModels.Pages;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace DorbeTix.ViewModels.Forms
{
    public partial class BluetoothPasswordInputViewModel: ViewModelBase
    {
        private readonly IGlobalEvent _globalEvent;
        private readonly GlobalVariable _globalVariable;
        private string _password="";

        private string _deviceName = "";

        private bool _isInstalling;
        public bool IsInstalling
        {
            get { return _isInstalling; }
            set { SetProperty(ref _isInstalling, value); }
        }
        /// <summary>
        /// Bound to the input box and passed unchanged to the callback. It starts as an empty
        /// string.
        /// </summary>
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                SetProperty(ref _deviceName, value);
            }
        }

        /// <summary>
        /// Set by the install view. It receives the typed password on Confirm; Cancel only closes.
        /// </summary>
        public Action<string> OnPasswordEntered { get; set; }

        public BluetoothPasswordInputViewModel(IGlobalEvent globalEvent, GlobalVariable globalVariable)
        {
            _globalEvent = globalEvent;
            _globalVariable = globalVariable;
        }

        [RelayCommand]
        public async Task Confirm()
        {
            IsInstalling = true;
            await Task.Delay(50); // 确保UI更新
            // Invoke returns when an async handler reaches its first await. The view switch can
            // therefore happen while the install is still running.
            OnPasswordEntered?.Invoke(Password);
            await _globalEvent.Exec_ViewSwitch(null, nameof(AutoInstallViewModel));
        }

        [RelayCommand]
        public async Task Cancel()
        {
            // Leaves the form without calling OnPasswordEntered.
            await _globalEvent.Exec_ViewSwitch(null, nameof(AutoInstallViewModel));
        }
    }
}
