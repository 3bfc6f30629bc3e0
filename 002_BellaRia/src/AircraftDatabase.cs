/*
 * Provides a dialog for editing the aircraft model assignment list held by the shared Definitions
 * profile. Each row of the model grid pairs a simulator model title with an ICAO aircraft type and
 * an ICAO airline. Choosing a model database radio button sets the profile's model type, reads
 * that database and fills the grid, while scanning a folder tree parses [fltsim] blocks of
 * aircraft.cfg or sim.cfg files into Livery objects and merges them into the grid. ICAO codes come
 * from a second grid, either by double-clicking a code or through the Map button's letter-order
 * fuzzy scoring. Edits raise a changes flag that enables Save, which clears the profile database,
 * re-adds every row and writes the file; the form itself is reached through a lazily built static
 * instance that is reset to null on close.
 */
using BellaRia.Database;
using BellaRia.OfflineTraffic;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using static BellaRia.Database.TransponderDatabase;

namespace BellaRia
{
    public class AircraftDatabase : Form
    {
        /// <summary>
        /// Single shared form handed out by Instance. It is set back to null when the form closes,
        /// so the next access builds a new form with freshly loaded data.
        /// </summary>
        private static AircraftDatabase instance = null;

        /// <summary>
        /// Shared profile that owns the model database, the ICAO code lists, the broken-model list
        /// and the settings the checkboxes write to. Every load and save in this form goes through
        /// it.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        /// <summary>
        /// Liveries found by the last folder scan. Each scan replaces it with a new list, and only
        /// AddLiveriesToDataGrid reads it.
        /// </summary>
        private List<Livery> liveryData;

        /// <summary>
        /// True once the model grid holds unsaved edits. It keeps Save enabled and makes Close ask
        /// for confirmation, and it is cleared only after a save.
        /// </summary>
        private bool changes;

        /// <summary>
        /// Row index under the last right-click, or -1 when the click missed a row or was not a
        /// right-click. The context menu handler acts on this row and ignores the click while it is
        /// negative.
        /// </summary>
        private int currentMouseOverRow;
        /// <summary>
        /// Set when an ICAO code row is added or edited, so that Save writes the ICAO database
        /// before the aircraft database.
        /// </summary>
        bool icaoDbChanged;

        #region Auto created code
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox textBoxSource;
        private System.Windows.Forms.Button buttonExplorerOne;
        private System.Windows.Forms.Button buttonSubmit;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button buttonScan;
        private System.Windows.Forms.GroupBox groupBox4;
        /// <summary>
        /// Model grid. Handlers address its cells by index in the designer order: 0 folder, 1
        /// atc_airline, 2 ui_variation, 3 model title, 4 ICAO type (several joined with ';'), 5
        /// ICAO airline, 6 parking types (hidden).
        /// </summary>
        private System.Windows.Forms.DataGridView dgvAirPlanes;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radioButtonCustom;
        private System.Windows.Forms.RadioButton radioButtonWoai;
        private System.Windows.Forms.RadioButton radioButtonUt2;
        private System.Windows.Forms.RadioButton radioButtonMt6;
        private System.Windows.Forms.GroupBox groupBox5;
        /// <summary>
        /// Code picker grid. Cell 0 holds the ICAO code, and cell 1 holds the description or the
        /// airline name, depending on which of rbType and rbAirline is checked.
        /// </summary>
        private System.Windows.Forms.DataGridView dgvIcao;
        private System.Windows.Forms.GroupBox gbAddModels;
        private System.Windows.Forms.DataGridViewTextBoxColumn ICAO;
        private System.Windows.Forms.DataGridViewTextBoxColumn Description;
        private System.Windows.Forms.Button buttonClear;
        private System.Windows.Forms.Button buttonDefault;
        private System.Windows.Forms.PictureBox pictureBoxModelDB;
        private System.Windows.Forms.RadioButton rbAirline;
        private System.Windows.Forms.RadioButton rbType;
        private System.Windows.Forms.TextBox tbfilter;
        private System.Windows.Forms.Button buttonFilter;
        private RadioButton radioButtonUtl;
        private RadioButton radioButtonBvai;
        private Button buttonMap;
        /// <summary>
        /// Right-click menu for model rows. The mouse handler enables items by position (2 Reset, 3
        /// Mark as broken), while the click handler matches them by caption, so both the item order
        /// and the captions must stay as set in InitializeComponent.
        /// </summary>
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem duplicateToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private Button bSimAiNetworked;
        private RadioButton radioButtonFlai;
        private Button bRemoveDuplicate;
        private CheckBox cbLongNames;
        private CheckBox cbFlightInfo;
        private RadioButton radioButtonAigaim;
        private Button bCloseAddPanel;
        private GroupBox gbOpenAddPanel;
        private Button bOpenAddPanel;
        private ToolStripMenuItem resetToolStripMenuItem;
        private ToolStripMenuItem markAsBrokenToolStripMenuItem;
        private Button bResetBroken;
        private Button bTransponderDb;
        private DataGridViewTextBoxColumn folderName;
        private DataGridViewTextBoxColumn atcAirline;
        private DataGridViewTextBoxColumn uiVariation;
        private DataGridViewTextBoxColumn model;
        private DataGridViewTextBoxColumn TypeMapping;
        private DataGridViewTextBoxColumn ICAOAirline;
        private DataGridViewTextBoxColumn Parkings;
        private Button bHelMil;
        private Button bVirtualHelipads;

