/*
 * Drives Schedule_Form in console mode against a stub schtasks, reached through WINDIR and PATH,
 * that keeps its tasks under SCHTASKS_DIR. Each test gets its own temporary folder holding that
 * task folder and a fresh LOCALAPPDATA, and answers console questions through Console.SetIn. The
 * tests cover schedule modes 0 (scan: 0 without the task, 1 with it), 1 (install) and 2
 * (uninstall), plus stage2. The helpers read back what was scheduled by asking the stub for the
 * task as XML.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace _6to4_Card_Cleaner.Tests
{
    /// <summary>
    /// Runs Schedule_Form in console mode against stubs/system32/schtasks, each test with its own
    /// task folder and LOCALAPPDATA.
    /// </summary>
    public class Schedule_FormTests : IDisposable
    {
        /// <summary>
        /// Climbs four levels from the directory the test binaries run from to reach the stubs
        /// folder.
        /// </summary>
        static readonly String stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
        private String temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private String appdata;
        private Schedule_Form form;

        static Schedule_FormTests()
        {
            // Runs once, before any test, so every form sees the stub Windows folder.
            Environment.SetEnvironmentVariable("WINDIR", stubs);
            // Putting stubs/system32 first makes a schtasks looked up by name resolve to the stub
            // before any real one.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "system32") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public Schedule_FormTests()
        {
            appdata = Path.Combine(temp, "appdata");
            Directory.CreateDirectory(appdata);
            // xUnit builds a new instance for each test and runs one class's tests one at a time,
            // so these process-wide variables hold one test's folders at a time.
            Environment.SetEnvironmentVariable("LOCALAPPDATA", appdata);
            Environment.SetEnvironmentVariable("SCHTASKS_DIR", Path.Combine(temp, "tasks"));
            form = new Schedule_Form(false, false);
            // The first true selects console mode, as Program does for /install and /uninstall.
            form.easy_set(true, false);
        }

        public void Dispose()
        {
            // Recursive, so it also removes the stub's task folder and any installed copies.
            Directory.Delete(temp, true);
        }

        private static String schtasks(String arguments)
        {
            Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.FileName = Path.Combine(stubs, "system32", "schtasks");
            process.StartInfo.Arguments = arguments;
            process.Start();
            // Output is read to the end before waiting, so a full pipe cannot block the stub while
            // this side waits for it to exit.
            String output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        private static String task_command()
        {
            XmlDocument task = new XmlDocument();
            task.LoadXml(schtasks(@"/query /TN ""6to4 Card Cleaner"" /XML"));
            // Takes the first Command element anywhere in the task XML and throws if there is
            // none.
            return task.SelectSingleNode("//Command").InnerText;
        }

        [Fact]
        public void Scan_answers_whether_the_task_is_there()
        {
            Assert.Equal(0, form.schedule(0, null, 0));
            schtasks(@"/create /TN ""6to4 Card Cleaner"" /TR ""somewhere""");
            Assert.Equal(1, form.schedule(0, null, 0));
        }

        [Fact]
        public void Install_copies_the_program_and_schedules_the_copy()
        {
            // Answers y to the question the install asks on the console.
            Console.SetIn(new StringReader("y\n"));
            Assert.Equal(1, form.schedule(1, null, 0));
            Assert.True(File.Exists(Path.Combine(appdata, "6to4 Card Cleaner", "6to4 card remover.exe")));
            Assert.Equal(appdata + @"\6to4 Card Cleaner\6to4 card remover.exe", task_command());
        }

        [Fact]
        public void Install_answered_no_schedules_nothing()
        {
            Console.SetIn(new StringReader("n\n"));
            Assert.Equal(0, form.schedule(1, null, 0));
            Assert.Equal(0, form.schedule(0, null, 0));
        }

        [Fact]
        public void Install_into_a_folder_needs_the_trailing_backslash()
        {
            String folder = Path.Combine(temp, "folder");
            Directory.CreateDirectory(folder);
            // Without the trailing backslash, install returns 2 and copies nothing into the
            // folder.
            Assert.Equal(2, form.schedule(1, folder, 0));
            Assert.Empty(Directory.GetFiles(folder));

            Console.SetIn(new StringReader("y\n"));
            Assert.Equal(1, form.schedule(1, folder + @"\", 0));
            Assert.True(File.Exists(Path.Combine(folder, "6to4 card remover.exe")));
            Assert.Equal(folder + @"\6to4 card remover.exe", task_command());
        }

        [Fact]
        public void Stage2_removes_the_task_and_the_scheduled_file()
        {
            String scheduled = Path.Combine(temp, "6to4 card remover.exe");
            File.WriteAllText(scheduled, "");
            schtasks(@"/create /TN ""6to4 Card Cleaner"" /TR """ + scheduled + @"""");
            Assert.True(form.stage2());
            Assert.False(File.Exists(scheduled));
            Assert.Equal(0, form.schedule(0, null, 0));
        }

        [Fact]
        public void Uninstall_replaces_a_leftover_uninstaller_copy()
        {
            String scheduled = Path.Combine(temp, "6to4 card remover.exe");
            File.WriteAllText(scheduled, "scheduled");
            File.WriteAllText(Path.Combine(appdata, "6to4 Card Cleaner.exe"), "leftover");
            schtasks(@"/create /TN ""6to4 Card Cleaner"" /TR """ + scheduled + @"""");
            // Closes the dialog that asks to hand over to stage 2, which answers it as a no.
            new Thread(() =>
            {
                // Polls every 50 ms until some form is open and shown.
                while (Application.OpenForms.Count == 0 || !Application.OpenForms[0].Visible)
                    Thread.Sleep(50);
                Form dialog = Application.OpenForms[0];
                // BeginInvoke runs Close on the thread that owns the dialog.
                dialog.BeginInvoke(new MethodInvoker(dialog.Close));
            }) { IsBackground = true }.Start();
            Assert.Equal(2, form.schedule(2, null, 0));
            // The leftover copy now holds the scheduled file's contents, and the task is still
            // there.
            Assert.Equal("scheduled", File.ReadAllText(Path.Combine(appdata, "6to4 Card Cleaner.exe")));
            Assert.Equal(1, form.schedule(0, null, 0));
        }

        [Fact]
        public void Uninstall_without_a_task_removes_nothing()
        {
            Assert.False(form.stage2());
            // With no task to find, uninstall returns 0.
            Assert.Equal(0, form.schedule(2, null, 0));
        }
    }
}
