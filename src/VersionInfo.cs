/*
 * Holds version strings and a hardware revision byte in a form that XmlSerializer can read and
 * write. The XmlRoot and XmlElement attributes fix the XML names independently of the C# property
 * names. Each property is a plain get/set over its backing field, with no validation.
 */
using System;
using System.Xml.Serialization;

namespace LorsaRex
{
    [XmlRoot("VersionInfo")]
    public class VersionInfo
    {
        private String _versionSafeUC;
        private String _versionSubUC;
        private String _versionSystem;
        private String _interfaceType;
        private byte _hardwareRevision;
        private String _FTDIProductDescription;

        [XmlElement("VersionSafeUC")]
        public string VersionSafeUC
        {
            get { return _versionSafeUC; }
            set { _versionSafeUC = value; }
        }

        [XmlElement("VersionSubUC")]
        public string VersionSubUC
        {
            get { return _versionSubUC; }
            set { _versionSubUC = value; }
        }

        [XmlElement("VersionSystem")]
        public string VersionSystem
        {
            get { return _versionSystem; }
            set { _versionSystem = value; }
        }

        [XmlElement("InterfaceType")]
        public string InterfaceType
        {
            get { return _interfaceType; }
            set { _interfaceType = value; }
        }

        /// <summary>
        /// A byte property, so only values from 0 through 255 fit; XmlSerializer fails on element
        /// text outside that range.
        /// </summary>
        [XmlElement("HardwareRevision")]
        public byte HardwareRevision
        {
            get { return _hardwareRevision; }
            set { _hardwareRevision = value; }
        }

        [XmlElement("FTDIProductDescription")]
        public string FTDIProductDescription
        {
            get { return _FTDIProductDescription; }
            set { _FTDIProductDescription = value; }
        }

        /// <summary>
        /// XmlSerializer requires a public parameterless constructor to create instances while
        /// reading XML.
        /// </summary>
        public VersionInfo() { }
    } 
}
