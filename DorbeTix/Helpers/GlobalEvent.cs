/*
 * A process-wide publish/subscribe hub: view models register async handlers per event, and any
 * code raises an event to run them all. Each event keeps its own handler list. Bind changes that
 * list under a lock on the list itself, while Exec copies the list under the same lock and then
 * runs the copy, moving to the UI thread when the caller is elsewhere. Raising an event that has
 * no subscribers completes at once.
 */
using Avalonia.Input;
using Avalonia.Threading;
using DorbeTix.ViewModels;
using DorbeTix.ViewModels.Controls;

namespace DorbeTix.Helpers
{
    /// <summary>
    /// The app's event hub. Bind_X(calk, true) subscribes calk to X and Bind_X(calk, false) removes it;
    /// every X may have several subscribers. Exec_X runs all of them on the UI thread, since they update
    /// what the views show, and completes when they all have.
    /// </summary>
    public interface IGlobalEvent
    {
        void Bind_ViewSwitchCalk(Func<ViewModelBase?, string?, Task> calk, bool bind);
        Task Exec_ViewSwitch(ViewModelBase? viewModel, string viewModelName);
        void Bind_PromptSwitchCalk(Func<bool, string?, Task> calk, bool bind);
        /// <summary>
        /// The message defaults to null, so hiding a prompt needs no text.
        /// </summary>
        Task Exec_PromptSwitch(bool show, string? message = null);
        void Bind_PromptConfirmCalk(Func<bool, Task> calk, bool bind);
        Task Exec_PromptConfirm(bool confirm);
        void Bind_SigninCalk(Func<Task> calk, bool bind);
        Task Exec_Signin();
        void Bind_SigninCheckCalk(Func<Task> calk, bool bind);
        Task Exec_SigninCheck();
        void Bind_ReturnLoginCalk(Func<Task> calk, bool bind);
        Task Exec_ReturnLogin();
        void Bind_UpdateNotice(Func<Task> calk, bool bind);
        Task Exec_UpdateNotice();
        void Bind_NofIUpdateNotice(Func<Task> calk, bool bind);
        /// <summary>
        /// Raises its own subscriber list, separate from Exec_UpdateNotice's, so binding to one
        /// never triggers the other.
        /// </summary>
        Task NofI_UpdateNotice();
        void Bind_AddCloudPrinterCompleteCheckCalk(Func<Task> calk, bool bind);
        Task Exec_AddCloudPrinterCompleteCheck();
        void Bind_AddLocalPrinterCompleteCheckCalk(Func<Task> calk, bool bind);
        Task Exec_AddLocalPrinterCompleteCheck();
        void Bind_AddNetWorkPrinterCompleteCheckCalk(Func<Task> calk, bool bind);
        Task Exec_AddNetWorkPrinterCompleteCheck();
        void Bind_DropDownOpenedCalk(Func<Task> calk, bool bind);
        Task Exec_DropDownOpened();
        void Bind_OneInstallCalk(Func<Task> calk, bool bind);
        Task Exec_OneInstallClick();
        void Bind_JumpToUpgradeCalk(Func<PrinterManagementSingleViewModel, Task> calk, bool bind);
        Task Exec_JumpToUpgrade(PrinterManagementSingleViewModel printer);
        void Bind_LocalUpgradeCalk(Func<Task> calk, bool bind);
        Task Exec_LocalUpgrade();
        void Bind_DropDownCalk(Func<object?, PointerPressedEventArgs, Task> calk, bool bind);
        Task Exec_DropDown(object? sender, PointerPressedEventArgs e);
        Task Exec_Search(string inputText);
    }

    public class GlobalEvent : IGlobalEvent
    {
        /// <summary>
        /// One list per event; each list is also the lock object guarding it, so two events never
        /// block each other.
        /// </summary>
        private readonly List<Func<ViewModelBase?, string?, Task>> _viewSwitch = new();
        private readonly List<Func<bool, string?, Task>> _promptSwitch = new();
        private readonly List<Func<bool, Task>> _promptConfirm = new();
        private readonly List<Func<Task>> _signin = new();
        private readonly List<Func<Task>> _signinCheck = new();
        private readonly List<Func<Task>> _returnLogin = new();
        private readonly List<Func<Task>> _updateNotice = new();
        private readonly List<Func<Task>> _nofIUpdateNotice = new();
        private readonly List<Func<Task>> _addCloudPrinterCompleteCheck = new();
        private readonly List<Func<Task>> _addLocalPrinterCompleteCheck = new();
        private readonly List<Func<Task>> _addNetWorkPrinterCompleteCheck = new();
        private readonly List<Func<Task>> _dropDownOpened = new();
        private readonly List<Func<Task>> _oneInstall = new();
        private readonly List<Func<PrinterManagementSingleViewModel, Task>> _jumpToUpgrade = new();
        private readonly List<Func<Task>> _localUpgrade = new();
        private readonly List<Func<object?, PointerPressedEventArgs, Task>> _dropDown = new();
        private readonly List<Func<string, Task>> _search = new();

