/*
 * Defines the data contracts that carry file-transfer details to and from a remote service: one
 * record describing a file and its stream, one download request, and four reply wrappers that each
 * hold a single such record. Each class is a plain holder in which every public property reads and
 * writes one private backing field with no checks, so null, zero and empty values pass through
 * unchanged. The contract names, XML namespaces and DataMember property names set the element
 * names the serializer writes and expects, so renaming any of them breaks matching with the remote
 * side. Every class also keeps an ExtensionData bag so that members this side does not know
 * survive a round trip.
 */
namespace BusinessLogic.EltatoWCFServiceRef {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Runtime.Serialization.DataContractAttribute(Name="FileItemStream", Namespace="http://schemas.datacontract.org/2004/07/Services")]
    [System.SerializableAttribute()]
    public partial class FileItemStream : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        /// <summary>
        /// NonSerialized keeps this bag out of [Serializable] formatter output; only the data
        /// contract serializer fills it through ExtensionData, storing elements of a received
        /// message that match no DataMember here and writing them back when the same object is sent
        /// again.
        /// </summary>
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// OptionalField lets a formatter read older payloads that lack this field, leaving it at
        /// its default (0 here) instead of failing.
        /// </summary>
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ComputerIDField;
        
        /// <summary>
        /// Stored and returned verbatim; this class neither parses nor checks the value, so a null
        /// or malformed string only shows up where a consumer uses it.
        /// </summary>
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ContainerNameSASURIField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FileNameField;
        
        /// <summary>
        /// Holds a reference to a caller-supplied stream; this class never opens, reads, rewinds or
        /// disposes it, so the code that sets it keeps charge of its position and lifetime.
        /// </summary>
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.IO.Stream FileStreamField;
        
        /// <summary>
        /// Defaults to false when the element is absent from the payload.
        /// </summary>
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool isStoredToCloudField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int SharedFileTransferIDField;
        
        /// <summary>
        /// Browsable(false) only hides this property from designer property grids and has no effect
        /// on what is serialized.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// DataMember sets no Name here, so the element on the wire is the property name itself;
        /// renaming ComputerID changes the contract.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ComputerID {
            get {
                return this.ComputerIDField;
            }
            set {
                this.ComputerIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ContainerNameSASURI {
            get {
                return this.ContainerNameSASURIField;
            }
            set {
                this.ContainerNameSASURIField = value;
            }
        }
        
        /// <summary>
        /// The serializer reaches the stream only through this property; assigning a new stream
        /// replaces the reference without closing the old one.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.IO.Stream FileStream {
            get {
                return this.FileStreamField;
            }
            set {
                this.FileStreamField = value;
            }
        }
        
        /// <summary>
        /// The lower-case leading letter is part of the wire name, so it must stay as is to match
        /// the peer.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool isStoredToCloud {
            get {
                return this.isStoredToCloudField;
            }
            set {
                this.isStoredToCloudField = value;
            }
        }
        
        /// <summary>
        /// Zero after deserialization means the element was missing or sent as 0; the two cases
        /// cannot be told apart here.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SharedFileTransferID {
            get {
                return this.SharedFileTransferIDField;
            }
            set {
                this.SharedFileTransferIDField = value;
            }
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="DownloadFileRequest", Namespace="http://schemas.datacontract.org/2004/07/Services")]
    [System.SerializableAttribute()]
    public partial class DownloadFileRequest : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        /// <summary>
        /// Same extension bag as in FileItemStream: unknown elements of a received request are kept
        /// and sent back out unchanged.
        /// </summary>
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// BaseStationMachineID and isStoredToTransitLocation appear only on this request, not on
        /// FileItemStream, so a FileItemStream cannot be copied into this class field for field.
        /// </summary>
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int BaseStationMachineIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ComputerIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ContainerNameSASURIField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FileNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool isStoredToCloudField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool isStoredToTransitLocationField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int SharedFileTransferIDField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// Not validated; 0 is passed through like any other value.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int BaseStationMachineID {
            get {
                return this.BaseStationMachineIDField;
            }
            set {
                this.BaseStationMachineIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ComputerID {
            get {
                return this.ComputerIDField;
            }
            set {
                this.ComputerIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ContainerNameSASURI {
            get {
                return this.ContainerNameSASURIField;
            }
            set {
                this.ContainerNameSASURIField = value;
            }
        }
        
        /// <summary>
        /// Null or empty names are stored as given.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName {
            get {
                return this.FileNameField;
            }
            set {
                this.FileNameField = value;
            }
        }
        
        /// <summary>
        /// The two storage flags are independent booleans; nothing here stops both being true or
        /// both false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool isStoredToCloud {
            get {
                return this.isStoredToCloudField;
            }
            set {
                this.isStoredToCloudField = value;
            }
        }
        
        /// <summary>
        /// Wire name keeps its lower-case start, matching isStoredToCloud.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool isStoredToTransitLocation {
            get {
                return this.isStoredToTransitLocationField;
            }
            set {
                this.isStoredToTransitLocationField = value;
            }
        }

    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="UploadFileFromBSResponse", Namespace="http://schemas.datacontract.org/2004/07/EltatoWCFService")]
    [System.SerializableAttribute()]
    public partial class UploadFileFromBSResponse : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// Null when the reply carries no result element, so callers must check before using the
        /// record.
        /// </summary>
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private FileItemStream UploadFileFromBSResultField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// The member name follows the operation name plus Result, which is the element the
        /// serializer looks for in the reply; renaming it leaves the result null on receipt.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FileItemStream UploadFileFromBSResult {
            get {
                return this.UploadFileFromBSResultField;
            }
            set {
                this.UploadFileFromBSResultField = value;
            }
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="UploadToTransitOrServerLocationResponse", Namespace="http://schemas.datacontract.org/2004/07/EltatoWCFService")]
    [System.SerializableAttribute()]
    public partial class UploadToTransitOrServerLocationResponse : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// Null when the reply has no result element.
        /// </summary>
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private FileItemStream UploadToTransitOrServerLocationResultField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// Wraps the same FileItemStream shape as the other replies, so one handler can process the
        /// inner record of any of them.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FileItemStream UploadToTransitOrServerLocationResult {
            get {
                return this.UploadToTransitOrServerLocationResultField;
            }
            set {
                this.UploadToTransitOrServerLocationResultField = value;
            }
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="UploadToCloudResponse", Namespace="http://schemas.datacontract.org/2004/07/EltatoWCFService")]
    [System.SerializableAttribute()]
    public partial class UploadToCloudResponse : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// Null when the reply has no result element.
        /// </summary>
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private FileItemStream UploadToCloudResultField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// Element name must match the reply exactly for the record to be filled.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FileItemStream UploadToCloudResult {
            get {
                return this.UploadToCloudResultField;
            }
            set {
                this.UploadToCloudResultField = value;
            }
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateSendFileToTransferResponse", Namespace="http://schemas.datacontract.org/2004/07/EltatoWCFService")]
    [System.SerializableAttribute()]
    public partial class UpdateSendFileToTransferResponse : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// Null when the reply has no result element.
        /// </summary>
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private FileItemStream UpdateSendFileToTransferResultField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// Same pattern as the other wrappers: a single record under the operation name plus
        /// Result.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FileItemStream UpdateSendFileToTransferResult {
            get {
                return this.UpdateSendFileToTransferResultField;
            }
            set {
                this.UpdateSendFileToTransferResultField = value;
            }
        }
    }
}
