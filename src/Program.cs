using System;
using System.Windows.Forms;

namespace _6to4_Card_Cleaner
{
    static class Program
    {
        /// <summary>
        /// No arguments opens the form; /install [location], /uninstall and
        /// /uninstall /stage2 /True|/False "log" (as schedule's uninstall launches it) run in
        /// console mode, but for a stage 2 handed /False, which opens the form with the log.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Schedule_Form form = new Schedule_Form(false, false);
            if (args.Length == 0)
            {
                Application.Run(form);
            }
            else if (args[0] == "/install")
            {
                form.easy_set(true, false);
                form.schedule(1, args.Length > 1 ? args[1] : null, 0);
            }
            else if (args.Length > 3 && args[1] == "/stage2")
            {
                Boolean console = args[2] == "/True";
                form.easy_set(console, false);
                form.Controls["textBox"].Text = args[3];
                form.stage2();
                if (!console)
                    Application.Run(form);
            }
            else if (args[0] == "/uninstall")
            {
                form.easy_set(true, false);
                form.schedule(2, null, 0);
            }
        }
    }
}
