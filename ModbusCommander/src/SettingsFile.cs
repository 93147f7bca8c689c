/*
 * Holds the program's user settings as one shared object and stores them as indented XML in the
 * per-user application data folder through DataContractSerializer. Instance creates a default
 * object on first use. Load() replaces the shared object with what it reads from disk and then
 * fills members the file left empty, while Load(SettingsFile) swaps in an object the caller
 * supplies. Save raises SettingsChanged and then writes the whole object, including a free-form
 * dictionary of extra settings. A custom contract resolver writes the concrete types of that
 * dictionary's values into the XML by name and resolves them again on read.
 */
using System;
using System.Windows.Forms;
using System.Management;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.IO.Ports;

namespace ModbusCommander
{
    /// <summary>
    /// Only members marked DataMember are written or read. On read the serializer does not run the
    /// private constructor, so the defaults set there never reach a loaded object.
    /// </summary>
    [DataContract]
    public class SettingsFile
    {
        /// <summary>
        /// The settings filename
        /// </summary>
        public static string Name { get { return "Settings.xml"; } }

        /// <summary>
        /// The fully qualified settings file path
        /// </summary>
        public static string Path { get { return Application.UserAppDataPath + "\\" + Name; } }

        /// <summary>
        /// Types that exist within this file requiring special processing for serialization
        /// </summary>
        private static Type[] serializationTypes = new Type[] { typeof(SerialSettings) };

        /// <summary>
        /// Protocol options for serial interfaces
        /// </summary>
        public enum ModbusSerialProtocol
        {
            /// <summary>
            /// Modbus RTU Formatting, Modbus over Serial Line Specification and Implementation Guide V1.02
            /// </summary>
            RTU,
            /// <summary>
            /// Modbus ASCII Formatting, Modbus over Serial Line Specification and Implementation Guide V1.02
            /// </summary>
            ASCII
        }

        /// <summary>
        /// Kind of the Mode member: a serial link or a TCP connection.
        /// </summary>
        public enum CommunicationMode
        {
            /// <summary>
            /// Modbus over a serial link
            /// </summary>
            Serial,
            /// <summary>
            /// Modbus over TCP
            /// </summary>
            Ethernet
        }

        /// <summary>
        /// A singleton instance
        /// </summary>
        private static SettingsFile instance = null;

        /// <summary>
        /// Serial line parameters, written as a nested contract inside the settings XML and
        /// compared by value.
        /// </summary>
        [DataContract]
        public class SerialSettings
        {
            [DataMember]
            public string Port { get; set; }
            [DataMember]
            public ModbusSerialProtocol Protocol { get; set; }
            [DataMember]
            public int BaudRate { get; set; }
            [DataMember]
            public System.IO.Ports.Parity Parity { get; set; }
            [DataMember]
            public System.IO.Ports.StopBits StopBits { get; set; }

            /// <summary>
            /// A null or an object of another type compares unequal. Otherwise all five members
            /// must match, with Port compared by string value.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;
                SerialSettings serial = obj as SerialSettings;
                if (serial == null)
                    return false;
                else
                    return Port == serial.Port
                        && Protocol == serial.Protocol
                        && BaudRate == serial.BaudRate
                        && Parity == serial.Parity
                        && StopBits == serial.StopBits;
            }

            /// <summary>
            /// This typed overload uses the same member-by-member comparison. It is picked over the
            /// object overload when the argument's static type is SerialSettings.
            /// </summary>
            public bool Equals(SerialSettings p)
            {
                if (p == null)
                    return false;

                return Port == p.Port
                        && Protocol == p.Protocol
                        && BaudRate == p.BaudRate
                        && Parity == p.Parity
                        && StopBits == p.StopBits;
            }

            public override int GetHashCode()
            {
                // XORs the member hashes, using BaudRate directly as its own hash, so two
                // instances that Equals treats as equal give the same value.
                return Port.GetHashCode() ^ Protocol.GetHashCode() ^ BaudRate ^ Parity.GetHashCode() ^ StopBits.GetHashCode();
            }
        }

        /// <summary>
        /// Lets the serializer handle types that are not declared as known types, such as the
        /// values stored in AdditionalSettings. It names each such type by its full type name and
        /// its assembly's full name.
        /// </summary>
        public class AllowAllContractResolver : DataContractResolver
        {
            public override bool TryResolveType(Type dataContractType, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
            {
                // first try with the standard resolver
                if (!knownTypeResolver.TryResolveType(dataContractType, declaredType, null, out typeName, out typeNamespace))
                {
                    // When the standard resolver does not know the type, the type's full name
                    // becomes the XML type name and its assembly's full name becomes the
                    // namespace. ResolveName later joins the two back together.
                    XmlDictionary dic = new XmlDictionary();
                    typeName = dic.Add(dataContractType.FullName);
                    typeNamespace = dic.Add(dataContractType.Assembly.FullName);
                }
                // Returns true on both branches, so this resolver reports every type as resolved.
                return true;
            }

            public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
            {
                // Tries the standard resolver first. If that gives null, Type.GetType loads "name,
                // assembly" exactly as TryResolveType wrote them, and returns null when no such
                // type can be loaded.
                return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null)
                       ?? Type.GetType(typeName + ", " + typeNamespace);
            }
        }

