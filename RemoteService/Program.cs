/*
 * Configures log4net, reads the command line and the receiver config into ModelInstance, then runs
 * the main form. The receiver manager is disposed only after the form closes. The config is read
 * as plain XML, and a default config is used when the file is missing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Common;
using CommonLib;
using log4net;
using log4net.Config;
using RemoteService.Model;
using RemoteService.Model.Config;
using RemoteService.View;

namespace RemoteService
{
    public static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// The receiver config: the socket port and each receiver's settings, as plain XML.
        /// </summary>
        public static readonly string ReceiverConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReceiverConfig.xml");

        [STAThread]
        public static void Main(string[] args)
        {
            // Logging is set up first so every later step can log.
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            ModelInstance.CmdParamsInstance = new CommandLineParameters(args);
            // The config must be loaded before the form starts, since the model reads it from
            // ModelInstance.
            ModelInstance.ReceiverConfigInstance = LoadReceiverConfig(ReceiverConfigPath);
            log.InfoFormat("Starting, XML-RPC mode: {0}", ModelInstance.CmdParamsInstance.IsXmlRpcVersion());

            Application.EnableVisualStyles();
            Application.Run(new MainForm());
            // Application.Run returns only when the main form closes, so the receivers are
            // released at shutdown.
            ModelInstance.Instance.ReceiverManagerInstance.Dispose();
        }

        public static ReceiverConfig LoadReceiverConfig(string path)
        {
            // A missing file gives a default config instead of an exception.
            if (!File.Exists(path))
            {
                return new ReceiverConfig();
            }
            // The plain XML reader is used, so the file stays readable text and is not decrypted.
            return CryptoSerializer<ReceiverConfig>.DeserializeFromXML(path);
        }
    }
}
