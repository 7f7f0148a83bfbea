namespace Fennotor.Integration.KvalitetsKontroll.TestServiceRef {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2102.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:server.uni")]
    public class DeviationModel : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int avvikIdField;
        
        private int bedriftIdField;
        
        private string avvikTittelField;
        
        private int prosjektIdField;
        
        private string prosjektNavnField;
        
        private string kontrollAnsvarligField;
        
        private string registrertAvField;
        
        private string registrertDatoField;
        
        private string beskrivelseField;
        
        private string meldtTilField;
        
        private string fristField;
        
        private string utbedretField;
        
        private bool lukketField;
        
        private string lukketDatoField;
        
        private string endretDatoField;
        
        private string tiltakField;
        
        private int klassifiseringField;
        
        private string forebyggendeField;
        
        private string avvikstidField;
        
        private int avviksNrField;
        
        private string signAnsvarligField;
        
        private string signOversteField;
        
        private string extIdField;
        
        private DeviationImageModel[] imgListField;

        /// <remarks/>
        public int AvvikId {
            get {
                return this.avvikIdField;
            }
            set {
                this.avvikIdField = value;
                this.RaisePropertyChanged("AvvikId");
            }
        }

        /// <remarks/>
        public int BedriftId {
            get {
                return this.bedriftIdField;
            }
            set {
                this.bedriftIdField = value;
                this.RaisePropertyChanged("BedriftId");
            }
        }
        
        /// <remarks/>
        public string avvikTittel {
            get {
                return this.avvikTittelField;
            }
            set {
                this.avvikTittelField = value;
                this.RaisePropertyChanged("avvikTittel");
            }
        }
        
        /// <remarks/>
        public int ProsjektId {
            get {
                return this.prosjektIdField;
            }
            set {
                this.prosjektIdField = value;
                this.RaisePropertyChanged("ProsjektId");
            }
        }
        
        /// <remarks/>
        public string ProsjektNavn {
            get {
                return this.prosjektNavnField;
            }
            set {
                this.prosjektNavnField = value;
                this.RaisePropertyChanged("ProsjektNavn");
            }
        }
        
        /// <remarks/>
        public string KontrollAnsvarlig {
            get {
                return this.kontrollAnsvarligField;
            }
            set {
                this.kontrollAnsvarligField = value;
                this.RaisePropertyChanged("KontrollAnsvarlig");
            }
        }
        
        /// <remarks/>
        public string RegistrertAv {
            get {
                return this.registrertAvField;
            }
            set {
                this.registrertAvField = value;
                this.RaisePropertyChanged("RegistrertAv");
            }
        }
        
        /// <remarks/>
        public string RegistrertDato {
            get {
                return this.registrertDatoField;
            }
            set {
                this.registrertDatoField = value;
                this.RaisePropertyChanged("RegistrertDato");
            }
        }

        /// <remarks/>
        public string Beskrivelse {
            get {
                return this.beskrivelseField;
            }
            set {
                this.beskrivelseField = value;
                this.RaisePropertyChanged("Beskrivelse");
            }
        }
        
        /// <remarks/>
        public string MeldtTil {
            get {
                return this.meldtTilField;
            }
            set {
                this.meldtTilField = value;
                this.RaisePropertyChanged("MeldtTil");
            }
        }
        
        /// <remarks/>
        public string Frist {
            get {
                return this.fristField;
            }
            set {
                this.fristField = value;
                this.RaisePropertyChanged("Frist");
            }
        }
        
        /// <remarks/>
        public string Utbedret {
            get {
                return this.utbedretField;
            }
            set {
                this.utbedretField = value;
                this.RaisePropertyChanged("Utbedret");
            }
        }
        
        /// <remarks/>
        public bool Lukket {
            get {
                return this.lukketField;
            }
            set {
                this.lukketField = value;
                this.RaisePropertyChanged("Lukket");
            }
        }
        
        /// <remarks/>
        public string LukketDato {
            get {
                return this.lukketDatoField;
            }
            set {
                this.lukketDatoField = value;
                this.RaisePropertyChanged("LukketDato");
            }
        }
        
        /// <remarks/>
        public string EndretDato {
            get {
                return this.endretDatoField;
            }
            set {
                this.endretDatoField = value;
                this.RaisePropertyChanged("EndretDato");
            }
        }
        
        /// <remarks/>
        public string Tiltak {
            get {
                return this.tiltakField;
            }
            set {
                this.tiltakField = value;
                this.RaisePropertyChanged("Tiltak");
            }
        }
        
        /// <remarks/>
        public int Klassifisering {
            get {
                return this.klassifiseringField;
            }
            set {
                this.klassifiseringField = value;
                this.RaisePropertyChanged("Klassifisering");
            }
        }
        
        /// <remarks/>
        public string Forebyggende {
            get {
                return this.forebyggendeField;
            }
            set {
                this.forebyggendeField = value;
                this.RaisePropertyChanged("Forebyggende");
            }
        }
        
        /// <remarks/>
        public string Avvikstid {
            get {
                return this.avvikstidField;
            }
            set {
                this.avvikstidField = value;
                this.RaisePropertyChanged("Avvikstid");
            }
        }
        
        /// <remarks/>
        public int AvviksNr {
            get {
                return this.avviksNrField;
            }
            set {
                this.avviksNrField = value;
                this.RaisePropertyChanged("AvviksNr");
            }
        }
        
        /// <remarks/>
        public string SignAnsvarlig {
            get {
                return this.signAnsvarligField;
            }
            set {
                this.signAnsvarligField = value;
                this.RaisePropertyChanged("SignAnsvarlig");
            }
        }
        
        /// <remarks/>
        public string SignOverste {
            get {
                return this.signOversteField;
            }
            set {
                this.signOversteField = value;
                this.RaisePropertyChanged("SignOverste");
            }
        }
        
        /// <remarks/>
        public string ExtId {
            get {
                return this.extIdField;
            }
            set {
                this.extIdField = value;
                this.RaisePropertyChanged("ExtId");
            }
        }
        
        /// <remarks/>
        public DeviationImageModel[] imgList {
            get {
                return this.imgListField;
            }
            set {
                this.imgListField = value;
                this.RaisePropertyChanged("imgList");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2102.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:server.uni")]
    public class DeviationImageModel : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string contentTypeField;
        
        private byte[] dataField;
        
        private string filenameField;
        
        /// <remarks/>
        public string contentType {
            get {
                return this.contentTypeField;
            }
            set {
                this.contentTypeField = value;
                this.RaisePropertyChanged("contentType");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")]
        public byte[] data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
                this.RaisePropertyChanged("data");
            }
        }
        
        /// <remarks/>
        public string filename {
            get {
                return this.filenameField;
            }
            set {
                this.filenameField = value;
                this.RaisePropertyChanged("filename");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class serveruniPortTypeClient : System.ServiceModel.ClientBase<serveruniPortType>, serveruniPortType {
        
        public serveruniPortTypeClient() {
        }

        public serveruniPortTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public serveruniPortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public serveruniPortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public serveruniPortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string UpdateEmployee(string username, string password, string xml) {
            return base.Channel.UpdateEmployee(username, password, xml);
        }

        public string UpdateProject(string username, string password, string xml) {
            return base.Channel.UpdateProject(username, password, xml);
        }

        public string DeviationReceived(string username, string password, int avvikId) {
            return base.Channel.DeviationReceived(username, password, avvikId);
        }

        public DeviationModel GetDeviation(string username, string password, int avvikId) {
            return base.Channel.GetDeviation(username, password, avvikId);
        }

        public DeviationModel[] GetDeviations(string username, string password, int uniProjectNr) {
            return base.Channel.GetDeviations(username, password, uniProjectNr);
        }

        public DeviationModel[] GetAllDeviations(string username, string password) {
            return base.Channel.GetAllDeviations(username, password);
        }
    }
}
