/*
 * Shows the bookmarks held by a BookmarkManager as a tree in a modal dialog, and lets the user
 * rename entries, change their URLs, add entries or remove them. Each redraw rebuilds the whole
 * tree from mgr.bm. Nodes are nested by matching each node's ParentID to a folder's ID, and
 * entries with parent -1 go under a plain root node. Every node carries its ID as its Name, so
 * Find can locate its counterpart after a rebuild. ShowDialog sets the mode and type, picks the
 * full or folders-only view, runs the modal loop and then disposes the form. Selecting a node
 * fills the edit boxes, Apply writes them back through mgr.Set or mgr.Add and redraws, and leaving
 * an edited entry prompts to save it first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RenviRia.SharpWebBrowser
{
    public class ManageDialog
        : System.Windows.Forms.Form
    {
        /// <summary>
        /// Tree node that carries a bookmark's ID, parent ID and type. The constructors that take
        /// an id also set Name to its decimal string, which is the key TreeNodeCollection.Find
        /// matches, so the node for ID 12 is found with Find("12", true).
        /// </summary>
        class NodeWithID
            : TreeNode
        {
            public int ID
            {
                get;
                set;
            }
            public int ParentID
            {
                get;
                set;
            }
            /// <summary>
            /// Set only when the full view is built; nodes from the folders-only view keep the
            /// enum's default value.
            /// </summary>
            public BookmarkItemType Type
            {
                get;
                set;
            }

            /// <summary>
            /// Leaves ID at 0 and Name unset, so Find cannot locate a node made this way.
            /// </summary>
            public NodeWithID()
            {
            }
            public NodeWithID( string name, int id )
            {
                Text = name;
                Name = (ID = id).ToString();
            }
            public NodeWithID( int id )
            {
                Name = (ID = id).ToString();
            }
        }

        private System.ComponentModel.IContainer components;

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        private TreeView treeView1;
        private Button button1;

        private Button button2;
        private Button button3;

        private PictureBox pictureBox1;
        private Label lbName;
        private TextBox tbName;
        private TextBox tbUrl;
        private TextBox tbLocation;
        private Label lbUrl;
        private Label lbLocation;

        /// <summary>
        /// Creates and lays out the controls and hooks up the tree selection and button handlers;
        /// the label and button texts are placeholders that SetLang overwrites. PathSeparator "/"
        /// is what FullPath uses when tbLocation is filled, and tbLocation starts disabled, so it
        /// only displays the location. button1 and button2 become AcceptButton and CancelButton, so
        /// Enter runs apply-and-close and Escape cancels.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ManageDialog ) );
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lbName = new System.Windows.Forms.Label();
            this.tbName = new System.Windows.Forms.TextBox();
            this.tbUrl = new System.Windows.Forms.TextBox();
            this.tbLocation = new System.Windows.Forms.TextBox();
            this.lbUrl = new System.Windows.Forms.Label();
            this.lbLocation = new System.Windows.Forms.Label();
            ( (System.ComponentModel.ISupportInitialize)( this.pictureBox1 ) ).BeginInit();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.Location = new System.Drawing.Point( 0, 0 );
            this.treeView1.Name = "treeView1";
            this.treeView1.PathSeparator = "/";
            this.treeView1.Size = new System.Drawing.Size( 246, 346 );
            this.treeView1.TabIndex = 0;
            this.treeView1.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler( this.treeView1_BeforeSelect );
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler( this.treeView1_AfterSelect );
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point( 252, 320 );
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size( 75, 23 );
            this.button1.TabIndex = 1;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler( this.button1_Click );
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point( 332, 320 );
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size( 75, 23 );
            this.button2.TabIndex = 2;
            this.button2.Text = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler( this.button2_Click );
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point( 412, 320 );
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size( 75, 23 );
            this.button3.TabIndex = 3;
            this.button3.Text = "button3";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler( this.button3_Click );
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point( 399, 12 );
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size( 84, 77 );
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            // 
            // lbName
            // 
            this.lbName.AutoSize = true;
            this.lbName.Location = new System.Drawing.Point( 252, 109 );
            this.lbName.Name = "lbName";
            this.lbName.Size = new System.Drawing.Size( 43, 12 );
            this.lbName.TabIndex = 5;
            this.lbName.Text = "lbName";
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point( 254, 133 );
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size( 233, 19 );
            this.tbName.TabIndex = 6;
            // 
            // tbUrl
            // 
            this.tbUrl.Location = new System.Drawing.Point( 254, 188 );
            this.tbUrl.Name = "tbUrl";
            this.tbUrl.Size = new System.Drawing.Size( 233, 19 );
            this.tbUrl.TabIndex = 7;
            // 
            // tbLocation
            // 
            this.tbLocation.Enabled = false;
            this.tbLocation.Location = new System.Drawing.Point( 254, 243 );
            this.tbLocation.Name = "tbLocation";
            this.tbLocation.Size = new System.Drawing.Size( 233, 19 );
            this.tbLocation.TabIndex = 8;
            // 
            // lbUrl
            // 
            this.lbUrl.AutoSize = true;
            this.lbUrl.Location = new System.Drawing.Point( 252, 164 );
            this.lbUrl.Name = "lbUrl";
            this.lbUrl.Size = new System.Drawing.Size( 29, 12 );
            this.lbUrl.TabIndex = 9;
            this.lbUrl.Text = "lbUrl";
            // 
            // lbLocation
            // 
            this.lbLocation.AutoSize = true;
            this.lbLocation.Location = new System.Drawing.Point( 252, 219 );
            this.lbLocation.Name = "lbLocation";
            this.lbLocation.Size = new System.Drawing.Size( 57, 12 );
            this.lbLocation.TabIndex = 10;
            this.lbLocation.Text = "lbLocation";
            // 
            // ManageDialog
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size( 495, 349 );
            this.Controls.Add( this.lbLocation );
            this.Controls.Add( this.lbUrl );
            this.Controls.Add( this.tbLocation );
            this.Controls.Add( this.tbUrl );
            this.Controls.Add( this.tbName );
            this.Controls.Add( this.lbName );
            this.Controls.Add( this.pictureBox1 );
            this.Controls.Add( this.button3 );
            this.Controls.Add( this.button2 );
            this.Controls.Add( this.button1 );
            this.Controls.Add( this.treeView1 );
            this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
            this.Name = "ManageDialog";
            this.ShowInTaskbar = false;
            this.Text = "ManageDialog";
            ( (System.ComponentModel.ISupportInitialize)( this.pictureBox1 ) ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        /// <summary>
        /// Source of the bookmark data and the localized strings, and the target of every Set, Add
        /// and Remove the handlers perform.
        /// </summary>
        private BookmarkManager mgr;
        /// <summary>
        /// Records which view RefreshList(bool) last drew, so the rebuilds after an apply or a save
        /// draw the same view; RefreshList() on its own leaves it unchanged.
        /// </summary>
        private bool isDirOnly;
        /// <summary>
        /// Item passed to the three-argument ShowDialog. Its name and URL prefill add mode, and its
        /// ID picks the node to select in edit mode.
        /// </summary>
        private BookmarkItem target;

        /// <summary>
        /// Decides what Apply does: Edit and Manage update the selected entry, AddNew creates a new
        /// one.
        /// </summary>
        private ManageMode runmode;
        /// <summary>
        /// Whether the dialog works on items or on folders; it decides whether Apply sends a URL
        /// and which view remove_Click redraws.
        /// </summary>
        private ManageType runtype;

        /// <summary>
        /// The controls must exist before SetLang writes their text, and mgr must be set first
        /// because SetLang reads mgr.lang.
        /// </summary>
        public ManageDialog( BookmarkManager manager )
        {
            InitializeComponent();
            this.mgr = manager;
            SetLang();
        }

        /// <summary>
        /// Replaces the designer placeholder texts with strings looked up by key in mgr.lang.
        /// </summary>
        private void SetLang()
        {
            this.button1.Text = mgr.lang.Get( "Generic_OK" );
            this.button2.Text = mgr.lang.Get( "Generic_Cancel" );
            this.button3.Text = mgr.lang.Get( "Generic_Apply" );

            this.lbName.Text = mgr.lang.Get( "BookmarkManager_lbName" );
            this.lbUrl.Text = mgr.lang.Get( "BookmarkManager_lbUrl" );
            this.lbLocation.Text = mgr.lang.Get( "BookmarkManager_lbLocation" );
        }

        /// <summary>
        /// Rebuilds the full tree from every list in mgr.bm. Entries are split into folders with
        /// children, folders without children, and items. Each folder with children then collects
        /// every node whose ParentID equals its ID, and nodes with ParentID -1 go under the root.
        /// For example, folder 1 (parent -1) holding folder 3, which holds item 4, ends up as
        /// root/1/3/4 whatever the order of the lists. A node whose parent is neither -1 nor a
        /// folder marked HasChild is not placed anywhere.
        /// </summary>
        private void RefreshList()
        {
            treeView1.Nodes.Clear();
            TreeNode root = new TreeNode( mgr.lang.Get( "BookmarkManager_RootNode" ) );
            List<BookmarkItem> items = new List<BookmarkItem>();
            foreach( List<BookmarkItem> list in mgr.bm.Values )
                foreach( BookmarkItem item in list )
                    items.Add( item );

            // DirWithChild
            List<BookmarkItem> childDirItems = new List<BookmarkItem>();
            // DirNoChild
            List<BookmarkItem> noChildDirItems = new List<BookmarkItem>();
            // Item
            List<BookmarkItem> noDirItems = new List<BookmarkItem>();

            foreach( BookmarkItem item in items )
            {
                switch( item.Type )
                {
                    case BookmarkItemType.Dir:
                        if( item.HasChild )
                            childDirItems.Add( item );
                        else
                            noChildDirItems.Add( item );
                        break;
                    case BookmarkItemType.Item:
                        noDirItems.Add( item );
                        break;
                    default:
                        break;
                }
            }

            List<NodeWithID> noDirNodes = new List<NodeWithID>();
            NodeWithID nodeWithId;
            foreach( BookmarkItem item in noDirItems )
            {
                nodeWithId = new NodeWithID( item.Name, item.Id );
                // Items are drawn in blue to set them apart from folders.
                nodeWithId.ForeColor = Color.Blue;
                nodeWithId.ParentID = item.ParentId;
                setNodeContext( nodeWithId );
                nodeWithId.Type = BookmarkItemType.Item;
                noDirNodes.Add( nodeWithId );
            }

            List<NodeWithID> noChildDirNodes = new List<NodeWithID>();
            foreach( BookmarkItem item in noChildDirItems )
            {
                nodeWithId = new NodeWithID( item.Name, item.Id );
                nodeWithId.ParentID = item.ParentId;
                setNodeContext( nodeWithId );
                nodeWithId.Type = BookmarkItemType.Dir;
                noChildDirNodes.Add( nodeWithId );
            }

            List<NodeWithID> hasChildDirNodes = new List<NodeWithID>();
            foreach( BookmarkItem item in childDirItems )
            {
                nodeWithId = new NodeWithID( item.Name, item.Id );
                nodeWithId.ParentID = item.ParentId;
                setNodeContext( nodeWithId );
                nodeWithId.Type = BookmarkItemType.Dir;
                hasChildDirNodes.Add( nodeWithId );
            }

            // Nesting works on the node objects themselves, so a folder can receive children
            // before or after it is attached to its own parent.
            foreach( NodeWithID parentNode in hasChildDirNodes )
            {
                foreach( NodeWithID node in noDirNodes )
                {
                    if( node.ParentID == parentNode.ID )
                        parentNode.Nodes.Add( node );
                }
                foreach( NodeWithID node in noChildDirNodes )
                {
                    if( node.ParentID == parentNode.ID )
                        parentNode.Nodes.Add( node );
                }
                foreach( NodeWithID node in hasChildDirNodes )
                {
                    if( node.ParentID == parentNode.ID )
                        parentNode.Nodes.Add( node );
                }
                // Only top-level folders are added to the root here; nested folders are reached
                // through their parents.
                if( parentNode.ParentID == -1 )
                {
                    root.Nodes.Add( parentNode );
                }
            }
            foreach( NodeWithID child in noChildDirNodes )
            {
                if( child.ParentID == -1 )
                    root.Nodes.Add( child );
            }
            foreach( NodeWithID child in noDirNodes )
            {
                if( child.ParentID == -1 )
                    root.Nodes.Add( child );
            }

            // The root is a plain TreeNode with only an Expand menu and no ID. Handlers recognise
            // it by its localized text, or because it fails the NodeWithID check.
            ToolStripMenuItem mi = new ToolStripMenuItem( mgr.lang.Get( "BookmarkManager_Expand" ) );
            mi.Font = new Font( mi.Font, FontStyle.Bold );
            mi.Click += new EventHandler( expand_Click );
            root.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            root.ContextMenuStrip.Items.Add( mi );

            treeView1.Nodes.Add( root );
            root.Expand();
        }

        /// <summary>
        /// Draws the folders-only view, or hands off to the full view when dirOnly is false; either
        /// way the choice is recorded in isDirOnly. Folders are nested by the same ParentID
        /// matching, but no node Type is set and no node menus are attached.
        /// </summary>
        private void RefreshList( bool dirOnly )
        {
            this.isDirOnly = dirOnly;
            if( !dirOnly )
            {
                RefreshList();
                return;
            }

            treeView1.Nodes.Clear();
            TreeNode root = new TreeNode( mgr.lang.Get( "BookmarkManager_RootNode" ) );
            List<BookmarkItem> items = new List<BookmarkItem>();
            foreach( List<BookmarkItem> list in mgr.bm.Values )
                foreach( BookmarkItem item in list )
                    items.Add( item );

            // DirWithChild
            List<BookmarkItem> childDirItems = new List<BookmarkItem>();
            // DirNoChild
            List<BookmarkItem> noChildDirItems = new List<BookmarkItem>();

            foreach( BookmarkItem item in items )
            {
                switch( item.Type )
                {
                    case BookmarkItemType.Dir:
                        if( item.HasChild )
                            childDirItems.Add( item );
                        else
                            noChildDirItems.Add( item );
                        break;
                    // Items are dropped, so this view never shows bookmarks themselves.
                    case BookmarkItemType.Item:
                        break;
                    default:
                        break;
                }
            }

            List<NodeWithID> noChildDirNodes = new List<NodeWithID>();
            NodeWithID nodeWithId;
            foreach( BookmarkItem item in noChildDirItems )
            {
                nodeWithId = new NodeWithID( item.Name, item.Id );
                nodeWithId.ParentID = item.ParentId;
                noChildDirNodes.Add( nodeWithId );
            }

            List<NodeWithID> hasChildDirNodes = new List<NodeWithID>();
            foreach( BookmarkItem item in childDirItems )
            {
                nodeWithId = new NodeWithID( item.Name, item.Id );
                nodeWithId.ParentID = item.ParentId;
                hasChildDirNodes.Add( nodeWithId );
            }


            foreach( NodeWithID parentNode in hasChildDirNodes )
            {

                foreach( NodeWithID node in noChildDirNodes )
                {
                    if( node.ParentID == parentNode.ID )
                        parentNode.Nodes.Add( node );
                }
                foreach( NodeWithID node in hasChildDirNodes )
                {
                    if( node.ParentID == parentNode.ID )
                        parentNode.Nodes.Add( node );
                }
                if( parentNode.ParentID == -1 )
                {
                    root.Nodes.Add( parentNode );
                }
            }
            foreach( NodeWithID child in noChildDirNodes )
            {
                if( child.ParentID == -1 )
                    root.Nodes.Add( child );
            }

            ToolStripMenuItem mi = new ToolStripMenuItem( mgr.lang.Get( "BookmarkManager_Expand" ) );
            mi.Font = new Font( mi.Font, FontStyle.Bold );
            mi.Click += new EventHandler( expand_Click );
            root.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            root.ContextMenuStrip.Items.Add( mi );

            treeView1.Nodes.Add( root );
            root.Expand();
        }

        /// <summary>
        /// Replaces the tree-wide context menu. For a node whose Type is Dir, it also gives that
        /// node its own menu with a bold Expand, a separator, Edit and Remove; other types get no
        /// node menu.
        /// </summary>
        private void setNodeContext( NodeWithID node )
        {
            treeView1.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();

            switch( node.Type )
            {
                case BookmarkItemType.Dir:
                    ToolStripMenuItem mi;
                    mi = new ToolStripMenuItem();
                    mi.Text = mgr.lang.Get( "BookmarkManager_Expand" );
                    mi.Font = new Font( mi.Font, FontStyle.Bold );
                    mi.Click += new EventHandler( expand_Click );
                    ToolStripSeparator sep = new ToolStripSeparator();
                    ToolStripMenuItem edit = new ToolStripMenuItem();
                    edit.Text = mgr.lang.Get( "BookmarkManager_Edit" );
                    edit.Click += new EventHandler( edit_Click );
                    ToolStripMenuItem remove = new ToolStripMenuItem();
                    remove.Text = mgr.lang.Get( "BookmarkManager_Remove" );
                    remove.Click += new EventHandler( remove_Click );
                    node.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
                    node.ContextMenuStrip.Items.AddRange( new ToolStripItem[] { mi, sep, edit, remove } );
                    break;
                case BookmarkItemType.Item:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// After a Yes to the confirmation, removes the selected node's entry as an item or as a
        /// folder depending on its Type. It then redraws the view that matches runtype and selects
        /// the root.
        /// </summary>
        private void remove_Click( object sender, EventArgs e )
        {

            if( MessageBox.Show( mgr.lang.Get( "BookmarkManager_RemoveConfirm" ),
                mgr.lang.Get( "strName" ), MessageBoxButtons.YesNo, MessageBoxIcon.Warning ) == DialogResult.Yes )
            {
                NodeWithID node = (NodeWithID)treeView1.SelectedNode;
                if( node.Type == BookmarkItemType.Item )
                    mgr.RemoveItem( node.ID );
                else
                    mgr.RemoveDirectory( node.ID );

                if( runtype == ManageType.Dir )
                    RefreshList( true );
                else
                    RefreshList();
                treeView1.SelectedNode = treeView1.Nodes[0];
            }
        }

        /// <summary>
        /// Only switches to Edit mode, so the next Apply updates the selected entry instead of
        /// adding a new one.
        /// </summary>
        private void edit_Click( object sender, EventArgs e )
        {
            this.runmode = ManageMode.Edit;
        }

        private void expand_Click( object sender, EventArgs e )
        {
            treeView1.SelectedNode.Expand();
        }

        /// <summary>
        /// Sets mode and type, then draws folders only with the URL box disabled for
        /// ManageType.Dir, or the full tree otherwise. AddNew redraws folders only, prefills the
        /// boxes from target or a default folder name, and replaces both selection handlers with
        /// treeView1_ChangeDirectory, so picking a folder only updates the location. Edit selects
        /// target's node and Manage selects the root. The form is disposed once the modal loop
        /// ends, so each instance is shown only once.
        /// </summary>
        public DialogResult ShowDialog( ManageMode mode, ManageType type )
        {
            this.runmode = mode;
            this.runtype = type;


            switch( type )
            {
                case ManageType.Dir:
                    RefreshList( true );
                    tbUrl.Enabled = false;
                    break;
                case ManageType.Item:
                default:
                    RefreshList();
                    tbUrl.Enabled = true;
                    break;
            }

            switch( mode )
            {
                case ManageMode.AddNew:
                    RefreshList( true );
                    this.Text = mgr.lang.Get( "BookmarkManager_CreateNew" );
                    treeView1.SelectedNode = null;
                    if( target != null )
                    {
                        tbName.Text = target.Name;
                        tbUrl.Text = target.Url;
                    }
                    else
                    {
                        tbName.Text = mgr.lang.Get( "BookmarkManager_NewDirectory" );
                    }
                    treeView1.BeforeSelect -= new TreeViewCancelEventHandler( treeView1_BeforeSelect );
                    treeView1.AfterSelect -= new TreeViewEventHandler( treeView1_AfterSelect );
                    treeView1.AfterSelect += new TreeViewEventHandler( treeView1_ChangeDirectory );
                    break;
                case ManageMode.Edit:
                    this.Text = mgr.lang.Get( "BookmarkManager_EditItem" );
                    // Searches the whole tree by Name, which NodeWithID sets to the ID string;
                    // with no match the selection is cleared.
                    TreeNode[] found = treeView1.Nodes.Find( target.Id.ToString(), true );
                    treeView1.SelectedNode = found.Length > 0 ? found[0] : null;
                    break;
                case ManageMode.Manage:
                default:
                    this.Text = mgr.lang.Get( "BookmarkManager_ManageBookmark" );
                    treeView1.SelectedNode = treeView1.Nodes[0];
                    break;
            }

            DialogResult result = base.ShowDialog();

            // Clears the item passed in so it is not carried past this display.
            target = null;

            base.Dispose();
            return result;
        }
        /// <summary>
        /// In add mode this is the only selection handler. It shows the chosen folder's
        /// slash-separated path, which is where the new entry will go.
        /// </summary>
        private void treeView1_ChangeDirectory( object sender, TreeViewEventArgs e )
        {
            tbLocation.Text = treeView1.SelectedNode.FullPath;
        }

        /// <summary>
        /// Stores item as target, then hands off to the two-argument overload; any type other than
        /// Item is treated as Dir.
        /// </summary>
        public DialogResult ShowDialog( ManageMode mode, ManageType type, BookmarkItem item )
        {
            this.target = item;

            this.runmode = mode;
            this.runtype = type;

            if( type == ManageType.Item )
                return ShowDialog( mode, ManageType.Item );
            else
                return ShowDialog( mode, ManageType.Dir );
        }

        /// <summary>
        /// Applies first and then closes with OK, so OK keeps exactly the edits that Apply would.
        /// </summary>
        private void button1_Click( object sender, EventArgs e )
        {
            button3_Click( sender, e );

            base.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Closes with Cancel; edits already applied through Apply stay in mgr.
        /// </summary>
        private void button2_Click( object sender, EventArgs e )
        {
            base.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Writes the edit boxes back to mgr, then rebuilds the tree and reselects. In Edit and
        /// Manage it updates the selected entry through mgr.Set, passing the URL only for items. In
        /// AddNew it builds a new BookmarkItem under the selected folder and passes it to mgr.Add.
        /// </summary>
        private void button3_Click( object sender, EventArgs e )
        {
            if( this.runmode == ManageMode.Edit ||
                this.runmode == ManageMode.Manage )
            {
                // The root has no entry to update, so Apply returns before any rebuild.
                if( treeView1.SelectedNode.Text == mgr.lang.Get( "BookmarkManager_RootNode" ) )
                    return;

                if( runtype == ManageType.Item )
                {
                    mgr.Set( ( (NodeWithID)treeView1.SelectedNode ).ID,
                        tbName.Text, tbUrl.Text, -2 );

                }
                else
                {
                    mgr.Set( ( (NodeWithID)treeView1.SelectedNode ).ID,
                        tbName.Text, null, -2 );
                }
            }
            else if( this.runmode == ManageMode.AddNew )
            {
                // add new item

                BookmarkItem item = new BookmarkItem();
                item.Name = tbName.Text;
                if( runtype == ManageType.Item )
                {
                    item.Url = tbUrl.Text;
                    item.Type = BookmarkItemType.Item;
                }
                else
                {
                    item.Type = BookmarkItemType.Dir;
                }
                try
                {
                    // The root node is a plain TreeNode rather than a NodeWithID, so the cast
                    // fails when the root is selected, and no selection counts as the root; either
                    // way the new entry becomes top level with parent -1.
                    item.ParentId = ( (NodeWithID)( treeView1.SelectedNode ?? treeView1.Nodes[0] ) ).ID;
                }
                catch( InvalidCastException )
                {
                    item.ParentId = -1;
                }
                mgr.Add( item );
            }

            // Rebuilding replaces every node, so after each apply the same view is drawn again,
            // folders only when adding, and the selected entry's counterpart in it is selected.
            TreeNode selected = treeView1.SelectedNode;
            if( isDirOnly )
                RefreshList( true );
            else
                RefreshList();
            // For example, a selected node for ID 7 has Name "7", so Find("7", true)[0] is the new
            // node for the same entry. The root, being a plain TreeNode, is reselected as
            // Nodes[0].
            treeView1.SelectedNode = selected is NodeWithID ? treeView1.Nodes.Find( selected.Name, true )[0] : treeView1.Nodes[0];
        }

        /// <summary>
        /// Shows the node's path, then fills the boxes from the stored entry found by the node's ID
        /// in mgr.GetItems(). Folders get an empty, disabled URL box, and the root clears both
        /// boxes.
        /// </summary>
        private void treeView1_AfterSelect( object sender, TreeViewEventArgs e )
        {
            tbLocation.Text = treeView1.SelectedNode.FullPath;

            if( treeView1.SelectedNode.Text == mgr.lang.Get( "BookmarkManager_RootNode" ) )
            {
                tbName.Text = "";
                tbUrl.Text = "";
                tbUrl.Enabled = false;
                return;
            }

            BookmarkItem item = mgr.GetItems()[ ( (NodeWithID)treeView1.SelectedNode ).ID ];
            tbName.Text = item.Name;
            if( item.Type == BookmarkItemType.Dir )
            {
                tbUrl.Enabled = false;
                tbUrl.Text = "";
            }
            else
            {
                tbUrl.Text = item.Url;
                tbUrl.Enabled = true;
            }
        }

        /// <summary>
        /// Runs before the selection moves. If the name or URL box differs from the stored entry,
        /// it asks whether to save; on Yes it applies the edits, redraws, cancels the pending
        /// selection and selects the counterpart of the node that was clicked.
        /// </summary>
        private void treeView1_BeforeSelect( object sender, TreeViewCancelEventArgs e )
        {
            // Before the first selection there is nothing whose edits could be lost, so no prompt
            // is needed; nor after a rebuild, though Mono still returns the old node, out of the tree.
            if( treeView1.SelectedNode == null || treeView1.SelectedNode.TreeView == null )
                return;
            // The root has no stored entry to compare the boxes against.
            if( treeView1.SelectedNode.Text == mgr.lang.Get( "BookmarkManager_RootNode" ) )
                return;
            BookmarkItem item = mgr.GetItems()[ ( (NodeWithID)treeView1.SelectedNode ).ID ];
            if( tbName.Text != item.Name || tbUrl.Text != item.Url )
            {
                if( MessageBox.Show( mgr.lang.Get( "BookmarkManager_ModifyConfirm" ),
                    mgr.lang.Get( "strName" ), MessageBoxButtons.YesNo, MessageBoxIcon.Information ) == DialogResult.Yes )
                {
                    // Saving rebuilds the tree, so the node being selected is no longer in it; its
                    // counterpart in the new tree is selected instead.
                    button3_Click( sender, e );
                    if( isDirOnly )
                        RefreshList( true );
                    else
                        RefreshList();
                    // Cancelling stops the move to e.Node, which belongs to the tree just
                    // replaced. Setting SelectedNode re-enters this handler, which then returns
                    // early because the check above finds no selection still in the tree.
                    e.Cancel = true;
                    treeView1.SelectedNode = e.Node is NodeWithID ? treeView1.Nodes.Find( e.Node.Name, true )[0] : treeView1.Nodes[0];
                }
            }
        }


    }
}
