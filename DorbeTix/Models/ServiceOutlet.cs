namespace DorbeTix.Models
{
    /// <summary>
    /// One after-sales service outlet as the outlet list (HttpHelper.GetWXList) answers it.
    /// </summary>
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
