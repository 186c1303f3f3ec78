namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    using System.Runtime.Serialization;
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ClientHostServer", Namespace="http://schemas.datacontract.org/2004/07/IXVEVO.NordaVo.ManagementConsole.Contrac" +
        "t")]
    public partial class ClientHostServer : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ApplianceIPField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DefaultGatewayField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DomainUserField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FullyQualifiedDomainNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string HostnameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int InstanceIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PrimaryDNSIPField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ProxyTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SearchDomainsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SecondaryDNSIPField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SubnetMaskField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TertiaryDNSIPField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TimeZoneField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UseProxyCredField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string WebProxyNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string WebProxyPasswordField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string WebProxyPortField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string WebProxyUserNameField;
        
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedField;
        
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
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChangedField;
                System.ComponentModel.PropertyChangedEventHandler prevHandler;
                do {
                    prevHandler = handler;
                    System.ComponentModel.PropertyChangedEventHandler newHandler = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedField, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChangedField;
                System.ComponentModel.PropertyChangedEventHandler prevHandler;
                do {
                    prevHandler = handler;
                    System.ComponentModel.PropertyChangedEventHandler newHandler = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedField, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedField;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="JAMConfigNodeInfo", Namespace="http://schemas.datacontract.org/2004/07/IXVEVO.NordaVo.ManagementConsole.Contrac" +
        "t")]
    public partial class JAMConfigNodeInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int JAMCConfigPropertyNameMasterIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string JAMCConfigPropertyNameMasterTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string JAMCConfigPropertyNameMasterValueField;
        
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedField;
        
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
        public int JAMCConfigPropertyNameMasterId {
            get {
                return this.JAMCConfigPropertyNameMasterIdField;
            }
            set {
                if ((this.JAMCConfigPropertyNameMasterIdField.Equals(value) != true)) {
                    this.JAMCConfigPropertyNameMasterIdField = value;
                    this.RaisePropertyChanged("JAMCConfigPropertyNameMasterId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string JAMCConfigPropertyNameMasterType {
            get {
                return this.JAMCConfigPropertyNameMasterTypeField;
            }
            set {
                if ((object.ReferenceEquals(this.JAMCConfigPropertyNameMasterTypeField, value) != true)) {
                    this.JAMCConfigPropertyNameMasterTypeField = value;
                    this.RaisePropertyChanged("JAMCConfigPropertyNameMasterType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string JAMCConfigPropertyNameMasterValue {
            get {
                return this.JAMCConfigPropertyNameMasterValueField;
            }
            set {
                if ((object.ReferenceEquals(this.JAMCConfigPropertyNameMasterValueField, value) != true)) {
                    this.JAMCConfigPropertyNameMasterValueField = value;
                    this.RaisePropertyChanged("JAMCConfigPropertyNameMasterValue");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChangedField;
                System.ComponentModel.PropertyChangedEventHandler prevHandler;
                do {
                    prevHandler = handler;
                    System.ComponentModel.PropertyChangedEventHandler newHandler = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedField, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChangedField;
                System.ComponentModel.PropertyChangedEventHandler prevHandler;
                do {
                    prevHandler = handler;
                    System.ComponentModel.PropertyChangedEventHandler newHandler = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedField, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedField;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="TaskConfig", Namespace="http://schemas.datacontract.org/2004/07/IXVEVO.NordaVo.ManagementConsole.Contrac" +
        "t")]
    public partial class TaskConfig : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CredentialsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Error ErrorField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string JAMConfigNodesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NordavoVersionsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ServerConfigField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ServiceAccountDomainField;
        
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedField;
        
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
        public string Credentials {
            get {
                return this.CredentialsField;
            }
            set {
                if ((object.ReferenceEquals(this.CredentialsField, value) != true)) {
                    this.CredentialsField = value;
                    this.RaisePropertyChanged("Credentials");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Error Error {
            get {
                return this.ErrorField;
            }
            set {
                if ((object.ReferenceEquals(this.ErrorField, value) != true)) {
                    this.ErrorField = value;
                    this.RaisePropertyChanged("Error");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string JAMConfigNodes {
            get {
                return this.JAMConfigNodesField;
            }
            set {
                if ((object.ReferenceEquals(this.JAMConfigNodesField, value) != true)) {
                    this.JAMConfigNodesField = value;
                    this.RaisePropertyChanged("JAMConfigNodes");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NordavoVersions {
            get {
                return this.NordavoVersionsField;
            }
            set {
                if ((object.ReferenceEquals(this.NordavoVersionsField, value) != true)) {
                    this.NordavoVersionsField = value;
                    this.RaisePropertyChanged("NordavoVersions");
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
        public string ServiceAccountDomain {
            get {
                return this.ServiceAccountDomainField;
            }
            set {
                if ((object.ReferenceEquals(this.ServiceAccountDomainField, value) != true)) {
                    this.ServiceAccountDomainField = value;
                    this.RaisePropertyChanged("ServiceAccountDomain");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChangedField;
                System.ComponentModel.PropertyChangedEventHandler prevHandler;
                do {
                    prevHandler = handler;
                    System.ComponentModel.PropertyChangedEventHandler newHandler = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedField, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChangedField;
                System.ComponentModel.PropertyChangedEventHandler prevHandler;
                do {
                    prevHandler = handler;
                    System.ComponentModel.PropertyChangedEventHandler newHandler = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedField, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedField;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Error", Namespace="http://schemas.datacontract.org/2004/07/IXVEVO.NordaVo.ManagementConsole.Contrac" +
        "t")]
    public partial class Error : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ErrorMessageField;
        
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedField;
        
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
        public string ErrorMessage {
            get {
                return this.ErrorMessageField;
            }
            set {
                if ((object.ReferenceEquals(this.ErrorMessageField, value) != true)) {
                    this.ErrorMessageField = value;
                    this.RaisePropertyChanged("ErrorMessage");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChangedField;
                System.ComponentModel.PropertyChangedEventHandler prevHandler;
                do {
                    prevHandler = handler;
                    System.ComponentModel.PropertyChangedEventHandler newHandler = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedField, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChangedField;
                System.ComponentModel.PropertyChangedEventHandler prevHandler;
                do {
                    prevHandler = handler;
                    System.ComponentModel.PropertyChangedEventHandler newHandler = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedField, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedField;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
