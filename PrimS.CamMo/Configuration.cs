/*
 * Holds the camera, recording, retention and email alert settings, and reads and writes them as
 * named values under a per-user registry key. Load reads each value if it exists and otherwise
 * uses a built-in default; Save writes every stored property back. Derived values (alarm level as
 * a fraction, clip length in milliseconds) are computed on read and never stored. Changes to the
 * two boolean switches raise events, which Load can trigger as well.
 */
using System.Linq;
using Microsoft.Win32;
using System.IO;

namespace PrimS.CamMo
{
    public class Configuration
    {
        /// <summary>
        /// Raised only when the value actually changes, carrying the new value; setting the same
        /// value again is silent.
        /// </summary>
        public event BooleanEventHandler OnEmailAlertChanged;
        bool emailAlerts;

        public event BooleanEventHandler OnRecordMotionEventsChanged;
        bool recordMotionEvents;

        public string Username { get; set; }
        public string Password { get; set; }

        public string CameraUrl { get; set; }

        public string SavePath { get; set; }

        public bool EmailAlerts
        {
            get
            {
                return emailAlerts;
            }
            set
            {
                // The equality check keeps repeated assignments, including those from Load, from
                // raising the event again.
                if(emailAlerts != value)
                {
                    emailAlerts = value;
                    if (OnEmailAlertChanged != null)
                        OnEmailAlertChanged(this, new BooleanEventArgs(value));
                }
            }
        }

        public bool RecordMotionEvents
        {
            get
            {
                return recordMotionEvents;
            }
            set
            {
                // Same change-only rule as EmailAlerts: on a new instance the field starts false,
                // so Load raises this event only if the stored value is true.
                if(recordMotionEvents != value)
                {
                    recordMotionEvents = value;
                    if (OnRecordMotionEventsChanged != null)
                        OnRecordMotionEventsChanged(this, new BooleanEventArgs(value));
                }
            }
        }

        public string SendAlertTo { get; set; }
        public string SendAlertFrom { get; set; }
        public string SmtpServer { get; set; }
        public bool SmtpIsAuthenticated { get; set; }
        public string SmtpUsername { get; set; }
        public string SmtpPassword { get; set; }

        public int RetentionDays { get; set; }

        public int AlertPercentage { get; set; }
        /// <summary>
        /// Converts the whole-number percentage to a fraction: 8 becomes 0.08.
        /// </summary>
        public double AlarmLevel { get { return AlertPercentage / 100.0; } }

        public int RecordedFileLength { get; set; }
        /// <summary>
        /// Converts minutes to milliseconds: 15 becomes 900000. Values above 35791 exceed the int
        /// range.
        /// </summary>
        public int RecordedFileLengthMilliseconds { get { return RecordedFileLength * 60000; } }

        public int Threshold { get; set; }

        /// <summary>
        /// Each read calls CreateDirectory, which creates the folder if it is missing or returns
        /// the existing one, so every access touches the file system and throws if SavePath is null
        /// or invalid.
        /// </summary>
        public DirectoryInfo SavePathDirectoryInfo
        {
            get
            {
                return Directory.CreateDirectory(SavePath);
            }
        }

        /// <summary>
        /// Cache for the opened key; null until ConfigurationKey is first read.
        /// </summary>
        RegistryKey configurationKey;

        RegistryKey ConfigurationKey
        {
            get
            {
                // The key is opened once for this instance, writable, and the keys above it are
                // closed. CreateSubKey creates any missing level, so Load also works on first run.
                if (configurationKey == null)
                {
                    using (RegistryKey software = Registry.CurrentUser.OpenSubKey("SOFTWARE", true))
                    using (RegistryKey company = software.CreateSubKey("PrimS Ltd"))
                        configurationKey = company.CreateSubKey("CamMo");
                }

                return configurationKey;
            }
        }

