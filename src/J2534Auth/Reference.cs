using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace J2534TBAuth_CLIENT.J2534Auth
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName="J2534Auth.IJ2534TBAuthSvc")]
    public interface IJ2534TBAuthSvc {
        
        [OperationContractAttribute()]
        bool phpBBLogin(string Username, string Password, string Input, string ChallengeKey);
        
        [OperationContractAttribute()]
        bool ToolboxLogin(out string Result, string Username, string Password);
        
        [OperationContractAttribute()]
        bool IsRegistered(out string ErrCode, int SerialNumber, int DeviceType);
        
        [OperationContractAttribute()]
        bool IsUserNameAvailable(out string ErrCode, string Username);
        
        [OperationContractAttribute()]
        bool SubmitRegistration(out string Result, RegistrationInfo RInfo, string Input, string Challenge);
        
        [OperationContractAttribute()]
        bool RegisterNewDevice(out string ErrCode, string Username, int SerialNumber, int DeviceType, SysObject VCode);
        
        [OperationContractAttribute()]
        byte[] GetreCAPCHA(ref string ChallengeKey);
        
        [OperationContractAttribute()]
        bool ValidatereCAPTCHA(string Input, string ChallengeKey);
    }
    
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class J2534TBAuthSvcClient : ClientBase<IJ2534TBAuthSvc>, IJ2534TBAuthSvc {
        
        public J2534TBAuthSvcClient() {
            this.Endpoint.Behaviors.Remove<ClientCredentials>();
            this.Endpoint.Behaviors.Add(new MyClientCredentials());
        }
        
        public bool phpBBLogin(string Username, string Password, string Input, string ChallengeKey) {
            return base.Channel.phpBBLogin(Username, Password, Input, ChallengeKey);
        }
        
        public bool ToolboxLogin(out string Result, string Username, string Password) {
            return base.Channel.ToolboxLogin(out Result, Username, Password);
        }
        
        public bool IsRegistered(out string ErrCode, int SerialNumber, int DeviceType) {
            return base.Channel.IsRegistered(out ErrCode, SerialNumber, DeviceType);
        }
        
        public bool IsUserNameAvailable(out string ErrCode, string Username) {
            return base.Channel.IsUserNameAvailable(out ErrCode, Username);
        }
        
        public bool SubmitRegistration(out string Result, RegistrationInfo RInfo, string Input, string Challenge) {
            return base.Channel.SubmitRegistration(out Result, RInfo, Input, Challenge);
        }
        
        public bool RegisterNewDevice(out string ErrCode, string Username, int SerialNumber, int DeviceType, SysObject VCode) {
            return base.Channel.RegisterNewDevice(out ErrCode, Username, SerialNumber, DeviceType, VCode);
        }
        
        public byte[] GetreCAPCHA(ref string ChallengeKey) {
            return base.Channel.GetreCAPCHA(ref ChallengeKey);
        }
        
        public bool ValidatereCAPTCHA(string Input, string ChallengeKey) {
            return base.Channel.ValidatereCAPTCHA(Input, ChallengeKey);
        }
    }
    
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="RegistrationInfo", Namespace="http://schemas.datacontract.org/2004/07/DtDbQueries")]
    [System.SerializableAttribute()]
    public class RegistrationInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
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
        public string Username { get; set; }
        
        [DataMemberAttribute()]
        public string Password { get; set; }
        
        [DataMemberAttribute()]
        public string Email { get; set; }
    }
    
    [DebuggerStepThrough()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="SysObject", Namespace="http://schemas.datacontract.org/2004/07/DtDbQueries")]
    [System.SerializableAttribute()]
    public class SysObject : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
    }
}
