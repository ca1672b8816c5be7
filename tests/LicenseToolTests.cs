/*
 * Runs the license tool's own Main from the 4.5.2806 wizard's bin folder, drives its window
 * through Setup.Ui, and reads the License value it leaves under the engine key in HKLM.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace GalsaZa.Tests
{
    /// <summary>
    /// SetGalsaZaWebDAVServerLicense.exe through its own Main, installed beside the wizard.
    /// </summary>
    public class LicenseToolTests
    {
        private static int Run(params string[] args)
        {
            // Path.Combine inside Setup.Main keeps this rooted path as given, so the tool is
            // loaded from the install folder and not from the build's bin folder.
            return Setup.Main(Path.Combine(Setup.WizardBin("4.5.2806"), "SetGalsaZaWebDAVServerLicense.exe"), args);
        }

        private static object StoredLicense()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Setup.EngineKey))
            {
                return key.GetValue("License");
            }
        }

        [Fact]
        public void NoCommandReturnsOneAndAnyOtherZero()
        {
            Setup.Install();
            Assert.Equal(1, Run());
            Assert.Equal(0, Run("help"));
        }

        [Fact]
        public void PastedLicenseIsStoredOnFinish()
        {
            Setup.Install();
            int result = -1;
            var boxes = Setup.Ui(() => result = Run("license"), form =>
            {
                // Single() also asserts that the window has exactly one text box.
                Setup.All(form).OfType<TextBox>().Single().Text = "LICENSE-1234";
                Setup.Click(form, "Finish");
            });
            Assert.Equal(0, result);
            Assert.Empty(boxes);
            Assert.Equal("LICENSE-1234", StoredLicense());
        }

        [Fact]
        public void EmptyLicenseIsRefusedAndNothingStored()
        {
            Setup.Install();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Setup.EngineKey))
            {
                // With throwOnMissingValue false this does nothing when no license is stored, so
                // the null check below shows that the refused Finish wrote nothing.
                key.DeleteValue("License", false);
            }
            bool stayed = false;
            // The first step clicks Finish with the box empty, and Setup.Ui reads and closes the
            // message box that follows. The window is still open, so it gets the second step,
            // which records whether the text box is still shown and then closes the window.
            var boxes = Setup.Ui(() => Run("license"), form => Setup.Click(form, "Finish"), form =>
            {
                stayed = Setup.All(form).OfType<TextBox>().Any();
                form.Close();
            });
            Assert.Equal(new[] { "Please paste the license." }, boxes);
            Assert.True(stayed);
            Assert.Null(StoredLicense());
        }
    }
}
