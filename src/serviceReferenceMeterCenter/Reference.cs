namespace MiracleServiceNotification.serviceReferenceMeterCenter {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="MeterReadingData", Namespace="http://schemas.datacontract.org/2004/07/MeterReadingServiceLibrary")]
    public class MeterReadingData : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DtmReadingDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int LngMeterReadingField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int LngSEMIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int LngStatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StrMeterNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StrSerialNumberField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime DtmReadingDate {
            get {
                return this.DtmReadingDateField;
            }
            set {
                if ((this.DtmReadingDateField.Equals(value) != true)) {
                    this.DtmReadingDateField = value;
                    this.RaisePropertyChanged("DtmReadingDate");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int LngMeterReading {
            get {
                return this.LngMeterReadingField;
            }
            set {
                if ((this.LngMeterReadingField.Equals(value) != true)) {
                    this.LngMeterReadingField = value;
                    this.RaisePropertyChanged("LngMeterReading");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int LngSEMID {
            get {
                return this.LngSEMIDField;
            }
            set {
                if ((this.LngSEMIDField.Equals(value) != true)) {
                    this.LngSEMIDField = value;
                    this.RaisePropertyChanged("LngSEMID");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int LngStatus {
            get {
                return this.LngStatusField;
            }
            set {
                if ((this.LngStatusField.Equals(value) != true)) {
                    this.LngStatusField = value;
                    this.RaisePropertyChanged("LngStatus");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StrMeterName {
            get {
                return this.StrMeterNameField;
            }
            set {
                if ((object.ReferenceEquals(this.StrMeterNameField, value) != true)) {
                    this.StrMeterNameField = value;
                    this.RaisePropertyChanged("StrMeterName");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StrSerialNumber {
            get {
                return this.StrSerialNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.StrSerialNumberField, value) != true)) {
                    this.StrSerialNumberField = value;
                    this.RaisePropertyChanged("StrSerialNumber");
                }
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="EquipmentData", Namespace="http://schemas.datacontract.org/2004/07/MeterReadingServiceLibrary")]
    public class EquipmentData : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DtmLastUpdateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StrSerialNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StrUserIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool YsnActiveField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime DtmLastUpdate {
            get {
                return this.DtmLastUpdateField;
            }
            set {
                if ((this.DtmLastUpdateField.Equals(value) != true)) {
                    this.DtmLastUpdateField = value;
                    this.RaisePropertyChanged("DtmLastUpdate");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StrSerialNumber {
            get {
                return this.StrSerialNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.StrSerialNumberField, value) != true)) {
                    this.StrSerialNumberField = value;
                    this.RaisePropertyChanged("StrSerialNumber");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StrUserID {
            get {
                return this.StrUserIDField;
            }
            set {
                if ((object.ReferenceEquals(this.StrUserIDField, value) != true)) {
                    this.StrUserIDField = value;
                    this.RaisePropertyChanged("StrUserID");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool YsnActive {
            get {
                return this.YsnActiveField;
            }
            set {
                if ((this.YsnActiveField.Equals(value) != true)) {
                    this.YsnActiveField = value;
                    this.RaisePropertyChanged("YsnActive");
                }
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="UserData", Namespace="http://schemas.datacontract.org/2004/07/MeterReadingServiceLibrary")]
    public class UserData : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private double DblCostField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int LngTotalUnitsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int LngUnitsUsedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StrPackageNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StrUserEmailField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StrUserIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StrUserNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool YsnActiveField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double DblCost {
            get {
                return this.DblCostField;
            }
            set {
                if ((this.DblCostField.Equals(value) != true)) {
                    this.DblCostField = value;
                    this.RaisePropertyChanged("DblCost");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int LngTotalUnits {
            get {
                return this.LngTotalUnitsField;
            }
            set {
                if ((this.LngTotalUnitsField.Equals(value) != true)) {
                    this.LngTotalUnitsField = value;
                    this.RaisePropertyChanged("LngTotalUnits");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int LngUnitsUsed {
            get {
                return this.LngUnitsUsedField;
            }
            set {
                if ((this.LngUnitsUsedField.Equals(value) != true)) {
                    this.LngUnitsUsedField = value;
                    this.RaisePropertyChanged("LngUnitsUsed");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StrPackageName {
            get {
                return this.StrPackageNameField;
            }
            set {
                if ((object.ReferenceEquals(this.StrPackageNameField, value) != true)) {
                    this.StrPackageNameField = value;
                    this.RaisePropertyChanged("StrPackageName");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StrUserEmail {
            get {
                return this.StrUserEmailField;
            }
            set {
                if ((object.ReferenceEquals(this.StrUserEmailField, value) != true)) {
                    this.StrUserEmailField = value;
                    this.RaisePropertyChanged("StrUserEmail");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StrUserID {
            get {
                return this.StrUserIDField;
            }
            set {
                if ((object.ReferenceEquals(this.StrUserIDField, value) != true)) {
                    this.StrUserIDField = value;
                    this.RaisePropertyChanged("StrUserID");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StrUserName {
            get {
                return this.StrUserNameField;
            }
            set {
                if ((object.ReferenceEquals(this.StrUserNameField, value) != true)) {
                    this.StrUserNameField = value;
                    this.RaisePropertyChanged("StrUserName");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool YsnActive {
            get {
                return this.YsnActiveField;
            }
            set {
                if ((this.YsnActiveField.Equals(value) != true)) {
                    this.YsnActiveField = value;
                    this.RaisePropertyChanged("YsnActive");
                }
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="TaskEmailData", Namespace="http://schemas.datacontract.org/2004/07/MeterReadingServiceLibrary")]
    public class TaskEmailData : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime DtmEmailDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int LngStatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int LngTaskEmailIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StrEmailBodyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StrNoteIDField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime DtmEmailDate {
            get {
                return this.DtmEmailDateField;
            }
            set {
                if ((this.DtmEmailDateField.Equals(value) != true)) {
                    this.DtmEmailDateField = value;
                    this.RaisePropertyChanged("DtmEmailDate");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int LngStatus {
            get {
                return this.LngStatusField;
            }
            set {
                if ((this.LngStatusField.Equals(value) != true)) {
                    this.LngStatusField = value;
                    this.RaisePropertyChanged("LngStatus");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int LngTaskEmailID {
            get {
                return this.LngTaskEmailIDField;
            }
            set {
                if ((this.LngTaskEmailIDField.Equals(value) != true)) {
                    this.LngTaskEmailIDField = value;
                    this.RaisePropertyChanged("LngTaskEmailID");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StrEmailBody {
            get {
                return this.StrEmailBodyField;
            }
            set {
                if ((object.ReferenceEquals(this.StrEmailBodyField, value) != true)) {
                    this.StrEmailBodyField = value;
                    this.RaisePropertyChanged("StrEmailBody");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StrNoteID {
            get {
                return this.StrNoteIDField;
            }
            set {
                if ((object.ReferenceEquals(this.StrNoteIDField, value) != true)) {
                    this.StrNoteIDField = value;
                    this.RaisePropertyChanged("StrNoteID");
                }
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
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="serviceReferenceMeterCenter.IMeterReadingService")]
    public interface IMeterReadingService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/EcoTest", ReplyAction="http://tempuri.org/IMeterReadingService/EcoTestResponse")]
        string EcoTest(string paramName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/IsValidUser", ReplyAction="http://tempuri.org/IMeterReadingService/IsValidUserResponse")]
        bool IsValidUser(string userID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/GetPendingReadingsForUser", ReplyAction="http://tempuri.org/IMeterReadingService/GetPendingReadingsForUserResponse")]
        MeterReadingData[] GetPendingReadingsForUser(string userID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/GetChekedReadingsForUser", ReplyAction="http://tempuri.org/IMeterReadingService/GetChekedReadingsForUserResponse")]
        MeterReadingData[] GetChekedReadingsForUser(string userID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/GetLatestReadingForEquipment", ReplyAction="http://tempuri.org/IMeterReadingService/GetLatestReadingForEquipmentResponse")]
        int GetLatestReadingForEquipment(string strSerialNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/AcknowledgeMeterReadings", ReplyAction="http://tempuri.org/IMeterReadingService/AcknowledgeMeterReadingsResponse")]
        int AcknowledgeMeterReadings(MeterReadingData[] listLngSEMID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/UpdateUserUsage", ReplyAction="http://tempuri.org/IMeterReadingService/UpdateUserUsageResponse")]
        int UpdateUserUsage(string userID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/GetEquipmentsForUser", ReplyAction="http://tempuri.org/IMeterReadingService/GetEquipmentsForUserResponse")]
        EquipmentData[] GetEquipmentsForUser(string userID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/InsertNewEquipments", ReplyAction="http://tempuri.org/IMeterReadingService/InsertNewEquipmentsResponse")]
        string InsertNewEquipments(EquipmentData[] listofEquipments, string userID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/InsertNewUser", ReplyAction="http://tempuri.org/IMeterReadingService/InsertNewUserResponse")]
        string InsertNewUser(MiracleServiceNotification.serviceReferenceMeterCenter.UserData user, string key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/UpdateUserActive", ReplyAction="http://tempuri.org/IMeterReadingService/UpdateUserActiveResponse")]
        string UpdateUserActive(string userid, bool active, string key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/UpdateUser", ReplyAction="http://tempuri.org/IMeterReadingService/UpdateUserResponse")]
        string UpdateUser(MiracleServiceNotification.serviceReferenceMeterCenter.UserData user, string key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/InsertPackage", ReplyAction="http://tempuri.org/IMeterReadingService/InsertPackageResponse")]
        string InsertPackage(string packagename, int totalunits, double cost, string key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/UpdatePackage", ReplyAction="http://tempuri.org/IMeterReadingService/UpdatePackageResponse")]
        string UpdatePackage(string packagename, int totalunits, double cost, string key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/GetPendingTaskEmailForUser", ReplyAction="http://tempuri.org/IMeterReadingService/GetPendingTaskEmailForUserResponse")]
        MiracleServiceNotification.serviceReferenceMeterCenter.TaskEmailData[] GetPendingTaskEmailForUser(string userID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMeterReadingService/AcknowledgeTaskEmails", ReplyAction="http://tempuri.org/IMeterReadingService/AcknowledgeTaskEmailsResponse")]
        int AcknowledgeTaskEmails(MiracleServiceNotification.serviceReferenceMeterCenter.TaskEmailData[] listTaskEmails);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class MeterReadingServiceClient : System.ServiceModel.ClientBase<MiracleServiceNotification.serviceReferenceMeterCenter.IMeterReadingService>, MiracleServiceNotification.serviceReferenceMeterCenter.IMeterReadingService {
        
        public MeterReadingServiceClient() {
        }
        
        public MeterReadingServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public MeterReadingServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MeterReadingServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MeterReadingServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string EcoTest(string paramName) {
            return base.Channel.EcoTest(paramName);
        }
        
        public bool IsValidUser(string userID) {
            return base.Channel.IsValidUser(userID);
        }
        
        public MiracleServiceNotification.serviceReferenceMeterCenter.MeterReadingData[] GetPendingReadingsForUser(string userID) {
            return base.Channel.GetPendingReadingsForUser(userID);
        }
        
        public MiracleServiceNotification.serviceReferenceMeterCenter.MeterReadingData[] GetChekedReadingsForUser(string userID) {
            return base.Channel.GetChekedReadingsForUser(userID);
        }
        
        public int GetLatestReadingForEquipment(string strSerialNumber) {
            return base.Channel.GetLatestReadingForEquipment(strSerialNumber);
        }
        
        public int AcknowledgeMeterReadings(MiracleServiceNotification.serviceReferenceMeterCenter.MeterReadingData[] listLngSEMID) {
            return base.Channel.AcknowledgeMeterReadings(listLngSEMID);
        }
        
        public int UpdateUserUsage(string userID) {
            return base.Channel.UpdateUserUsage(userID);
        }
        
        public MiracleServiceNotification.serviceReferenceMeterCenter.EquipmentData[] GetEquipmentsForUser(string userID) {
            return base.Channel.GetEquipmentsForUser(userID);
        }
        
        public string InsertNewEquipments(MiracleServiceNotification.serviceReferenceMeterCenter.EquipmentData[] listofEquipments, string userID) {
            return base.Channel.InsertNewEquipments(listofEquipments, userID);
        }
        
        public string InsertNewUser(MiracleServiceNotification.serviceReferenceMeterCenter.UserData user, string key) {
            return base.Channel.InsertNewUser(user, key);
        }
        
        public string UpdateUserActive(string userid, bool active, string key) {
            return base.Channel.UpdateUserActive(userid, active, key);
        }
        
        public string UpdateUser(MiracleServiceNotification.serviceReferenceMeterCenter.UserData user, string key) {
            return base.Channel.UpdateUser(user, key);
        }
        
        public string InsertPackage(string packagename, int totalunits, double cost, string key) {
            return base.Channel.InsertPackage(packagename, totalunits, cost, key);
        }
        
        public string UpdatePackage(string packagename, int totalunits, double cost, string key) {
            return base.Channel.UpdatePackage(packagename, totalunits, cost, key);
        }
        
        public MiracleServiceNotification.serviceReferenceMeterCenter.TaskEmailData[] GetPendingTaskEmailForUser(string userID) {
            return base.Channel.GetPendingTaskEmailForUser(userID);
        }
        
        public int AcknowledgeTaskEmails(MiracleServiceNotification.serviceReferenceMeterCenter.TaskEmailData[] listTaskEmails) {
            return base.Channel.AcknowledgeTaskEmails(listTaskEmails);
        }
    }
}
