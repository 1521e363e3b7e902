namespace DorbeTix.ViewModels.Controls
{
    /// <summary>
    /// A Bluetooth printer found by the search.
    /// </summary>
    public class BluetoothDriverSingleViewModel : ViewModelBase
    {
        public string Model { get; set; }
    }
}