        /// <summary>
        /// Releases the components held by the container, among them the context menu, before the
        /// base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out all controls and wires most event handlers; the constructor adds
        /// the grid mouse, cell-edit, double-click and closing handlers afterwards. The column
        /// order and menu item order set here are what the index-based cell and item access in the
        /// rest of the class relies on.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AircraftDatabase));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.textBoxSource = new System.Windows.Forms.TextBox();
            this.buttonExplorerOne = new System.Windows.Forms.Button();
            this.buttonSubmit = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.buttonScan = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.dgvAirPlanes = new System.Windows.Forms.DataGridView();
            this.folderName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.atcAirline = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.uiVariation = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.model = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TypeMapping = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ICAOAirline = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Parkings = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.radioButtonAigaim = new System.Windows.Forms.RadioButton();
            this.radioButtonFlai = new System.Windows.Forms.RadioButton();
            this.radioButtonBvai = new System.Windows.Forms.RadioButton();
            this.radioButtonUtl = new System.Windows.Forms.RadioButton();
            this.pictureBoxModelDB = new System.Windows.Forms.PictureBox();
            this.radioButtonCustom = new System.Windows.Forms.RadioButton();
            this.radioButtonWoai = new System.Windows.Forms.RadioButton();
            this.radioButtonUt2 = new System.Windows.Forms.RadioButton();
            this.radioButtonMt6 = new System.Windows.Forms.RadioButton();
            this.cbFlightInfo = new System.Windows.Forms.CheckBox();
            this.cbLongNames = new System.Windows.Forms.CheckBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.rbAirline = new System.Windows.Forms.RadioButton();
            this.rbType = new System.Windows.Forms.RadioButton();
            this.dgvIcao = new System.Windows.Forms.DataGridView();
            this.ICAO = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Description = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tbfilter = new System.Windows.Forms.TextBox();
            this.buttonFilter = new System.Windows.Forms.Button();
            this.gbAddModels = new System.Windows.Forms.GroupBox();
            this.buttonClear = new System.Windows.Forms.Button();
            this.bCloseAddPanel = new System.Windows.Forms.Button();
            this.bRemoveDuplicate = new System.Windows.Forms.Button();
            this.buttonMap = new System.Windows.Forms.Button();
            this.buttonDefault = new System.Windows.Forms.Button();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.duplicateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.markAsBrokenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bSimAiNetworked = new System.Windows.Forms.Button();
            this.gbOpenAddPanel = new System.Windows.Forms.GroupBox();
            this.bOpenAddPanel = new System.Windows.Forms.Button();
            this.bResetBroken = new System.Windows.Forms.Button();
            this.bTransponderDb = new System.Windows.Forms.Button();
            this.bHelMil = new System.Windows.Forms.Button();
            this.bVirtualHelipads = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAirPlanes)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxModelDB)).BeginInit();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvIcao)).BeginInit();
            this.gbAddModels.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.gbOpenAddPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.textBoxSource);
            this.groupBox1.Controls.Add(this.buttonExplorerOne);
            this.groupBox1.Location = new System.Drawing.Point(50, 19);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(439, 75);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Choose directory with aircraft models";
            // 
            // textBoxSource
            // 
            this.textBoxSource.Location = new System.Drawing.Point(133, 31);
            this.textBoxSource.Name = "textBoxSource";
            this.textBoxSource.ReadOnly = true;
            this.textBoxSource.Size = new System.Drawing.Size(295, 20);
            this.textBoxSource.TabIndex = 1;
            // 
            // buttonExplorerOne
            // 
            this.buttonExplorerOne.Location = new System.Drawing.Point(15, 28);
            this.buttonExplorerOne.Name = "buttonExplorerOne";
            this.buttonExplorerOne.Size = new System.Drawing.Size(108, 28);
            this.buttonExplorerOne.TabIndex = 0;
            this.buttonExplorerOne.Text = "Open Explorer";
            this.buttonExplorerOne.UseVisualStyleBackColor = true;
            this.buttonExplorerOne.Click += new System.EventHandler(this.buttonExplorerOne_Click);
            // 
            // buttonSubmit
            // 
            this.buttonSubmit.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonSubmit.Location = new System.Drawing.Point(910, 375);
            this.buttonSubmit.Name = "buttonSubmit";
            this.buttonSubmit.Size = new System.Drawing.Size(142, 62);
            this.buttonSubmit.TabIndex = 3;
            this.buttonSubmit.Text = "Save changes";
            this.buttonSubmit.UseVisualStyleBackColor = true;
            this.buttonSubmit.Click += new System.EventHandler(this.buttonSubmit_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(910, 463);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(145, 31);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Close";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.progressBar1);
            this.groupBox3.Controls.Add(this.buttonScan);
            this.groupBox3.Location = new System.Drawing.Point(51, 100);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(438, 69);
            this.groupBox3.TabIndex = 5;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Add new models to list";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(137, 26);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(291, 28);
            this.progressBar1.TabIndex = 1;
            // 
            // buttonScan
            // 
            this.buttonScan.Location = new System.Drawing.Point(16, 26);
            this.buttonScan.Name = "buttonScan";
            this.buttonScan.Size = new System.Drawing.Size(96, 29);
            this.buttonScan.TabIndex = 0;
            this.buttonScan.Text = "Scan folder";
            this.buttonScan.UseVisualStyleBackColor = true;
            this.buttonScan.Click += new System.EventHandler(this.buttonScan_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.dgvAirPlanes);
            this.groupBox4.Location = new System.Drawing.Point(166, 17);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(608, 290);
            this.groupBox4.TabIndex = 6;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Aircraft models";
            // 
            // dgvAirPlanes
            // 
            this.dgvAirPlanes.AllowUserToAddRows = false;
            this.dgvAirPlanes.AllowUserToDeleteRows = false;
            this.dgvAirPlanes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvAirPlanes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.folderName,
            this.atcAirline,
            this.uiVariation,
            this.model,
            this.TypeMapping,
            this.ICAOAirline,
            this.Parkings});
            this.dgvAirPlanes.Location = new System.Drawing.Point(8, 21);
            this.dgvAirPlanes.Name = "dgvAirPlanes";
            this.dgvAirPlanes.RowHeadersVisible = false;
            this.dgvAirPlanes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvAirPlanes.Size = new System.Drawing.Size(594, 259);
            this.dgvAirPlanes.TabIndex = 0;
            // 
            // folderName
            // 
            this.folderName.HeaderText = "Folder";
            this.folderName.Name = "folderName";
            this.folderName.ReadOnly = true;
            // 
            // atcAirline
            // 
            this.atcAirline.HeaderText = "atc_airline";
            this.atcAirline.Name = "atcAirline";
            // 
            // uiVariation
            // 
            this.uiVariation.HeaderText = "ui_variation";
            this.uiVariation.Name = "uiVariation";
            // 
            // model
            // 
            this.model.HeaderText = "Model";
            this.model.Name = "model";
            this.model.ReadOnly = true;
            // 
            // TypeMapping
            // 
            this.TypeMapping.HeaderText = "ICAO Type";
            this.TypeMapping.Name = "TypeMapping";
            this.TypeMapping.Width = 80;
            // 
            // ICAOAirline
            // 
            this.ICAOAirline.HeaderText = "ICAO Airline";
            this.ICAOAirline.Name = "ICAOAirline";
            this.ICAOAirline.Width = 80;
            // 
            // Parkings
            // 
            this.Parkings.HeaderText = "Parkings";
            this.Parkings.Name = "Parkings";
            this.Parkings.ReadOnly = true;
            this.Parkings.Visible = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.radioButtonAigaim);
            this.groupBox2.Controls.Add(this.radioButtonFlai);
            this.groupBox2.Controls.Add(this.radioButtonBvai);
            this.groupBox2.Controls.Add(this.radioButtonUtl);
            this.groupBox2.Controls.Add(this.pictureBoxModelDB);
            this.groupBox2.Controls.Add(this.radioButtonCustom);
            this.groupBox2.Controls.Add(this.radioButtonWoai);
            this.groupBox2.Controls.Add(this.radioButtonUt2);
            this.groupBox2.Controls.Add(this.radioButtonMt6);
            this.groupBox2.Location = new System.Drawing.Point(11, 17);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(149, 290);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Model database";
            // 
            // radioButtonAigaim
            // 
            this.radioButtonAigaim.AutoSize = true;
            this.radioButtonAigaim.Location = new System.Drawing.Point(11, 159);
            this.radioButtonAigaim.Name = "radioButtonAigaim";
            this.radioButtonAigaim.Size = new System.Drawing.Size(86, 17);
            this.radioButtonAigaim.TabIndex = 51;
            this.radioButtonAigaim.TabStop = true;
            this.radioButtonAigaim.Text = "AIG AIM OCI";
            this.radioButtonAigaim.UseVisualStyleBackColor = true;
            this.radioButtonAigaim.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonFlai
            // 
            this.radioButtonFlai.AutoSize = true;
            this.radioButtonFlai.Location = new System.Drawing.Point(11, 135);
            this.radioButtonFlai.Name = "radioButtonFlai";
            this.radioButtonFlai.Size = new System.Drawing.Size(47, 17);
            this.radioButtonFlai.TabIndex = 49;
            this.radioButtonFlai.TabStop = true;
            this.radioButtonFlai.Text = "FLAI";
            this.radioButtonFlai.UseVisualStyleBackColor = true;
            this.radioButtonFlai.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonBvai
            // 
            this.radioButtonBvai.AutoSize = true;
            this.radioButtonBvai.Location = new System.Drawing.Point(11, 112);
            this.radioButtonBvai.Name = "radioButtonBvai";
            this.radioButtonBvai.Size = new System.Drawing.Size(49, 17);
            this.radioButtonBvai.TabIndex = 48;
            this.radioButtonBvai.TabStop = true;
            this.radioButtonBvai.Text = "BVAI";
            this.radioButtonBvai.UseVisualStyleBackColor = true;
            this.radioButtonBvai.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonUtl
            // 
            this.radioButtonUtl.AutoSize = true;
            this.radioButtonUtl.Location = new System.Drawing.Point(11, 66);
            this.radioButtonUtl.Name = "radioButtonUtl";
            this.radioButtonUtl.Size = new System.Drawing.Size(119, 17);
            this.radioButtonUtl.TabIndex = 47;
            this.radioButtonUtl.TabStop = true;
            this.radioButtonUtl.Text = "Ultimate Traffic Live";
            this.radioButtonUtl.UseVisualStyleBackColor = true;
            this.radioButtonUtl.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // pictureBoxModelDB
            // 
            this.pictureBoxModelDB.Image = Properties.Resources.woai;
            this.pictureBoxModelDB.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBoxModelDB.Location = new System.Drawing.Point(6, 236);
            this.pictureBoxModelDB.Name = "pictureBoxModelDB";
            this.pictureBoxModelDB.Size = new System.Drawing.Size(137, 32);
            this.pictureBoxModelDB.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxModelDB.TabIndex = 46;
            this.pictureBoxModelDB.TabStop = false;
            this.pictureBoxModelDB.Click += new System.EventHandler(this.pictureBoxModelDB_Click);
            // 
            // radioButtonCustom
            // 
            this.radioButtonCustom.AutoSize = true;
            this.radioButtonCustom.Location = new System.Drawing.Point(11, 183);
            this.radioButtonCustom.Name = "radioButtonCustom";
            this.radioButtonCustom.Size = new System.Drawing.Size(60, 17);
            this.radioButtonCustom.TabIndex = 3;
            this.radioButtonCustom.TabStop = true;
            this.radioButtonCustom.Text = "Custom";
            this.radioButtonCustom.UseVisualStyleBackColor = true;
            this.radioButtonCustom.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonWoai
            // 
            this.radioButtonWoai.AutoSize = true;
            this.radioButtonWoai.Location = new System.Drawing.Point(11, 89);
            this.radioButtonWoai.Name = "radioButtonWoai";
            this.radioButtonWoai.Size = new System.Drawing.Size(54, 17);
            this.radioButtonWoai.TabIndex = 2;
            this.radioButtonWoai.TabStop = true;
            this.radioButtonWoai.Text = "WOAI";
            this.radioButtonWoai.UseVisualStyleBackColor = true;
            this.radioButtonWoai.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonUt2
            // 
            this.radioButtonUt2.AutoSize = true;
            this.radioButtonUt2.Location = new System.Drawing.Point(11, 43);
            this.radioButtonUt2.Name = "radioButtonUt2";
            this.radioButtonUt2.Size = new System.Drawing.Size(105, 17);
            this.radioButtonUt2.TabIndex = 1;
            this.radioButtonUt2.TabStop = true;
            this.radioButtonUt2.Text = "Ultimate Traffic 2";
            this.radioButtonUt2.UseVisualStyleBackColor = true;
            this.radioButtonUt2.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonMt6
            // 
            this.radioButtonMt6.AutoSize = true;
            this.radioButtonMt6.Location = new System.Drawing.Point(11, 20);
            this.radioButtonMt6.Name = "radioButtonMt6";
            this.radioButtonMt6.Size = new System.Drawing.Size(137, 17);
            this.radioButtonMt6.TabIndex = 0;
            this.radioButtonMt6.TabStop = true;
            this.radioButtonMt6.Text = "MyTraffic 6 professional";
            this.radioButtonMt6.UseVisualStyleBackColor = true;
            this.radioButtonMt6.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // cbFlightInfo
            // 
            this.cbFlightInfo.AutoSize = true;
            this.cbFlightInfo.Checked = true;
            this.cbFlightInfo.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbFlightInfo.Location = new System.Drawing.Point(864, 323);
            this.cbFlightInfo.Name = "cbFlightInfo";
            this.cbFlightInfo.Size = new System.Drawing.Size(138, 17);
            this.cbFlightInfo.TabIndex = 50;
            this.cbFlightInfo.Text = "Add flight info to Live AI";
            this.cbFlightInfo.UseVisualStyleBackColor = true;
            this.cbFlightInfo.Click += new System.EventHandler(this.cbFlightInfo_Click);
            // 
            // cbLongNames
            // 
            this.cbLongNames.AutoSize = true;
            this.cbLongNames.Checked = true;
            this.cbLongNames.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbLongNames.Location = new System.Drawing.Point(695, 323);
            this.cbLongNames.Name = "cbLongNames";
            this.cbLongNames.Size = new System.Drawing.Size(129, 17);
            this.cbLongNames.TabIndex = 15;
            this.cbLongNames.Text = "Use real airline names";
            this.cbLongNames.UseVisualStyleBackColor = true;
            this.cbLongNames.Click += new System.EventHandler(this.cbShortNames_Click);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.rbAirline);
            this.groupBox5.Controls.Add(this.rbType);
            this.groupBox5.Controls.Add(this.dgvIcao);
            this.groupBox5.Controls.Add(this.tbfilter);
            this.groupBox5.Controls.Add(this.buttonFilter);
            this.groupBox5.Location = new System.Drawing.Point(780, 17);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(243, 290);
            this.groupBox5.TabIndex = 8;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "ICAO codes";
            // 
            // rbAirline
            // 
            this.rbAirline.AutoSize = true;
            this.rbAirline.Location = new System.Drawing.Point(169, 24);
            this.rbAirline.Name = "rbAirline";
            this.rbAirline.Size = new System.Drawing.Size(53, 17);
            this.rbAirline.TabIndex = 2;
            this.rbAirline.Text = "Airline";
            this.rbAirline.UseVisualStyleBackColor = true;
            this.rbAirline.CheckedChanged += new System.EventHandler(this.rbICAO_CheckedChanged);
            // 
            // rbType
            // 
            this.rbType.AutoSize = true;
            this.rbType.Location = new System.Drawing.Point(17, 24);
            this.rbType.Name = "rbType";
            this.rbType.Size = new System.Drawing.Size(85, 17);
            this.rbType.TabIndex = 1;
            this.rbType.Text = "Aircraft Type";
            this.rbType.UseVisualStyleBackColor = true;
            this.rbType.CheckedChanged += new System.EventHandler(this.rbICAO_CheckedChanged);
            // 
            // dgvIcao
            // 
            this.dgvIcao.AllowUserToDeleteRows = false;
            this.dgvIcao.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvIcao.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ICAO,
            this.Description});
            this.dgvIcao.Location = new System.Drawing.Point(6, 47);
            this.dgvIcao.MultiSelect = false;
            this.dgvIcao.Name = "dgvIcao";
            this.dgvIcao.RowHeadersVisible = false;
            this.dgvIcao.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvIcao.Size = new System.Drawing.Size(231, 207);
            this.dgvIcao.TabIndex = 0;
            this.dgvIcao.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvIcao_CellEndEdit);
            this.dgvIcao.UserAddedRow += new System.Windows.Forms.DataGridViewRowEventHandler(this.dgvIcao_UserAddedRow);
            // 
            // ICAO
            // 
            this.ICAO.HeaderText = "ICAO";
            this.ICAO.MaxInputLength = 4;
            this.ICAO.Name = "ICAO";
            this.ICAO.Width = 45;
            // 
            // Description
            // 
            this.Description.HeaderText = "Description";
            this.Description.Name = "Description";
            this.Description.Width = 165;
            // 
            // tbfilter
            // 
            this.tbfilter.Location = new System.Drawing.Point(6, 260);
            this.tbfilter.Name = "tbfilter";
            this.tbfilter.Size = new System.Drawing.Size(157, 20);
            this.tbfilter.TabIndex = 12;
            // 
            // buttonFilter
            // 
            this.buttonFilter.Location = new System.Drawing.Point(169, 261);
            this.buttonFilter.Name = "buttonFilter";
            this.buttonFilter.Size = new System.Drawing.Size(68, 19);
            this.buttonFilter.TabIndex = 13;
            this.buttonFilter.Text = "Filter";
            this.buttonFilter.UseVisualStyleBackColor = true;
            this.buttonFilter.Click += new System.EventHandler(this.buttonFilter_Click);
            // 
            // gbAddModels
            // 
            this.gbAddModels.Controls.Add(this.buttonClear);
            this.gbAddModels.Controls.Add(this.bCloseAddPanel);
            this.gbAddModels.Controls.Add(this.bRemoveDuplicate);
            this.gbAddModels.Controls.Add(this.buttonMap);
            this.gbAddModels.Controls.Add(this.buttonDefault);
            this.gbAddModels.Controls.Add(this.groupBox1);
            this.gbAddModels.Controls.Add(this.groupBox3);
            this.gbAddModels.Location = new System.Drawing.Point(11, 313);
            this.gbAddModels.Name = "gbAddModels";
            this.gbAddModels.Size = new System.Drawing.Size(652, 181);
            this.gbAddModels.TabIndex = 9;
            this.gbAddModels.TabStop = false;
            this.gbAddModels.Text = "Add models to database";
            // 
            // buttonClear
            // 
            this.buttonClear.Location = new System.Drawing.Point(524, 19);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(108, 28);
            this.buttonClear.TabIndex = 10;
            this.buttonClear.Text = "Clear list";
            this.buttonClear.UseVisualStyleBackColor = true;
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // bCloseAddPanel
            // 
            this.bCloseAddPanel.Image = Properties.Resources.ASX_CollapseChevronUp_blue_16x;
            this.bCloseAddPanel.Location = new System.Drawing.Point(6, 19);
            this.bCloseAddPanel.Name = "bCloseAddPanel";
            this.bCloseAddPanel.Size = new System.Drawing.Size(21, 21);
            this.bCloseAddPanel.TabIndex = 14;
            this.bCloseAddPanel.UseVisualStyleBackColor = true;
            this.bCloseAddPanel.Click += new System.EventHandler(this.bCloseAddPanel_Click);
            // 
            // bRemoveDuplicate
            // 
            this.bRemoveDuplicate.Location = new System.Drawing.Point(524, 100);
            this.bRemoveDuplicate.Name = "bRemoveDuplicate";
            this.bRemoveDuplicate.Size = new System.Drawing.Size(108, 23);
            this.bRemoveDuplicate.TabIndex = 13;
            this.bRemoveDuplicate.Text = "Remove duplicates";
            this.bRemoveDuplicate.UseVisualStyleBackColor = true;
            this.bRemoveDuplicate.Click += new System.EventHandler(this.bRemoveDuplicate_Click);
            // 
            // buttonMap
            // 
            this.buttonMap.Location = new System.Drawing.Point(524, 62);
            this.buttonMap.Name = "buttonMap";
            this.buttonMap.Size = new System.Drawing.Size(108, 23);
            this.buttonMap.TabIndex = 12;
            this.buttonMap.Text = "Map";
            this.buttonMap.UseVisualStyleBackColor = true;
            this.buttonMap.Click += new System.EventHandler(this.buttonMapClick);
            // 
            // buttonDefault
            // 
            this.buttonDefault.Location = new System.Drawing.Point(524, 141);
            this.buttonDefault.Name = "buttonDefault";
            this.buttonDefault.Size = new System.Drawing.Size(108, 28);
            this.buttonDefault.TabIndex = 11;
            this.buttonDefault.Text = "Restore default";
            this.buttonDefault.UseVisualStyleBackColor = true;
            this.buttonDefault.Click += new System.EventHandler(this.buttonDefault_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.duplicateToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.resetToolStripMenuItem,
            this.markAsBrokenToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(156, 92);
            this.contextMenuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.contextMenuStrip1_ItemClicked);
            // 
            // duplicateToolStripMenuItem
            // 
            this.duplicateToolStripMenuItem.Name = "duplicateToolStripMenuItem";
            this.duplicateToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            this.duplicateToolStripMenuItem.Text = "Duplicate";
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            this.deleteToolStripMenuItem.Text = "Delete";
            // 
            // resetToolStripMenuItem
            // 
            this.resetToolStripMenuItem.Name = "resetToolStripMenuItem";
            this.resetToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            this.resetToolStripMenuItem.Text = "Reset";
            // 
            // markAsBrokenToolStripMenuItem
            // 
            this.markAsBrokenToolStripMenuItem.Name = "markAsBrokenToolStripMenuItem";
            this.markAsBrokenToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            this.markAsBrokenToolStripMenuItem.Text = "Mark as broken";
            // 
            // bSimAiNetworked
            // 
            this.bSimAiNetworked.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bSimAiNetworked.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bSimAiNetworked.Location = new System.Drawing.Point(728, 458);
            this.bSimAiNetworked.Name = "bSimAiNetworked";
            this.bSimAiNetworked.Size = new System.Drawing.Size(123, 31);
            this.bSimAiNetworked.TabIndex = 14;
            this.bSimAiNetworked.Text = "Networked setup";
            this.bSimAiNetworked.UseVisualStyleBackColor = true;
            this.bSimAiNetworked.Click += new System.EventHandler(this.bSimAiNetworked_Click);
            // 
            // gbOpenAddPanel
            // 
            this.gbOpenAddPanel.Controls.Add(this.bOpenAddPanel);
            this.gbOpenAddPanel.Location = new System.Drawing.Point(11, 313);
            this.gbOpenAddPanel.Name = "gbOpenAddPanel";
            this.gbOpenAddPanel.Size = new System.Drawing.Size(652, 54);
            this.gbOpenAddPanel.TabIndex = 15;
            this.gbOpenAddPanel.TabStop = false;
            this.gbOpenAddPanel.Text = "Add models to database";
            // 
            // bOpenAddPanel
            // 
            this.bOpenAddPanel.Image = Properties.Resources.ASX_CollapseChevronDown_blue_16x;
            this.bOpenAddPanel.Location = new System.Drawing.Point(6, 19);
            this.bOpenAddPanel.Name = "bOpenAddPanel";
            this.bOpenAddPanel.Size = new System.Drawing.Size(21, 21);
            this.bOpenAddPanel.TabIndex = 15;
            this.bOpenAddPanel.UseVisualStyleBackColor = true;
            this.bOpenAddPanel.Click += new System.EventHandler(this.bOpenAddPanel_Click);
            // 
            // bResetBroken
            // 
            this.bResetBroken.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bResetBroken.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bResetBroken.Location = new System.Drawing.Point(670, 404);
            this.bResetBroken.Name = "bResetBroken";
            this.bResetBroken.Size = new System.Drawing.Size(105, 48);
            this.bResetBroken.TabIndex = 51;
            this.bResetBroken.Text = "Reset all broken models";
            this.bResetBroken.UseVisualStyleBackColor = true;
            this.bResetBroken.Click += new System.EventHandler(this.bResetBroken_Click);
            // 
            // bTransponderDb
            // 
            this.bTransponderDb.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bTransponderDb.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bTransponderDb.Location = new System.Drawing.Point(670, 350);
            this.bTransponderDb.Name = "bTransponderDb";
            this.bTransponderDb.Size = new System.Drawing.Size(105, 48);
            this.bTransponderDb.TabIndex = 52;
            this.bTransponderDb.Text = "Transponder assignments";
            this.bTransponderDb.UseVisualStyleBackColor = true;
            this.bTransponderDb.Click += new System.EventHandler(this.bTransponderDb_Click);
            // 
            // bHelMil
            // 
            this.bHelMil.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bHelMil.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bHelMil.Location = new System.Drawing.Point(787, 350);
            this.bHelMil.Name = "bHelMil";
            this.bHelMil.Size = new System.Drawing.Size(104, 48);
            this.bHelMil.TabIndex = 53;
            this.bHelMil.Text = "GA, Helicopters \r\n&&\r\nMilitary";
            this.bHelMil.UseVisualStyleBackColor = true;
            this.bHelMil.Click += new System.EventHandler(this.bHelMil_Click);
            // 
            // bVirtualHelipads
            // 
            this.bVirtualHelipads.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bVirtualHelipads.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bVirtualHelipads.Location = new System.Drawing.Point(786, 404);
            this.bVirtualHelipads.Name = "bVirtualHelipads";
            this.bVirtualHelipads.Size = new System.Drawing.Size(104, 48);
            this.bVirtualHelipads.TabIndex = 54;
            this.bVirtualHelipads.Text = "Manage Virtual Helipads";
            this.bVirtualHelipads.UseVisualStyleBackColor = true;
            this.bVirtualHelipads.Click += new System.EventHandler(this.bVirtualHelipads_Click);
            // 
            // AircraftDatabase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1067, 506);
            this.Controls.Add(this.bVirtualHelipads);
            this.Controls.Add(this.bHelMil);
            this.Controls.Add(this.bTransponderDb);
            this.Controls.Add(this.bResetBroken);
            this.Controls.Add(this.cbFlightInfo);
            this.Controls.Add(this.cbLongNames);
            this.Controls.Add(this.bSimAiNetworked);
            this.Controls.Add(this.gbAddModels);
            this.Controls.Add(this.gbOpenAddPanel);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSubmit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AircraftDatabase";
            this.Text = "Manage the aircraft model assignment database";
            this.TopMost = true;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvAirPlanes)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxModelDB)).EndInit();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvIcao)).EndInit();
            this.gbAddModels.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.gbOpenAddPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
