/*
 * Supplies the shared test harness. Ui queues each test onto one background STA thread with a
 * WinForms synchronization context, and offers helpers that pump messages, wait on conditions,
 * select rows, click tool bar buttons and call protected event methods. Dialogs answers modal
 * message boxes from a timer on that same thread, and App starts the example program on a fresh
 * server and shows its main form. Receiver records the framework actions sent to modules that only
 * tests register. Since the thread and static state are shared, test parallelization is disabled
 * for the assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Example;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.ServerCluster.Common;
using ServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// runs the tests on the UI thread and pumps its messages
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Pending tests; the UI thread takes them one at a time in the order added, for the life
        /// of the process.
        /// </summary>
        private static readonly BlockingCollection<Action> s_tests = new BlockingCollection<Action>();

        /// <summary>
        /// Starts the single UI thread the first time Ui is used.
        /// </summary>
        static Ui()
        {
            Thread thread = new Thread(() =>
            {
                // With a WinForms context, continuations that capture it post back to this thread
                // and run while a test pumps.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action test in s_tests.GetConsumingEnumerable())
                    test();
            });
            // Background, so the endless consumer does not keep the test process alive.
            thread.IsBackground = true;
            // WinForms controls and the clipboard need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// runs the test on the UI thread (one for all tests: WinForms on Mono keeps to one)
        /// </summary>
        public static void Run(Action test)
        {
            // The exception is caught on the UI thread and rethrown on the caller's, so xunit
            // reports it as the test's own failure.
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                s_tests.Add(() =>
                {
                    try
                    {
                        test();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    // Set after the try so the caller is released whether the test passed or
                    // threw.
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Processes window messages for at least the given time, sleeping 5 ms per round; the
        /// do-while pumps once even for zero.
        /// </summary>
        public static void Pump(int milliseconds = 100)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            do
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            while (DateTime.Now < end);
        }

        /// <summary>
        /// Pumps in 20 ms steps until the condition holds or ten seconds pass, then asserts it once
        /// more so a timeout fails with the given description.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
                Pump(20);
            Assert.True(condition(), "timed out waiting for " + what);
        }

        /// <summary>
        /// the list of a panel
        /// </summary>
        public static ctrlBaseTreeList<NewEventArgs<Document>> List(Control panel)
        {
            return ((ITreeListHost<NewEventArgs<Document>>)panel).TreeList;
        }

        /// <summary>
        /// the names shown in a list, in order
        /// </summary>
        public static string[] Names(ctrlBaseTreeList<NewEventArgs<Document>> list)
        {
            return list.Nodes.Where(n => n.Visible).Select(n => (string)n.GetValue(DocumentColumns.Name)).ToArray();
        }

        /// <summary>
        /// selects the rows of the names as a user would
        /// </summary>
        public static void Select(ctrlBaseTreeList<NewEventArgs<Document>> list, params string[] names)
        {
            // Selects every node whose name is among those given, then pumps so selection handlers
            // such as the preview run.
            list.Selection.Set(list.Nodes.Where(n => names.Contains((string)n.GetValue(DocumentColumns.Name))));
            Pump();
        }

        /// <summary>
        /// the tool bar button of the caption
        /// </summary>
        public static ToolStripItem Button(Control panel, string caption)
        {
            // Searches the tool strips one level below the panel's direct children and takes the
            // first item with the caption; First throws when none has it.
            return panel.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<ToolStrip>()).SelectMany(s => s.Items.Cast<ToolStripItem>()).First(i => i.Text == caption);
        }

        public static void Click(Control panel, string caption)
        {
            Button(panel, caption).PerformClick();
            Pump();
        }

        /// <summary>
        /// calls a protected method of a control, as its event would
        /// </summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            // The method is found on Control, so only Control's own non-public methods can be
            // named; invoking it still dispatches to the control's override. Pumping afterwards
            // lets posted work finish.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
            Pump();
        }
    }

    /// <summary>
    /// answers the message boxes that open, in order, as a user pressing the buttons would
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        /// <summary>
        /// Answers still to give; once empty, Cancel is used.
        /// </summary>
        private readonly Queue<DialogResult> m_answers;
        /// <summary>
        /// A WinForms timer ticks on the UI thread, so it keeps firing inside the message loop of a
        /// modal box.
        /// </summary>
        private readonly System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer { Interval = 30 };

        public Dialogs(params DialogResult[] answers)
        {
            m_answers = new Queue<DialogResult>(answers);
            m_timer.Tick += delegate { Answer(); };
            m_timer.Start();
        }

        /// <summary>
        /// the texts of the message boxes answered
        /// </summary>
        public List<string> Texts { get; } = new List<string>();

        private void Answer()
        {
            // ToArray snapshots the matching forms, because clicking a button closes its box and
            // changes Application.OpenForms.
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.GetType().Name == "MessageForm").ToArray())
            {
                // Recorded before answering, so Texts keeps the order in which boxes were
                // answered.
                Texts.Add(box.Controls.OfType<Label>().First().Text);
                DialogResult answer = m_answers.Count > 0 ? m_answers.Dequeue() : DialogResult.Cancel;
                // Clicks the button whose DialogResult matches the queued answer, else the box's
                // first button; for example, an OK queued for a Yes/No box presses whichever
                // button comes first.
                Button button = box.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<Button>()).FirstOrDefault(b => b.DialogResult == answer)
                                ?? box.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<Button>()).First();
                button.PerformClick();
            }
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }
    }

    /// <summary>
    /// the example program started on a new server, its main form shown and loaded
    /// </summary>
    internal sealed class App : IDisposable
    {
        private App()
        {
            LanguageService.Language = LanguageService.DefaultLanguage;
            Server = Program.Start();
            Form = new MainForm();
            Global.FrmMain = Form;
            Form.Show();
            // Waits until each log shows four rows and each list two; the description carries the
            // current counts for the timeout message.
            Ui.WaitFor(() => Form.LogG.TreeList.Nodes.Count == 4 && Form.LogP.TreeList.Nodes.Count == 4 && Form.ListG.TreeList.Nodes.Count == 2 && Form.ListP.TreeList.Nodes.Count == 2, "the panels to load " + Form.LogG.TreeList.Nodes.Count + Form.LogP.TreeList.Nodes.Count + Form.ListG.TreeList.Nodes.Count + Form.ListP.TreeList.Nodes.Count);
        }

        public ServerStub Server { get; private set; }

        public IEntityItem Entity(EntityType entityType, int id)
        {
            return Server.GetEntityItem(new EntityBase(entityType, id));
        }

        /// <summary>
        /// a new document of the login user on the server
        /// </summary>
        public NewEventArgs<Document> AddDocument(ItemType itemType, int id, string name)
        {
            Document document = new Document(itemType, id, name, new DateTime(2026, 12, id));
            // Stored on the server under the login user; the returned args carry the same document
            // and user, ready for a created action.
            Server.Items<Document>(itemType).Add(document, Program.LoginUserId);
            return new NewEventArgs<Document>(document, Program.LoginUserId, true);
        }
        public MainForm Form { get; private set; }

        public static App Start()
        {
            return new App();
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            // A short pump lets close and dispose messages run before the next test starts.
            Ui.Pump(20);
        }
    }
}

namespace Tests
{
    /// <summary>
    /// a module that only a test needs: records the actions it gets
    /// </summary>
    public abstract class Receiver : PELDEBEX.Client.Framework.BaseUserControl
    {
        public List<string> Keys { get; } = new List<string>();
        public List<EventArgs> Received { get; } = new List<EventArgs>();
        public List<object> Senders { get; } = new List<object>();

        /// <summary>
        /// Registers a handler for the key that records key, args and sender, and returns null.
        /// </summary>
        protected void Handle<T, K>(K key)
        {
            AddSupportedAction<T, K>(key, (k, sender, e) =>
            {
                Keys.Add(k);
                Received.Add(e);
                Senders.Add(sender);
                return null;
            });
        }

        /// <summary>
        /// registers the module and creates its instance
        /// </summary>
        public static T Start<T>(string module) where T : Receiver, new()
        {
            // Registers T under the module name, then creates the instance.
            PELDEBEX.Client.Framework.ModuleInfoCollection.InstanceOf().Add(module, typeof(T));
            return new T();
        }
    }

    public class BackgroundManager : Receiver
    {
        public BackgroundManager()
        {
            // Records requests under these two keys; ItemEventTests reads their request types.
            Handle<object, string>("Background.SupportedKeys.AddRequests");
            Handle<object, string>(PELDEBEX.Client.Framework.ActionConstant.Request);
        }
    }
}