        /// <summary>
        /// Create and initialize a settings file (settings file constructor)
        /// </summary>
        private SettingsFile()
        {
            // defaults
            ModbusAddress = 0x01;
            Mode = CommunicationMode.Serial;
            // The serial port defaults to the first port name the system reports, or to COM1 when
            // there are none.
            Serial = new SerialSettings()
            {
                Protocol = ModbusSerialProtocol.RTU,
                Port = System.IO.Ports.SerialPort.GetPortNames().Length > 0 ? System.IO.Ports.SerialPort.GetPortNames()[0] : "COM1",
                BaudRate = 9600,
                Parity = Parity.None,
                StopBits = StopBits.One
            };
            // Loopback and port 502 are the TCP defaults. Load applies the same two values when a
            // file leaves them empty.
            IPAddress = new byte[] { 127, 0, 0, 1 };
            Port = 502;
            DigitGrouping = true;
            EngineeringUnits = false;
            ModbusAddressFormat = new ModbusAddressFormat(ModbusAddressFormat.FormatType.Hexadecimal, false);
            // Starts out empty so that GetAdditionalSetting and SetAdditionalSetting can use it
            // without a null check.
            AdditionalSettings = new System.Collections.Generic.Dictionary<string, object>();
        }

        /// <summary>
        /// The derived settings stored/loaded from persistent storage
        /// </summary>
        [DataMember]
        public byte ModbusAddress { get; set; }
        [DataMember]
        public CommunicationMode Mode { get; set; }
        [DataMember]
        public SerialSettings Serial { get; set; }
        [DataMember]
        public byte[] IPAddress { get; set; }
        [DataMember]
        public int Port { get; set; }
        [DataMember]
        public bool DigitGrouping { get; set; }
        [DataMember]
        public bool EngineeringUnits { get; set; }
        [DataMember]
        public ModbusAddressFormat ModbusAddressFormat { get; set; }
        /// <summary>
        /// The constructor gives this member no default, so it is false on a new object and false
        /// after loading a file that lacks it.
        /// </summary>
        [DataMember]
        public bool ReverseWordOrder { get; set; }
        /// <summary>
        /// Values are held as object. AllowAllContractResolver records their concrete types in the
        /// XML so they come back with the same types on load.
        /// </summary>
        [DataMember]
        public System.Collections.Generic.Dictionary<string, object> AdditionalSettings { get; set; }

        /// <summary>
        /// Fires every time the settings file is saved
        /// </summary>
        public event EventHandler SettingsChanged;

        /// <summary>
        /// Cause the SettingsChanged event to fire
        /// </summary>
        protected void FireSettingsChanged()
        {
            // The check covers the case where nothing has subscribed. Invoking the null delegate
            // in that case would throw.
            if (SettingsChanged != null)
                SettingsChanged(this, new EventArgs());
        }

        /// <summary>
        /// Get a singleton instance
        /// </summary>
        public static SettingsFile Instance
        {
            get
            {
                // Created lazily with the constructor defaults, and nothing is read from disk
                // here. Saved values appear only after Load or Load(SettingsFile) has replaced
                // this object.
                if (instance == null)
                    instance = new SettingsFile();
                return instance;
            }
        }

        /// <summary>
        /// defaultValue is returned only when the key is missing. A stored value of an incompatible
        /// type makes the cast throw InvalidCastException.
        /// </summary>
        public T GetAdditionalSetting<T>(string key, T defaultValue = default(T))
        {
            object output;
            if (AdditionalSettings.TryGetValue(key, out output))
            {
                return (T)output;
            }
            else
            {
                return defaultValue;
            }
        }

        public void SetAdditionalSetting<T>(string key, T value)
        {
            // Adds the key or overwrites its existing value. Nothing reaches disk until Save is
            // called.
            AdditionalSettings[key] = value;
        }

        public static void Save(SettingsFile file)
        {
            // Handlers run before the XML is written, so any change they make to the object is
            // part of what gets saved.
            file.FireSettingsChanged();
            string filePath = Path;
            // Creates the settings folder on the first save, because XmlWriter.Create does not
            // create missing directories.
            if (!Directory.Exists(Directory.GetParent(filePath).FullName))
            {
                Directory.CreateDirectory(Directory.GetParent(filePath).FullName);
            }
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(filePath, settings))
            {
                // Uses the same configuration as Load: SerialSettings as a known type, no limit on
                // object-graph size, no object-reference preservation, and the resolver that lets
                // AdditionalSettings values of any type round-trip.
                DataContractSerializer serializer = new DataContractSerializer(typeof(SettingsFile), serializationTypes, int.MaxValue, false, false, null, new AllowAllContractResolver());
                serializer.WriteObject(writer, file);
            }
        }

        public static SettingsFile Load(SettingsFile settingsFile)
        {
            // Replaces the shared object and returns it, without reading or writing the file.
            instance = settingsFile;
            return instance;
        }

        public static SettingsFile Load()
        {
            string filePath = Path;
            if (!File.Exists(filePath))
            {
                // With no file on disk this returns a fresh default object and leaves the shared
                // instance as it was.
                return new SettingsFile();
            }
            else
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(SettingsFile), serializationTypes, int.MaxValue, false, false, null, new AllowAllContractResolver());
                SettingsFile settingsFile;
                using (Stream f = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    settingsFile = (SettingsFile)serializer.ReadObject(f);
                // assign this to the singleton instance
                instance = settingsFile;

                // Members absent from the file come back as 0 or null, because deserialization
                // skips the constructor. These checks restore the constructor defaults for Port,
                // IPAddress and AdditionalSettings.
                if (settingsFile.Port == 0)
                {
                    settingsFile.Port = 502;
                }

                if (settingsFile.IPAddress == null)
                {
                    settingsFile.IPAddress = new byte[] { 127, 0, 0, 1 };
                }
                if (settingsFile.AdditionalSettings == null)
                {
                    settingsFile.AdditionalSettings = new System.Collections.Generic.Dictionary<string, object>();
                }
                return settingsFile;
            }
        }
    }
}
