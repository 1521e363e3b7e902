namespace DorbeTix.Helpers.HttpHelpers
{
    // PENDING(cloud printers): skeleton so the app builds.
    public class CloudPrinterHelper
    {
        public class DeviceItem
        {
            public int id { get; set; }
            public string name { get; set; }
            public string model_name { get; set; }
            public int status { get; set; }
            public string status_name { get; set; }
            public int user_id { get; set; }
            public string equipment_sn { get; set; }
            public long create_time { get; set; }
            public long flow_expire_time { get; set; }
            public string iccid { get; set; }
            public string imei { get; set; }
            public long last_online_time { get; set; }
            public int sim_status { get; set; }
            public string network_type { get; set; }
            public string sim_status_name { get; set; }
            public string surplus_flow { get; set; }
            public string command { get; set; }
        }

        public class AddDeviceInterfacesItems
        {
            public string name { get; set; }
            public string equipment_sn { get; set; }
            public string equipment_secret { get; set; }
        }

        public class PrintRecordItem
        {
            public int id { get; set; }
            public string print_id { get; set; }
            public string content { get; set; }
            public int status { get; set; }
            public long create_time { get; set; }
            public long print_time { get; set; }
        }

        public static List<DeviceItem>? GetCloudDevices(int page, int size, string token) => throw new NotImplementedException();
        public static string? AddDeviceInterfaces(List<AddDeviceInterfacesItems> items, string token) => throw new NotImplementedException();
        public static Task<List<PrintRecordItem>?> PrintRecord(int page, int size, string sn, string token) => throw new NotImplementedException();
    }
}
