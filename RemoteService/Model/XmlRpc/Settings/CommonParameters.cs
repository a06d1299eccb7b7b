/*
 * Holds the server connection settings, read by CryptoSerializer from an XML file whose root
 * element is Settings. The file sits under the machine-wide application data folder. GetUrl joins
 * the address, port and path, and IsValid checks that the address parses as a URI and that the
 * port is non-zero.
 */
using CommonLib;
using System;
using System.Xml.Serialization;

namespace RemoteService.Model.XmlRpc.Settings
{
    [XmlRoot("Settings")]
    public class CommonParameters
    {
        public CommonParameters()
        {
            Server = new ServerParameters();
        }

        public string GetUrl()
        {
            return String.Format("{0}:{1}/{2}", Server.Address, Server.Port, Server.Path);
        }

        public bool IsValid()
        {
            Uri uriResult;
            bool result = Uri.TryCreate(Server.Address, UriKind.RelativeOrAbsolute, out uriResult);
            // Port 0 fails validation even when the address parses.
            return result && Server.Port != 0;
        }

        public static string CommonSettingsFilePath()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The separators are written as backslashes, so the result is a Windows-style path.
            string commonFilesDir = dir + @"\Testico\Express\Common";
            string commonSettingsFileName = @"\settings.xml";
            return commonFilesDir + commonSettingsFileName;
        }

        public static CommonParameters LoadFromFile()
        {
            return LoadFromFile(CommonSettingsFilePath());
        }

        public static CommonParameters LoadFromFile(String path)
        {
            return CryptoSerializer<CommonParameters>.DeserializeFromXML(path);
        }


        /// <summary>
        /// Set in the constructor so that a new instance never has a null Server; loading from a
        /// file can replace it.
        /// </summary>
        public ServerParameters Server;
    }
}
