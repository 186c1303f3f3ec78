namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="NordaVoCustomerDetails", Namespace="http://schemas.datacontract.org/2004/07/IXVEVO.NordaVo.ManagementConsole.Contrac" +
        "t")]
    [System.SerializableAttribute()]
    public class NordaVoCustomerDetails : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> AMSDeviceCountActualField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> AMSDeviceCountPlannedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> APJDeviceCountActualField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> APJDeviceCountPlannedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ActionRequiredField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ActiveField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CapabilityNotesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CityField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ContactPhone1Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ContactPhone2Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> CountryIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CountryNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerCapabilities CustomerCapabilitiesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Contact[] CustomerContactField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> CustomerEngagementTypeIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CustomerEngagementTypeNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerFleetPreferencesValues CustomerFleetPreferencesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int CustomerIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CustomerNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> CustomerPINField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> CustomerProactiveServicesprovidedByIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> CustomerRefDocumentStatusIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> CustomerServiceDeliveryInstructionStatusIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerCapabilities CustomerServicesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> CustomerTypeIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> DeploymentStatusIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> EMEADeviceCountActualField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> EMEADeviceCountPlannedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EmailIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FaxNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string GeoRegionCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> GeoRegionIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string GeoRegionNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string HealthField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IndustryIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string IndustryNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> InstanceCountField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsMarkedForDeletionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> JAMCustomerIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string K2IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OfficialWebsiteField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OperationalDateTimeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OperationalNotesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ProjectedOperationalDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RegionNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> ServiceProviderIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ServiceProviderNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] UsersField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool WWCustomerField;
        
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
        public System.Nullable<int> AMSDeviceCountActual {
            get {
                return this.AMSDeviceCountActualField;
            }
            set {
                if ((this.AMSDeviceCountActualField.Equals(value) != true)) {
                    this.AMSDeviceCountActualField = value;
                    this.RaisePropertyChanged("AMSDeviceCountActual");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> AMSDeviceCountPlanned {
            get {
                return this.AMSDeviceCountPlannedField;
            }
            set {
                if ((this.AMSDeviceCountPlannedField.Equals(value) != true)) {
                    this.AMSDeviceCountPlannedField = value;
                    this.RaisePropertyChanged("AMSDeviceCountPlanned");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> APJDeviceCountActual {
            get {
                return this.APJDeviceCountActualField;
            }
            set {
                if ((this.APJDeviceCountActualField.Equals(value) != true)) {
                    this.APJDeviceCountActualField = value;
                    this.RaisePropertyChanged("APJDeviceCountActual");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> APJDeviceCountPlanned {
            get {
                return this.APJDeviceCountPlannedField;
            }
            set {
                if ((this.APJDeviceCountPlannedField.Equals(value) != true)) {
                    this.APJDeviceCountPlannedField = value;
                    this.RaisePropertyChanged("APJDeviceCountPlanned");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ActionRequired {
            get {
                return this.ActionRequiredField;
            }
            set {
                if ((this.ActionRequiredField.Equals(value) != true)) {
                    this.ActionRequiredField = value;
                    this.RaisePropertyChanged("ActionRequired");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Active {
            get {
                return this.ActiveField;
            }
            set {
                if ((this.ActiveField.Equals(value) != true)) {
                    this.ActiveField = value;
                    this.RaisePropertyChanged("Active");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CapabilityNotes {
            get {
                return this.CapabilityNotesField;
            }
            set {
                if ((object.ReferenceEquals(this.CapabilityNotesField, value) != true)) {
                    this.CapabilityNotesField = value;
                    this.RaisePropertyChanged("CapabilityNotes");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string City {
            get {
                return this.CityField;
            }
            set {
                if ((object.ReferenceEquals(this.CityField, value) != true)) {
                    this.CityField = value;
                    this.RaisePropertyChanged("City");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ContactPhone1 {
            get {
                return this.ContactPhone1Field;
            }
            set {
                if ((object.ReferenceEquals(this.ContactPhone1Field, value) != true)) {
                    this.ContactPhone1Field = value;
                    this.RaisePropertyChanged("ContactPhone1");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ContactPhone2 {
            get {
                return this.ContactPhone2Field;
            }
            set {
                if ((object.ReferenceEquals(this.ContactPhone2Field, value) != true)) {
                    this.ContactPhone2Field = value;
                    this.RaisePropertyChanged("ContactPhone2");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> CountryId {
            get {
                return this.CountryIdField;
            }
            set {
                if ((this.CountryIdField.Equals(value) != true)) {
                    this.CountryIdField = value;
                    this.RaisePropertyChanged("CountryId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CountryName {
            get {
                return this.CountryNameField;
            }
            set {
                if ((object.ReferenceEquals(this.CountryNameField, value) != true)) {
                    this.CountryNameField = value;
                    this.RaisePropertyChanged("CountryName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerCapabilities CustomerCapabilities {
            get {
                return this.CustomerCapabilitiesField;
            }
            set {
                if ((object.ReferenceEquals(this.CustomerCapabilitiesField, value) != true)) {
                    this.CustomerCapabilitiesField = value;
                    this.RaisePropertyChanged("CustomerCapabilities");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Contact[] CustomerContact {
            get {
                return this.CustomerContactField;
            }
            set {
                if ((object.ReferenceEquals(this.CustomerContactField, value) != true)) {
                    this.CustomerContactField = value;
                    this.RaisePropertyChanged("CustomerContact");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> CustomerEngagementTypeId {
            get {
                return this.CustomerEngagementTypeIdField;
            }
            set {
                if ((this.CustomerEngagementTypeIdField.Equals(value) != true)) {
                    this.CustomerEngagementTypeIdField = value;
                    this.RaisePropertyChanged("CustomerEngagementTypeId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CustomerEngagementTypeName {
            get {
                return this.CustomerEngagementTypeNameField;
            }
            set {
                if ((object.ReferenceEquals(this.CustomerEngagementTypeNameField, value) != true)) {
                    this.CustomerEngagementTypeNameField = value;
                    this.RaisePropertyChanged("CustomerEngagementTypeName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerFleetPreferencesValues CustomerFleetPreferences {
            get {
                return this.CustomerFleetPreferencesField;
            }
            set {
                if ((object.ReferenceEquals(this.CustomerFleetPreferencesField, value) != true)) {
                    this.CustomerFleetPreferencesField = value;
                    this.RaisePropertyChanged("CustomerFleetPreferences");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CustomerId {
            get {
                return this.CustomerIdField;
            }
            set {
                if ((this.CustomerIdField.Equals(value) != true)) {
                    this.CustomerIdField = value;
                    this.RaisePropertyChanged("CustomerId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CustomerName {
            get {
                return this.CustomerNameField;
            }
            set {
                if ((object.ReferenceEquals(this.CustomerNameField, value) != true)) {
                    this.CustomerNameField = value;
                    this.RaisePropertyChanged("CustomerName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> CustomerPIN {
            get {
                return this.CustomerPINField;
            }
            set {
                if ((this.CustomerPINField.Equals(value) != true)) {
                    this.CustomerPINField = value;
                    this.RaisePropertyChanged("CustomerPIN");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> CustomerProactiveServicesprovidedById {
            get {
                return this.CustomerProactiveServicesprovidedByIdField;
            }
            set {
                if ((this.CustomerProactiveServicesprovidedByIdField.Equals(value) != true)) {
                    this.CustomerProactiveServicesprovidedByIdField = value;
                    this.RaisePropertyChanged("CustomerProactiveServicesprovidedById");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> CustomerRefDocumentStatusId {
            get {
                return this.CustomerRefDocumentStatusIdField;
            }
            set {
                if ((this.CustomerRefDocumentStatusIdField.Equals(value) != true)) {
                    this.CustomerRefDocumentStatusIdField = value;
                    this.RaisePropertyChanged("CustomerRefDocumentStatusId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> CustomerServiceDeliveryInstructionStatusId {
            get {
                return this.CustomerServiceDeliveryInstructionStatusIdField;
            }
            set {
                if ((this.CustomerServiceDeliveryInstructionStatusIdField.Equals(value) != true)) {
                    this.CustomerServiceDeliveryInstructionStatusIdField = value;
                    this.RaisePropertyChanged("CustomerServiceDeliveryInstructionStatusId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerCapabilities CustomerServices {
            get {
                return this.CustomerServicesField;
            }
            set {
                if ((object.ReferenceEquals(this.CustomerServicesField, value) != true)) {
                    this.CustomerServicesField = value;
                    this.RaisePropertyChanged("CustomerServices");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> CustomerTypeId {
            get {
                return this.CustomerTypeIdField;
            }
            set {
                if ((this.CustomerTypeIdField.Equals(value) != true)) {
                    this.CustomerTypeIdField = value;
                    this.RaisePropertyChanged("CustomerTypeId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> DeploymentStatusId {
            get {
                return this.DeploymentStatusIdField;
            }
            set {
                if ((this.DeploymentStatusIdField.Equals(value) != true)) {
                    this.DeploymentStatusIdField = value;
                    this.RaisePropertyChanged("DeploymentStatusId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> EMEADeviceCountActual {
            get {
                return this.EMEADeviceCountActualField;
            }
            set {
                if ((this.EMEADeviceCountActualField.Equals(value) != true)) {
                    this.EMEADeviceCountActualField = value;
                    this.RaisePropertyChanged("EMEADeviceCountActual");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> EMEADeviceCountPlanned {
            get {
                return this.EMEADeviceCountPlannedField;
            }
            set {
                if ((this.EMEADeviceCountPlannedField.Equals(value) != true)) {
                    this.EMEADeviceCountPlannedField = value;
                    this.RaisePropertyChanged("EMEADeviceCountPlanned");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EmailID {
            get {
                return this.EmailIDField;
            }
            set {
                if ((object.ReferenceEquals(this.EmailIDField, value) != true)) {
                    this.EmailIDField = value;
                    this.RaisePropertyChanged("EmailID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FaxNumber {
            get {
                return this.FaxNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.FaxNumberField, value) != true)) {
                    this.FaxNumberField = value;
                    this.RaisePropertyChanged("FaxNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string GeoRegionCode {
            get {
                return this.GeoRegionCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.GeoRegionCodeField, value) != true)) {
                    this.GeoRegionCodeField = value;
                    this.RaisePropertyChanged("GeoRegionCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> GeoRegionID {
            get {
                return this.GeoRegionIDField;
            }
            set {
                if ((this.GeoRegionIDField.Equals(value) != true)) {
                    this.GeoRegionIDField = value;
                    this.RaisePropertyChanged("GeoRegionID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string GeoRegionName {
            get {
                return this.GeoRegionNameField;
            }
            set {
                if ((object.ReferenceEquals(this.GeoRegionNameField, value) != true)) {
                    this.GeoRegionNameField = value;
                    this.RaisePropertyChanged("GeoRegionName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Health {
            get {
                return this.HealthField;
            }
            set {
                if ((object.ReferenceEquals(this.HealthField, value) != true)) {
                    this.HealthField = value;
                    this.RaisePropertyChanged("Health");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int IndustryId {
            get {
                return this.IndustryIdField;
            }
            set {
                if ((this.IndustryIdField.Equals(value) != true)) {
                    this.IndustryIdField = value;
                    this.RaisePropertyChanged("IndustryId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string IndustryName {
            get {
                return this.IndustryNameField;
            }
            set {
                if ((object.ReferenceEquals(this.IndustryNameField, value) != true)) {
                    this.IndustryNameField = value;
                    this.RaisePropertyChanged("IndustryName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> InstanceCount {
            get {
                return this.InstanceCountField;
            }
            set {
                if ((this.InstanceCountField.Equals(value) != true)) {
                    this.InstanceCountField = value;
                    this.RaisePropertyChanged("InstanceCount");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsMarkedForDeletion {
            get {
                return this.IsMarkedForDeletionField;
            }
            set {
                if ((this.IsMarkedForDeletionField.Equals(value) != true)) {
                    this.IsMarkedForDeletionField = value;
                    this.RaisePropertyChanged("IsMarkedForDeletion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> JAMCustomerId {
            get {
                return this.JAMCustomerIdField;
            }
            set {
                if ((this.JAMCustomerIdField.Equals(value) != true)) {
                    this.JAMCustomerIdField = value;
                    this.RaisePropertyChanged("JAMCustomerId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string K2Id {
            get {
                return this.K2IdField;
            }
            set {
                if ((object.ReferenceEquals(this.K2IdField, value) != true)) {
                    this.K2IdField = value;
                    this.RaisePropertyChanged("K2Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OfficialWebsite {
            get {
                return this.OfficialWebsiteField;
            }
            set {
                if ((object.ReferenceEquals(this.OfficialWebsiteField, value) != true)) {
                    this.OfficialWebsiteField = value;
                    this.RaisePropertyChanged("OfficialWebsite");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OperationalDateTime {
            get {
                return this.OperationalDateTimeField;
            }
            set {
                if ((object.ReferenceEquals(this.OperationalDateTimeField, value) != true)) {
                    this.OperationalDateTimeField = value;
                    this.RaisePropertyChanged("OperationalDateTime");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OperationalNotes {
            get {
                return this.OperationalNotesField;
            }
            set {
                if ((object.ReferenceEquals(this.OperationalNotesField, value) != true)) {
                    this.OperationalNotesField = value;
                    this.RaisePropertyChanged("OperationalNotes");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ProjectedOperationalDate {
            get {
                return this.ProjectedOperationalDateField;
            }
            set {
                if ((object.ReferenceEquals(this.ProjectedOperationalDateField, value) != true)) {
                    this.ProjectedOperationalDateField = value;
                    this.RaisePropertyChanged("ProjectedOperationalDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RegionName {
            get {
                return this.RegionNameField;
            }
            set {
                if ((object.ReferenceEquals(this.RegionNameField, value) != true)) {
                    this.RegionNameField = value;
                    this.RaisePropertyChanged("RegionName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> ServiceProviderId {
            get {
                return this.ServiceProviderIdField;
            }
            set {
                if ((this.ServiceProviderIdField.Equals(value) != true)) {
                    this.ServiceProviderIdField = value;
                    this.RaisePropertyChanged("ServiceProviderId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ServiceProviderName {
            get {
                return this.ServiceProviderNameField;
            }
            set {
                if ((object.ReferenceEquals(this.ServiceProviderNameField, value) != true)) {
                    this.ServiceProviderNameField = value;
                    this.RaisePropertyChanged("ServiceProviderName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] Users {
            get {
                return this.UsersField;
            }
            set {
                if ((object.ReferenceEquals(this.UsersField, value) != true)) {
                    this.UsersField = value;
                    this.RaisePropertyChanged("Users");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool WWCustomer {
            get {
                return this.WWCustomerField;
            }
            set {
                if ((this.WWCustomerField.Equals(value) != true)) {
                    this.WWCustomerField = value;
                    this.RaisePropertyChanged("WWCustomer");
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
}
