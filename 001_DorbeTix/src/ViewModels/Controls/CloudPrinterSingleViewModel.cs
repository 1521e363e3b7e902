using DorbeTix.Helpers;

namespace DorbeTix.ViewModels.Controls
{
    // PENDING(cloud printers): skeleton so the app builds.
    public partial class CloudPrinterSingleViewModel : ViewModelBase
    {
        public CloudPrinterSingleViewModel(IGlobalEvent globalEvent, GlobalVariable globalVariable, PublicHelper publicHelper, HttpDown httpDown)
        {
        }

        public string Model { get; set; }
        public string CustomName { get; set; }
        public int Status { get; set; }
        public string StatusName { get; set; }
        public int UserId { get; set; }
        public int Id { get; set; }
        public string SN { get; set; }
        public long BindTime { get; set; }
        public long FlowExpireTime { get; set; }
        public string Iccid { get; set; }
        public string Imei { get; set; }
        public long LastOnlineTime { get; set; }
        public int SimStatus { get; set; }
        public string NetworkType { get; set; }
        public string SimStatusName { get; set; }
        public string SurplusFlow { get; set; }
        public string Command { get; set; }
    }
}
