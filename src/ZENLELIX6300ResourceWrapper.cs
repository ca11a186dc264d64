/*
 * Hands out the firmware images stored in Resource and the version data parsed from Resource's
 * XML. The XML is deserialized on the first VersionInfo access and kept in a static field for all
 * later calls.
 */
using System.IO;
using System.Xml.Serialization;

namespace LorsaRex
{
    /// <summary>
    /// The firmware images and their version info from Resource. VersionInfo is read once.
    /// </summary>
    public class ZENLELIX6300ResourceWrapper
    {
        private static VersionInfo _versionInfo;

        /// <summary>
        /// The image is hex-record text as bytes; UpdaterTests pass it to HexFileHelper.H86ToBin.
        /// </summary>
        public static byte[] SubUCFirmware
        {
            get { return Resource.SubUC; }
        }

        public static byte[] SafeUCFirmware
        {
            get { return Resource.SafeUC; }
        }

        public static VersionInfo VersionInfo
        {
            get
            {
                if (_versionInfo == null)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(VersionInfo));
                    using (StringReader reader = new StringReader(Resource.VersionInfo))
                    {
                        // The string must deserialize to the VersionInfo XML shape, or Deserialize
                        // throws and nothing is cached.
                        _versionInfo = (VersionInfo)serializer.Deserialize(reader);
                    }
                }
                return _versionInfo;
            }
        }
    }
}
