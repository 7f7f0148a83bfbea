/*
 * Holds one project's fields; KKSyncProjectHandler passes it through SerializeObjectToXML to
 * UpdateProject.
 */
namespace Fennotor.Integration.KvalitetsKontroll
{
    using System;

    public class Prosjekt
    {
        // Properties
        public string extId { get; set; }
        public string navn { get; set; }
        public string beskrivelse { get; set; }
        public string gnr { get; set; }
        public string bnr { get; set; }
        public string fnr { get; set; }
        public string snr { get; set; }
        public string tiltakshaver { get; set; }
        public string byggnr { get; set; }
        public string bolignr { get; set; }
        public string kommune { get; set; }
        public string adresse { get; set; }
        public string postnr { get; set; }
        public string poststed { get; set; }
        public int arkivert { get; set; }
        /// <summary>
        /// A project is sent only when LastEdit is later than SyndDate, so equal timestamps count
        /// as already synced.
        /// </summary>
        public DateTime LastEdit { get; set; }
        public DateTime SyndDate { get; set; }

        // Constructors
        public Prosjekt()
        {
        }
    }
}