#endregion


        /// <summary>
        /// Builds the form from the profile's current state. Checking the radio button that matches
        /// the stored model type raises radioButton_CheckedChanged, which reads that database and
        /// fills the model grid. Checking rbType fills the code grid in the same way, so both loads
        /// happen inside the constructor.
        /// </summary>
        public AircraftDatabase()
        {
            this.InitializeComponent();

            textBoxSource.Text = profile.SimObjectsDir;

            dgvAirPlanes.MouseDown += DgvAirPlanes_MouseDown;
            dgvAirPlanes.CellEndEdit += DgvAirPlanes_CellEndEdit;

            dgvIcao.MouseDoubleClick += new MouseEventHandler(this.dgvIcao_DoubleClicked);
            
            FormClosing += new FormClosingEventHandler(this.ProfileForm_FormClosing);

            // If the stored type equals none of these constants, no radio button is checked and
            // the model grid stays empty.
            if(profile.AiModelsType == Definitions.MT6_MODELS)
            {
                radioButtonMt6.Checked = true;
            }
            if (profile.AiModelsType == Definitions.UT2_MODELS)
            {
                radioButtonUt2.Checked = true;
            }
            if(profile.AiModelsType == Definitions.UTLIVE_MODELS)
            {
                radioButtonUtl.Checked = true;
            }
            if (profile.AiModelsType == Definitions.WOAI_MODELS)
            {
                radioButtonWoai.Checked = true;
            }
            if (profile.AiModelsType == Definitions.BVAI_MODELS)
            {
                radioButtonBvai.Checked = true;
            }
            if (profile.AiModelsType == Definitions.FLAI_MODELS)
            {
                radioButtonFlai.Checked = true;
            }
            if (profile.AiModelsType == Definitions.AIGAIM_MODELS)
            {
                radioButtonAigaim.Checked = true;
            }
            if (profile.AiModelsType == Definitions.CUSTOM_MODELS)
            {
                radioButtonCustom.Checked = true;
            }

            // Sets the logo even when no radio button was checked above. When one was checked, the
            // load handler has already set the logo.
            SetModelDbImage();

            // Raises rbICAO_CheckedChanged, which fills the code grid with aircraft types.
            rbType.Checked = true;

            cbLongNames.Checked = profile.UseLongAirlineNames;
            cbFlightInfo.Checked = profile.AddFlightInfo;

            pictureBoxModelDB.MouseEnter += new EventHandler(this.pictureBox_MouseEnter);
            pictureBoxModelDB.MouseLeave += new EventHandler(this.pictureBox_MouseLeave);

            gbAddModels.Visible = false;
            gbOpenAddPanel.Visible = true;

            // The reset-all button is usable only while the profile lists at least one broken
            // model.
            if(profile.aiDB.brokenModels == null || profile.aiDB.brokenModels.Count == 0)
            {
                bResetBroken.Enabled = false;
            }
            else
            {
                bResetBroken.Enabled = true;
            }

            // The form opens with nothing to save. Save stays disabled until an edit, scan, map,
            // menu action or code edit enables it.
            changes = false;
            buttonSubmit.Enabled = false;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Any finished cell edit in the model grid marks the list dirty. The flag and the button
        /// are set once and stay set until a save.
        /// </summary>
        private void DgvAirPlanes_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // We only need the first change to force the users to commit the changes
            if (!changes)
            {
                changes = true;
                buttonSubmit.Enabled = true;
            }
        }

        private void DgvAirPlanes_MouseDown(object sender, MouseEventArgs e)
        {
            // The menu is detached first, so a right-click outside a row shows nothing, and
            // currentMouseOverRow stays -1 unless a row was hit.
            dgvAirPlanes.ContextMenuStrip = null;
            currentMouseOverRow = -1;
            if (e.Button == MouseButtons.Right)
            {
                currentMouseOverRow = dgvAirPlanes.HitTest(e.X, e.Y).RowIndex;
                if (currentMouseOverRow >= 0)
                {
                    var row = dgvAirPlanes.Rows[currentMouseOverRow];
                    // A row whose back colour has zero RGB offers Mark as broken; this includes
                    // the Color.Empty of a row that was never coloured. A row coloured OrangeRed
                    // (broken) or White (after Reset) offers Reset instead.
                    if (row.DefaultCellStyle.BackColor.R == 0 && row.DefaultCellStyle.BackColor.G == 0 && row.DefaultCellStyle.BackColor.B == 0)
                    {
                        contextMenuStrip1.Items[2].Enabled = false;
                        contextMenuStrip1.Items[3].Enabled = true;
                    }
                    else
                    {
                        contextMenuStrip1.Items[2].Enabled = true;
                        contextMenuStrip1.Items[3].Enabled = false;
                    }
                    dgvAirPlanes.ContextMenuStrip = contextMenuStrip1;
                    // Opens the menu at the click position relative to the grid.
                    contextMenuStrip1.Show(dgvAirPlanes, new Point(e.X, e.Y));
                }
            }
        }

        /// <summary>
        /// Returns the shared form, creating it on first use or after it was closed. Every access
        /// also enables the virtual helipads button only while the main dialog's SimConnectActive
        /// is true, so the button follows that state each time the form is fetched.
        /// </summary>
        public static AircraftDatabase Instance
        {
             get
             {
                if (instance == null)
                {
                    instance = new AircraftDatabase();
                }

                if (MainDialog.Instance.SimConnectActive)
                {
                    instance.bVirtualHelipads.Enabled = true;
                }
                else
                {
                    instance.bVirtualHelipads.Enabled = false;
                }

                return instance;
              
            }
        }

        private void pictureBox_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// A hand cursor over the logo signals that clicking it opens the page for the selected
        /// model database; MouseLeave restores the default cursor.
        /// </summary>
        private void pictureBox_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Close asks for confirmation only when unsaved grid edits exist, and answering No keeps
        /// the form open. Clearing instance before Close means the next Instance access builds a
        /// fresh form.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (changes && MessageBox.Show("You have made unsaved changes to the list - do you really want to close the dialog?", "BellaRia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
            {
                return;
            }
            instance = null;
            this.Close();
        }

        /// <summary>
        /// Runs on every close path, including the title bar close. It clears the shared instance
        /// and brings the main dialog back to the front, since this form is TopMost.
        /// </summary>
        private void ProfileForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            instance = null;
            Application.OpenForms["MainDialog"].Activate();
        }

        private void dgvIcao_DoubleClicked(object sender, MouseEventArgs e)

        {
            // Copies the code of the clicked ICAO row into every selected model row: into cell 4
            // while rbType is checked, otherwise into cell 5. It acts only when both grids have a
            // selection, the double-click hit column 0, and that code is not null; HitTest gives
            // -1 outside the cells. For example, selecting three model rows and double-clicking an
            // aircraft type code writes that code into all three rows, replacing any earlier type
            // mapping.
            if (dgvAirPlanes.SelectedRows != null && dgvAirPlanes.SelectedRows.Count > 0 &&
               dgvIcao.SelectedRows != null && dgvIcao.SelectedRows.Count > 0 &&
               dgvIcao.HitTest(e.X, e.Y).ColumnIndex == 0 &&
               dgvIcao.SelectedRows[0].Cells[0].Value != null)
            {
                foreach (DataGridViewRow aircraftRow in dgvAirPlanes.SelectedRows)
                {
                    if (!changes)
                    {
                        changes = true;
                        buttonSubmit.Enabled = true;
                    }

                    // Icao code is in cell 0, description in cell 1
                    // We don't support to set multiple fields at ones !
                    if (rbType.Checked)
                    {
                        aircraftRow.Cells[4].Value = dgvIcao.SelectedRows[0].Cells[0].Value.ToString();
                    }
                    else
                    {
                        aircraftRow.Cells[5].Value = dgvIcao.SelectedRows[0].Cells[0].Value.ToString();
                    }
                }
            }
        }

        // This rather complex method recursively goes through the subfolders and finds aircraft.cfg files. 
        // It then extracts the info we need and creates appropriate entries in the liverydata list.
        private void ScanDirsRecursive(DirectoryInfo startPath)
        {
            // If the folder holds aircraft.cfg, or failing that sim.cfg, it is treated as one
            // aircraft folder, and the loop below runs once over the folder itself and reads that
            // file. Otherwise the loop visits each child folder and recurses into it, because
            // configFile then names a file that does not exist.
            string[] subDirs = null;
            string configFile = startPath.FullName + @"\" + "aircraft.cfg";
            if (!File.Exists(configFile))
                configFile = startPath.FullName + @"\" + "sim.cfg";
            if (File.Exists(configFile))
            {
                subDirs = new string[1];
                subDirs[0] = startPath.FullName;
            }
            else
            {
                // Folders that cannot be listed are skipped silently, together with their whole
                // subtree.
                try
                {
                    subDirs = System.IO.Directory.GetDirectories(startPath.FullName);
                }
                catch
                {
                    // Typically, there is no access to the directory - so just continue
                    return;
                }
            }
            int n = subDirs.Length;

            // Progresss bar
            int i = 0;
            progressBar1.Step = 1;

            // Scan all subdirectories
            foreach (string subDir in subDirs)
            {
                DirectoryInfo subfolder = new DirectoryInfo(subDir);

                // Update progress bar
                i++;
                // Progress restarts at each recursion level. With 4 child folders the bar reads
                // 25, 50, 75 and 100 as they are visited, and a nested call resets it for its own
                // children.
                progressBar1.Value = (100 * i) / n;

                // Check if the subfolder contains a aircraft.cfg
                if (File.Exists(configFile))
                {
                    // The third argument lets the reader switch encoding when the file starts with
                    // a byte order mark; otherwise the system default code page is used.
                    StreamReader sr = new StreamReader(configFile, System.Text.Encoding.Default, true);
                    string input;

                    // Read all lines from file
                    List<string> data = new List<string>();
                    while ((input = sr.ReadLine()) != null)
                    {
                        data.Add(input);
                    }

                    // delete comments
                    for (int k = 0; k < data.Count; k++)
                    {
                        string s = data[k];
                        // Cuts each line at its first '//' unless its trimmed text starts with a
                        // backslash. For example, 'title=Alpha // livery' becomes 'title=Alpha ',
                        // and a line holding only a comment becomes empty and is skipped below.
                        if (!s.Trim().StartsWith("\\") && s.Contains("//"))
                        {
                            string t = s.Substring(0, s.IndexOf("//"));
                            data[k] = t;
                        }
                    }

                    // Find aircraft blocks
                    Livery livery = null;
                    foreach (string s in data)
                    {
                        if (s.Trim().Length != 0)
                        {
                            // Any line starting with '[' ends the open [fltsim] block and stores
                            // it, so settings of later sections are not added to that livery.
                            if (livery != null && s.StartsWith("["))
                            {
                                if (livery != null)
                                    liveryData.Add(livery);
                                livery = null;
                            }
                            // The section name is matched without regard to case. The header line
                            // itself is then stored as the first acdata entry by the block below.
                            if (s.ToLower().StartsWith("[fltsim"))
                            {
                                // Start of new [fltsim] entry
                                livery = new Livery(subfolder);
                            }
                            // Every non-empty line of an open block is kept, trimmed, in acdata,
                            // and the listed keys are also parsed. Keys are matched as a prefix of
                            // the trimmed, lower-cased line. The value is everything after the
                            // first '=', trimmed, with double quotes removed for every key except
                            // title; for example, 'ui_variation = "Alpha"' gives Alpha.
                            if (livery != null && !s.StartsWith("//"))
                            {
                                livery.acdata.Add(s.Trim());
                                if (s.ToLower().Trim().StartsWith("title"))
                                {
                                    livery.title = s.Substring(s.IndexOf("=") + 1).Trim();
                                }
                                if (s.ToLower().Trim().StartsWith("texture"))
                                {
                                    livery.textureName = s.Substring(s.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                                if (s.ToLower().Trim().StartsWith("panel"))
                                {
                                    livery.panelName = s.Substring(s.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                                if (s.ToLower().Trim().StartsWith("ui_thumbnailfile"))
                                {
                                    livery.thumbnailName = s.Substring(s.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                                if (s.ToLower().Trim().StartsWith("ui_variation"))
                                {
                                    livery.uiVariation = s.Substring(s.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                                if (s.ToLower().Trim().StartsWith("ui_type"))
                                {
                                    livery.uiType = s.Substring(s.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                                if (s.ToLower().Trim().StartsWith("atc_airline"))
                                {
                                    livery.atcAirline = s.Substring(s.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                                if (s.ToLower().Trim().StartsWith("atc_parking_types"))
                                {
                                    livery.atcParkingTypes = s.Substring(s.IndexOf("=") + 1).Replace("\"", "").Trim();
                                }
                            }
                        }
                    }
                    // A [fltsim] block at the end of the file has no following section
                    if (livery != null)
                    {
                        liveryData.Add(livery);
                    }
                }
                else
                {
                    // Start subfolder recursively
                    ScanDirsRecursive(subfolder); 
                }
            }
        }

        // Scan the whole tree and create a list of all aircraft entries.
        private void buttonScan_Click(object sender, EventArgs e)
        {
            // Does nothing when the chosen folder is missing. Otherwise the scan marks the list
            // dirty before it starts, whether or not any livery is found.
            if (Directory.Exists(textBoxSource.Text))
            {
                if (!changes)
                {
                    changes = true;
                    buttonSubmit.Enabled = true;
                }
                Cursor.Current = Cursors.WaitCursor;
                // Each scan gets a fresh list, but the grid itself is not cleared, so
                // AddLiveriesToDataGrid merges the new liveries into the rows already shown.
                liveryData = new List<Livery>();
                ScanDirsRecursive(new DirectoryInfo(textBoxSource.Text));
                // The liveries are sorted by Livery's own comparison before being merged, so new
                // rows are appended in that order.
                liveryData.Sort();
                AddLiveriesToDataGrid();
                Cursor.Current = Cursors.Default;
            }
        }

        // User presses the submit button
        private void buttonSubmit_Click(object sender, EventArgs e)
        {
            // Edited ICAO codes are written first and the flag is reset, so a later save rewrites
            // them only after another code edit.
            if (icaoDbChanged)
            {
                icaoDbChanged = false;
                profile.WriteIcaoDatabase();
            }
            // The profile database is rebuilt from the grid: it is cleared, then one model is
            // added per row in grid order, so rows deleted in the grid vanish from the file. Null
            // cells are passed as empty strings.
            profile.ClearDatabase();

            // Now write the datagrid entries into the internal database
            foreach (DataGridViewRow dr in dgvAirPlanes.Rows)
            {
                string folderName = "";
                string atc = "";
                string variation = "";
                string modelname = "";
                string typemappings = "";
                string rwIcao = "";
                string parking = "";

                if (dr.Cells[0].Value != null) { folderName = dr.Cells[0].Value.ToString(); }
                if (dr.Cells[1].Value != null) { atc = dr.Cells[1].Value.ToString(); }
                if (dr.Cells[2].Value != null) { variation = dr.Cells[2].Value.ToString(); }
                if (dr.Cells[3].Value != null) { modelname = dr.Cells[3].Value.ToString(); }
                if (dr.Cells[4].Value != null) { typemappings = dr.Cells[4].Value.ToString(); }
                if (dr.Cells[5].Value != null) { rwIcao = dr.Cells[5].Value.ToString(); }
                if (dr.Cells[6].Value != null) { parking = dr.Cells[6].Value.ToString(); }

                profile.AddModelToDataBase(folderName, atc, variation, modelname, typemappings, rwIcao, parking);
            }
            // Write out to file
            profile.WriteAircraftDatabase();
            // Only after the file has been written is the dirty flag cleared and Save disabled.
            MessageBox.Show(@"Changes have been saved!");
            changes = false;
            buttonSubmit.Enabled = false;
        }

        /// <summary>
        /// Starts the folder browser at the current path when one is set. A confirmed choice is
        /// stored in the profile at once, not on Save.
        /// </summary>
        private void buttonExplorerOne_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            if(textBoxSource.Text != null && textBoxSource.Text.Length >0)
            {
                folderDialog.SelectedPath = textBoxSource.Text;
            }
            if (folderDialog.ShowDialog() == DialogResult.OK)
            {
                textBoxSource.Text = folderDialog.SelectedPath;
                profile.SimObjectsDir = textBoxSource.Text;
            }
        }

        private void AddLiveriesToDataGrid()
        {
            // Usually scanning the whole list is done once - but sometimes you may want to call it
            // a second time. To avoid double entries (at least complete double entries) we check if
            // the entry is already in the grid - and if so, update the airline data.
            foreach (Livery livery in liveryData)
            {
                // Appends each scanned livery as a grid row unless a row with the same model title
                // in cell 3 already exists. In that case only that row's parking types are
                // refreshed, upper-cased, and its other cells are left as they were.
                DataGridViewRow dgvr = null;
                foreach (DataGridViewRow row in dgvAirPlanes.Rows)
                {
                    if (row.Cells[3].Value.Equals(livery.title))
                    {
                        dgvr = row;
                        row.Cells[6].Value = livery.atcParkingTypes != null ? livery.atcParkingTypes.Trim().ToUpper() : "";
                        break;
                    }
                }

                if (dgvr == null)
                {
                    DataGridViewRow row = new DataGridViewRow();
                    row.CreateCells(dgvAirPlanes);
                    row.Cells[0].Value = livery.aircraftdir.Name;
                    row.Cells[1].Value = livery.atcAirline;
                    // ui_variation and ui_type are joined with '|', as in 'Alpha|Beta'.
                    // GetAirlineIcaoFromDatabase splits this cell on '|' and scores only the first
                    // part.
                    row.Cells[2].Value = livery.uiVariation + "|" + livery.uiType;
                    row.Cells[3].Value = livery.title;
                    row.Cells[4].Value = ""; // Type-Mapping for standard fligth sim aircraft
                    row.Cells[5].Value = ""; // Airline-Mapping for standard flight sim aircraft
                    row.Cells[6].Value = livery.atcParkingTypes != null ? livery.atcParkingTypes.Trim() : "";

                    dgvAirPlanes.Rows.Add(row);
                }
            }
        }

        // User presses one of the radio buttons that select the model database
        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Names the last stage reached, so the error box reports where a failure happened; for
            // example, 'Error after Database read' appears when filling the grid throws.
            string step = "start";
            try
            {
                // Reloads the model grid from the profile. A radio button sender first sets the
                // profile's model type and, except for Custom, clears the grid; a null sender
                // (Restore default, Reset all broken) keeps the current type. CheckedChanged fires
                // for the button being cleared as well as for the one being set, and this handler
                // does not test Checked, so a single switch runs it for both buttons.
                Cursor.Current = Cursors.WaitCursor;
                if (sender != null)
                {
                    if (sender == radioButtonMt6)
                    {
                        profile.AiModelsType = Definitions.MT6_MODELS;
                        dgvAirPlanes.Rows.Clear();
                    }
                    if (sender == radioButtonUt2)
                    {
                        profile.AiModelsType = Definitions.UT2_MODELS;
                        dgvAirPlanes.Rows.Clear();
                    }
                    if(sender == radioButtonUtl)
                    {
                        profile.AiModelsType = Definitions.UTLIVE_MODELS;
                        dgvAirPlanes.Rows.Clear();
                    }
                    if (sender == radioButtonWoai)
                    {
                        profile.AiModelsType = Definitions.WOAI_MODELS;
                        dgvAirPlanes.Rows.Clear();
                    }
                    if (sender == radioButtonBvai)
                    {
                        profile.AiModelsType = Definitions.BVAI_MODELS;
                        dgvAirPlanes.Rows.Clear();
                    }
                    if (sender == radioButtonFlai)
                    {
                        profile.AiModelsType = Definitions.FLAI_MODELS;
                        dgvAirPlanes.Rows.Clear();
                    }
                    if (sender == radioButtonAigaim)
                    {
                        profile.AiModelsType = Definitions.AIGAIM_MODELS;
                        dgvAirPlanes.Rows.Clear();
                    }
                    if (sender == radioButtonCustom)
                    {
                        profile.AiModelsType = Definitions.CUSTOM_MODELS;
                        // I don't clear the list so we can use the values of the local list for a new custom list
                    }
                }

                step = "Radio Buttons Set";

                // Reads the database for the now-current type into profile.aiDB. The main dialog's
                // logo is updated as well, so both windows show the same type.
                profile.ReadAircraftDatabase();
                step = "Database read";
                MainDialog.Instance.SetModelDbImage();
                step = "Main Image Set";

                // Adds one row per model. Several type mappings are joined with ';', with the
                // trailing ';' removed, so two codes X and Y give 'X;Y'. Models in the broken list
                // are painted OrangeRed, which is the colour the context menu checks to offer
                // Reset.
                foreach (AiModel model in profile.aiDB.models)
                {
                    DataGridViewRow dgvr = new DataGridViewRow();
                    dgvr.CreateCells(dgvAirPlanes);
                    dgvr.Cells[0].Value = model.folderName;
                    dgvr.Cells[1].Value = model.atcAirline;
                    dgvr.Cells[2].Value = model.uiVariation;
                    dgvr.Cells[3].Value = model.modelName;
                    dgvr.Cells[4].Value = "";
                    dgvr.Cells[5].Value = "";
                    dgvr.Cells[6].Value = model.atcParkingTypes != null ? model.atcParkingTypes.Trim() : "";
                    if (profile.aiDB.brokenModels.Contains(model.modelName))
                    {
                        dgvr.DefaultCellStyle.BackColor = Color.OrangeRed;
                    }
                    string typemappings = "";
                    
                    foreach (string s in model.typeMappings)
                    {
                        typemappings += s + ";";
                    }

                    if (typemappings.Length > 0)
                    {
                        dgvr.Cells[4].Value = typemappings.Substring(0, typemappings.Length - 1);
                    }
                    dgvr.Cells[5].Value = model.airlineMapping;
                    dgvAirPlanes.Rows.Add(dgvr);
                }

                step = "List filled";
                SetModelDbImage();

                step = "Local Image Set";

                // Re-evaluated here because the database just read may carry a different broken
                // list.
                if (profile.aiDB.brokenModels == null || profile.aiDB.brokenModels.Count == 0)
                {
                    bResetBroken.Enabled = false;
                }
                else
                {
                    bResetBroken.Enabled = true;
                }

                Cursor.Current = Cursors.Default;
            }
            catch
            {
                MessageBox.Show(@"Error after " + step);

            }
        }
        
        private void buttonClear_Click(object sender, EventArgs e)
        {
            // Clears the grid without marking it dirty. The stored database is untouched until
            // Save rebuilds it from the grid.
            dgvAirPlanes.Rows.Clear();
        }

        // Ask the user
        private void buttonDefault_Click(object sender, EventArgs e)
        {
            // After confirmation, the current aircraft database file is deleted, the grid is
            // emptied and it is reloaded through the radio handler with a null sender, so the
            // current model type is read again from scratch.
            if (MessageBox.Show("Do you really want to revert to the default list?", "BellaRia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                File.Delete(profile.aircraftFile);
                dgvAirPlanes.Rows.Clear();
                radioButton_CheckedChanged(null, null); // In case the user switched the radiobutton
            }
        }

        // Set the image on the dialog depending on the database type
        public void SetModelDbImage()
        {
            // Picks the logo matching the profile's current model type; the method is public, so
            // it can be called from outside the form. A type matching none of the constants leaves
            // the previous image in place.
            if (profile.AiModelsType == Definitions.MT6_MODELS)
            {
                pictureBoxModelDB.Image = Properties.Resources.mytraffic6;
            }

            if (profile.AiModelsType == Definitions.UT2_MODELS)
            {
                pictureBoxModelDB.Image = Properties.Resources.ultimatetraffic2;
            }

            if(profile.AiModelsType == Definitions.UTLIVE_MODELS)
            {
                pictureBoxModelDB.Image = Properties.Resources.ultimatetrafficlive;
            }

            if (profile.AiModelsType == Definitions.WOAI_MODELS)
            {
                pictureBoxModelDB.Image = Properties.Resources.woai;
            }

            if (profile.AiModelsType == Definitions.BVAI_MODELS)
            {
                pictureBoxModelDB.Image = Properties.Resources.bvai;
            }

            if (profile.AiModelsType == Definitions.FLAI_MODELS)
            {
                pictureBoxModelDB.Image = Properties.Resources.flai;
            }

            if (profile.AiModelsType == Definitions.AIGAIM_MODELS)
            {
                pictureBoxModelDB.Image = Properties.Resources.aigaim;
            }

            if (profile.AiModelsType == Definitions.CUSTOM_MODELS)
            {
                pictureBoxModelDB.Image = Properties.Resources.custom;
            }
        }

        // Lets users know where they can buy that stuff
        private void pictureBoxModelDB_Click(object sender, EventArgs e)
        {
            // Opens the product page for the current model type through the shell; Custom has no
            // page. Any failure to start the browser is swallowed.
            try
            {
                if (profile.AiModelsType == Definitions.MT6_MODELS)
                {
                    System.Diagnostics.Process.Start("http://secure.simmarket.com/mytraffic-6-fsxfsxsep3d.phtml");
                }

                if (profile.AiModelsType == Definitions.UT2_MODELS)
                {
                    System.Diagnostics.Process.Start("http://www.flight1.com/products.asp?product=ut2");
                }

                if (profile.AiModelsType == Definitions.UTLIVE_MODELS)
                {
                    System.Diagnostics.Process.Start("http://www.flight1.com/products.asp?product=utlive");
                }

                if (profile.AiModelsType == Definitions.WOAI_MODELS)
                {
                    System.Diagnostics.Process.Start("http://www.world-of-ai.com/");
                }

                if (profile.AiModelsType == Definitions.BVAI_MODELS)
                {
                    System.Diagnostics.Process.Start("http://bvai.bvartcc.com/");
                }

                if (profile.AiModelsType == Definitions.FLAI_MODELS)
                {
                    System.Diagnostics.Process.Start("http://flai.bvartcc.com/");
                }

                if (profile.AiModelsType == Definitions.AIGAIM_MODELS)
                {
                    System.Diagnostics.Process.Start("https://www.alpha-india.net/");
                }
                
            }
            catch
            {
                // OK, so we can't - nevermind , no need to tell this to the users
            }
        }

        // Somewhat guesses the user intent
        private void buttonMapClick(object sender, EventArgs e)
        {
            // Fills the empty type and airline cells of every row with the best fuzzy matches from
            // the ICAO lists, then marks the list dirty even when nothing was filled.
            Cursor.Current = Cursors.WaitCursor;
            foreach (DataGridViewRow row in dgvAirPlanes.Rows)
            {
                // Only empty cells are filled, so hand-assigned codes survive. Null cells are
                // read as empty strings.
                if(Convert.ToString(row.Cells[4].Value).Length == 0)
                {
                    // An empty string comes back when no code scored above zero, so the cell stays
                    // empty.
                    row.Cells[4].Value = GetAcIcaoFromDatabase(Convert.ToString(row.Cells[0].Value), Convert.ToString(row.Cells[2].Value), Convert.ToString(row.Cells[3].Value));
                }

                if (Convert.ToString(row.Cells[5].Value).Length == 0)
                {
                    row.Cells[5].Value = GetAirlineIcaoFromDatabase(Convert.ToString(row.Cells[0].Value), Convert.ToString(row.Cells[1].Value), Convert.ToString(row.Cells[2].Value), Convert.ToString(row.Cells[3].Value));
                }
            }
            changes = true;
            buttonSubmit.Enabled = true;
            Cursor.Current = Cursors.Default;
        }

        public string GetAcIcaoFromDatabase(string folderName, string uiVariation, string title)
        {
            // Scores every aircraft code and returns the ICAO of the highest positive score, or an
            // empty string. The folder name is matched against the code and that part is doubled,
            // then the variation text is matched against the description; a code with an empty
            // ICAO or description skips that part. Ties keep the earlier code, because only a
            // strictly higher score replaces the best.
            AiScore bestScore = null;
            foreach (AircraftCode code in profile.icaoDB.AircraftCodes)
            {
                AiScore score = new AiScore();
                score.modelName = code.ICAO;
                if (code.ICAO != null && code.ICAO.Length > 0)
                {
                    score.score += GetScoreForAircraftString(folderName, code.ICAO);
                    // Doubling weights a hit on the code in the folder name twice as much as a
                    // description hit. GetScoreForAircraftString returns -1 when no letter is
                    // found, so a miss lowers the score here.
                    score.score *= 2;
                }

                if (code.Description != null && code.Description.Length > 0)
                {
                    score.score += GetScoreForAircraftString(uiVariation, code.Description);
                }

                if(score.score > 0)
                {
                    if(bestScore == null || score.score > bestScore.score)
                    {
                        bestScore = score;
                    }
                }
            }
            if(bestScore != null)
            {
                return bestScore.modelName;
            }
            return "";
        }

        public string GetAirlineIcaoFromDatabase(string folderName, string atcAirline, string uiVariation, string title)
        {
            // Runs the same search for the best positive score over the airline codes and returns
            // the airline ICAO. The name is scored against the first '|' part of the variation
            // cell when that part is longer than 3 characters, and against the title while the
            // score is still 0. The ATC airline text then adds a score against the callsign, or
            // against the name when the callsign gives 0.
            AiScore bestScore = null;
            foreach (AirlineCode code in profile.icaoDB.AirlineCodes)
            {
                AiScore score = new AiScore();
                score.airline = code.ICAO;
                score.descript = code.Name;
                if (code.Name != null && code.Name.Length > 0)
                {
                    var strArr = uiVariation.Split('|');
                    if (strArr[0]!=null && strArr[0].Length>3)
                    {
                        score.score += GetScoreForAirlineString(strArr[0], code.Name);
                    }
                    if (score.score == 0)
                    {
                        score.score += GetScoreForAirlineString(title, code.Name);
                    }
                    if (atcAirline.Length>0 && code.Callsign != null && code.Callsign.Length > 0)
                    {
                        double tmpScore = GetScoreForAirlineString(atcAirline, code.Callsign);
                        if(tmpScore == 0)
                        { 
                            tmpScore = GetScoreForAirlineString(atcAirline, code.Name);
                        }
                        score.score += tmpScore;
                    }
                }

                if (score.score > 0)
                {
                    if (bestScore == null || score.score > bestScore.score)
                    {
                        bestScore = score;
                    }
                }
            }
            if (bestScore != null)
            {
                return bestScore.airline;
            }
            return "";
        }

        private void rbICAO_CheckedChanged(object sender, EventArgs e)
        {

            // Rebuilds the code grid for the checked kind of code. A single 'n/a'/'Unknown' row
            // comes first, and list entries whose code is 'n/a' are skipped, so that row appears
            // only once. When the filter text is set, only entries whose description or name
            // contains it, ignoring case, are kept. A switch between the two radio buttons raises
            // CheckedChanged on both, so the list is rebuilt twice.
            dgvIcao.Rows.Clear();
            var row = new DataGridViewRow();
            row.CreateCells(dgvIcao);
            row.Cells[0].Value = "n/a";
            row.Cells[1].Value = "Unknown";
            dgvIcao.Rows.Add(row);

            Cursor.Current = Cursors.WaitCursor;

            if (rbType.Checked)
            {
                foreach (AircraftCode code in profile.icaoDB.AircraftCodes)
                {
                    if (code.ICAO != null && code.ICAO.Length > 0 && !code.ICAO.Equals("n/a"))
                    {
                        if (tbfilter.Text == null || tbfilter.Text.Length == 0 || code.Description.ToLower().Contains(tbfilter.Text.ToLower()))
                        {
                            row = new DataGridViewRow();
                            row.CreateCells(dgvIcao);
                            row.Cells[0].Value = code.ICAO;
                            row.Cells[1].Value = code.Description;
                            dgvIcao.Rows.Add(row);
                        }
                    }
                }
            }
            else
            {
                foreach (AirlineCode code2 in profile.icaoDB.AirlineCodes)
                {
                    if (code2.ICAO != null && code2.ICAO.Length > 0 && !code2.ICAO.Equals("n/a"))
                    {
                        if (tbfilter.Text == null || tbfilter.Text.Length == 0 || code2.Name.ToLower().Contains(tbfilter.Text.ToLower()))
                        {
                            row = new DataGridViewRow();
                            row.CreateCells(dgvIcao);
                            row.Cells[0].Value = code2.ICAO;
                            row.Cells[1].Value = code2.Name;
                            dgvIcao.Rows.Add(row);
                        }
                    }
                }
            }
            // We always need them sorted, especially when we filter
            dgvIcao.Sort(dgvIcao.Columns[1], System.ComponentModel.ListSortDirection.Ascending);
            Cursor.Current = Cursors.Default;
        }

        private int GetScoreForAircraftString(string source, string toSearch)
        {
            // Counts the letters of toSearch found in order in source, with spaces and hyphens
            // removed and case ignored. It starts at -1, adds 1 for each letter found after the
            // previous hit and 1 more when that letter directly follows it. Example: source
            // 'B737-800' and toSearch 'B737' give B at 0 for 0, 7 at 1 for 1 (no adjacency bonus
            // while the last index is 0), 3 at 2 for 3, and 7 at 3 for 5. A null argument, or no
            // letter found, returns -1.
            int result = -1;
            
            if(source != null && toSearch != null)
            {
                string s = source.Replace(" ", "").Replace("-", "").ToUpper();
                string t = toSearch.Replace(" ", "").Replace("-", "").ToUpper();

                int lastIndex = 0;
                for (int i = 0; i < t.Length; i++)
                {
                    int nextIndex = s.IndexOf(t[i], lastIndex);
                    if (nextIndex >= 0)
                    {
                        // A letter found at the previous index is not counted again unless the
                        // search is still at index 0. Letters missing from source are skipped
                        // without penalty.
                        if (nextIndex > lastIndex || lastIndex == 0)
                        {
                            if (Math.Abs(nextIndex - lastIndex) == 1 && lastIndex > 0)
                            {
                                result++;
                            }

                            lastIndex = nextIndex;
                            result++;
                        }
                    }
                }
            }
            return result;
        }

        private double GetScoreForAirlineString(string source, string toSearch)
        {
            // Airline variant of the letter-order score, returning a double. Identical normalized
            // strings score 10000. Otherwise the score is the fraction of toSearch letters found
            // in order, plus 100 for each hit directly after the previous one, plus 100 divided by
            // the largest gap between hits. Example: 'KELM' against 'KLM' finds K, L at 2 and M at
            // 3 (gap 1), giving 3/3 + 100 + 100/1 = 201. Two non-empty strings with no letter in
            // common still score 100, because maxGap stays 1; a null or empty argument gives 0.
            double score = 0;
            double cohesion = 0; // when we have K-E-L-M the L-M are consecutive so we reward that
            double maxGap = 1; // K-X-L-Y-M is better than K-M-X-Y-L. We calculate the maximum distance between each letter, the smaller the better

            if (source != null && toSearch != null && source.Length > 0 && toSearch.Length > 0)
            {
                string s = source.Replace(" ", "").Replace("-", "").ToUpper();
                string t = toSearch.Replace(" ", "").Replace("-", "").ToUpper();
                s = s.Replace("é", "e").Replace("ø", "o");
                t = t.Replace("é", "e").Replace("ø", "o");

                if(s.Equals(t))
                {
                    return 10000;
                }

                int lastIndex = 0;
                for (int i = 0; i < t.Length; i++)
                {
                    int nextIndex = s.IndexOf(t[i], lastIndex);
                    if (nextIndex >= 0)
                    {
                        if (nextIndex > lastIndex || lastIndex == 0)
                        {
                            if(lastIndex > 0)
                            {
                                int currentGap = Math.Abs(nextIndex - lastIndex);
                                if(currentGap>maxGap)
                                {
                                    maxGap = currentGap;
                                }
                                if(currentGap == 1)
                                {
                                    cohesion++;
                                }
                            }
                            lastIndex = nextIndex;
                            score++;
                        }
                    }
                }
                
                // Normalize the score
                score = score / t.Length;

                score += cohesion * 100;

                score += 100.0 / maxGap;
            }
            return score;
        }
        //keep for filter button
        private void buttonFilter_Click(object sender, EventArgs e)
        {
            // The null sender rebuilds the ICAO grid for whichever of rbType and rbAirline is
            // checked, now with the filter text applied.
            rbICAO_CheckedChanged(null, null);
        }

        // Execute context menu action
        private void contextMenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Nothing to do unless the right-click that opened the menu hit a row.
            if (currentMouseOverRow < 0)
            {
                return;
            }
            // Items are told apart by caption. Duplicate inserts a new row directly below the
            // clicked one and copies cells 0 to 5 into it.
            if (e.ClickedItem.Text.Equals("Duplicate"))
            {
                // copy the row and add it right after the current row
                DataGridViewRow old = dgvAirPlanes.Rows[currentMouseOverRow];
                DataGridViewRow original = new DataGridViewRow();
                original.CreateCells(dgvAirPlanes);
                original.Cells[0].Value = old.Cells[0].Value;
                original.Cells[1].Value = old.Cells[1].Value;
                original.Cells[2].Value = old.Cells[2].Value;
                original.Cells[3].Value = old.Cells[3].Value;
                original.Cells[4].Value = old.Cells[4].Value;
                original.Cells[5].Value = old.Cells[5].Value;
                dgvAirPlanes.Rows.Insert(currentMouseOverRow + 1, original);
            }

            if (e.ClickedItem.Text.Equals("Delete"))
            {
                dgvAirPlanes.Rows.RemoveAt(currentMouseOverRow);
            }

            // Reset and Mark as broken edit profile.aiDB.brokenModels directly, keyed by model
            // title, and recolour the row. The reset-all button is enabled or disabled according
            // to whether that list is empty.
            if (e.ClickedItem.Text.Equals("Reset"))
            {
                var row = dgvAirPlanes.Rows[currentMouseOverRow];
                if (row.Cells[3].Value != null)
                {
                    var model = row.Cells[3].Value.ToString();
                    if (profile.aiDB.brokenModels.Contains(model))
                    {
                        profile.aiDB.brokenModels.Remove(model);
                        row.DefaultCellStyle.BackColor = Color.White;
                        if (profile.aiDB.brokenModels.Count == 0)
                        {
                            bResetBroken.Enabled = false;
                        }
                    }
                }
            }
            if (e.ClickedItem.Text.Equals("Mark as broken"))
            {
                var row = dgvAirPlanes.Rows[currentMouseOverRow];
                if (row.Cells[3].Value != null)
                {
                    var model = row.Cells[3].Value.ToString();
                    if (!profile.aiDB.brokenModels.Contains(model))
                    {
                        profile.aiDB.brokenModels.Add(model);
                        row.DefaultCellStyle.BackColor = Color.OrangeRed;
                        bResetBroken.Enabled = true;
                    }
                }
            }
            // Every menu action marks the list dirty, even one that changed nothing.
            changes = true;
            buttonSubmit.Enabled = true;
            dgvAirPlanes.Refresh();
        }

        private void bSimAiNetworked_Click(object sender, EventArgs e)
        {
            // Opens the networked setup dialog modally, owned by this form and centred on it. The
            // transponder, helicopter/military and virtual helipad buttons below use the same
            // pattern.
            var simai = new SimAiNetworked();
            simai.StartPosition = FormStartPosition.CenterParent;
            simai.ShowDialog(this);
        }

        // Search for duplicates and remove all but the first occurance
        private void bRemoveDuplicate_Click(object sender, EventArgs e)
        {
            // Keeps the first row of each model title in cell 3 and removes the later ones.
            // lastIndices holds every row already used as a reference, so each row is compared
            // only with rows after it, and a row already marked is not marked twice. Example: with
            // titles A, B, A, A, row 0 marks rows 2 and 3. Removal runs from the highest index
            // down so the earlier indices stay valid: row 3 goes first, then row 2.
            List<int> lastIndices = new List<int> { };
            List<int> duplicatesIndices = new List<int> { };
            for (int i = 0; i < dgvAirPlanes.RowCount; i++)
            {
                lastIndices.Add(i);
                DataGridViewRow row = dgvAirPlanes.Rows[i];
                for (int j = 0; j < dgvAirPlanes.RowCount; j++)
                {
                    if (!lastIndices.Contains(j) && !duplicatesIndices.Contains(j))
                    {
                        if (dgvAirPlanes.Rows[j].Cells[3].Value.Equals(row.Cells[3].Value))
                        {
                            duplicatesIndices.Add(j);
                        }
                    }
                }
            }
            duplicatesIndices.Sort();
            for(int i = duplicatesIndices.Count-1; i >= 0; i--)
            {
                dgvAirPlanes.Rows.RemoveAt(duplicatesIndices[i]);
            }
            dgvAirPlanes.Refresh();
        }

        private void cbShortNames_Click(object sender, EventArgs e)
        {
            // Writes the setting to the profile as soon as the box is clicked, independent of
            // Save. Click runs after the checkbox has already toggled its Checked state.
            profile.UseLongAirlineNames = cbLongNames.Checked;
        }

        private void cbFlightInfo_Click(object sender, EventArgs e)
        {
            // Like the airline-name box, this stores the flight info setting in the profile
            // immediately.
            profile.AddFlightInfo = cbFlightInfo.Checked;
        }

        private void dgvIcao_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Stores an edited or newly typed ICAO row in the profile's lists. An existing entry
            // with the same code, compared exactly and with case, gets the new description or
            // name; otherwise a new entry is appended. Save and icaoDbChanged are set on every
            // edit, but the changes flag is left alone.
            buttonSubmit.Enabled = true;
            icaoDbChanged = true;
            DataGridViewRow dr = dgvIcao.Rows[e.RowIndex];
            // Partly filled rows are ignored until both the code and its text are entered.
            if (dr.Cells[0].Value != null && dr.Cells[0].Value.ToString().Length > 0 &&
                dr.Cells[1].Value != null && dr.Cells[1].Value.ToString().Length > 0)
            {
                if (rbType.Checked)
                {
                    bool contains = false;
                    foreach (AircraftCode acr in profile.icaoDB.AircraftCodes)
                    {
                        if (acr.ICAO != null && acr.ICAO.Length > 0 && acr.ICAO.Equals(dr.Cells[0].Value.ToString()))
                        {
                            acr.Description = dr.Cells[1].Value.ToString();
                            contains = true;
                            break;
                        }
                    }
                    if (!contains)
                    {
                        AircraftCode acr = new AircraftCode();
                        acr.ICAO = dr.Cells[0].Value.ToString();
                        acr.Description = dr.Cells[1].Value.ToString();
                        profile.icaoDB.AircraftCodes.Add(acr);
                    }
                }
                else
                {
                    bool contains = false;
                    foreach (AirlineCode acr in profile.icaoDB.AirlineCodes)
                    {
                        if (acr.ICAO != null && acr.ICAO.Length > 0 && acr.ICAO.Equals(dr.Cells[0].Value.ToString()))
                        {
                            acr.Name = dr.Cells[1].Value.ToString();
                            contains = true;
                            break;
                        }
                    }
                    if (!contains)
                    {
                        AirlineCode acr = new AirlineCode();
                        acr.ICAO = dr.Cells[0].Value.ToString();
                        acr.Name = dr.Cells[1].Value.ToString();
                        profile.icaoDB.AirlineCodes.Add(acr);
                    }
                }
            }
        }

        private void dgvIcao_UserAddedRow(object sender, DataGridViewRowEventArgs e)
        {
        }

        private void bCloseAddPanel_Click(object sender, EventArgs e)
        {
            gbAddModels.Visible = false;
            gbOpenAddPanel.Visible = true;
        }

        private void bOpenAddPanel_Click(object sender, EventArgs e)
        {
            gbAddModels.Visible = true;
            gbOpenAddPanel.Visible = false;
        }

        private void bResetBroken_Click(object sender, EventArgs e)
        {
            // Clears the whole broken list and reloads the grid with a null sender, which repaints
            // every row without the OrangeRed marking. The grid is emptied first because a
            // null-sender reload does not clear the existing rows.
            profile.aiDB.brokenModels.Clear();
            dgvAirPlanes.Rows.Clear();
            radioButton_CheckedChanged(null, null);
            changes = true;
            buttonSubmit.Enabled = true;
            bResetBroken.Enabled = false;
        }

        private void bTransponderDb_Click(object sender, EventArgs e)
        {
            // Transponder assignment editor, opened modally over this form.
            var db = new TransponderDatabase();
            db.StartPosition = FormStartPosition.CenterParent;
            db.ShowDialog(this);
        }

        private void bHelMil_Click(object sender, EventArgs e)
        {


            // Helicopter, GA and military manager, opened modally over this form.
            var hDb = new HeliMilitaryManager();
            hDb.StartPosition = FormStartPosition.CenterParent;
            hDb.ShowDialog(this);
        }
    

        private void bVirtualHelipads_Click(object sender, EventArgs e)
        {
            // Virtual helipad manager. Its button is enabled only while the main dialog reports
            // SimConnectActive, as set by Instance.
            var pads = new ManageVirtualPads();
            pads.StartPosition = FormStartPosition.CenterParent;
            pads.ShowDialog(this);
        }
    }
}
