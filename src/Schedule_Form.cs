/*
 * Manages a Windows scheduled task named "6to4 Card Cleaner" by running schtasks: it checks
 * whether the task exists, installs it by copying the running executable and creating a monthly
 * task, and uninstalls it in two stages. The Scan and Action buttons each start a worker thread
 * that calls schedule_wrapper or action_wrapper, and these call schedule with a mode of 0 (query),
 * 1 (install) or 2 (uninstall), which answers 0, 1 or 2. The scan's answer is kept in isInstalled,
 * and that flag decides whether the next Action click installs or uninstalls. Every message goes
 * through write_textbox, write_statusbox and write_button_set, which move the call onto the UI
 * thread, or print to the console when public_console is set. The first uninstall stage copies the
 * task's executable into LOCALAPPDATA and starts it with /uninstall /stage2 arguments, and stage2
 * deletes the task and then the file its Command element names.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace _6to4_Card_Cleaner
{
    public partial class Schedule_Form : Form
    {
        /// <summary>
        /// When true, write_textbox prints to the console instead of the text box, and status and
        /// button updates are dropped; in this code only easy_set changes it.
        /// </summary>
        Boolean public_console = false;
        /// <summary>
        /// If this and public_console are both true, write_textbox discards the text entirely.
        /// </summary>
        private Boolean public_logger = false;
        /// <summary>
        /// Kept only so it can be passed to the MainApp that schedule builds for its OS check.
        /// </summary>
        private Boolean debug_internal;
        private Boolean jank_internal;
        /// <summary>
        /// Set by schedule_wrapper from the scan result; it stays false until a scan reports the
        /// task, so action_wrapper installs until then.
        /// </summary>
        Boolean isInstalled = false;
        public void easy_set(Boolean newconsole, Boolean output)
        {
            public_console = newconsole;
        }

        /// <summary>
        /// Returns false when schtasks reports the task is missing, when the deletion message does
        /// not match, or when deleting the file throws; it returns true once the task is deleted
        /// and the file is gone or no Command element was found.
        /// </summary>
        public Boolean stage2()
        {
            write_statusbox("Starting Stage 2");
            write_textbox("\r\nStarting Stage 2");
            string file_to_delete = null;
            Process command_process = new Process();

            command_process.StartInfo.UseShellExecute = false;
            command_process.StartInfo.RedirectStandardOutput = true;
            command_process.StartInfo.RedirectStandardError = true;
            command_process.StartInfo.FileName = "schtasks";
            // /XML makes schtasks print the whole task definition, so the path of the program the
            // task runs can be read from it.
            command_process.StartInfo.Arguments = @"/query /TN ""6to4 Card Cleaner"" /XML";
            command_process.StartInfo.CreateNoWindow = true;
            command_process.Start();
            String xml_data = command_process.StandardOutput.ReadToEnd();
            // Only this message on the error stream stops here; any other non-task output goes on
            // to the XML parse and the delete below.
            if (command_process.StandardError.ReadToEnd().Trim() == @"ERROR: The system cannot find the file specified.")
            {
                return false;
            }

            // The reader walks the schtasks output node by node, looking for the first element
            // named Command.
            XmlTextReader xmlReader = new XmlTextReader(new StringReader(xml_data));
            // With no resolver, the parser fetches no external DTDs or entities while reading the
            // schtasks output.
            xmlReader.XmlResolver = null;
            while(xmlReader.Read())
            {
                if (xmlReader.Name == "Command")
                {
                    // ReadString returns the element's text, which is the path the task runs; the
                    // loop stops at the first match.
                    file_to_delete = xmlReader.ReadString();
                    break;
                }
            }

            Process delete_process = new Process();
            delete_process.StartInfo.UseShellExecute = false;
            delete_process.StartInfo.RedirectStandardOutput = true;
            delete_process.StartInfo.FileName = "schtasks";
            delete_process.StartInfo.Arguments = @"/delete /TN ""6to4 Card Cleaner""";
            delete_process.StartInfo.CreateNoWindow = true;
            delete_process.Start();
            String return_param = delete_process.StandardOutput.ReadToEnd();
            // Success is judged by comparing the whole output, less the line breaks at its ends, to
            // one exact English message, so any difference in wording or language falls through
            // to the false branch.
            if (return_param.Trim() == @"SUCCESS: The scheduled task ""6to4 Card Cleaner"" was successfully deleted.")
            {
                write_statusbox("Stage 2 Completing");
                write_textbox("\r\nStage 2 Completing");
                try
                {
                    // If the XML had no Command element, file_to_delete stays null and only the
                    // task deletion decides the result.
                    if(file_to_delete != null)
                        File.Delete(file_to_delete);

                    return true;
                }
                catch
                {
                    // By this point the task is already deleted, so a false here means the task is
                    // gone but its executable may remain.
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Both flags are stored only so they can be forwarded to MainApp in schedule.
        /// </summary>
        public Schedule_Form(Boolean debug_mode, Boolean jank_remove)
        {
            InitializeComponent();
            debug_internal = debug_mode;
            jank_internal = jank_remove;
        }

        /// <summary>
        /// A null location means the default folder under LOCALAPPDATA, the text "default" in any
        /// case is turned into null, and any other path must end with a backslash. The return value
        /// is 0 for not installed or nothing done, 1 for installed, and 2 for an error or a
        /// declined uninstall.
        /// </summary>
        public short schedule(short install_status ,String location, int day)
        {
           
            switch (install_status)
            {
                case 0:
                // Any install_status other than 1 or 2 is handled as a plain query.
                default:
                    Process process = new Process();
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.FileName = "schtasks";
                    process.StartInfo.Arguments = @"/query /TN ""6to4 Card Cleaner""";
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();
                    // The code waits for schtasks to exit because only its exit code is used; any
                    // code other than 0 or 1 reaches the break and returns 0.
                    process.WaitForExit();

                    // Exit code 1 is taken to mean the task was not found, and 0 means it exists.
                    if (process.ExitCode == 1)
                    {                        
                        write_statusbox("Idle");
                        write_textbox("\r\nApp is not installed");
                        return 0;
                    }
                    else if (process.ExitCode == 0)
                    {                        
                        write_statusbox("Idle");
                        write_textbox("\r\nApp already installed");
                        return 1;
                    }                    
                    break;


                case 1:
                    if (location != null)
                    {
                        // The file name is appended directly, so "C:\Tools\" gives "C:\Tools\6to4
                        // card remover.exe"; without the trailing backslash the two would run
                        // together.
                        if (location.EndsWith(@"\"))
                        {
                            try
                            {
                                write_statusbox("Attempting to copy file to local system");
                                write_textbox("\r\nAttempting to copy file to local system");

                                string locationToCopy = location + @"6to4 card remover.exe";

                                FileInfo deleteFile = new FileInfo(locationToCopy);
                                // File.Copy without an overwrite flag throws if the target exists,
                                // so an earlier copy is deleted first.
                                if(deleteFile.Exists)
                                    deleteFile.Delete();

                                // The copy is the executable of the running process, so the task
                                // will start this same program.
                                String name = Process.GetCurrentProcess().MainModule.FileName;
                                try
                                {
                                    File.Copy(name, locationToCopy);
                                }
                                catch (IOException e)
                                {
                                    write_statusbox("Idle");
                                    write_textbox("\r\nError in writing files: " + e.ToString());
                                    return 2;
                                }

                                write_statusbox("Setting Windows to automaticly run program");
                                write_textbox("\r\nAttempting to copy file to local system");

                                String user_name = System.Environment.UserName;
                                // The task is created only if os_check_go returns true; otherwise
                                // the method falls through to the final return 0 even though the
                                // file was copied.
                                MainApp os_check = new MainApp(debug_internal, jank_internal, null, false);
                                if (os_check.os_check_go(public_console))
                                {
                                    Process ps = new Process();
                                    ps.StartInfo.UseShellExecute = false;
                                    ps.StartInfo.RedirectStandardOutput = true;
                                    ps.StartInfo.FileName = "schtasks";
                                    // The task runs as the current user on the first Sunday of
                                    // every month at the highest run level, launching the copied
                                    // file.
                                    ps.StartInfo.Arguments = @"/create /U """ + user_name + @""" /RU """ + user_name + @""" /SC MONTHLY /MO first /D SUN /TN ""6to4 Card Cleaner"" /TR """ + locationToCopy + @""" /RL HIGHEST";
                                    ps.StartInfo.CreateNoWindow = true;
                                    ps.Start();
                                    ps.StandardOutput.ReadToEnd();
                                    ps.WaitForExit();
                                    if (ps.ExitCode == 0)
                                    {                                        
                                        write_statusbox("Idle");
                                        write_textbox("\r\nInstall Complete");
                                        return 1;
                                    }
                                }
                            }
                            catch
                            {
                                write_textbox("Error writing install file.");
                                return 2;
                            }
                        }
                        else if(location.ToLower() == "default")
                            return schedule(install_status, null, day);
                        else
                        {
                            write_textbox("Error with install path, make sure it ends with a \\.");
                            return 2;
                        }
                    }
                    else
                    {
                        // The default install folder is LOCALAPPDATA\6to4 Card Cleaner\.
                        String programDir = System.Environment.GetEnvironmentVariable("LOCALAPPDATA") + @"\6to4 Card Cleaner\";
                        try
                        {
                            write_statusbox("Attempting to copy file to local system");
                            write_textbox("\r\nAttempting to copy file to local system");

                            string locationToCopy = programDir + @"6to4 card remover.exe";

                            //Check if deafault directory exists
                            FileInfo deleteFile = new FileInfo(locationToCopy);
                            DirectoryInfo finalLocation = new DirectoryInfo(programDir);
                            // The folder is created if it is missing, because File.Copy does not
                            // create directories.
                            if (!finalLocation.Exists)
                                finalLocation.Create();
                            if (deleteFile.Exists)
                                deleteFile.Delete();

                            String name = Process.GetCurrentProcess().MainModule.FileName;
                            try
                            {
                                File.Copy(name, locationToCopy);
                            }
                            catch (IOException e)
                            {
                                write_statusbox("Idle");
                                write_textbox("\r\nError in writing files: " + e.ToString());
                                return 2;
                            }

                            write_statusbox("Setting Windows to automaticly run program");
                            write_textbox("\r\nAttempting to copy file to local system");

                            String user_name = System.Environment.UserName;
                            MainApp os_check = new MainApp(debug_internal, jank_internal, null, false);
                            if (os_check.os_check_go(public_console))
                            {
                                Process ps = new Process();
                                ps.StartInfo.UseShellExecute = false;
                                ps.StartInfo.RedirectStandardOutput = true;
                                ps.StartInfo.RedirectStandardError = true;
                                ps.StartInfo.FileName = "schtasks";
                                ps.StartInfo.Arguments = @"/create /U """ + user_name + @""" /RU """ + user_name + @""" /SC MONTHLY /MO first /D SUN /TN ""6to4 Card Cleaner"" /TR """ + locationToCopy + @""" /RL HIGHEST";
                                ps.StartInfo.CreateNoWindow = true;
                                ps.Start();
                                ps.StandardError.ReadToEnd();
                                ps.StandardOutput.ReadToEnd();
                                ps.WaitForExit();
                                if (ps.ExitCode == 0)
                                {                                    
                                    write_statusbox("Idle");
                                    write_textbox("\r\nInstall Complete");
                                    return 1;
                                }
                            }
                            else
                            {
                                write_textbox("\r\nOS Version error...");
                            }
                        }
                        catch
                        {
                            write_textbox("Error writing install file.");
                            return 2;
                        }

                        // Reached when the OS check fails or schtasks exits non-zero, so the
                        // rescan after an install shows Install again.
                        return 0;
                    }
                    break;

                case 2:
                    write_statusbox("Uninstalling...");
                    write_textbox("\r\nUninstalling");
                    // The stage-2 copy sits directly in LOCALAPPDATA under a different name from
                    // the installed file, so it is a separate file from the one named in the
                    // task's Command.
                    String local_remover_location = System.Environment.GetEnvironmentVariable("LOCALAPPDATA");
                    String system32 = System.Environment.GetEnvironmentVariable("WINDIR") + @"\system32\";
                    String self = local_remover_location + "\\6to4 Card Cleaner.exe";
                    
                    Process command_process = new Process();
                    command_process.StartInfo.UseShellExecute = false;
                    command_process.StartInfo.RedirectStandardOutput = true;
                    command_process.StartInfo.RedirectStandardError = true;
                    // This query uses the full system32 path, while the other schtasks calls rely
                    // on the normal executable search.
                    command_process.StartInfo.FileName = system32 + @"schtasks";
                    command_process.StartInfo.Arguments = @"/query /TN ""6to4 Card Cleaner"" /XML";
                    command_process.StartInfo.CreateNoWindow = true;
                    command_process.Start();
                    String xml_data = command_process.StandardOutput.ReadToEnd();
                    command_process.StandardError.ReadToEnd();
                    command_process.WaitForExit();
                    // A non-zero exit means the task was not found; that branch returns 0, which
                    // makes action_wrapper close the form.
                    if ( command_process.ExitCode == 0)
                    {
                        XmlTextReader xmlReader = new XmlTextReader(new StringReader(xml_data));
                        xmlReader.XmlResolver = null;
                        while (xmlReader.Read())
                        {
                            if (xmlReader.Name == "Command")
                            {
                                // File.Copy does not overwrite, so a copy left over from an
                                // earlier uninstall is removed first.
                                File.Delete(self);
                                // Copies the executable that the task runs to the stage-2
                                // location.
                                File.Copy(xmlReader.ReadString(), self);
                                write_statusbox("Starting uninstall stage 2");
                                write_textbox("\r\nStarting uninstall stage 2");
                                DialogResult dialogResult = MessageBox.Show("This program has to close to continue uninstall, Continue?", "Uninstall", MessageBoxButtons.YesNo);
                                if (dialogResult == DialogResult.Yes)
                                {
                                    Process restart_self = new Process();
                                    restart_self.StartInfo.UseShellExecute = true;
                                    restart_self.StartInfo.FileName = self;
                                    // A bool formats as True or False, and double quotes in the
                                    // log become single quotes so the log stays one quoted
                                    // argument; with public_console false and the log 'a "b"', the
                                    // arguments are /uninstall /stage2 /False "a 'b'".
                                    restart_self.StartInfo.Arguments = "/uninstall /stage2 /" + public_console + " \"" + textBox.Text.Replace("\"", "'") + "\"";
                                    restart_self.Start();
                                    // Returning 0 after the launch tells action_wrapper to close
                                    // this form.
                                    return 0;
                                }
                                else
                                {
                                    // The user declined, so 2 keeps the form open.
                                    return 2;
                                }

                            }
                        }                        
                    }
                    else
                    {                        
                        write_statusbox("Program not installed");
                        write_textbox("\r\nProgram not installed");
                        return 0;
                    }
                    // If the XML had no Command element, the loop ends here and the method returns
                    // 0, so the form closes with no stage 2 launched.
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Lets write_textbox and write_statusbox post themselves back onto the UI thread.
        /// </summary>
        private delegate void StringParameterDelegate(string value);

        /// <summary>
        /// Called from a worker thread, it reposts itself with BeginInvoke and returns without
        /// waiting. This marshalling comes before the console check, so console-mode writes also
        /// pass through the form's message loop. Text is appended with no separator, which is why
        /// callers begin their messages with "\r\n".
        /// </summary>
        private void write_textbox(String writedata)
        {
            if (this.textBox.InvokeRequired)
            {
                textBox.BeginInvoke(new StringParameterDelegate(write_textbox), new object[] { writedata });
                return;
            }
            if (!public_console)
            {
                // The exact text "SUPERCLEAN" empties the box instead of being appended, but only
                // in form mode.
                if (writedata == "SUPERCLEAN")
                {
                    textBox.Text = "";
                    return;
                }
                textBox.Text += writedata;
                return;
            }
            if (!public_logger)
            {
                Console.WriteLine(writedata);
                return;
            }
            return;
        }

        /// <summary>
        /// It checks textBox.InvokeRequired because all the form's controls belong to the same UI
        /// thread.
        /// </summary>
        private void write_statusbox(String writedata)
        {
            if (this.textBox.InvokeRequired)
            {
                textBox.BeginInvoke(new StringParameterDelegate(write_statusbox), new object[] { writedata });
                return;
            }
            if (public_console)
            {
                return;
            }
            else
            {
                writable_status.Text = writedata;
                return;
            }
        }

        private delegate void BoolParameterDelegate(Boolean value1, string value2);

        /// <summary>
        /// Disabling always puts the caption back to "Install", whatever ActionText is passed.
        /// </summary>
        private void write_button_set(Boolean ActionisActive, string ActionText)
        {
            if (this.textBox.InvokeRequired)
            {
                textBox.BeginInvoke(new BoolParameterDelegate(write_button_set), new object[] { ActionisActive, ActionText });
                return;
            }
            if (public_console)
            {
                return;
            }
            if (ActionisActive)
            {
                Action_Button.Enabled = true;
                Action_Button.Text = ActionText;
            }
            else
            {
                Action_Button.Enabled = false;
                Action_Button.Text = "Install";
            }             
        }

        /// <summary>
        /// Runs on a worker thread and only queries; a result of 0 enables the button as Install
        /// and 1 enables it as Uninstall.
        /// </summary>
        public void schedule_wrapper()
        {
            short install_status = schedule(0, null, 0);
            switch (install_status)
            {
                //Not Installed
                case 0:
                    write_button_set(true, "Install");
                    isInstalled = false;
                    break;
                //Installed
                case 1:
                    write_button_set(true, "Uninstall");
                    isInstalled = true;
                    break;
                default:
                    write_statusbox("Something went horribly wrong");
                    break;
            }
        }

        /// <summary>
        /// Installs or uninstalls on a background thread, as the scan found; after an install the
        /// scan runs again, and once an uninstall has handed over to stage 2 the form closes.
        /// </summary>
        public void action_wrapper()
        {
            // Close must run on the UI thread, so it is posted with BeginInvoke after an uninstall
            // returns 0.
            if (isInstalled)
            {
                if (schedule(2, null, 0) == 0)
                    BeginInvoke(new MethodInvoker(Close));
                return;
            }
            // The scan runs again after the install so that the button and isInstalled match what
            // schtasks now reports.
            schedule(1, null, 0);
            schedule_wrapper();
        }

        private void Action_Button_Click(object sender, EventArgs e)
        {
            // Each click starts a new thread, so the waits on schtasks do not freeze the form;
            // another click while one is running starts a second one.
            Thread childThread = new Thread(new ThreadStart(action_wrapper));
            childThread.Start();
        }

        private void Scan_Click(object sender, EventArgs e)
        {
            // Runs the query off the UI thread; the results reach the form through the BeginInvoke
            // helpers.
            Thread childThread = new Thread(new ThreadStart(schedule_wrapper));
            childThread.Start();
            return;
        }
    }    
}
