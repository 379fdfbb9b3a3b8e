using System;
using System.Windows.Forms;

namespace _6to4_Card_Cleaner
{
    public class MainApp
    {
        /// <summary>
        /// The OS check needs none of these settings.
        /// </summary>
        public MainApp(Boolean debug_mode, Boolean jank_remove, String option, Boolean option_flag)
        {
        }

        /// <summary>
        /// The install runs schtasks with /RL and /XML and writes under LOCALAPPDATA, which Windows
        /// NT 6.0 and later have. Any other system asks the user whether to go on anyway, in a
        /// MessageBox or, in console mode, on the console, where anything but y is a no.
        /// </summary>
        public Boolean os_check_go(Boolean console)
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform == PlatformID.Win32NT && os.Version.Major >= 6)
                return true;

            String question = "This program needs Windows NT 6.0 or later, continue anyway?";
            if (!console)
                return MessageBox.Show(question, "OS Version", MessageBoxButtons.YesNo) == DialogResult.Yes;

            Console.WriteLine(question + " (y/n)");
            String answer = Console.ReadLine();
            return answer != null && answer.Trim().ToLower() == "y";
        }
    }
}
