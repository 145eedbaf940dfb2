// Stands in for the web browser that hosts the bookmark library: it loads no pages, and navigating
// only puts the url into the address box and the title.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenviRia.SharpWebBrowser;

namespace ExampleHost {
    /// <summary>
    /// HostForm hands itself to BookmarkManager twice, once as the window that opens bookmark urls
    /// and once as the text source.
    /// </summary>
    class HostForm : Form, IMainControl, ILangMgr {
        /// <summary>
        /// Keys with no entry here fall back to the key itself through Get below.
        /// </summary>
        static readonly Dictionary<string, string> texts = new Dictionary<string, string> {
            { "BookmarkManager_BookmarkManage", "Manage bookmarks..." },
            { "BookmarkManager_CreateNew", "Add new" },
            { "BookmarkManager_Edit", "Edit" },
            { "BookmarkManager_EditItem", "Edit bookmark" },
            { "BookmarkManager_Expand", "Expand" },
            { "BookmarkManager_ManageBookmark", "Manage bookmarks" },
            { "BookmarkManager_ModifyConfirm", "Save the changes to this entry?" },
            { "BookmarkManager_NewDirectory", "New folder" },
            { "BookmarkManager_Remove", "Remove" },
            { "BookmarkManager_RemoveConfirm", "Remove this entry?" },
            { "BookmarkManager_RootNode", "Bookmarks" },
            { "BookmarkManager_lbLocation", "Location" },
            { "BookmarkManager_lbName", "Name" },
            { "BookmarkManager_lbUrl", "Url" },
            { "Generic_Apply", "Apply" },
            { "Generic_Cancel", "Cancel" },
            { "Generic_OK", "OK" },
            { "createFolderText", "Create folder..." },
            { "strName", "Bookmarks" },
            { "strNoItem", "(no bookmarks)" },
        };
        MenuStrip menu = new MenuStrip();
        TextBox address = new TextBox();
        ToolStripMenuItem bookmarkMenu = new ToolStripMenuItem("Bookmarks");
        BookmarkManager bookmarks;

        HostForm(string folder) {
            Text = "Example host";
            ClientSize = new System.Drawing.Size(640, 400);
            // The folder is where the manager keeps its Bookmark.config file, and this form serves
            // as both the IMainControl and the ILangMgr.
            bookmarks = new BookmarkManager(folder, this, this);
            ToolStripMenuItem add = new ToolStripMenuItem("Add bookmark");
            add.Click += (s, e) => bookmarks.addBookmarkMenu_Click(Text, address.Text);
            // The drop-down is rebuilt each time it opens, so entries added or edited since it was
            // last shown appear.
            bookmarkMenu.DropDownOpening += (s, e) => FillBookmarkMenu();
            // The first fill gives the item drop-down entries before it has ever been opened.
            FillBookmarkMenu();
            address.Dock = DockStyle.Top;
            menu.Items.AddRange(new ToolStripItem[] { add, bookmarkMenu });
            Controls.Add(address);
            // The menu is added after the address box, so WinForms docks it first and it sits
            // above the box at the top edge.
            Controls.Add(menu);
            MainMenuStrip = menu;
            // The bookmarks are written back to the folder when the window closes.
            FormClosed += (s, e) => bookmarks.Save();
        }

        void FillBookmarkMenu() {
            // The old entries are cleared first, or every opening would append a second copy.
            bookmarkMenu.DropDownItems.Clear();
            bookmarkMenu.DropDownItems.AddRange(bookmarks.GetMenu(menu));
        }

        public void WB_Navigate(string url) {
            address.Text = url;
            Text = url;
        }

        public string Get(string key) {
            string text;
            // An unknown key comes back unchanged, so Get("Generic_Yes") returns "Generic_Yes".
            return texts.TryGetValue(key, out text) ? text : key;
        }

        [STAThread]
        static void Main(string[] args) {
            // The first command-line argument picks the bookmark folder, and the application's
            // startup folder is used when none is given.
            Application.Run(new HostForm(args.Length > 0 ? args[0] : Application.StartupPath));
        }
    }
}
