using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace J2534TBAuth_CLIENT.J2534Auth
{
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ObjectIDOfstring", Namespace="http://schemas.datacontract.org/2004/07/DtDbQueries")]
    [System.SerializableAttribute()]
    public class ObjectIDOfstring : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [OptionalFieldAttribute()]
        private int IDXField;
        
        [OptionalFieldAttribute()]
        private string ObjField;
        
        [OptionalFieldAttribute()]
        private string ObjStringField;
        
        [OptionalFieldAttribute()]
        private string ObjTagField;
        
        [BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int IDX {
            get {
                return this.IDXField;
            }
            set {
                if ((this.IDXField.Equals(value) != true)) {
                    this.IDXField = value;
                    this.RaisePropertyChanged("IDX");
                }
            }
        }
        
        [DataMemberAttribute()]
        public string Obj {
            get {
                return this.ObjField;
            }
            set {
                if ((object.ReferenceEquals(this.ObjField, value) != true)) {
                    this.ObjField = value;
                    this.RaisePropertyChanged("Obj");
                }
            }
        }
        
        [DataMemberAttribute()]
        public string ObjString {
            get {
                return this.ObjStringField;
            }
            set {
                if ((object.ReferenceEquals(this.ObjStringField, value) != true)) {
                    this.ObjStringField = value;
                    this.RaisePropertyChanged("ObjString");
                }
            }
        }
        
        [DataMemberAttribute()]
        public string ObjTag {
            get {
                return this.ObjTagField;
            }
            set {
                if ((object.ReferenceEquals(this.ObjTagField, value) != true)) {
                    this.ObjTagField = value;
                    this.RaisePropertyChanged("ObjTag");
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
