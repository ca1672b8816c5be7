using Microsoft.Win32;
using Label = System.Windows.Forms.Label;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2806_10.Generator
{
    /// <summary>
    /// Stores the license of the registration wizard for the engine.
    /// </summary>
    public class LicenseGenerator : GeneratorBase
    {
        /// <summary>
        /// The engine's HKLM key, which the packages open to find the wizard.
        /// </summary>
        public const string EngineKey = @"SOFTWARE\IT Hit\WebDAV Server Engine .NET";

        public override bool Generate(object view)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(EngineKey))
            {
                key.SetValue("License", Params.License);
            }
            ((Label)view).Text = "The license is saved.";
            return true;
        }
    }
}