        public void Load()
        {
            // Every lookup calls GetValueNames again, so each setting costs a separate registry
            // read. Int settings are cast directly, relying on Save having stored them as DWORD
            // values.
            if(ConfigurationKey.GetValueNames().Any(o => o == "CameraUrl"))
                CameraUrl = ConfigurationKey.GetValue("CameraUrl").ToString();
            else
                CameraUrl = "http://192.168.31.110/img/video.mjpeg";

            if (ConfigurationKey.GetValueNames().Any(o => o == "AlertPercentage"))
                AlertPercentage = (int)ConfigurationKey.GetValue("AlertPercentage");
            else
                AlertPercentage = 8;

            if (ConfigurationKey.GetValueNames().Any(o => o == "Threshold"))
                Threshold = (int)ConfigurationKey.GetValue("Threshold");
            else
                Threshold = 40;

            if (ConfigurationKey.GetValueNames().Any(o => o == "RecordedFileLength"))
                RecordedFileLength = (int)ConfigurationKey.GetValue("RecordedFileLength");
            else
                RecordedFileLength = 15;

            if (ConfigurationKey.GetValueNames().Any(o => o == "RetentionDays"))
                RetentionDays = (int)ConfigurationKey.GetValue("RetentionDays");
            else
                RetentionDays = 1;

            // The helper returns a string when the value exists and the default otherwise, so
            // ToString is needed in both cases.
            Username = GetConfigurationKeyOrDefault("Username", "admin").ToString();
            Password = GetConfigurationKeyOrDefault("Password", "admin").ToString();

            if (ConfigurationKey.GetValueNames().Any(o => o == "SavePath"))
                SavePath = ConfigurationKey.GetValue("SavePath").ToString();
            else
                SavePath = @"\\fileserver.example\medialibrary\CamMo";

            if (ConfigurationKey.GetValueNames().Any(o => o == "SendAlertTo"))
                SendAlertTo = ConfigurationKey.GetValue("SendAlertTo").ToString();
            else
                SendAlertTo = "cammo@mail.example";
            if (ConfigurationKey.GetValueNames().Any(o => o == "SendAlertFrom"))
                SendAlertFrom = ConfigurationKey.GetValue("SendAlertFrom").ToString();
            else
                SendAlertFrom = "cammo@mail.example";
            if (ConfigurationKey.GetValueNames().Any(o => o == "SmtpServer"))
                SmtpServer = ConfigurationKey.GetValue("SmtpServer").ToString();
            else
                SmtpServer = "smtp.example";
            SmtpUsername = GetConfigurationKeyOrDefault("SmtpUsername", "").ToString();
            SmtpPassword = GetConfigurationKeyOrDefault("SmtpPassword", "").ToString();
            // Save writes bools with SetValue, which stores their text form, so bool.Parse reads
            // back the "True" or "False" it wrote.
            SmtpIsAuthenticated = bool.Parse(GetConfigurationKeyOrDefault("SmtpIsAuthenticated", "false").ToString());

            // The two event-raising switches are set last, so any handler they trigger already
            // sees every other setting loaded.
            if (ConfigurationKey.GetValueNames().Any(o => o == "EmailAlerts"))
                EmailAlerts = bool.Parse(ConfigurationKey.GetValue("EmailAlerts").ToString());
            else
                EmailAlerts = false;

            if (ConfigurationKey.GetValueNames().Any(o => o == "RecordMotionEvents"))
                RecordMotionEvents = bool.Parse(ConfigurationKey.GetValue("RecordMotionEvents").ToString());
            else
                RecordMotionEvents = false;
        }

        /// <summary>
        /// Returns the stored value converted to a string, or defaultValue unchanged when the name
        /// is absent; a stored DWORD therefore comes back as its decimal text.
        /// </summary>
        private object GetConfigurationKeyOrDefault(string key, object defaultValue)
        {
            if(ConfigurationKey.GetValueNames().Any(o => o == key))
                return ConfigurationKey.GetValue(key).ToString();

            return defaultValue;
        }

        public void Save()
        {
            // Int properties are stored as DWORD values and every other type as its string form. A
            // null string property makes SetValue throw, and any settings already written stay
            // written.
            ConfigurationKey.SetValue("CameraUrl", CameraUrl);
            ConfigurationKey.SetValue("AlertPercentage", AlertPercentage);
            ConfigurationKey.SetValue("Threshold", Threshold);
            ConfigurationKey.SetValue("Username", Username);
            ConfigurationKey.SetValue("Password", Password);
            ConfigurationKey.SetValue("SavePath", SavePath);
            ConfigurationKey.SetValue("RetentionDays", RetentionDays);
            ConfigurationKey.SetValue("EmailAlerts", EmailAlerts);
            ConfigurationKey.SetValue("RecordMotionEvents", RecordMotionEvents);
            ConfigurationKey.SetValue("SendAlertFrom", SendAlertFrom);
            ConfigurationKey.SetValue("SendAlertTo", SendAlertTo);
            ConfigurationKey.SetValue("SmtpServer", SmtpServer);
            ConfigurationKey.SetValue("RecordedFileLength", RecordedFileLength);
            ConfigurationKey.SetValue("SmtpIsAuthenticated", SmtpIsAuthenticated);
            ConfigurationKey.SetValue("SmtpUsername", SmtpUsername);
            ConfigurationKey.SetValue("SmtpPassword", SmtpPassword);
        }
    }
}
