/*
 * Checks the settings store against the current user's registry key, where every value must
 * survive a round trip through separate instances. The constructor clears the key before each
 * test, so anything a test reads back comes from its own writes or from the defaults. The
 * change-event tests show when the two switches notify subscribers, both on assignment and during
 * Load. The last test shows that Load reads a stored value with a cast rather than by parsing it,
 * so a wrongly typed value stops loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using PrimS.CamMo;
using Xunit;

// The tests share the registry key and the dialogs, so none of them run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrimS.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this deletion runs before each one.
        /// Passing false means a key that is already absent is not an error.
        /// </summary>
        public ConfigurationTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\PrimS Ltd\CamMo", false);
        }

        [Fact]
        public void LoadOnAnEmptyKeyGivesEveryDefault()
        {
            var configuration = new Configuration();
            configuration.Load();

            Assert.Equal("http://192.168.31.110/img/video.mjpeg", configuration.CameraUrl);
            Assert.Equal(8, configuration.AlertPercentage);
            // AlarmLevel is AlertPercentage as a fraction: 8 percent reads as 0.08.
            Assert.Equal(0.08, configuration.AlarmLevel);
            Assert.Equal(40, configuration.Threshold);
            Assert.Equal(15, configuration.RecordedFileLength);
            // The milliseconds value follows from the minutes: 15 × 60 × 1000 = 900000.
            Assert.Equal(900000, configuration.RecordedFileLengthMilliseconds);
            Assert.Equal(1, configuration.RetentionDays);
            Assert.Equal("admin", configuration.Username);
            Assert.Equal("admin", configuration.Password);
            Assert.Equal(@"\\fileserver.example\medialibrary\CamMo", configuration.SavePath);
            Assert.Equal("cammo@mail.example", configuration.SendAlertTo);
            Assert.Equal("cammo@mail.example", configuration.SendAlertFrom);
            Assert.Equal("smtp.example", configuration.SmtpServer);
            // The SMTP credentials default to empty strings, not null.
            Assert.Equal("", configuration.SmtpUsername);
            Assert.Equal("", configuration.SmtpPassword);
            Assert.False(configuration.SmtpIsAuthenticated);
            Assert.False(configuration.EmailAlerts);
            Assert.False(configuration.RecordMotionEvents);
        }

        [Fact]
        public void SaveThenLoadGivesEveryValueBack()
        {
            // The values are written from a separate instance, so the reads below can only come
            // from the registry key, not from memory.
            new Configuration
            {
                CameraUrl = "http://camera.test/video.mjpeg",
                AlertPercentage = 12,
                Threshold = 55,
                RecordedFileLength = 5,
                RetentionDays = 7,
                Username = "viewer",
                Password = "secret",
                SavePath = "/tmp/cammo",
                SendAlertTo = "to@mail.test",
                SendAlertFrom = "from@mail.test",
                SmtpServer = "smtp.test",
                SmtpUsername = "smtpuser",
                SmtpPassword = "smtppass",
                SmtpIsAuthenticated = true,
                EmailAlerts = true,
                RecordMotionEvents = true,
            }.Save();

            var configuration = new Configuration();
            configuration.Load();

            Assert.Equal("http://camera.test/video.mjpeg", configuration.CameraUrl);
            Assert.Equal(12, configuration.AlertPercentage);
            Assert.Equal(55, configuration.Threshold);
            Assert.Equal(5, configuration.RecordedFileLength);
            Assert.Equal(7, configuration.RetentionDays);
            Assert.Equal("viewer", configuration.Username);
            Assert.Equal("secret", configuration.Password);
            Assert.Equal("/tmp/cammo", configuration.SavePath);
            Assert.Equal("to@mail.test", configuration.SendAlertTo);
            Assert.Equal("from@mail.test", configuration.SendAlertFrom);
            Assert.Equal("smtp.test", configuration.SmtpServer);
            Assert.Equal("smtpuser", configuration.SmtpUsername);
            Assert.Equal("smtppass", configuration.SmtpPassword);
            Assert.True(configuration.SmtpIsAuthenticated);
            Assert.True(configuration.EmailAlerts);
            Assert.True(configuration.RecordMotionEvents);
        }

        [Fact]
        public void ChangeEventsFireOnceOnARealChange()
        {
            var configuration = new Configuration();
            var emailAlerts = new List<bool>();
            var recordMotionEvents = new List<bool>();
            configuration.OnEmailAlertChanged += (sender, e) => emailAlerts.Add(e.Value);
            configuration.OnRecordMotionEventsChanged += (sender, e) => recordMotionEvents.Add(e.Value);

            // Assigning the same value twice must fire only once, so EmailAlerts is recorded once.
            // RecordMotionEvents really changes both times and is recorded twice.
            configuration.EmailAlerts = true;
            configuration.EmailAlerts = true;
            configuration.RecordMotionEvents = true;
            configuration.RecordMotionEvents = false;

            Assert.Equal(new[] { true }, emailAlerts);
            Assert.Equal(new[] { true, false }, recordMotionEvents);
        }

        [Fact]
        public void LoadOfAStoredTrueNotifiesASubscriber()
        {
            // Loading first keeps every other stored value at its default, so only the e-mail
            // switch is saved as true.
            var saved = new Configuration();
            saved.Load();
            saved.EmailAlerts = true;
            saved.Save();

            var configuration = new Configuration();
            var emailAlerts = new List<bool>();
            var recordMotionEvents = new List<bool>();
            configuration.OnEmailAlertChanged += (sender, e) => emailAlerts.Add(e.Value);
            configuration.OnRecordMotionEventsChanged += (sender, e) => recordMotionEvents.Add(e.Value);
            // Load raises the e-mail event because the stored true differs from the fresh
            // instance's false. The motion switch, stored as false, raises nothing.
            configuration.Load();

            Assert.Equal(new[] { true }, emailAlerts);
            Assert.Empty(recordMotionEvents);
        }

        [Fact]
        public void SavePathDirectoryInfoCreatesTheFolder()
        {
            // A fresh Guid-named folder under the temp path rules out a folder left by an earlier
            // run. Both it and the CamMo folder inside it have to be created.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "CamMo");
            var configuration = new Configuration { SavePath = path };

            // Reading the property alone creates the folder, including its missing parent.
            Assert.True(configuration.SavePathDirectoryInfo.Exists);
            Assert.True(Directory.Exists(path));
            // Deleting the Guid-named parent removes the created folder along with it.
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        [Fact]
        public void ATextValueForAnIntSettingMakesLoadThrow()
        {
            // Storing the number as text gives the key a string where Load expects an int. The
            // cast in Load then fails instead of parsing the text.
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\PrimS Ltd\CamMo").SetValue("Threshold", "40");

            Assert.Throws<InvalidCastException>(() => new Configuration().Load());
        }
    }
}
