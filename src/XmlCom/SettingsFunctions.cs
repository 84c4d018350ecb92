/*
 * SettingsFunctions loads and saves Settings and equipment types as XML, and reads equipment types
 * and a version string from remote_url. The load methods store their result in _set or _eq and
 * also return it. If the file is missing or cannot be parsed, they fall back to a new empty
 * object. The settings file sits in a HostMonitor folder under CommonApplicationData when the OS
 * major version is 6 or higher, and otherwise in the working directory. The equipment type file is
 * always in the working directory.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace XmlCom
{
    public class SettingsFunctions
    {
        /// <summary>
        /// _set and _eq hold the most recent load result. Every load replaces them, including the
        /// fallback objects created after a failure.
        /// </summary>
        public Settings _set;
        public eq_type _eq;
        // Where LoadTypesRemote and NewRelease read eq_type.xml and version
        public string remote_url = "http://www.beltetor.ro/downloads/HostMonitor/";

        public Settings LoadSetings()
        {
            string _path = "Settings.xml";
            // On OS major version 6 or higher, the shared application-data folder is used and
            // created if missing. Otherwise the relative name resolves against the working
            // directory.
            if (Environment.OSVersion.Version.Major >= 6) //if windows vista and plus
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HostMonitor");
                _path = Path.Combine(dir, "Settings.xml");
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            if (System.IO.File.Exists(_path))
            {
                // A parse failure shows a message box and returns default Settings. The bad file
                // stays on disk until SaveSettings overwrites it.
                try
                {
                    XmlSerializer reader = new XmlSerializer(typeof(Settings));
                    using System.IO.FileStream file = new System.IO.FileStream(_path, System.IO.FileMode.Open);
                    _set = (Settings)reader.Deserialize(file);
                    file.Close();
                    return (_set);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error:" + ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _set = new Settings();
                    return (_set);
                }
            }
            else
            {
                _set = new Settings();
                return (_set);
            }
        }
        //Save settings to file
        public void SaveSettings(object srv_list)
        {
            // This path logic repeats LoadSetings so that saving writes the same file that loading
            // reads.
            string _path = "Settings.xml";
            if (Environment.OSVersion.Version.Major >= 6) //if windows vista and plus
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HostMonitor");
                _path = Path.Combine(dir, "Settings.xml");
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }

            XmlSerializer writer =
            new XmlSerializer(typeof(Settings));
            using TextWriter file = new StreamWriter(_path);
            // srv_list is typed as object, but the serializer is built for Settings, so passing
            // any other type makes Serialize throw.
            writer.Serialize(file, srv_list);
            file.Close();
        }
        //load equipment types from remote
        public bool LoadTypesRemote()
        {
            // A remote failure is reported only on the console and through the false return. _eq
            // becomes an empty eq_type.
            try
            {
                using XmlTextReader reader = new XmlTextReader(remote_url + "eq_type.xml");
                // A DTD in the remote document makes parsing throw, which leads to the catch path.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                XmlSerializer ser = new XmlSerializer(typeof(eq_type));
                _eq = (eq_type)ser.Deserialize(reader);
                reader.Close();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                _eq = new eq_type();
                return false;
            }
        }

        //Load equipment types from file
        public eq_type LoadTypes()
        {
            // Unlike Settings.xml, this name always resolves against the working directory.
            if (System.IO.File.Exists("eq_type.xml"))
            {
                try
                {
                    XmlSerializer reader = new XmlSerializer(typeof(eq_type));
                    using System.IO.FileStream file = new System.IO.FileStream("eq_type.xml", System.IO.FileMode.Open);
                    _eq = (eq_type)reader.Deserialize(file);
                    file.Close();
                    return (_eq);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error:" + ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _eq = new eq_type();
                    return (_eq);
                }
            }
            else
            {
                _eq = new eq_type();
                return (_eq);
            }
        }
        //Save equipment types to file
        public void SaveTypes(object srv_list)
        {
            XmlSerializer writer =
            new XmlSerializer(typeof(eq_type));
            using TextWriter file = new StreamWriter("eq_type.xml");
            writer.Serialize(file, srv_list);
            file.Close();
        }
        //check if new release
        public bool NewRelease()
        {
            using WebClient wc = new WebClient();
            // Nothing here catches exceptions, so download errors and version strings that cannot
            // be parsed reach the caller. For example, a remote "1.2.0" against a product version
            // of "1.1.5" gives true, and equal versions give false.
            Version v_remote = new Version(wc.DownloadString(remote_url + "version"));
            wc.Dispose();
            if (v_remote.CompareTo(new Version(Application.ProductVersion)) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
