using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using RenviRia.SharpWebBrowser;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bookmark.Tests {
    /// <summary>
    /// Does the browser's part for the tests: every text is its own key, and navigating records
    /// the url.
    /// </summary>
    class TestHost : ILangMgr, IMainControl {
        public string Navigated;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public TestHost() {
            Directory.CreateDirectory(Folder);
        }

        public string Get(string key) {
            return key;
        }

        public void WB_Navigate(string url) {
            Navigated = url;
        }

        public BookmarkManager Open() {
            return new BookmarkManager(Folder, this, this);
        }

        public string Config {
            get { return File.ReadAllText(Path.Combine(Folder, "Bookmark.config")); }
        }

        public static string[] Texts(ToolStripItemCollection items) {
            return items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
        }

        public static ToolStripMenuItem Item(ToolStripItemCollection items, string text) {
            return items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
        }

        /// <summary>
        /// Clicks the bookmark at the end of the path of menu texts and returns the url the host
        /// was asked to open.
        /// </summary>
        public string Click(BookmarkManager mgr, params string[] path) {
            Navigated = null;
            ToolStripItemCollection items = mgr.GetMenu(new ToolStrip());
            foreach (string text in path.Take(path.Length - 1)) {
                items = Item(items, text).DropDownItems;
            }
            Item(items, path.Last()).PerformClick();
            return Navigated;
        }

        /// <summary>
        /// Runs open, which shows a ManageDialog modally, and acts on the dialog once it is shown;
        /// the dialog is closed afterwards if act left it open.
        /// </summary>
        public static void Drive(Action open, Action<Form> act) {
            ExceptionDispatchInfo error = null;
            EventHandler idle = null;
            ThreadExceptionEventHandler thrown = (s, e) => error = error ?? ExceptionDispatchInfo.Capture(e.Exception);
            idle = (s, e) => {
                Form f = Application.OpenForms.OfType<ManageDialog>().FirstOrDefault();
                if (f == null) {
                    return;
                }
                Application.Idle -= idle;
                try {
                    act(f);
                } catch (Exception ex) {
                    error = error ?? ExceptionDispatchInfo.Capture(ex);
                }
                if (!f.IsDisposed && f.Visible) {
                    f.Close();
                }
            };
            // Closes whatever is still open when the dialog hangs, such as a message box nobody answers.
            System.Windows.Forms.Timer watchdog = new System.Windows.Forms.Timer { Interval = 20000 };
            watchdog.Tick += (s, e) => {
                watchdog.Stop();
                error = error ?? ExceptionDispatchInfo.Capture(new TimeoutException("the dialog was left open"));
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) {
                    f.Close();
                }
            };
            Application.Idle += idle;
            Application.ThreadException += thrown;
            watchdog.Start();
            try {
                open();
            } finally {
                watchdog.Dispose();
                Application.ThreadException -= thrown;
                Application.Idle -= idle;
            }
            if (error != null) {
                error.Throw();
            }
        }

        /// <summary>
        /// Answers the next message box with the button of that text.
        /// </summary>
        public static void Answer(string button) {
            EventHandler idle = null;
            idle = (s, e) => {
                Button b = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(c => c.Text == button);
                if (b != null) {
                    Application.Idle -= idle;
                    b.PerformClick();
                }
            };
            Application.Idle += idle;
        }
    }
}