        /// <summary>
        /// Each pair below only picks its event's list; the lambda captures the Exec arguments, so
        /// one generic Exec can call any delegate shape.
        /// </summary>
        public void Bind_ViewSwitchCalk(Func<ViewModelBase?, string?, Task> calk, bool bind) => Bind(_viewSwitch, calk, bind);
        public Task Exec_ViewSwitch(ViewModelBase? viewModel, string viewModelName) => Exec(_viewSwitch, c => c(viewModel, viewModelName));
        public void Bind_PromptSwitchCalk(Func<bool, string?, Task> calk, bool bind) => Bind(_promptSwitch, calk, bind);
        public Task Exec_PromptSwitch(bool show, string? message = null) => Exec(_promptSwitch, c => c(show, message));
        public void Bind_PromptConfirmCalk(Func<bool, Task> calk, bool bind) => Bind(_promptConfirm, calk, bind);
        public Task Exec_PromptConfirm(bool confirm) => Exec(_promptConfirm, c => c(confirm));
        public void Bind_SigninCalk(Func<Task> calk, bool bind) => Bind(_signin, calk, bind);
        public Task Exec_Signin() => Exec(_signin, c => c());
        public void Bind_SigninCheckCalk(Func<Task> calk, bool bind) => Bind(_signinCheck, calk, bind);
        public Task Exec_SigninCheck() => Exec(_signinCheck, c => c());
        public void Bind_ReturnLoginCalk(Func<Task> calk, bool bind) => Bind(_returnLogin, calk, bind);
        public Task Exec_ReturnLogin() => Exec(_returnLogin, c => c());
        public void Bind_UpdateNotice(Func<Task> calk, bool bind) => Bind(_updateNotice, calk, bind);
        public Task Exec_UpdateNotice() => Exec(_updateNotice, c => c());
        public void Bind_NofIUpdateNotice(Func<Task> calk, bool bind) => Bind(_nofIUpdateNotice, calk, bind);
        public Task NofI_UpdateNotice() => Exec(_nofIUpdateNotice, c => c());
        public void Bind_AddCloudPrinterCompleteCheckCalk(Func<Task> calk, bool bind) => Bind(_addCloudPrinterCompleteCheck, calk, bind);
        public Task Exec_AddCloudPrinterCompleteCheck() => Exec(_addCloudPrinterCompleteCheck, c => c());
        public void Bind_AddLocalPrinterCompleteCheckCalk(Func<Task> calk, bool bind) => Bind(_addLocalPrinterCompleteCheck, calk, bind);
        public Task Exec_AddLocalPrinterCompleteCheck() => Exec(_addLocalPrinterCompleteCheck, c => c());
        public void Bind_AddNetWorkPrinterCompleteCheckCalk(Func<Task> calk, bool bind) => Bind(_addNetWorkPrinterCompleteCheck, calk, bind);
        public Task Exec_AddNetWorkPrinterCompleteCheck() => Exec(_addNetWorkPrinterCompleteCheck, c => c());
        public void Bind_DropDownOpenedCalk(Func<Task> calk, bool bind) => Bind(_dropDownOpened, calk, bind);
        public Task Exec_DropDownOpened() => Exec(_dropDownOpened, c => c());
        public void Bind_OneInstallCalk(Func<Task> calk, bool bind) => Bind(_oneInstall, calk, bind);
        public Task Exec_OneInstallClick() => Exec(_oneInstall, c => c());
        public void Bind_JumpToUpgradeCalk(Func<PrinterManagementSingleViewModel, Task> calk, bool bind) => Bind(_jumpToUpgrade, calk, bind);
        public Task Exec_JumpToUpgrade(PrinterManagementSingleViewModel printer) => Exec(_jumpToUpgrade, c => c(printer));
        public void Bind_LocalUpgradeCalk(Func<Task> calk, bool bind) => Bind(_localUpgrade, calk, bind);
        public Task Exec_LocalUpgrade() => Exec(_localUpgrade, c => c());
        public void Bind_DropDownCalk(Func<object?, PointerPressedEventArgs, Task> calk, bool bind) => Bind(_dropDown, calk, bind);
        public Task Exec_DropDown(object? sender, PointerPressedEventArgs e) => Exec(_dropDown, c => c(sender, e));
        public Task Exec_Search(string inputText) => Exec(_search, c => c(inputText));

        /// <summary>
        /// Add does not check for duplicates, so a calk bound twice runs twice per Exec and needs
        /// two unbinds. Remove drops the first equal delegate and does nothing if none is bound, so
        /// unbinding must pass the same delegate, or one for the same method and target.
        /// </summary>
        private static void Bind<T>(List<T> calks, T calk, bool bind)
        {
            // The lock keeps a Bind from another thread from changing the list while Exec copies
            // it.
            lock (calks)
            {
                if (bind)
                    calks.Add(calk);
                else
                    calks.Remove(calk);
            }
        }

        private static Task Exec<T>(List<T> calks, Func<T, Task> run)
        {
            T[] bound;
            // The copy is taken on the calling thread before any dispatch, so the handlers that
            // run are those bound at the moment of the call. A handler may bind or unbind during
            // the run without disturbing the enumeration, and the lock is released before any
            // handler runs.
            lock (calks)
                bound = calks.ToArray();
            // All handlers are started one after another before any is awaited, so they run
            // concurrently. The task completes when all have finished, carries their exceptions if
            // any fail, and is already complete when there are no handlers.
            Task RunAll() => Task.WhenAll(bound.Select(run));
            // On the UI thread the handlers start directly. Elsewhere InvokeAsync queues them, and
            // its task completes only when the WhenAll task does, so awaiting Exec from a worker
            // still waits for every handler.
            return Dispatcher.UIThread.CheckAccess() ? RunAll() : Dispatcher.UIThread.InvokeAsync(RunAll);
        }
    }
}
