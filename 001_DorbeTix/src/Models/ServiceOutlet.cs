namespace DorbeTix.Models
{
    // PENDING(after-sales): skeleton so the app builds.
    public class ServiceOutlet
    {
        public string id { get; set; }
        public string name { get; set; }
        public string principal { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public string province { get; set; }
    }
}
