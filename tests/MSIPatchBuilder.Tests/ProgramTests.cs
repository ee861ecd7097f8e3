/*
 * Drives the program's Windows Forms windows from tests by running them on one shared STA thread
 * and steering them from a timer. RunWindows queues an action onto that thread and starts a 100 ms
 * timer whose tick callback looks at the open forms, clicks buttons and returns true once it has
 * closed the window. The action must return for RunWindows to finish, so each tick sequence has to
 * end by closing the window. The build tests answer any Question dialog and read the status label
 * once the action button reads Close. The other tests check the open-file history order and how
 * unhandled exceptions are written out and handled in client and server mode.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MSIPatchBuilder;
using Xunit;

namespace MSIPatchBuilder.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// The Build Progress windows run on one STA thread that makes the first control, since
        /// Mono's WindowsFormsSynchronizationContext posts to the thread that first made a control.
        /// </summary>
        static readonly BlockingCollection<Action> windowWork = StartWindowThread();

        /// <summary>
        /// A control is created on the new thread before ready is set, so that thread owns the
        /// synchronization context before any test queues work. The queue is never marked complete
        /// here, so the loop keeps waiting for actions and runs them one at a time.
        /// </summary>
        static BlockingCollection<Action> StartWindowThread()
        {
            BlockingCollection<Action> work = new BlockingCollection<Action>();
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = NewWindowThread(() =>
            {
                new Control().CreateControl();
                ready.Set();
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            // A background thread does not keep the process alive, so the test host can exit while
            // this loop still waits.
            thread.IsBackground = true;
            // Blocks until the control exists, so windowWork is only assigned once the thread is
            // ready.
            ready.WaitOne();
            return work;
        }

        static Thread NewWindowThread(ThreadStart start)
        {
            Thread thread = new Thread(start);
            // Must come before Start, since the apartment state cannot be changed once the thread
            // runs.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Runs the action on the window thread with a timer that calls tick until it returns true.
        /// </summary>
        static void RunWindows(Action action, Func<bool> tick)
        {
            // Written on the window thread before done is set, then checked on the test thread
            // after the wait, so an exception thrown by the action fails the test.
            Exception failure = null;
            ManualResetEvent done = new ManualResetEvent(false);
            windowWork.Add(() =>
            {
                // A Windows Forms timer ticks through the thread's message loop. Tick therefore
                // runs on the window thread and can touch controls directly, but only while the
                // action pumps messages, as ShowDialog or Application.Run do.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    if (tick())
                    {
                        timer.Stop();
                    }
                };
                timer.Start();
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    failure = exception;
                }
                // Runs even when the action threw, because the exception has already been caught.
                timer.Dispose();
                done.Set();
            });
            // If the action never returns, this fails after two minutes, but the window thread
            // stays blocked and work queued by later tests does not run.
            Assert.True(done.WaitOne(TimeSpan.FromMinutes(2)), "the window was not closed");
            Assert.Null(failure);
        }

        static Control Find(Form form, string name)
        {
            // Searches only the form's direct children, and Single throws unless exactly one
            // control has the name.
            return form.Controls.Find(name, false).Single();
        }

        /// <summary>
        /// Each row pairs the expected status text with a change to the project; an empty
        /// Manufacturer makes the build end as failed.
        /// </summary>
        public static TheoryData<string, Action<PatchBuilderConfiguration>> Projects = new TheoryData<string, Action<PatchBuilderConfiguration>>
        {
            { "Build complete", c => { } },
            { "Build failed", c => c.Manufacturer = "" },
        };

        /// <summary>
        /// Opens a saved project and builds it in the Build Progress window, as the program does; a
        /// failed build's error is then sent, which writes a mail with the build log attached.
        /// </summary>
        [Theory]
        [MemberData(nameof(Projects))]
        public void BuildProgressWindowBuildsASavedProject(string outcome, Action<PatchBuilderConfiguration> change)
        {
            Setups.NewUser();
            PatchBuilderConfiguration project = Setups.Project();
            change(project);
            // The project is saved and then reopened, so the build uses what Open reads back from
            // the file.
            string fileName = Path.Combine(Setups.NewFolder(), "project");
            PatchBuilderConfiguration.Save(project, fileName);
            string outbox = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MAPI Outbox")).FullName;
            // Counting the outbox files first lets the tick see when the error report has written
            // a new mail.
            int mails = Directory.GetFiles(outbox).Length;
            string status = null;

            RunWindows(() => new BuildProgress().Build(PatchBuilderConfiguration.Open(fileName)), () =>
            {
                // The Question dialog is found by its caption, and any question is answered Yes.
                Form question = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == "Question");
                Form window = Application.OpenForms.OfType<BuildProgress>().FirstOrDefault();
                if (question != null)
                {
                    question.Controls.OfType<Button>().Single(button => button.Text == "Yes").PerformClick();
                }
                else if (window != null && Find(window, "btnActionButton").Text == "Close")
                {
                    status = Find(window, "lblStatus8").Text;
                    // For a failed build, the report button is clicked on ticks until the outbox
                    // holds a new file; only then is the window closed.
                    if (outcome == "Build failed" && Directory.GetFiles(outbox).Length == mails)
                    {
                        // Clicked after this tick, since the question it asks is answered by a later tick.
                        window.BeginInvoke(new Action(((Button)Find(window, "btnReportBuildError")).PerformClick));
                        return false;
                    }
                    ((Button)Find(window, "btnActionButton")).PerformClick();
                    return true;
                }
                return false;
            });

            Assert.Equal(outcome, status);
            // The patch file, TestPatch.exe in the output folder, exists only after a complete
            // build.
            Assert.Equal(outcome == "Build complete", File.Exists(Path.Combine(project.PatchOutputDirectory, "TestPatch.exe")));
            if (outcome == "Build failed")
            {
                // The mail read is the last outbox file in name order.
                string mail = File.ReadAllText(Directory.GetFiles(outbox).OrderBy(name => name).Last());
                Assert.Contains("To: support@helpdesk.example", mail);
                Assert.Contains("filename=\"TestPatchLog.txt\"", mail);
            }
        }

        /// <summary>
        /// Cancel, clicked while the build runs, keeps the window open until the build has failed.
        /// </summary>
        [Fact]
        public void CancelKeepsTheBuildProgressWindowOpenUntilTheBuildFails()
        {
            Setups.NewUser();
            PatchBuilderConfiguration project = Setups.Project();
            // Output folder plus file name plus Log.txt, here TestPatchLog.txt.
            string logFile = Setups.LogFile(project);
            string[] log = new string[0];
            string status = null;

            RunWindows(() => new BuildProgress().Build(project), () =>
            {
                Form window = Application.OpenForms.OfType<BuildProgress>().FirstOrDefault();
                // Waiting for a first output item makes the cancel land after the build has
                // started.
                if (window == null || ((ListView)Find(window, "ltvOutput")).Items.Count == 0)
                {
                    return false;
                }
                Button action = (Button)Find(window, "btnActionButton");
                if (action.Text == "Cancel")
                {
                    // The tick clicks again on each later tick for as long as the button still
                    // reads Cancel.
                    action.PerformClick();
                    return false;
                }
                // The log file is written after the window has shown the build's end.
                log = File.Exists(logFile) ? File.ReadAllLines(logFile) : log;
                // Log lines are tab-separated; the test waits until the last one ends with the
                // failed status.
                if (log.Length == 0 || !log.Last().EndsWith("\tBuild failed"))
                {
                    return false;
                }
                status = Find(window, "lblStatus8").Text;
                action.PerformClick();
                return true;
            });

            Assert.Equal("Build failed", status);
            // The third field of the last two log lines must show the cancel recorded just before
            // the failure.
            Assert.Equal(new[] { "Build cancelled", "Build failed" }, log.Skip(log.Length - 2).Select(line => line.Split('\t')[2]));
        }

        [Fact]
        public void OpenFileHistoryListsTheFourNewestProjectsOnceEach()
        {
            // False means no exception if the key is missing; clearing it keeps earlier runs out
            // of the result.
            Registry.CurrentUser.DeleteSubKeyTree("MSIPatchBuilder\\ProjectHistory", false);
            OpenFileHistory history = new OpenFileHistory();
            foreach (string projectName in new[] { "a", "b", "c", "d", "e", "b" })
            {
                history.Add(projectName);
            }

            // Adding a, b, c, d, e, b gives b, e, d, c: newest first, the second b moved to the
            // front rather than listed twice, and a dropped because four remain. A fresh instance
            // reads the list back, so it is stored outside the object.
            Assert.Equal(new[] { "b", "e", "d", "c" }, new OpenFileHistory().History);
        }

        [Fact]
        public void ExceptionTextHoldsEachExceptionOutermostFirstWithItsFrames()
        {
            // Nested throws give the outer exception an inner one, each with its own stack trace.
            Exception caught = null;
            try
            {
                try
                {
                    throw new ArgumentException("inner");
                }
                catch (Exception innerException)
                {
                    throw new InvalidOperationException("outer", innerException);
                }
            }
            catch (Exception exception)
            {
                caught = exception;
            }

            var text = GlobalExceptionHandler.BuildTextDetails(caught, DateTime.Now);

            int outer = text.IndexOf("Exception of type InvalidOperationException: outer");
            int inner = text.IndexOf("Exception of type ArgumentException: inner");
            Assert.True(outer > 0 && inner > outer);
            // The result is indexed as lines; each exception's first frame is expected three lines
            // below its header and names this method, where both were thrown.
            Assert.StartsWith("MSIPatchBuilder.Tests.ProgramTests.ExceptionTextHoldsEachExceptionOutermostFirstWithItsFrames", text[outer + 3]);
            Assert.StartsWith("MSIPatchBuilder.Tests.ProgramTests.ExceptionTextHoldsEachExceptionOutermostFirstWithItsFrames", text[inner + 3]);
        }

        [Fact]
        public void ClientModeShowsAThreadExceptionInADialog()
        {
            // Client mode is expected to show the exception in an UnhandledExceptionDisplay
            // window.
            GlobalExceptionHandler.Initialize(GlobalExceptionHandler.Mode.Client);
            Form failing = null;
            string[] details = null;

            RunWindows(() =>
            {
                failing = new Form();
                failing.Load += delegate { throw new InvalidOperationException("client failure"); };
                failing.ShowDialog();
            }, () =>
            {
                UnhandledExceptionDisplay display = Application.OpenForms.OfType<UnhandledExceptionDisplay>().FirstOrDefault();
                if (display != null)
                {
                    details = ((ListBox)Find(display, "lbxDetails")).Items.Cast<string>().ToArray();
                    ((Button)Find(display, "btnClose")).PerformClick();
                    return false;
                }
                // Once the details have been read and the display closed, the failing form is
                // closed too, and the tick ends.
                failing.Close();
                return details != null;
            });

            Assert.Contains("Exception of type InvalidOperationException: client failure", details);
        }

        [Fact]
        public void ServerModeLogsAThreadExceptionToAFileAndEndsTheMessageLoop()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            int errorFiles = Directory.GetFiles(home, "MSIPatchBuilder error - *").Length;
            // Server mode is restored to Client in the finally block, so later tests see client
            // handling.
            GlobalExceptionHandler.Initialize(GlobalExceptionHandler.Mode.Server);
            try
            {
                // A thread of its own is used instead of the shared window thread, because server
                // mode ends the message loop; Join returning in time shows Application.Run came
                // back.
                Thread thread = NewWindowThread(() =>
                {
                    Form form = new Form();
                    form.Load += delegate { throw new InvalidOperationException("server failure"); };
                    Application.Run(form);
                });
                Assert.True(thread.Join(TimeSpan.FromMinutes(1)), "the message loop did not end");
            }
            finally
            {
                GlobalExceptionHandler.Initialize(GlobalExceptionHandler.Mode.Client);
            }

            // The newest error file by write time is read, and the count must have grown by
            // exactly one.
            string errorFile = Directory.GetFiles(home, "MSIPatchBuilder error - *").OrderBy(name => File.GetLastWriteTime(name)).Last();
            Assert.Equal(errorFiles + 1, Directory.GetFiles(home, "MSIPatchBuilder error - *").Length);
            Assert.Contains("Exception of type InvalidOperationException: server failure", File.ReadAllLines(errorFile));
        }
    }
}
