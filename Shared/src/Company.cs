using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace Shared
{
    /// <summary>
    /// Optional per-client device settings as raw strings; null means not set.
    /// </summary>
    public class CompanyConfig
    {
        public String menuEnabled = null;
        public String btInitData = null;
        public String idleTimeout = null;
        public String batteryWarning = null;
        public String screenBackLight = null;
        public String screenInvert = null;
        public String chargeCurrent = null;
        public String btAutoConnect = null;
        public String fensazoSetSettings = null;
    }

    /// <summary>
    /// One client setup entry read from Companies.xml; public fields are the XML elements, and the
    /// initializers are the defaults when an element is absent.
    /// </summary>
    public class Company : ICloneable
    {


        public const int APP_SYBEDOR_DEFAULT = 0;
        public const int APP_UNKNOWN = 1;
        public const int APP_SYBEDOR_WALLE = 2;
        public const int APP_DRAVEREL = 3;
        public const int APP_DRAVEREL_NEW = 4;
        public const int APP_SYBEDOR_HSM = 5;

        public String name = "";
        public String logoFile = "";
        public String keyFile = null;
        public String applicationName = "";
        public bool resetBluetooth = true;
        public bool getDeviceInfo = true;
        public bool getGPRSInfo = false;
        public bool getGPRSSIMInfo = false;
        public String fwKeyID = "DTPINPADFW";
        public String fwKeyVer = "1.0.0.0";
        public String apKeyID = "DTPINPADAP";
        public String apKeyVer = "1.0.0.0";
        public String klKeyID = "DTPINPADKL";
        public String klKeyVer = "1.0.0.0";
        public String tmkKeyID = "CALRANIX";
        public UInt32 tmkKeyVer = 2;
        public bool tmkCBC = false;
        public String tmkKeyType = "ppad_bdk";

        public String tmk2KeyID = "";
        public UInt32 tmk2KeyVer = 0;
        public bool tmk2CBC = true;
        public String tmk2KeyType = "";

        public int ApplicationType = APP_SYBEDOR_DEFAULT;

        public UInt32 fwKeyVerNum
        {
            get
            {
                return GetVer(fwKeyVer);
            }
        }

        public UInt32 apKeyVerNum
        {
            get
            {
                return GetVer(apKeyVer);
            }
        }

        public UInt32 klKeyVerNum
        {
            get
            {
                return GetVer(klKeyVer);
            }
        }

        public CompanyConfig config = null;

        /// <summary>
        /// Shallow copy: config is shared between the clone and the list entry, so changes to its
        /// fields show up in both.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }

        private UInt32 GetVer(String version)
        {
            UInt32 ver = 0;

            if (version.Contains("."))
            {
                String[] parts = version.Split('.');
                foreach (String part in parts)
                {
                    ver = (ver << 8) | UInt32.Parse(part);
                }
            }
            else
            {
                ver = UInt32.Parse(version);
            }
            return ver;
        }

        public static Company[] Companies = null;
        public bool loaderLock = true;

        /// <summary>
        /// Replaces Companies with the entries whose name starts with prefix, ignoring case, and
        /// fills cb with their names. On any failure it returns false, and when message is set it
        /// shows an error and asks the application to exit.
        /// </summary>
        public static bool Load(String prefix, Boolean message, ComboBox cb)
        {
            try
            {
                List<Company> companies = new List<Company>();
                XmlSerializer xmlcompanies = new XmlSerializer(companies.GetType());
                using (StreamReader sread = File.OpenText("Companies.xml"))
                {
                    companies = (List<Company>)xmlcompanies.Deserialize(sread);
                }
                if (!String.IsNullOrEmpty(prefix))
                {
                    prefix = prefix.ToLower();
                    for (int i = 0; i < companies.Count; i++)
                    {
                        Company comp = companies[i];
                        if (!comp.name.ToLower().StartsWith(prefix))
                        {
                            // Steps the index back so the entry shifted into this slot is still
                            // checked.
                            companies.RemoveAt(i);
                            i--;
                        }
                    }
                } 
                Company.Companies = companies.ToArray();
                if (cb != null) {
                    foreach (Company comp in Company.Companies)
                    {
                        cb.Items.Add(comp.name);
                    }
                }
            }
            catch (Exception ex)
            {
                if (message)
                {
                    MessageBox.Show("Invalid company configuration file, program will exit: " + ex.Message);
                    Application.Exit();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Falls back to the first entry when no name matches exactly; an empty list or a failed
        /// Load leaves nothing to fall back on and throws. Returns a clone, so development
        /// overrides never touch the loaded list.
        /// </summary>
        public static Company Find(String name, bool IsDevelopment)
        {
            Company comp = Companies[0];
            foreach (Company c in Companies)
            {
                if (c.name.Equals(name))
                {
                    comp = c;
                    break;
                }
            }
            comp = (Company)comp.Clone();
            if (IsDevelopment)
            {
                comp.klKeyID = "DTPINPADKL";
                comp.klKeyVer = "65536";
                comp.apKeyID = "DTPINPADAP";
                comp.apKeyVer = "65536";
                comp.fwKeyID = "DTPINPADFW";
                comp.fwKeyVer = "65536";
                comp.tmkKeyID = "PPBDKTEST";
                comp.tmkKeyType = "ppad_bdk";
                comp.tmkKeyVer = 1;
                // The second key is replaced only for entries that define one.
                if (!String.IsNullOrEmpty(comp.tmk2KeyID))
                {
                    comp.tmk2KeyID = "PPBDKTEST";
                    comp.tmk2KeyType = "ppad_bdk_aes";
                    comp.tmk2KeyVer = 1;
                    comp.tmk2CBC = false;
                }
            }
            return comp;
        }
    }
}
