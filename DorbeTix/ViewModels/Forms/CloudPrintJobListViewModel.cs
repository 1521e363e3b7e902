/*
 * Shows recent cloud print jobs for one printer. The constructor starts InitAsync without waiting.
 * InitAsync refreshes the cloud token through login, fetches records for the printer's SN on the
 * thread pool, and maps each record into a task view model. It then raises PrintJobCount.
 * IsLoading stays true for the whole load and is cleared in a finally block, even when the load
 * fails.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.ViewModels.Pages;
using DorbeTix.Helpers.HttpHelpers;
using DorbeTix.Models.Enums;
using DorbeTix.ViewModels.Controls;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace DorbeTix.ViewModels.Forms
{
    public partial class CloudPrintJobListViewModel : ViewModelBase
    {
        private readonly IGlobalEvent _globalEvent;
        private readonly CloudPrinterSingleViewModel _cloudPrinterSingleViewModel; // 当前打印机对象
        private bool _isLoading;

        /// <summary>
        /// Computed from the list, so changes to the collection do not notify it. InitAsync raises
        /// the notification after filling the list.
        /// </summary>
        public int PrintJobCount => PrintTaskList.Count;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                // Notifies only on a real change.
                if (_isLoading == value) return;
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public ObservableCollection<CloudPrintTaskSingleViewModel> PrintTaskList { get; set; } = new ObservableCollection<CloudPrintTaskSingleViewModel>();

        public CloudPrintJobListViewModel(CloudPrinterSingleViewModel cloudPrinterSingleViewModel, IGlobalEvent globalEvent)
        {
            _globalEvent = globalEvent;
            _cloudPrinterSingleViewModel = cloudPrinterSingleViewModel;
            // Not awaited, so the constructor returns while loading goes on.
            InitAsync();
        }

        public async Task InitAsync()
        {
            IsLoading = true;

            try
            {
                // Cleared first, so a repeat call replaces the list instead of adding to it.
                PrintTaskList.Clear();

                // 1. 获取或刷新 Token
                var response = await AuthorizeHelper.AuthorizedLoginAsync(SignInPublic.userId, SignInPublic.token);
                var cloud_token = response?.cloud_token;
                // When login returns no token, the previously stored CloudToken is kept and used
                // below.
                if (cloud_token != null)
                {
                    AuthorizeHelper.CloudToken = cloud_token;
                }

                // 2. 直接使用用户授权码获取打印记录
                var data = await Task.Run(() =>
                    CloudPrinterHelper.PrintRecord(1, 10, _cloudPrinterSingleViewModel.SN, AuthorizeHelper.CloudToken));
                // A null or empty result leaves the list empty.
                if (data != null && data.Count > 0)
                {
                    data.ForEach(r =>
                    {
                        // Print time is set only for printed jobs; all other statuses leave it null.
                        PrintTaskList.Add(new CloudPrintTaskSingleViewModel
                        {
                            Id = r.id,
                            JobId = r.print_id,
                            DocumentName = r.content,
                            StatusMessage = (CloudPrintTaskStatusEnum)r.status,
                            SubmitTime = TimestampToDateTime(r.create_time),
                            PrintTime = r.status == (int)CloudPrintTaskStatusEnum.Printed ? TimestampToDateTime(r.print_time) : null
                        });
                    });
                    OnPropertyChanged(nameof(PrintJobCount));
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Zero means "not set" and gives null. Any other value is read as seconds since the Unix
        /// epoch and shown in local time. For example, 60 gives one minute past the epoch,
        /// converted to the local zone.
        /// </summary>
        public static DateTime? TimestampToDateTime(long timestamp)
        {
            if (timestamp == 0) return null;

            var dateTimeOffset = DateTimeOffset.FromUnixTimeSeconds(timestamp);
            return dateTimeOffset.LocalDateTime;
        }

        [RelayCommand]
        public void Cancel()
        {
            // Closes the list by switching back to the auto-install view.
            _globalEvent.Exec_ViewSwitch(null, nameof(AutoInstallViewModel));
        }
    }
}
