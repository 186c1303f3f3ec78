namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="NordaVoInstanceDetail", Namespace="http://schemas.datacontract.org/2004/07/IXVEVO.NordaVo.ManagementConsole.Cont" +
        "ract")]
    public partial class NordaVoInstanceDetail : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ApplianceIPField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string AutoUpdateRequiredOffStatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string BuildingNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CityField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ConnectorIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Contact[] ContactsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> CountryIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CountryNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> CurrentVersionIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CurrentVersionNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CurrentVersionNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int CustomerIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CustomerNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DefaultGatewayField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> DeploymentStatusIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DeploymentStatusNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DomainUserField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EndMeridianField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> EndScheduleDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> EndScheduleHourField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> EndScheduleMinuteField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> EndScheduleMonthField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> EndScheduleYearField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FloorNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FullyQualifiedDomainNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> GeoRegionIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string GeoRegionNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string HostnameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> InstallTypeSWOnlyModeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int InstanceIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InstanceNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int InstanceStatusIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InstanceStatusNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsAutoUpdateRequiredField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<bool> IsChangeWindowOnField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<bool> IsExternalDuplexEnabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsFridayEnabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<bool> IsInternalDuplexEnabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsMarkedForDeletionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsMondayEnabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsRemoteAdministrationEnabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsSaturdayEnabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsSundayEnabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsTargetedReleaseAllowedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsTargetedReleaseEnabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsThursdayEnabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsTuesdayEnabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsWednesdayEnabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> JAMCustomerIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LastHeartBeatTimeStampField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LastUpdatedVersionDatetimeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LocationNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LogMessageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MeridianField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NotificationErrorTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NotificationEventTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OperationalNotesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PrimaryDNSIPField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ProxyTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RMApplianceIPField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RMDefaultGatewayField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RMFullyQualifiedDomainNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RMHostnameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RMPrimaryDNSIPField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RMSearchDomainsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RMSecondaryDNSIPField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RMSubnetMaskField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RMTertiaryDNSIPField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RMWebProxyNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RMWebProxyPasswordField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RMWebProxyPortField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RMWebProxyUserNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RegionNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RegistrationKeyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> RegistrationStatusIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RegistrationStatusNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ScheduleHourField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ScheduleMinuteField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SearchDomainsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SecondaryDNSIPField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SerialNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ServerConfigField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> ServerTypeIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StartMeridianField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> StartScheduleDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> StartScheduleHourField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> StartScheduleMinuteField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> StartScheduleMonthField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> StartScheduleYearField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SubnetMaskField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TertiaryDNSIPField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TimeZoneField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TypeNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UseProxyCredField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] UsersField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string WebProxyNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string WebProxyPasswordField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string WebProxyPortField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string WebProxyUserNameField;
        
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
        public string ApplianceIP {
            get {
                return this.ApplianceIPField;
            }
            set {
                if ((object.ReferenceEquals(this.ApplianceIPField, value) != true)) {
                    this.ApplianceIPField = value;
                    this.RaisePropertyChanged("ApplianceIP");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AutoUpdateRequiredOffStatus {
            get {
                return this.AutoUpdateRequiredOffStatusField;
            }
            set {
                if ((object.ReferenceEquals(this.AutoUpdateRequiredOffStatusField, value) != true)) {
                    this.AutoUpdateRequiredOffStatusField = value;
                    this.RaisePropertyChanged("AutoUpdateRequiredOffStatus");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BuildingName {
            get {
                return this.BuildingNameField;
            }
            set {
                if ((object.ReferenceEquals(this.BuildingNameField, value) != true)) {
                    this.BuildingNameField = value;
                    this.RaisePropertyChanged("BuildingName");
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
        public string ConnectorID {
            get {
                return this.ConnectorIDField;
            }
            set {
                if ((object.ReferenceEquals(this.ConnectorIDField, value) != true)) {
                    this.ConnectorIDField = value;
                    this.RaisePropertyChanged("ConnectorID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Contact[] Contacts {
            get {
                return this.ContactsField;
            }
            set {
                if ((object.ReferenceEquals(this.ContactsField, value) != true)) {
                    this.ContactsField = value;
                    this.RaisePropertyChanged("Contacts");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> CountryID {
            get {
                return this.CountryIDField;
            }
            set {
                if ((this.CountryIDField.Equals(value) != true)) {
                    this.CountryIDField = value;
                    this.RaisePropertyChanged("CountryID");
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
        public System.Nullable<int> CurrentVersionID {
            get {
                return this.CurrentVersionIDField;
            }
            set {
                if ((this.CurrentVersionIDField.Equals(value) != true)) {
                    this.CurrentVersionIDField = value;
                    this.RaisePropertyChanged("CurrentVersionID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CurrentVersionName {
            get {
                return this.CurrentVersionNameField;
            }
            set {
                if ((object.ReferenceEquals(this.CurrentVersionNameField, value) != true)) {
                    this.CurrentVersionNameField = value;
                    this.RaisePropertyChanged("CurrentVersionName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CurrentVersionNumber {
            get {
                return this.CurrentVersionNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.CurrentVersionNumberField, value) != true)) {
                    this.CurrentVersionNumberField = value;
                    this.RaisePropertyChanged("CurrentVersionNumber");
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
        public string DefaultGateway {
            get {
                return this.DefaultGatewayField;
            }
            set {
                if ((object.ReferenceEquals(this.DefaultGatewayField, value) != true)) {
                    this.DefaultGatewayField = value;
                    this.RaisePropertyChanged("DefaultGateway");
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
        public string DeploymentStatusName {
            get {
                return this.DeploymentStatusNameField;
            }
            set {
                if ((object.ReferenceEquals(this.DeploymentStatusNameField, value) != true)) {
                    this.DeploymentStatusNameField = value;
                    this.RaisePropertyChanged("DeploymentStatusName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DomainUser {
            get {
                return this.DomainUserField;
            }
            set {
                if ((object.ReferenceEquals(this.DomainUserField, value) != true)) {
                    this.DomainUserField = value;
                    this.RaisePropertyChanged("DomainUser");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EndMeridian {
            get {
                return this.EndMeridianField;
            }
            set {
                if ((object.ReferenceEquals(this.EndMeridianField, value) != true)) {
                    this.EndMeridianField = value;
                    this.RaisePropertyChanged("EndMeridian");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> EndScheduleDate {
            get {
                return this.EndScheduleDateField;
            }
            set {
                if ((this.EndScheduleDateField.Equals(value) != true)) {
                    this.EndScheduleDateField = value;
                    this.RaisePropertyChanged("EndScheduleDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> EndScheduleHour {
            get {
                return this.EndScheduleHourField;
            }
            set {
                if ((this.EndScheduleHourField.Equals(value) != true)) {
                    this.EndScheduleHourField = value;
                    this.RaisePropertyChanged("EndScheduleHour");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> EndScheduleMinute {
            get {
                return this.EndScheduleMinuteField;
            }
            set {
                if ((this.EndScheduleMinuteField.Equals(value) != true)) {
                    this.EndScheduleMinuteField = value;
                    this.RaisePropertyChanged("EndScheduleMinute");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> EndScheduleMonth {
            get {
                return this.EndScheduleMonthField;
            }
            set {
                if ((this.EndScheduleMonthField.Equals(value) != true)) {
                    this.EndScheduleMonthField = value;
                    this.RaisePropertyChanged("EndScheduleMonth");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> EndScheduleYear {
            get {
                return this.EndScheduleYearField;
            }
            set {
                if ((this.EndScheduleYearField.Equals(value) != true)) {
                    this.EndScheduleYearField = value;
                    this.RaisePropertyChanged("EndScheduleYear");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FloorName {
            get {
                return this.FloorNameField;
            }
            set {
                if ((object.ReferenceEquals(this.FloorNameField, value) != true)) {
                    this.FloorNameField = value;
                    this.RaisePropertyChanged("FloorName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FullyQualifiedDomainName {
            get {
                return this.FullyQualifiedDomainNameField;
            }
            set {
                if ((object.ReferenceEquals(this.FullyQualifiedDomainNameField, value) != true)) {
                    this.FullyQualifiedDomainNameField = value;
                    this.RaisePropertyChanged("FullyQualifiedDomainName");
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
        public string Hostname {
            get {
                return this.HostnameField;
            }
            set {
                if ((object.ReferenceEquals(this.HostnameField, value) != true)) {
                    this.HostnameField = value;
                    this.RaisePropertyChanged("Hostname");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> InstallTypeSWOnlyMode {
            get {
                return this.InstallTypeSWOnlyModeField;
            }
            set {
                if ((this.InstallTypeSWOnlyModeField.Equals(value) != true)) {
                    this.InstallTypeSWOnlyModeField = value;
                    this.RaisePropertyChanged("InstallTypeSWOnlyMode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int InstanceID {
            get {
                return this.InstanceIDField;
            }
            set {
                if ((this.InstanceIDField.Equals(value) != true)) {
                    this.InstanceIDField = value;
                    this.RaisePropertyChanged("InstanceID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstanceName {
            get {
                return this.InstanceNameField;
            }
            set {
                if ((object.ReferenceEquals(this.InstanceNameField, value) != true)) {
                    this.InstanceNameField = value;
                    this.RaisePropertyChanged("InstanceName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int InstanceStatusID {
            get {
                return this.InstanceStatusIDField;
            }
            set {
                if ((this.InstanceStatusIDField.Equals(value) != true)) {
                    this.InstanceStatusIDField = value;
                    this.RaisePropertyChanged("InstanceStatusID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstanceStatusName {
            get {
                return this.InstanceStatusNameField;
            }
            set {
                if ((object.ReferenceEquals(this.InstanceStatusNameField, value) != true)) {
                    this.InstanceStatusNameField = value;
                    this.RaisePropertyChanged("InstanceStatusName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsAutoUpdateRequired {
            get {
                return this.IsAutoUpdateRequiredField;
            }
            set {
                if ((this.IsAutoUpdateRequiredField.Equals(value) != true)) {
                    this.IsAutoUpdateRequiredField = value;
                    this.RaisePropertyChanged("IsAutoUpdateRequired");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> IsChangeWindowOn {
            get {
                return this.IsChangeWindowOnField;
            }
            set {
                if ((this.IsChangeWindowOnField.Equals(value) != true)) {
                    this.IsChangeWindowOnField = value;
                    this.RaisePropertyChanged("IsChangeWindowOn");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> IsExternalDuplexEnabled {
            get {
                return this.IsExternalDuplexEnabledField;
            }
            set {
                if ((this.IsExternalDuplexEnabledField.Equals(value) != true)) {
                    this.IsExternalDuplexEnabledField = value;
                    this.RaisePropertyChanged("IsExternalDuplexEnabled");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsFridayEnabled {
            get {
                return this.IsFridayEnabledField;
            }
            set {
                if ((this.IsFridayEnabledField.Equals(value) != true)) {
                    this.IsFridayEnabledField = value;
                    this.RaisePropertyChanged("IsFridayEnabled");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> IsInternalDuplexEnabled {
            get {
                return this.IsInternalDuplexEnabledField;
            }
            set {
                if ((this.IsInternalDuplexEnabledField.Equals(value) != true)) {
                    this.IsInternalDuplexEnabledField = value;
                    this.RaisePropertyChanged("IsInternalDuplexEnabled");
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
        public bool IsMondayEnabled {
            get {
                return this.IsMondayEnabledField;
            }
            set {
                if ((this.IsMondayEnabledField.Equals(value) != true)) {
                    this.IsMondayEnabledField = value;
                    this.RaisePropertyChanged("IsMondayEnabled");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsRemoteAdministrationEnabled {
            get {
                return this.IsRemoteAdministrationEnabledField;
            }
            set {
                if ((this.IsRemoteAdministrationEnabledField.Equals(value) != true)) {
                    this.IsRemoteAdministrationEnabledField = value;
                    this.RaisePropertyChanged("IsRemoteAdministrationEnabled");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsSaturdayEnabled {
            get {
                return this.IsSaturdayEnabledField;
            }
            set {
                if ((this.IsSaturdayEnabledField.Equals(value) != true)) {
                    this.IsSaturdayEnabledField = value;
                    this.RaisePropertyChanged("IsSaturdayEnabled");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsSundayEnabled {
            get {
                return this.IsSundayEnabledField;
            }
            set {
                if ((this.IsSundayEnabledField.Equals(value) != true)) {
                    this.IsSundayEnabledField = value;
                    this.RaisePropertyChanged("IsSundayEnabled");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsTargetedReleaseAllowed {
            get {
                return this.IsTargetedReleaseAllowedField;
            }
            set {
                if ((this.IsTargetedReleaseAllowedField.Equals(value) != true)) {
                    this.IsTargetedReleaseAllowedField = value;
                    this.RaisePropertyChanged("IsTargetedReleaseAllowed");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsTargetedReleaseEnabled {
            get {
                return this.IsTargetedReleaseEnabledField;
            }
            set {
                if ((this.IsTargetedReleaseEnabledField.Equals(value) != true)) {
                    this.IsTargetedReleaseEnabledField = value;
                    this.RaisePropertyChanged("IsTargetedReleaseEnabled");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsThursdayEnabled {
            get {
                return this.IsThursdayEnabledField;
            }
            set {
                if ((this.IsThursdayEnabledField.Equals(value) != true)) {
                    this.IsThursdayEnabledField = value;
                    this.RaisePropertyChanged("IsThursdayEnabled");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsTuesdayEnabled {
            get {
                return this.IsTuesdayEnabledField;
            }
            set {
                if ((this.IsTuesdayEnabledField.Equals(value) != true)) {
                    this.IsTuesdayEnabledField = value;
                    this.RaisePropertyChanged("IsTuesdayEnabled");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsWednesdayEnabled {
            get {
                return this.IsWednesdayEnabledField;
            }
            set {
                if ((this.IsWednesdayEnabledField.Equals(value) != true)) {
                    this.IsWednesdayEnabledField = value;
                    this.RaisePropertyChanged("IsWednesdayEnabled");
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
        public string LastHeartBeatTimeStamp {
            get {
                return this.LastHeartBeatTimeStampField;
            }
            set {
                if ((object.ReferenceEquals(this.LastHeartBeatTimeStampField, value) != true)) {
                    this.LastHeartBeatTimeStampField = value;
                    this.RaisePropertyChanged("LastHeartBeatTimeStamp");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LastUpdatedVersionDatetime {
            get {
                return this.LastUpdatedVersionDatetimeField;
            }
            set {
                if ((object.ReferenceEquals(this.LastUpdatedVersionDatetimeField, value) != true)) {
                    this.LastUpdatedVersionDatetimeField = value;
                    this.RaisePropertyChanged("LastUpdatedVersionDatetime");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LocationName {
            get {
                return this.LocationNameField;
            }
            set {
                if ((object.ReferenceEquals(this.LocationNameField, value) != true)) {
                    this.LocationNameField = value;
                    this.RaisePropertyChanged("LocationName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LogMessage {
            get {
                return this.LogMessageField;
            }
            set {
                if ((object.ReferenceEquals(this.LogMessageField, value) != true)) {
                    this.LogMessageField = value;
                    this.RaisePropertyChanged("LogMessage");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Meridian {
            get {
                return this.MeridianField;
            }
            set {
                if ((object.ReferenceEquals(this.MeridianField, value) != true)) {
                    this.MeridianField = value;
                    this.RaisePropertyChanged("Meridian");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NotificationErrorType {
            get {
                return this.NotificationErrorTypeField;
            }
            set {
                if ((object.ReferenceEquals(this.NotificationErrorTypeField, value) != true)) {
                    this.NotificationErrorTypeField = value;
                    this.RaisePropertyChanged("NotificationErrorType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NotificationEventType {
            get {
                return this.NotificationEventTypeField;
            }
            set {
                if ((object.ReferenceEquals(this.NotificationEventTypeField, value) != true)) {
                    this.NotificationEventTypeField = value;
                    this.RaisePropertyChanged("NotificationEventType");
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
        public string PrimaryDNSIP {
            get {
                return this.PrimaryDNSIPField;
            }
            set {
                if ((object.ReferenceEquals(this.PrimaryDNSIPField, value) != true)) {
                    this.PrimaryDNSIPField = value;
                    this.RaisePropertyChanged("PrimaryDNSIP");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ProxyType {
            get {
                return this.ProxyTypeField;
            }
            set {
                if ((object.ReferenceEquals(this.ProxyTypeField, value) != true)) {
                    this.ProxyTypeField = value;
                    this.RaisePropertyChanged("ProxyType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RMApplianceIP {
            get {
                return this.RMApplianceIPField;
            }
            set {
                if ((object.ReferenceEquals(this.RMApplianceIPField, value) != true)) {
                    this.RMApplianceIPField = value;
                    this.RaisePropertyChanged("RMApplianceIP");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RMDefaultGateway {
            get {
                return this.RMDefaultGatewayField;
            }
            set {
                if ((object.ReferenceEquals(this.RMDefaultGatewayField, value) != true)) {
                    this.RMDefaultGatewayField = value;
                    this.RaisePropertyChanged("RMDefaultGateway");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RMFullyQualifiedDomainName {
            get {
                return this.RMFullyQualifiedDomainNameField;
            }
            set {
                if ((object.ReferenceEquals(this.RMFullyQualifiedDomainNameField, value) != true)) {
                    this.RMFullyQualifiedDomainNameField = value;
                    this.RaisePropertyChanged("RMFullyQualifiedDomainName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RMHostname {
            get {
                return this.RMHostnameField;
            }
            set {
                if ((object.ReferenceEquals(this.RMHostnameField, value) != true)) {
                    this.RMHostnameField = value;
                    this.RaisePropertyChanged("RMHostname");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RMPrimaryDNSIP {
            get {
                return this.RMPrimaryDNSIPField;
            }
            set {
                if ((object.ReferenceEquals(this.RMPrimaryDNSIPField, value) != true)) {
                    this.RMPrimaryDNSIPField = value;
                    this.RaisePropertyChanged("RMPrimaryDNSIP");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RMSearchDomains {
            get {
                return this.RMSearchDomainsField;
            }
            set {
                if ((object.ReferenceEquals(this.RMSearchDomainsField, value) != true)) {
                    this.RMSearchDomainsField = value;
                    this.RaisePropertyChanged("RMSearchDomains");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RMSecondaryDNSIP {
            get {
                return this.RMSecondaryDNSIPField;
            }
            set {
                if ((object.ReferenceEquals(this.RMSecondaryDNSIPField, value) != true)) {
                    this.RMSecondaryDNSIPField = value;
                    this.RaisePropertyChanged("RMSecondaryDNSIP");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RMSubnetMask {
            get {
                return this.RMSubnetMaskField;
            }
            set {
                if ((object.ReferenceEquals(this.RMSubnetMaskField, value) != true)) {
                    this.RMSubnetMaskField = value;
                    this.RaisePropertyChanged("RMSubnetMask");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RMTertiaryDNSIP {
            get {
                return this.RMTertiaryDNSIPField;
            }
            set {
                if ((object.ReferenceEquals(this.RMTertiaryDNSIPField, value) != true)) {
                    this.RMTertiaryDNSIPField = value;
                    this.RaisePropertyChanged("RMTertiaryDNSIP");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RMWebProxyName {
            get {
                return this.RMWebProxyNameField;
            }
            set {
                if ((object.ReferenceEquals(this.RMWebProxyNameField, value) != true)) {
                    this.RMWebProxyNameField = value;
                    this.RaisePropertyChanged("RMWebProxyName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RMWebProxyPassword {
            get {
                return this.RMWebProxyPasswordField;
            }
            set {
                if ((object.ReferenceEquals(this.RMWebProxyPasswordField, value) != true)) {
                    this.RMWebProxyPasswordField = value;
                    this.RaisePropertyChanged("RMWebProxyPassword");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RMWebProxyPort {
            get {
                return this.RMWebProxyPortField;
            }
            set {
                if ((object.ReferenceEquals(this.RMWebProxyPortField, value) != true)) {
                    this.RMWebProxyPortField = value;
                    this.RaisePropertyChanged("RMWebProxyPort");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RMWebProxyUserName {
            get {
                return this.RMWebProxyUserNameField;
            }
            set {
                if ((object.ReferenceEquals(this.RMWebProxyUserNameField, value) != true)) {
                    this.RMWebProxyUserNameField = value;
                    this.RaisePropertyChanged("RMWebProxyUserName");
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
        public string RegistrationKey {
            get {
                return this.RegistrationKeyField;
            }
            set {
                if ((object.ReferenceEquals(this.RegistrationKeyField, value) != true)) {
                    this.RegistrationKeyField = value;
                    this.RaisePropertyChanged("RegistrationKey");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> RegistrationStatusID {
            get {
                return this.RegistrationStatusIDField;
            }
            set {
                if ((this.RegistrationStatusIDField.Equals(value) != true)) {
                    this.RegistrationStatusIDField = value;
                    this.RaisePropertyChanged("RegistrationStatusID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RegistrationStatusName {
            get {
                return this.RegistrationStatusNameField;
            }
            set {
                if ((object.ReferenceEquals(this.RegistrationStatusNameField, value) != true)) {
                    this.RegistrationStatusNameField = value;
                    this.RaisePropertyChanged("RegistrationStatusName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ScheduleHour {
            get {
                return this.ScheduleHourField;
            }
            set {
                if ((this.ScheduleHourField.Equals(value) != true)) {
                    this.ScheduleHourField = value;
                    this.RaisePropertyChanged("ScheduleHour");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ScheduleMinute {
            get {
                return this.ScheduleMinuteField;
            }
            set {
                if ((this.ScheduleMinuteField.Equals(value) != true)) {
                    this.ScheduleMinuteField = value;
                    this.RaisePropertyChanged("ScheduleMinute");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SearchDomains {
            get {
                return this.SearchDomainsField;
            }
            set {
                if ((object.ReferenceEquals(this.SearchDomainsField, value) != true)) {
                    this.SearchDomainsField = value;
                    this.RaisePropertyChanged("SearchDomains");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SecondaryDNSIP {
            get {
                return this.SecondaryDNSIPField;
            }
            set {
                if ((object.ReferenceEquals(this.SecondaryDNSIPField, value) != true)) {
                    this.SecondaryDNSIPField = value;
                    this.RaisePropertyChanged("SecondaryDNSIP");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SerialNumber {
            get {
                return this.SerialNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.SerialNumberField, value) != true)) {
                    this.SerialNumberField = value;
                    this.RaisePropertyChanged("SerialNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ServerConfig {
            get {
                return this.ServerConfigField;
            }
            set {
                if ((object.ReferenceEquals(this.ServerConfigField, value) != true)) {
                    this.ServerConfigField = value;
                    this.RaisePropertyChanged("ServerConfig");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> ServerTypeID {
            get {
                return this.ServerTypeIDField;
            }
            set {
                if ((this.ServerTypeIDField.Equals(value) != true)) {
                    this.ServerTypeIDField = value;
                    this.RaisePropertyChanged("ServerTypeID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StartMeridian {
            get {
                return this.StartMeridianField;
            }
            set {
                if ((object.ReferenceEquals(this.StartMeridianField, value) != true)) {
                    this.StartMeridianField = value;
                    this.RaisePropertyChanged("StartMeridian");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> StartScheduleDate {
            get {
                return this.StartScheduleDateField;
            }
            set {
                if ((this.StartScheduleDateField.Equals(value) != true)) {
                    this.StartScheduleDateField = value;
                    this.RaisePropertyChanged("StartScheduleDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> StartScheduleHour {
            get {
                return this.StartScheduleHourField;
            }
            set {
                if ((this.StartScheduleHourField.Equals(value) != true)) {
                    this.StartScheduleHourField = value;
                    this.RaisePropertyChanged("StartScheduleHour");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> StartScheduleMinute {
            get {
                return this.StartScheduleMinuteField;
            }
            set {
                if ((this.StartScheduleMinuteField.Equals(value) != true)) {
                    this.StartScheduleMinuteField = value;
                    this.RaisePropertyChanged("StartScheduleMinute");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> StartScheduleMonth {
            get {
                return this.StartScheduleMonthField;
            }
            set {
                if ((this.StartScheduleMonthField.Equals(value) != true)) {
                    this.StartScheduleMonthField = value;
                    this.RaisePropertyChanged("StartScheduleMonth");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> StartScheduleYear {
            get {
                return this.StartScheduleYearField;
            }
            set {
                if ((this.StartScheduleYearField.Equals(value) != true)) {
                    this.StartScheduleYearField = value;
                    this.RaisePropertyChanged("StartScheduleYear");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SubnetMask {
            get {
                return this.SubnetMaskField;
            }
            set {
                if ((object.ReferenceEquals(this.SubnetMaskField, value) != true)) {
                    this.SubnetMaskField = value;
                    this.RaisePropertyChanged("SubnetMask");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TertiaryDNSIP {
            get {
                return this.TertiaryDNSIPField;
            }
            set {
                if ((object.ReferenceEquals(this.TertiaryDNSIPField, value) != true)) {
                    this.TertiaryDNSIPField = value;
                    this.RaisePropertyChanged("TertiaryDNSIP");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TimeZone {
            get {
                return this.TimeZoneField;
            }
            set {
                if ((object.ReferenceEquals(this.TimeZoneField, value) != true)) {
                    this.TimeZoneField = value;
                    this.RaisePropertyChanged("TimeZone");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TypeName {
            get {
                return this.TypeNameField;
            }
            set {
                if ((object.ReferenceEquals(this.TypeNameField, value) != true)) {
                    this.TypeNameField = value;
                    this.RaisePropertyChanged("TypeName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UseProxyCred {
            get {
                return this.UseProxyCredField;
            }
            set {
                if ((object.ReferenceEquals(this.UseProxyCredField, value) != true)) {
                    this.UseProxyCredField = value;
                    this.RaisePropertyChanged("UseProxyCred");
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
        public string WebProxyName {
            get {
                return this.WebProxyNameField;
            }
            set {
                if ((object.ReferenceEquals(this.WebProxyNameField, value) != true)) {
                    this.WebProxyNameField = value;
                    this.RaisePropertyChanged("WebProxyName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string WebProxyPassword {
            get {
                return this.WebProxyPasswordField;
            }
            set {
                if ((object.ReferenceEquals(this.WebProxyPasswordField, value) != true)) {
                    this.WebProxyPasswordField = value;
                    this.RaisePropertyChanged("WebProxyPassword");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string WebProxyPort {
            get {
                return this.WebProxyPortField;
            }
            set {
                if ((object.ReferenceEquals(this.WebProxyPortField, value) != true)) {
                    this.WebProxyPortField = value;
                    this.RaisePropertyChanged("WebProxyPort");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string WebProxyUserName {
            get {
                return this.WebProxyUserNameField;
            }
            set {
                if ((object.ReferenceEquals(this.WebProxyUserNameField, value) != true)) {
                    this.WebProxyUserNameField = value;
                    this.RaisePropertyChanged("WebProxyUserName");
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
