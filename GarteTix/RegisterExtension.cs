using System.Reflection;
using Microsoft.Win32;

namespace GarteTix
{
    /// <summary>
    /// Registers the project file extension .Alligator for the current user, so that opening such
    /// a file starts this program with the file as its one argument (the start-up code opens a
    /// single ".alligator" argument as a project).
    /// </summary>
    public class RegisterExtension
    {
        public RegisterExtension()
        {
        }

        public void Create_Alligator_FileAssociation()
        {
            string exe = Assembly.GetEntryAssembly().Location;
            using (RegistryKey ext = Registry.CurrentUser.CreateSubKey(@"Software\Classes\.Alligator"))
            {
                ext.SetValue("", "GarteTix.Project");
            }
            using (RegistryKey type = Registry.CurrentUser.CreateSubKey(@"Software\Classes\GarteTix.Project"))
            {
                type.SetValue("", "Project");
                using (RegistryKey icon = type.CreateSubKey("DefaultIcon"))
                {
                    icon.SetValue("", "\"" + exe + "\",0");
                }
                using (RegistryKey command = type.CreateSubKey(@"shell\open\command"))
                {
                    command.SetValue("", "\"" + exe + "\" \"%1\"");
                }
            }
        }
    }
}
