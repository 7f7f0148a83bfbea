namespace Fennotor.Integration.KvalitetsKontroll
{
    /// <summary>
    /// Employee fields carry the service's names; the object is serialized to XML as the
    /// UpdateEmployee payload.
    /// </summary>
    public class Ansatt
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string address { get; set; }
        public string zipcode { get; set; }
        public string city { get; set; }
        public string email { get; set; }
        public string phoneNo { get; set; }
        public string mobileNo { get; set; }
        public string extId { get; set; }
    }
}
