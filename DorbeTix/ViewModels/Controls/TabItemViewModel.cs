/*
 * Describes one tab: header text, normal and active icons, the content view model and an optional
 * function-button view model, with selection and visibility (initially visible) as bindable state.
 */
using System.ComponentModel;

namespace DorbeTix.ViewModels.Controls
{
    public class TabItemViewModel : ViewModelBase
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public string Header { get; set; }

        public Avalonia.Media.Imaging.Bitmap Icon { get; set; }

        public Avalonia.Media.Imaging.Bitmap ActiveIcon { get; set; }

        public ViewModelBase Content { get; set; }
        public ViewModelBase FunctionButton { get;  set; }

        /// <summary>
        /// This event hides the inherited PropertyChanged; only OnPropertyChanged below raises it,
        /// and code holding the object as its base type subscribes to the inherited event instead.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _isVisible = true;

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }
    }
}
