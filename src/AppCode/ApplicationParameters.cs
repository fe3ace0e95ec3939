using System.Configuration;
using System.IO;

namespace JalbeRa.AppCode
{
    /// <summary>
    /// The program's settings (appSettings of JalbeRa.exe.config) and the server's Broker.ini.
    /// </summary>
    public class ApplicationParameters
    {
        // A broker path handed to the program at its start stands for the whole run, so the later
        // screens, built with the () constructor, read the same broker file.
        private static string startBroker = string.Empty;

        public ApplicationParameters()
        {
        }

        public ApplicationParameters(string pFileBroker)
        {
            startBroker = pFileBroker;
        }

        public string FileBroker
        {
            get { return startBroker.Trim().Length > 0 ? startBroker : EnvironmentParameter("FileBroker"); }
        }

        // The server is the machine that holds the broker file.
        public bool IsServer
        {
            get { return File.Exists(FileBroker.Trim()); }
        }

        public string EnvironmentParameter(string pName)
        {
            return ConfigurationManager.AppSettings[pName];
        }
    }
}
