/*
 * Bindable progress for one update item, with ProgressText derived from Progress as a percentage
 * string.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorbeTix.Models
{
    public class UpdateItemModel : ObservableObject
    {
        private int _progress;

        public int Progress
        {
            get => _progress;
            set
            {
                SetProperty(ref _progress, value);
                // ProgressText is computed, so its change is raised by hand; for example, Progress
                // 42 shows "42%".
                OnPropertyChanged(nameof(ProgressText));
            }
        }

        public string ProgressText => $"{Progress}%";

        private int _maximum;

        public int Maximum
        {
            get => _maximum;
            set => SetProperty(ref _maximum, value);
        }
    }
}
