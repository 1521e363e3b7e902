using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using System;
using System.Threading.Tasks;

namespace DorbeTix.ViewModels.MessageBox
{
    public partial class PromptViewModel : ViewModelBase
    {
        private readonly IGlobalEvent _globalEvent;
        private string _message;
        /// <summary>
        /// A null value is ignored, so the previous message stays shown.
        /// </summary>
        public string Message { get => _message; set { if (value == null) return; SetProperty(ref _message, value); } }

        public PromptViewModel(IGlobalEvent globalEvent) { _globalEvent = globalEvent; }

        [RelayCommand]
        public async Task Confirm()
        {
            // The prompt closes before the answer goes out, so a message the answer brings shows; Cancel
            // answers false the same way.
            await _globalEvent.Exec_PromptSwitch(false); await _globalEvent.Exec_PromptConfirm(true);

        }

        [RelayCommand]
        public async Task Cancel()
        {
            await _globalEvent.Exec_PromptSwitch(false); await _globalEvent.Exec_PromptConfirm(false);
        }

        private Func<bool, Task> PromptConfirmCalk;

    }
}
