using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Example;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Language;
using ServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// runs a test on a UI thread of its own and pumps its messages
    /// </summary>
    internal static class Ui
    {
        public static void Run(Action test)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                try
                {
                    test();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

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

        public static void WaitFor(Func<bool> condition, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
                Pump(20);
            Assert.True(condition(), "timed out waiting for " + what);
        }

        /// <summary>
        /// calls a protected method of a control, as its event would
        /// </summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
            Pump();
        }
    }

    /// <summary>
    /// answers the message boxes that open, in order, as a user pressing the buttons would
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        private readonly Queue<DialogResult> m_answers;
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
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.GetType().Name == "MessageForm").ToArray())
            {
                Texts.Add(box.Controls.OfType<Label>().First().Text);
                DialogResult answer = m_answers.Count > 0 ? m_answers.Dequeue() : DialogResult.Cancel;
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
            Ui.WaitFor(() => Form.LogG.TreeList.Nodes.Count == 4 && Form.LogP.TreeList.Nodes.Count == 4 && Form.ListG.TreeList.Nodes.Count == 2 && Form.ListP.TreeList.Nodes.Count == 2, "the panels to load");
        }

        public ServerStub Server { get; private set; }
        public MainForm Form { get; private set; }

        public static App Start()
        {
            return new App();
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            Ui.Pump(20);
        }
    }
}
