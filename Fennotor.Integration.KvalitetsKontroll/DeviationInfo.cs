/*
 * Holds one row of the order tab's deviation grid. DeleteChosen deletes the rows whose Chosen is
 * set, and SaveInputs writes back the title, number and closed state, then the order and customer,
 * where 0 means none.
 */
namespace Fennotor.Integration.KvalitetsKontroll
{
    using System;

    /// <summary>
    /// One stored deviation as the order tab shows and edits it.
    /// </summary>
    public class DeviationInfo
    {
        public bool Chosen { get; set; }
        public int DeviationID { get; set; }
        public string DeviationTitle { get; set; }
        public int DeviationNumber { get; set; }
        public DateTime RegDate { get; set; }
        public DateTime ClosedDate { get; set; }
        public bool Closed { get; set; }
        public string ItemNr { get; set; }
        public short Status { get; set; }
        public int Order { get; set; }
        public string OrderName { get; set; }
        public int Customer { get; set; }
        public string CustomerName { get; set; }
    }
}
