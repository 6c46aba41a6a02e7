/*
 * Main window of a duplicate-file finder. It builds menus, a toolbar, a CPU information strip, a
 * status bar and three panes: a drive tree, the duplicate groups, and the files of the selected
 * group. A scan runs a Scanner on a background task over the roots in the shared ScanOptions. On
 * the UI thread its result list replaces the shared group list, the group pane is rebuilt from it
 * and the status totals are recomputed. The same group list feeds joining, hardlinking, catalogue
 * save and load, and CSV or HTML export. The constructor must run BuildForm before anything
 * touches the controls, and the form filters application-wide wheel messages to zoom its font.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DupeCat.Catalogue;
using DupeCat.Core;
using DupeCat.Filesystem;
using DupeCat.Forms;

namespace DupeCat
{
    /// <summary>
    /// Implements IMessageFilter so that, once registered in the constructor, PreFilterMessage sees
    /// messages the application's message loop dispatches to any control, not only those sent to
    /// this form.
    /// </summary>
    public class MainForm : Form, IMessageFilter
    {
		/// <summary>
		/// Runs before a queued message reaches its target control; returning true consumes it,
		/// false lets it through. Only a wheel turn with Control alone held is taken: ModifierKeys
		/// must equal Keys.Control, so Control with Shift or Alt fails the test.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
        {
            // WM_MOUSEWHEEL = 0x20A (522)
            if (m.Msg == WM_MOUSEWHEEL && Control.ModifierKeys == Keys.Control)
            {
                // The wheel distance sits in the high word of WParam, and masking it out and
                // casting to short restores its sign. A high word of 0x0078 gives +120 and 0xFF88
                // gives -120; ZoomFont uses only whether the value is positive.
                int zDelta = (short)((m.WParam.ToInt64() >> 16) & 0xFFFF);
                ZoomFont(zDelta);
                return true; // swallow event
            }
            // Every other message, plain wheel turns included, passes on so controls scroll as
            // usual.
            return false;
        }

		/// <summary>
		/// Moves the form font by one point per wheel message, whatever the size of delta: a
		/// positive delta adds a point, any other value removes one. A result outside 6 to 48
		/// points is dropped, so at 48 a further zoom-in keeps 48 rather than 49.
		/// </summary>
		private void ZoomFont(int delta)
        {
            float currentSize = this.Font.Size;
            currentSize += delta > 0 ? 1.0f : -1.0f;

            if (currentSize >= 6.0f && currentSize <= 48.0f)
            {
                // Family and style are kept. Controls that take the form's ambient Font follow the
                // new size, while items given their own Font object, such as the toolbar buttons
                // and the CPU label, keep theirs.
                this.Font = new Font(this.Font.FontFamily, currentSize, this.Font.Style);
            }
        }
		// ── State ─────────────────────────────────────────────────────────────────
        private string       _cataloguePath;
        /// <summary>
        /// Shared scan settings. The constructor path adds the user profile as the default root,
        /// ShowScanOptions replaces the whole object on OK, and LoadCatalogue replaces it with the
        /// options stored in a catalogue.
        /// </summary>
        private ScanOptions  _scanOptions  = new ScanOptions();
        /// <summary>
        /// Current duplicate groups in scan or load order. The group pane shows a sorted copy, and
        /// each list item's Tag refers to one of these objects, so changes made through the panes
        /// alter these groups directly.
        /// </summary>
        private List<DuplicateGroup> _groups = new List<DuplicateGroup>();
        /// <summary>
        /// Replaced by each StartScan. StopScan cancels whichever source is current, while the
        /// running scan holds the token captured when it started.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// True from StartScan until the scan task's continuation runs on the UI thread; it keeps a
        /// second scan from starting over a running one.
        /// </summary>
        private bool         _scanning;
		private const int WM_MOUSEWHEEL = 0x020A;

        // Processor feature codes queried for the CPU stripe
        private const uint FeatureSse2   = 10;
        /// <summary>
        /// Each code is passed on its own to NativeMethods.IsProcessorFeaturePresent by
        /// BuildCpuStripe, and each one found adds its label to the stripe.
        /// </summary>
        private const uint FeatureSse3   = 13;
        private const uint FeatureSsse3  = 36;
        private const uint FeatureSse41  = 37;
        private const uint FeatureSse42  = 38;
        private const uint FeatureAvx    = 39;
        private const uint FeatureAvx2   = 40;
        private const uint FeatureAvx512 = 41;
        private const uint FeatureShaAes = 30;

        // ── Controls ──────────────────────────────────────────────────────────────
        private SplitContainer       _outerSplit;
        /// <summary>
        /// Sits in the right panel of _outerSplit; its left panel holds the group list and its
        /// right panel the file list.
        /// </summary>
        private SplitContainer       _innerSplit;
        /// <summary>
        /// Each node Tag is a string that OnDriveNodeDblClick switches on: "root" for the top node,
        /// "rawdevice" for the raw device entry, or a drive's root directory path.
        /// </summary>
        private TreeView             _tvDrives;
        /// <summary>
        /// Multi-select list whose item Tags are DuplicateGroup objects. The column order Hash,
        /// Count, File Size, Wasted, Ext fixes the indexes that OnGroupColumnClick tests.
        /// </summary>
        private ListView             _lvGroups;
        private ColumnHeader         _colHash;
        private ColumnHeader         _colCount;
        private ColumnHeader         _colSize;
        private ColumnHeader         _colWasted;
        private ColumnHeader         _colExt;
        /// <summary>
        /// Single-select list of the files of the first selected group, each item tagged with its
        /// FileEntry.
        /// </summary>
        private ListView             _lvFiles;
        private ColumnHeader         _cfPath;
        private ColumnHeader         _cfSize;
        private ColumnHeader         _cfDate;
        private ColumnHeader         _cfProv;
        private ToolStrip            _toolbar;
        private ToolStripButton      _tsbScan;
        /// <summary>
        /// Enabled only while a scan runs; SetScanUiState always sets it opposite to the Scan
        /// button.
        /// </summary>
        private ToolStripButton      _tsbStop;
        private ToolStripButton      _tsbJoin;
        private ToolStripButton      _tsbExport;
        private StatusStrip          _status;
        private ToolStripStatusLabel _sslMain;
        private ToolStripStatusLabel _sslGroups;
        private ToolStripStatusLabel _sslWasted;
        private ToolStripStatusLabel _sslProgress;
        /// <summary>
        /// Hidden between scans; SetScanUiState shows it for a scan and resets it to an empty
        /// continuous bar afterwards.
        /// </summary>
        private ToolStripProgressBar _progressBar;
        private ContextMenuStrip     _cmsGroups;
        private ContextMenuStrip     _cmsFiles;
        private System.Windows.Forms.Timer _liveUpdateTimer;

        /// <summary>
        /// Font is set before BuildForm so the controls created there inherit Segoe UI 9 through
        /// the ambient Font.
        /// </summary>
        public MainForm()
        {
            Text            = "DupeCat — Duplicate File Manager (v0.02 preprealpha)";
            MinimumSize     = new Size(900, 600);
            ClientSize      = new Size(1100, 680);
            StartPosition   = FormStartPosition.CenterScreen;
            Font            = new Font("Segoe UI", 9f);
			
			// Hook into global wheel events
			Application.AddMessageFilter(this);
			
			// Remove the filter when the form is closed
			this.FormClosed += (s, e) => { Application.RemoveMessageFilter(this); };
            // Save, Save As and Purge act on this path until SaveCatalogueAs or LoadCatalogue
            // changes it.
            _cataloguePath  = CatalogueStore.DefaultCataloguePath();
            // BuildForm creates every control field, and the methods that touch controls rely on
            // it having run.
            BuildForm();
        }

        /// <summary>
        /// base.OnLoad raises the Load event first, so the splitter sizes set by the handler from
        /// BuildLayout are applied before this modal warning blocks. The warning appears each time
        /// the form loads.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            MessageBox.Show("THINK BEFORE YOU CLICK", "WARNING", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        // ── Build UI ──────────────────────────────────────────────────────────────
        private void BuildForm()
        {
            // Each bar is added to Controls before the split container; PopulateDriveTree below
            // needs the _tvDrives that BuildLayout creates.
            BuildMenuBar();
            BuildToolbar();
            BuildCpuStripe();
            BuildStatusBar();
            // WinForms docks controls from the back of the z-order to the front, and each
            // Controls.Add puts the new control at the back. Left there, the Fill split added last
            // would claim the whole client area first. Bringing it to the front below makes it
            // dock last, into the space left by the top and bottom bars.
            BuildLayout();
            BuildContextMenus();

            // Ensure layout docks good
			_outerSplit.BringToFront();

            // The default profile root is added after the tree is filled. It is dropped when a
            // drive double-click, the options dialog or a loaded catalogue replaces the roots.
            PopulateDriveTree();

            // Default root — user's profile folder
            _scanOptions.Roots.Add(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
        }
		
		/// <summary>
		/// Almost every entry only forwards to a method of this form, so the menus, the toolbar and
		/// the context menus share one code path per action. Setting MainMenuStrip makes this the
		/// form's menu for Alt and the &amp; mnemonics.
		/// </summary>
		private void BuildMenuBar()
        {
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem fileMenu = new ToolStripMenuItem("&File");
            fileMenu.DropDownItems.Add("&New Scan…", null, (s,e) => StartScan());
            fileMenu.DropDownItems.Add("&Open Catalogue…", null, (s,e) => LoadCatalogue());
            fileMenu.DropDownItems.Add("&Save Catalogue", null, (s,e) => SaveCatalogue());
            fileMenu.DropDownItems.Add("Save Catalogue &As…", null, (s,e) => SaveCatalogueAs());
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            fileMenu.DropDownItems.Add("Purge Catalogue…", null, (s,e) => PurgeCatalogue());
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            fileMenu.DropDownItems.Add("E&xit", null, (s,e) => Close());

            ToolStripMenuItem scanMenu = new ToolStripMenuItem("&Scan");
            scanMenu.DropDownItems.Add("&Start Scan", null, (s,e) => StartScan());
            scanMenu.DropDownItems.Add("&Stop Scan", null, (s,e) => StopScan());
            scanMenu.DropDownItems.Add(new ToolStripSeparator());
            scanMenu.DropDownItems.Add("Scan &Options…", null, (s,e) => ShowScanOptions());

            ToolStripMenuItem viewMenu = new ToolStripMenuItem("&View");
            ToolStripMenuItem sortWasted = new ToolStripMenuItem("Sort by &Wasted Space (default)");
            ToolStripMenuItem sortSize   = new ToolStripMenuItem("Sort by File &Size");
            ToolStripMenuItem sortCount  = new ToolStripMenuItem("Sort by &Count");
            // Each sort item only sets the mode and rebuilds the group pane; _groups itself is not
            // reordered.
            sortWasted.Click += (s,e) => SortGroups(SortMode.Wasted);
            sortSize.Click   += (s,e) => SortGroups(SortMode.Size);
            sortCount.Click  += (s,e) => SortGroups(SortMode.Count);
            viewMenu.DropDownItems.AddRange(new ToolStripItem[]{ sortWasted, sortSize, sortCount });
            viewMenu.DropDownItems.Add(new ToolStripSeparator());
            viewMenu.DropDownItems.Add("Refresh Drive List", null, (s,e) => PopulateDriveTree());

            ToolStripMenuItem toolsMenu = new ToolStripMenuItem("&Tools");
            toolsMenu.DropDownItems.Add("&Join Selected Groups…", null, (s,e) => JoinSelected());
            toolsMenu.DropDownItems.Add("Join &All Groups…", null, (s,e) => JoinAll());
            toolsMenu.DropDownItems.Add(new ToolStripSeparator());
            toolsMenu.DropDownItems.Add("Export &CSV Report…", null, (s,e) => ExportCsv());
            toolsMenu.DropDownItems.Add("Export &HTML Report…", null, (s,e) => ExportHtml());
            toolsMenu.DropDownItems.Add(new ToolStripSeparator());
            toolsMenu.DropDownItems.Add("Select &All Groups", null, (s,e) => SelectAllGroups());
            // Clearing the selection raises SelectedIndexChanged, so OnGroupSelected also empties
            // the file pane.
            toolsMenu.DropDownItems.Add("&Deselect All", null, (s,e) => _lvGroups.SelectedItems.Clear());

            ToolStripMenuItem helpMenu = new ToolStripMenuItem("&Help");
            helpMenu.DropDownItems.Add("&About DupeCat",  null, (s,e) => new DupeCat.Forms.AboutForm().ShowDialog(this));

            menu.Items.AddRange(new ToolStripItem[]{ fileMenu, scanMenu, viewMenu, toolsMenu, helpMenu });
            MainMenuStrip = menu;
            Controls.Add(menu);
        }

        /// <summary>
        /// Join and Export stay enabled throughout. Only Scan and Stop are switched by
        /// SetScanUiState, so Stop starts disabled to match the idle state.
        /// </summary>
        private void BuildToolbar()
        {
            _toolbar = new ToolStrip { Dock = DockStyle.Top };
            _tsbScan   = MakeTsBtn("▶ Scan",   "Start a new scan",    Color.Green,   (s,e) => StartScan());
            _tsbStop   = MakeTsBtn("■ Stop",   "Stop current scan",   Color.Red,     (s,e) => StopScan());
            _tsbJoin   = MakeTsBtn("⊕ Join",   "Join selected groups",Color.Navy,    (s,e) => JoinSelected());
            // The toolbar export writes the HTML report; CSV export is reached only from the Tools
            // menu.
            _tsbExport = MakeTsBtn("⎙ Export", "Export HTML report",  Color.DimGray, (s,e) => ExportHtml());

            _tsbStop.Enabled = false;

            _toolbar.Items.AddRange(new ToolStripItem[]{
                _tsbScan, _tsbStop,
                new ToolStripSeparator(),
                _tsbJoin,
                new ToolStripSeparator(),
                _tsbExport,
            });
            Controls.Add(_toolbar);
        }

        /// <summary>
        /// Gives each button its own bold Font object, so these buttons keep their size when
        /// ZoomFont changes the form font.
        /// </summary>
        private static ToolStripButton MakeTsBtn(string text, string tooltip, Color fore, EventHandler handler)
        {
            ToolStripButton btn = new ToolStripButton(text);
            btn.ToolTipText = tooltip;
            btn.ForeColor   = fore;
            btn.Font        = new Font("Segoe UI", 9f, FontStyle.Bold);
            btn.Click      += handler;
            return btn;
        }
		
		/// <summary>
		/// Reads processor 0's name from the registry and a fixed set of instruction-set flags
		/// once, while the form is built. The strip is not kept in a field, so it is not refreshed
		/// afterwards.
		/// </summary>
		private void BuildCpuStripe()
        {
            string cpuName = "Unknown CPU";
            try
            {
                // A missing key, a missing value or any exception from the registry leaves the
                // name as Unknown CPU.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0"))
                {
                    if (key != null)
                    {
                        object val = key.GetValue("ProcessorNameString");
                        if (val != null) cpuName = val.ToString().Trim();
                    }
                }
            }
            catch { }

            // Detect instruction sets
            List<string> instructions = new List<string>();
            // Each check is independent, so the list holds the found features in the order written
            // here; for example, SSE2, SSE3 and AVX give "SSE2 • SSE3 • AVX".
            if (NativeMethods.IsProcessorFeaturePresent(FeatureSse2)) instructions.Add("SSE2");
            if (NativeMethods.IsProcessorFeaturePresent(FeatureSse3)) instructions.Add("SSE3");
            if (NativeMethods.IsProcessorFeaturePresent(FeatureSsse3)) instructions.Add("SSSE3");
            if (NativeMethods.IsProcessorFeaturePresent(FeatureSse41)) instructions.Add("SSE4.1");
            if (NativeMethods.IsProcessorFeaturePresent(FeatureSse42)) instructions.Add("SSE4.2");
            if (NativeMethods.IsProcessorFeaturePresent(FeatureAvx)) instructions.Add("AVX");
            if (NativeMethods.IsProcessorFeaturePresent(FeatureAvx2)) instructions.Add("AVX2");
            if (NativeMethods.IsProcessorFeaturePresent(FeatureAvx512)) instructions.Add("AVX-512");
            if (NativeMethods.IsProcessorFeaturePresent(FeatureShaAes)) instructions.Add("SHA/AES");

            // When no check succeeds, the label reads Standard instead of showing an empty list.
            string instString = instructions.Count > 0 ? string.Join(" • ", instructions) : "Standard";

            // Build strip
            ToolStrip strip = new ToolStrip
            {
                Dock = DockStyle.Top,
                BackColor = Color.FromArgb(40, 40, 40),
                ForeColor = Color.LightGreen,
                GripStyle = ToolStripGripStyle.Hidden,
                Padding = new Padding(5, 2, 5, 2)
            };

            ToolStripLabel iconLbl = new ToolStripLabel(" ⚙ ")
            {
                ForeColor = Color.White
            };

            // Environment.ProcessorCount is the count of logical processors the process sees,
            // shown here as the thread count.
            ToolStripLabel cpuLbl = new ToolStripLabel(string.Format("{0} ({1} Threads)", cpuName, Environment.ProcessorCount))
            {
                Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                ForeColor = Color.White
            };

            ToolStripLabel sepLbl = new ToolStripLabel("  |  ")
            {
                ForeColor = Color.Gray
            };

            ToolStripLabel instLbl = new ToolStripLabel("Supported Instructions:  " + instString)
            {
                ForeColor = Color.MediumSpringGreen
            };

            strip.Items.AddRange(new ToolStripItem[]
            {
                iconLbl,
                cpuLbl,
                sepLbl,
                instLbl
            });

            this.Controls.Add(strip);
        }
        /// <summary>
        /// Inside each panel the Fill control is added before its Top label. The label, being
        /// further back in the z-order, docks first and the tree or list fills what remains;
        /// _outerSplit is added to the form last of all.
        /// </summary>
        private void BuildLayout()
        {
            // Outer split: left drive tree | right inner split
            _outerSplit = new SplitContainer
            {
                Dock           = DockStyle.Fill,
            };

            // Inner split: left=groups, right=files
            _innerSplit = new SplitContainer
            {
                Dock        = DockStyle.Fill,
            };

            // Explicitly setting bounds after load ensures it's highly visible
            this.Load += (s, e) =>
            {
                // Min sizes and splitter distances are set once the form has its real size,
                // because SplitContainer throws for values that do not fit its current width. The
                // catch then keeps the default split when the window is too narrow for them.
                try
                {
                    _outerSplit.Panel1MinSize = 120;
                    _outerSplit.Panel2MinSize = 300;
                    _outerSplit.SplitterDistance = 200;
                    _innerSplit.Panel1MinSize = 200;
                    _innerSplit.Panel2MinSize = 150;
                    // Half the inner width, but at least 300: an inner width of 900 gives 450, and
                    // one of 500 gives 300.
                    _innerSplit.SplitterDistance = Math.Max(300, _innerSplit.Width / 2);
                }
                catch { }
            };

            // ── Drive Tree ────────────────────────────────────────────────────
            Label driveLabel = new Label
            {
                Text      = " Drives & Folders",
                Dock      = DockStyle.Top,
                Height    = 22,
                BackColor = Color.FromArgb(50, 50, 80),
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft,
            };
            _tvDrives = new TreeView
            {
                Dock        = DockStyle.Fill,
                ShowLines   = true,
                ShowPlusMinus = true,
                ShowRootLines = true,
                HideSelection = false,
            };
            // A double-click, not a selection, is what starts a scan from the tree.
            _tvDrives.NodeMouseDoubleClick += OnDriveNodeDblClick;
            _outerSplit.Panel1.Controls.Add(_tvDrives);
            _outerSplit.Panel1.Controls.Add(driveLabel);

            // ── Group List ────────────────────────────────────────────────────
            Label groupLabel = new Label
            {
                Text      = " Duplicate Groups",
                Dock      = DockStyle.Top,
                Height    = 22,
                BackColor = Color.FromArgb(50, 50, 80),
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft,
            };
            _lvGroups = new ListView
            {
                Dock          = DockStyle.Fill,
                View          = System.Windows.Forms.View.Details,
                FullRowSelect = true,
                GridLines     = true,
                MultiSelect   = true,
                HideSelection = false,
            };
            _colHash   = _lvGroups.Columns.Add("Hash (8)", 90, HorizontalAlignment.Left);
            _colCount  = _lvGroups.Columns.Add("Count", 55, HorizontalAlignment.Right);
            _colSize   = _lvGroups.Columns.Add("File Size", 90, HorizontalAlignment.Right);
            _colWasted = _lvGroups.Columns.Add("Wasted", 90, HorizontalAlignment.Right);
            _colExt    = _lvGroups.Columns.Add("Ext", 60, HorizontalAlignment.Left);

            // A selection change refills the file pane, a right-click opens the group menu, and a
            // header click changes the sort.
            _lvGroups.SelectedIndexChanged += OnGroupSelected;
            _lvGroups.MouseClick           += OnGroupRightClick;
            _lvGroups.ColumnClick          += OnGroupColumnClick;

            _innerSplit.Panel1.Controls.Add(_lvGroups);
            _innerSplit.Panel1.Controls.Add(groupLabel);

            // ── File List ─────────────────────────────────────────────────────
            Label fileLabel = new Label
            {
                Text      = " Files in Group",
                Dock      = DockStyle.Top,
                Height    = 22,
                BackColor = Color.FromArgb(50, 50, 80),
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft,
            };
            _lvFiles = new ListView
            {
                Dock          = DockStyle.Fill,
                View          = System.Windows.Forms.View.Details,
                FullRowSelect = true,
                GridLines     = true,
                MultiSelect   = false,
                HideSelection = false,
            };
            _cfPath  = _lvFiles.Columns.Add("Path",     300, HorizontalAlignment.Left);
            _cfSize  = _lvFiles.Columns.Add("Size",      80, HorizontalAlignment.Right);
            _cfDate  = _lvFiles.Columns.Add("Modified", 130, HorizontalAlignment.Left);
            _cfProv  = _lvFiles.Columns.Add("Provider",  90, HorizontalAlignment.Left);
            // Only right-clicks are handled; the file menu opens over the item that was hit.
            _lvFiles.MouseClick += OnFileRightClick;

            _innerSplit.Panel2.Controls.Add(_lvFiles);
            _innerSplit.Panel2.Controls.Add(fileLabel);

            _outerSplit.Panel2.Controls.Add(_innerSplit);
            Controls.Add(_outerSplit);
        }

        /// <summary>
        /// _sslMain springs to take the width the other labels leave. UpdateStatusBar fills the
        /// Groups and Wasted labels, and catalogue actions write messages into _sslMain.
        /// </summary>
        private void BuildStatusBar()
        {
            _status = new StatusStrip();
            _sslMain     = new ToolStripStatusLabel("Ready. Use Scan menu or toolbar to begin.") { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
            _sslGroups   = new ToolStripStatusLabel("Groups: 0") { BorderSides = ToolStripStatusLabelBorderSides.Left };
            _sslWasted   = new ToolStripStatusLabel("Wasted: 0 B") { BorderSides = ToolStripStatusLabelBorderSides.Left };
            _progressBar = new ToolStripProgressBar { Visible = false, Width = 150 };
            _sslProgress = new ToolStripStatusLabel("") { BorderSides = ToolStripStatusLabelBorderSides.Left };
            _status.Items.AddRange(new ToolStripItem[]{ _sslMain, _sslGroups, _sslWasted, _progressBar, _sslProgress });
            Controls.Add(_status);
        }

        /// <summary>
        /// The menus are not attached through ContextMenuStrip properties. OnGroupRightClick and
        /// OnFileRightClick show them only when a click hits an item, so they do not open over
        /// empty space.
        /// </summary>
        private void BuildContextMenus()
        {
            _cmsGroups = new ContextMenuStrip();
            _cmsGroups.Items.Add("⊕ Join Selected Groups…", null, (s,e) => JoinSelected());
            _cmsGroups.Items.Add("⊕ Join All Groups…", null, (s,e) => JoinAll());
            _cmsGroups.Items.Add(new ToolStripSeparator());
            _cmsGroups.Items.Add("⚡ Deep Remove (In-Place Hardlink)", null, (s,e) => InPlaceHardlinkSelected());
            _cmsGroups.Items.Add(new ToolStripSeparator());
            _cmsGroups.Items.Add("★ Set Canonical = First File in Group", null, (s,e) => SetCanonicalFirst());
            _cmsGroups.Items.Add(new ToolStripSeparator());
            _cmsGroups.Items.Add("⎙ Copy Hash List", null, (s,e) => CopyGroupHashes());
            _cmsGroups.Items.Add("⎙ Copy Path List", null, (s,e) => CopyGroupPaths());

            _cmsFiles = new ContextMenuStrip();
            _cmsFiles.Items.Add("★ Set as Canonical (Keep This)", null, (s,e) => SetSelectedFileCanonical());
            _cmsFiles.Items.Add(new ToolStripSeparator());
            _cmsFiles.Items.Add("Open With…", null, (s,e) => OpenWithSelected());
            _cmsFiles.Items.Add("Open Containing Folder", null, (s,e) => ExploreToSelected());
            _cmsFiles.Items.Add(new ToolStripSeparator());
            _cmsFiles.Items.Add("⎙ Copy Path", null, (s,e) => CopySelectedPath());
        }

        // ── Drive Tree ────────────────────────────────────────────────────────────
        private void PopulateDriveTree()
        {
            // Clearing first lets Refresh Drive List rebuild the tree without duplicating nodes.
            _tvDrives.Nodes.Clear();
            TreeNode root = new TreeNode("This PC") { Tag = "root" };

            foreach (DriveInfo di in DriveInfo.GetDrives())
            {
				try
                {
                    // A volume labelled Data on D:\ shows as "Data (D:)", and a volume without a
                    // label shows its name, D:\. VolumeLabel can throw for a drive that is not
                    // ready, and the outer catch then leaves that drive out of the tree.
                    string label     = string.IsNullOrEmpty(di.VolumeLabel) ? di.Name : di.VolumeLabel + " (" + di.Name.TrimEnd('\\') + ")";
					string format = "";
					// DriveFormat has its own catch, so a failure only drops the bracketed
					// file-system name and the drive is still listed.
					try{format= " [" + di.DriveFormat + "]";}catch{}
                    TreeNode driveNode = new TreeNode(label + format)
                    {
						Tag         = di.RootDirectory.FullName,
						ToolTipText = di.DriveType.ToString(),
                    };
                    root.Nodes.Add(driveNode);
                }
                catch { }
            }

            // Raw device node
            TreeNode rawNode = new TreeNode(@"Raw Device / Disk Image…")
            {
                Tag = "rawdevice",
            };
            // This entry has no drive path; its Tag routes a double-click to the scan options
            // dialog instead of a scan.
            root.Nodes.Add(rawNode);

            _tvDrives.Nodes.Add(root);
            // Only the top node is expanded, since drive nodes have no children.
            root.Expand();
        }

        /// <summary>
        /// Acts on the Tag string set by PopulateDriveTree. The top node is ignored, the raw device
        /// entry opens the options dialog, and a drive node becomes the only scan root before a
        /// scan starts.
        /// </summary>
        private void OnDriveNodeDblClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			string root = e.Node.Tag as string;
			if (string.IsNullOrEmpty(root) || root == "root") return;
			
			if (root == "rawdevice")
			{
				// Open scan options to choose the path
				ShowScanOptions();
				return;
			}

			// Clearing first keeps earlier roots, such as the default profile folder, from being
			// scanned together with the chosen drive.
			_scanOptions.Roots.Clear();
			_scanOptions.Roots.Add(root);
			StartScan();
		}
        // ── Scan ─────────────────────────────────────────────────────────────────
        private void ShowScanOptions()
        {
            // The dialog is built from the current options, which are replaced only when it closes
            // with OK and supplies a Result. Cancel keeps the previous settings, and the dialog is
            // disposed either way.
            using (ScanOptionsForm form = new ScanOptionsForm(_scanOptions))
            {
                if (form.ShowDialog(this) == DialogResult.OK && form.Result != null)
                    _scanOptions = form.Result;
            }
        }

        private void StartScan()
        {
            // Only one scan may run at a time; _scanning stays true until the continuation below
            // clears it.
            if (_scanning)
            {
                MessageBox.Show("A scan is already running. Stop it first.", "Scan Running", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // With no roots, the options dialog is offered once. If it still yields none, the scan
            // is abandoned before anything is cleared.
            if (_scanOptions.Roots.Count == 0)
            {
                ShowScanOptions();
                if (_scanOptions.Roots.Count == 0) return;
            }

            // Clear old results
            _groups.Clear();
            // The old groups are dropped here. If the scan then fails or is cancelled they are not
            // brought back, and the panes stay empty.
            _lvGroups.Items.Clear();
            _lvFiles.Items.Clear();

            // A fresh source for each scan; its token is copied into the local token below before
            // the task starts.
            _cts           = new CancellationTokenSource();
            _scanning      = true;

            // Only the native file system provider is handed to the scanner.
            List<IFileSystemProvider> providers = new List<IFileSystemProvider>();
            providers.Add(new NativeProvider());

            Scanner scanner = new Scanner(_scanOptions, providers);

            // Run scan on background thread
            List<DuplicateGroup> result = null;
            Exception scanError = null;
            CancellationToken token = _cts.Token;

            // StartNew takes CancellationToken.None, so the task always runs its delegate.
            // Cancellation reaches the scanner through token, and an OperationCanceledException is
            // caught inside, so the task ends normally with result still null. LongRunning asks
            // the default scheduler for a dedicated thread rather than a pool thread.
            Task scanTask = Task.Factory.StartNew(delegate()
            {
                try { result = scanner.Run(token); }
                catch (OperationCanceledException) { }
                catch (Exception ex) { scanError = ex; }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            // Lock UI while scanning
            SetScanUiState(true);

            // Open progress dialog
		    ScanProgressForm progressForm = new ScanProgressForm(scanner);
			
			// All result handling happens when the scan task has ended, on the UI thread, even if
			// the progress dialog was closed earlier; the scan task writes result and scanError,
			// and this handler reads them only after it.
			scanTask.ContinueWith(t =>
			{
				// The scanning flag is cleared here rather than in the task, so a new scan cannot
				// start until the scan has ended.
				_scanning = false;
				// Re-enables Scan and hides the progress bar whatever the outcome.
				SetScanUiState(false);

				// A failure shows its message and leaves the panes empty. A scan that ended in
				// OperationCanceledException has neither an error nor a result, so it falls
				// through with no message.
				if (scanError != null)
				{
					MessageBox.Show("Scan error:\n" + scanError.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else if (result != null)
				{
					// The scanner's list becomes _groups itself, not a copy.
					_groups = result;
					RefreshGroupList();
					UpdateStatusBar();
				}
				// Disposing also closes the progress window if it is still open.
				progressForm.Dispose();
			}, TaskScheduler.FromCurrentSynchronizationContext());

            // The continuation is posted to the UI thread's message queue, so it cannot run before
            // this method returns. Show is therefore called before the handler above disposes the
            // form, even for a scan that ends at once.
            progressForm.Show(this);
        }

        /// <summary>
        /// Only requests cancellation; the UI stays in the scanning state until the scan task ends
        /// and its continuation runs. It does nothing before the first scan or when cancellation
        /// was already requested.
        /// </summary>
        private void StopScan()
        {
            if (_cts != null && !_cts.IsCancellationRequested)
                _cts.Cancel();
        }

        private void SetScanUiState(bool running)
        {
            _tsbScan.Enabled   = !running;
            _tsbStop.Enabled   = running;
            _progressBar.Visible = running;
            if (!running) {
                // Resetting here means the next scan starts from an empty continuous bar, whatever
                // style or value was left on it.
                _progressBar.Style = ProgressBarStyle.Continuous;
                _progressBar.Value = 0;
            }
        }

        // ── Group List ────────────────────────────────────────────────────────────
        private void RefreshGroupList()
        {
            // BeginUpdate holds repainting until EndUpdate, so the list is drawn once after all
            // items are added.
            _lvGroups.BeginUpdate();
            _lvGroups.Items.Clear();

            // Sorts a copy, leaving _groups in its own order. Every mode sorts descending, so
            // Wasted values of 10 MB, 300 MB and 2 MB are listed as 300, 10, 2.
            List<DuplicateGroup> sorted = new List<DuplicateGroup>(_groups);
            if (_sortMode == SortMode.Wasted)
                sorted.Sort(delegate(DuplicateGroup a, DuplicateGroup b) { return b.WastedBytes.CompareTo(a.WastedBytes); });
            else if (_sortMode == SortMode.Size)
                sorted.Sort(delegate(DuplicateGroup a, DuplicateGroup b) { return b.FileSize.CompareTo(a.FileSize); });
            else
                sorted.Sort(delegate(DuplicateGroup a, DuplicateGroup b) { return b.Count.CompareTo(a.Count); });

            foreach (DuplicateGroup g in sorted)
            {
                // The extension shown is the first file's; a group with no files shows none.
                string ext = g.Files.Count > 0 ? g.Files[0].Extension : "";
				// Shows the first eight hash characters, or ? when the hash is missing or shorter.
				// Turning off UseItemStyleForSubItems lets the Wasted cell keep its own colour.
				// The row is dark green when HashedWithCuda is set and dark red otherwise.
				ListViewItem item = new ListViewItem(g.Hash != null && g.Hash.Length >= 8 ? g.Hash.Substring(0, 8) : "?") { Tag = g, UseItemStyleForSubItems = false };
				item.ForeColor = g.HashedWithCuda ? Color.DarkGreen : Color.DarkRed;
                item.SubItems.Add(g.Count.ToString());
                item.SubItems.Add(FileEntry.FormatSize(g.FileSize));
                // 100L*1024*1024 is 104,857,600 bytes: a group wasting 150 MiB gets a dark red
                // cell, and one wasting 50 MiB a dark orange one.
                item.SubItems.Add(g.WastedFormatted).ForeColor = g.WastedBytes > 100L*1024*1024 ? Color.DarkRed : Color.DarkOrange;
                item.SubItems.Add(ext);
                _lvGroups.Items.Add(item);
            }

            _lvGroups.EndUpdate();
        }

        private void SortGroups(SortMode mode)
        {
            // The mode persists, so later rebuilds after scans, loads and joins keep the chosen
            // order.
            _sortMode = mode;
            RefreshGroupList();
        }
        /// <summary>
        /// Wasted is the starting order, matching the View menu's default label.
        /// </summary>
        private SortMode _sortMode = SortMode.Wasted;

        /// <summary>
        /// Always empties the file pane first, then fills it from the first selected group only;
        /// with several groups selected, the others are not shown. SetCanonicalFirst and
        /// SetSelectedFileCanonical call it directly to redraw after changing flags.
        /// </summary>
        private void OnGroupSelected(object sender, EventArgs e)
        {
            _lvFiles.Items.Clear();
            if (_lvGroups.SelectedItems.Count == 0) return;
            DuplicateGroup group = _lvGroups.SelectedItems[0].Tag as DuplicateGroup;
            if (group == null) return;

            _lvFiles.BeginUpdate();
            // Read once and compared by reference: the file returned by Canonical is drawn green
            // and starred, and every other file dark red.
            FileEntry canonical = group.Canonical;
            foreach (FileEntry fe in group.Files)
            {
                ListViewItem item = new ListViewItem(fe.FullPath) { Tag = fe, ForeColor = fe == canonical ? Color.DarkGreen : Color.DarkRed };
                item.SubItems.Add(fe.SizeFormatted);
                // Shown in local time as year-month-day with a 24-hour clock.
                item.SubItems.Add(fe.LastModified.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
                item.SubItems.Add(fe.ProviderName);
                if (fe == canonical)
                    item.Text = "★ " + fe.FullPath;
                _lvFiles.Items.Add(item);
            }
            _lvFiles.EndUpdate();
        }

        /// <summary>
        /// Only a right-click on an item opens the menu. The list is multi-select, so marking the
        /// item under the cursor adds it to the existing selection rather than replacing it, and
        /// the menu's actions cover all selected groups, that one included.
        /// </summary>
        private void OnGroupRightClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;
            ListViewHitTestInfo hit = _lvGroups.HitTest(e.Location);
            if (hit.Item != null)
            {
                hit.Item.Selected = true;
                _cmsGroups.Show(_lvGroups, e.Location);
            }
        }

        /// <summary>
        /// Index 0 is Hash and 4 is Ext; clicks on those headers leave the order as it is.
        /// </summary>
        private void OnGroupColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Count, Size and Wasted columns pick the matching sort
            if (e.Column == 1) SortGroups(SortMode.Count);
            if (e.Column == 2) SortGroups(SortMode.Size);
            if (e.Column == 3) SortGroups(SortMode.Wasted);
        }

        /// <summary>
        /// The file list is single-select, so selecting the item under the cursor also makes it the
        /// one SelectedFile returns to the menu's actions.
        /// </summary>
        private void OnFileRightClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;
            ListViewHitTestInfo hit = _lvFiles.HitTest(e.Location);
            if (hit.Item != null)
            {
                hit.Item.Selected = true;
                _cmsFiles.Show(_lvFiles, e.Location);
            }
        }

        // ── Selected group(s) ─────────────────────────────────────────────────────
        private List<DuplicateGroup> GetSelectedGroups()
        {
            // Collects the selected groups in display order, skipping any item whose Tag is not a
            // DuplicateGroup; the result is empty when nothing is selected.
            List<DuplicateGroup> list = new List<DuplicateGroup>();
            foreach (ListViewItem item in _lvGroups.SelectedItems)
            {
                DuplicateGroup g = item.Tag as DuplicateGroup;
                if (g != null) list.Add(g);
            }
            return list;
        }

        // ── Join ──────────────────────────────────────────────────────────────────
        private void JoinSelected()
        {
            // The dialog is only reached with at least one group; an empty selection gets a hint
            // instead.
            List<DuplicateGroup> sel = GetSelectedGroups();
            if (sel.Count == 0) { MessageBox.Show("Select one or more groups in the centre pane first.", "No Selection", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            ShowJoinDialog(sel);
        }

        private void JoinAll()
        {
            if (_groups.Count == 0) { MessageBox.Show("No groups to join. Run a scan first.", "No Groups", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            // The dialog gets a new list holding the same group objects. Changes it makes to those
            // groups show up in _groups, while _groups itself is only trimmed after the dialog
            // closes.
            ShowJoinDialog(new List<DuplicateGroup>(_groups));
        }

        /// <summary>
        /// Runs the join dialog modally. Emptied groups are dropped and the panes and totals
        /// rebuilt only when it reports WasExecuted, so closing it without running leaves
        /// everything as it was.
        /// </summary>
        private void ShowJoinDialog(List<DuplicateGroup> groups)
        {
            using (JoinOptionsForm form = new JoinOptionsForm(groups))
            {
                form.ShowDialog(this);
                if (form.WasExecuted)
                {
                    // Remove groups with only 1 file remaining
                    _groups.RemoveAll(delegate(DuplicateGroup g) { return g.Files.Count < 2; });
                    RefreshGroupList();
                    UpdateStatusBar();
                }
            }
        }

        /// <summary>
        /// Runs JoinEngine directly in InPlaceHardlink mode on the selected groups after a Yes/No
        /// prompt, bypassing the join dialog. Any answer but Yes returns before anything changes.
        /// </summary>
        private void InPlaceHardlinkSelected()
        {
            List<DuplicateGroup> sel = GetSelectedGroups();
            if (sel.Count == 0) { MessageBox.Show("Select one or more groups in the centre pane first.", "No Selection", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            if (MessageBox.Show($"This will permanently replace all duplicate copies across {sel.Count} groups with NTFS Hardlinks to their canonical files.\n\nAre you sure you want to proceed?", 
                "Confirm Deep Remove", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;

            // Only the returned operations with Success set are counted, and the closing message
            // reports that count.
            List<JoinEngine.JoinOperation> ops = JoinEngine.Execute(sel, JoinMode.InPlaceHardlink, null, false, null);
            int doneCount = 0;
            foreach (JoinEngine.JoinOperation op in ops) if (op.Success) doneCount++;

            // Clean survivors
            foreach(DuplicateGroup sg in sel) if (sg.Files.Count < 2) _groups.Remove(sg);
            // Rebuilds after the loop above removed those selected groups that fell below two
            // files; unselected groups are not checked here.
            RefreshGroupList();
            UpdateStatusBar();
            MessageBox.Show($"Successfully processed {doneCount} duplicate copies.", "Deep Remove Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // ── Set canonical ─────────────────────────────────────────────────────────
        private void SetCanonicalFirst()
        {
            // Applies to every selected group. All flags are cleared first so that one file ends
            // up canonical, then the first file in Files order is marked; groups with no files are
            // skipped.
            foreach (ListViewItem litem in _lvGroups.SelectedItems)
            {
                DuplicateGroup g = litem.Tag as DuplicateGroup;
                if (g == null || g.Files.Count == 0) continue;
                foreach (FileEntry fe in g.Files) fe.IsCanonical = false;
                g.Files[0].IsCanonical = true;
            }
            // Redraws the file pane for the first selected group only, so only that group's star
            // moves visibly.
            OnGroupSelected(null, EventArgs.Empty);
        }

        /// <summary>
        /// Needs both a selected file and a selected group. The file pane shows the first selected
        /// group, so the file is taken to belong to it. All flags in that group are cleared before
        /// the chosen file is marked, leaving one canonical file.
        /// </summary>
        private void SetSelectedFileCanonical()
        {
            if (_lvFiles.SelectedItems.Count == 0) return;
            FileEntry fe = _lvFiles.SelectedItems[0].Tag as FileEntry;
            if (fe == null) return;
            if (_lvGroups.SelectedItems.Count == 0) return;
            DuplicateGroup g = _lvGroups.SelectedItems[0].Tag as DuplicateGroup;
            if (g == null) return;
            foreach (FileEntry file in g.Files) file.IsCanonical = false;
            fe.IsCanonical = true;
            OnGroupSelected(null, EventArgs.Empty);
        }

        // ── Catalogue ─────────────────────────────────────────────────────────────
        private void SaveCatalogue()
        {
            // An empty group list is never written, so an existing catalogue is not overwritten
            // with nothing.
            if (_groups.Count == 0) { MessageBox.Show("Nothing to save — run a scan first.", "Empty", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            try
            {
                // Writes the groups together with the current scan options, which LoadCatalogue
                // later restores; the size shown is read back from the written file.
                CatalogueStore.Save(_cataloguePath, _groups, _scanOptions);
                long catSize = CatalogueStore.CatalogueFileSize(_cataloguePath);
                _sslMain.Text = "Catalogue saved: " + _cataloguePath + " (" + FileEntry.FormatSize(catSize) + ")";
            }
            catch (Exception ex) { MessageBox.Show("Save failed:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Changes _cataloguePath before saving, so the new path stays current for later Save and
        /// Purge even if this save is refused or fails.
        /// </summary>
        private void SaveCatalogueAs()
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title      = "Save Catalogue As";
                dlg.Filter     = "DupeCat catalogue (*.dupecat.gz)|*.dupecat.gz|All files (*.*)|*.*";
                dlg.FileName   = "DupeCat.dupecat.gz";
                dlg.DefaultExt = ".dupecat.gz";
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    _cataloguePath = dlg.FileName;
                    SaveCatalogue();
                }
            }
        }

        /// <summary>
        /// Both the groups and the scan options come from the file. If Load throws, the assignments
        /// are skipped and the earlier groups, options and path stay in place.
        /// </summary>
        private void LoadCatalogue()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title  = "Open Catalogue";
                dlg.Filter = "DupeCat catalogue (*.dupecat.gz)|*.dupecat.gz|All files (*.*)|*.*";
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    ScanOptions loaded;
                    _groups = CatalogueStore.Load(dlg.FileName, out loaded);
                    // Replacing the options means the next scan uses the roots stored in the
                    // catalogue.
                    _scanOptions = loaded;
                    _cataloguePath = dlg.FileName;
                    RefreshGroupList();
                    UpdateStatusBar();
                    _sslMain.Text = "Loaded: " + dlg.FileName + " — " + _groups.Count + " groups";
                }
                catch (Exception ex) { MessageBox.Show("Load failed:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }
        }

        /// <summary>
        /// Deletes only the catalogue file at the current path, after a Yes/No prompt that shows
        /// its size. The groups in memory and the panes are left as they are.
        /// </summary>
        private void PurgeCatalogue()
        {
            if (!System.IO.File.Exists(_cataloguePath))
            {
                MessageBox.Show("No catalogue file found at:\n" + _cataloguePath, "Nothing to Purge", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            long sz = CatalogueStore.CatalogueFileSize(_cataloguePath);
            if (MessageBox.Show("Delete catalogue file?\n" + _cataloguePath + "\nSize: " + FileEntry.FormatSize(sz),
                "Purge Catalogue", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            try { CatalogueStore.Purge(_cataloguePath); _sslMain.Text = "Catalogue purged."; }
            catch (Exception ex) { MessageBox.Show("Purge failed:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        // ── Export ────────────────────────────────────────────────────────────────
        private void ExportCsv()
        {
            // Both exports refuse an empty group list before asking for a file name.
            if (_groups.Count == 0) { MessageBox.Show("No groups to export.", "Empty", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title    = "Export CSV Report";
                dlg.Filter   = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
                dlg.FileName = "DupeCat_Report.csv";
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    ExportHelper.ExportCsv(dlg.FileName, _groups);
                    // Opens the written report through NativeMethods.OpenFile; a failure there
                    // gives the same Export failed message as a failed write.
                    NativeMethods.OpenFile(dlg.FileName);
                }
                catch (Exception ex) { MessageBox.Show("Export failed:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }
        }

        private void ExportHtml()
        {
            if (_groups.Count == 0) { MessageBox.Show("No groups to export.", "Empty", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title    = "Export HTML Report";
                dlg.Filter   = "HTML files (*.html)|*.html|All files (*.*)|*.*";
                dlg.FileName = "DupeCat_Report.html";
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // Same flow as ExportCsv, writing HTML instead.
                    ExportHelper.ExportHtml(dlg.FileName, _groups);
                    NativeMethods.OpenFile(dlg.FileName);
                }
                catch (Exception ex) { MessageBox.Show("Export failed:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }
        }

        // ── File actions ──────────────────────────────────────────────────────────
        private FileEntry SelectedFile()
        {
            // Returns null when no file is selected or the item carries no FileEntry, and each
            // file action returns early on null.
            if (_lvFiles.SelectedItems.Count == 0) return null;
            return _lvFiles.SelectedItems[0].Tag as FileEntry;
        }

        private void OpenWithSelected()
        {
            FileEntry fe = SelectedFile(); if (fe == null) return;
            // Errors from the Open With dialog are shown to the user, while errors from opening
            // the folder below are ignored.
            try { NativeMethods.ShowOpenWithDialog(fe.FullPath); }
            catch (Exception ex) { MessageBox.Show("Cannot open: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        private void ExploreToSelected()
        {
            FileEntry fe = SelectedFile(); if (fe == null) return;
            try { NativeMethods.ExploreToFile(fe.FullPath); }
            catch { }
        }

        private void CopySelectedPath()
        {
            FileEntry fe = SelectedFile(); if (fe == null) return;
            // The clipboard gets the full path, not the starred display text.
            Clipboard.SetText(fe.FullPath);
        }

        /// <summary>
        /// Each item raises SelectedIndexChanged as it is selected, and the file pane ends up
        /// showing the first group in display order.
        /// </summary>
        private void SelectAllGroups() { foreach (ListViewItem it in _lvGroups.Items) it.Selected = true; }

        private void CopyGroupHashes()
        {
            StringBuilder sb = new StringBuilder();
            // Copies the full hash of each selected group, one per line, not the eight characters
            // shown in the list.
            foreach (ListViewItem lvi in _lvGroups.SelectedItems) { DuplicateGroup g = lvi.Tag as DuplicateGroup; if (g != null) sb.AppendLine(g.Hash); }
            // The length check skips the clipboard when nothing was collected, since
            // Clipboard.SetText rejects an empty string.
            if (sb.Length > 0) Clipboard.SetText(sb.ToString());
        }

        private void CopyGroupPaths()
        {
            StringBuilder sb = new StringBuilder();
            foreach (ListViewItem lvi in _lvGroups.SelectedItems)
            {
                DuplicateGroup g = lvi.Tag as DuplicateGroup;
                // Every file path of every selected group is listed, the canonical file included,
                // one per line.
                if (g != null) foreach (FileEntry f in g.Files) sb.AppendLine(f.FullPath);
            }
            if (sb.Length > 0) Clipboard.SetText(sb.ToString());
        }

        // ── Status bar ────────────────────────────────────────────────────────────
        private void UpdateStatusBar()
        {
            // Totals the wasted bytes over all groups, not only the selected ones. Groups wasting
            // 1,048,576 and 3,145,728 bytes sum to 4,194,304, which FormatSize then renders. N0
            // adds digit grouping for the current culture, so 12345 groups show as 12,345 in
            // English locales.
            long wasted = 0;
            foreach (DuplicateGroup g in _groups) wasted += g.WastedBytes;
            _sslGroups.Text = "Groups: " + _groups.Count.ToString("N0");
            _sslWasted.Text = "Wasted: " + FileEntry.FormatSize(wasted);
        }

        // ── Sort mode ─────────────────────────────────────────────────────────────
        private enum SortMode { Wasted, Size, Count }
    }
}
