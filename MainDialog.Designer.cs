namespace BellaRia {
    using System.Data.SQLite;
    using System.Windows.Forms;

    public partial class MainDialog : System.Windows.Forms.Form {
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent () {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainDialog));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle11 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            this.listboxContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.buttonClose = new System.Windows.Forms.Button();
            this.bScDisp = new System.Windows.Forms.Button();
            this.buttonDisconnect = new System.Windows.Forms.Button();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.lbMilPerc = new System.Windows.Forms.Label();
            this.nudMilCount = new System.Windows.Forms.NumericUpDown();
            this.cbHeliMil = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.nudStaticCount = new System.Windows.Forms.NumericUpDown();
            this.cbStaticAc = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cbAutoRange = new System.Windows.Forms.CheckBox();
            this.cbAllowFillIn = new System.Windows.Forms.CheckBox();
            this.cbRemoveDefault = new System.Windows.Forms.CheckBox();
            this.nudParked = new System.Windows.Forms.NumericUpDown();
            this.label11 = new System.Windows.Forms.Label();
            this.cbLowAltLimit = new System.Windows.Forms.CheckBox();
            this.gbDetectRange = new System.Windows.Forms.GroupBox();
            this.trBRange = new System.Windows.Forms.TrackBar();
            this.lbnumbw = new System.Windows.Forms.Label();
            this.gbLiveMode = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.nudAiPercentage = new System.Windows.Forms.NumericUpDown();
            this.nudAIThresholdAlt = new System.Windows.Forms.NumericUpDown();
            this.label10 = new System.Windows.Forms.Label();
            this.cbTakeOff = new System.Windows.Forms.CheckBox();
            this.cbTaxiIn = new System.Windows.Forms.CheckBox();
            this.nudAltAgl = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.cbShowAiTraffic = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.rbSimAi = new System.Windows.Forms.RadioButton();
            this.rbLiveLive = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbNoDatasource = new System.Windows.Forms.RadioButton();
            this.rbRealTraffic = new System.Windows.Forms.RadioButton();
            this.rbOpenSky = new System.Windows.Forms.RadioButton();
            this.labelTotalFlights = new System.Windows.Forms.Label();
            this.labelAllFlights = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.nudQnH = new System.Windows.Forms.NumericUpDown();
            this.bGeLiveView = new System.Windows.Forms.Button();
            this.bSetWeather = new System.Windows.Forms.Button();
            this.buttonAcDb = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.labelCost = new System.Windows.Forms.Label();
            this.pictureBoxModelDB = new System.Windows.Forms.PictureBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.cbAutoTime = new System.Windows.Forms.CheckBox();
            this.bSetTime = new System.Windows.Forms.Button();
            this.cbAutoWeather = new System.Windows.Forms.CheckBox();
            this.bMetar = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.cbSuspend = new System.Windows.Forms.CheckBox();
            this.dataGridView1 = new BellaRia.AmxDataGridView();
            this.Id = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PlaneName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Type = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Airline = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.From = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.To = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Bearing = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Distance = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Altitude = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cbAutoConnect = new System.Windows.Forms.CheckBox();
            this.groupBox6.SuspendLayout();
            this.groupBox9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMilCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStaticCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudParked)).BeginInit();
            this.gbDetectRange.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trBRange)).BeginInit();
            this.gbLiveMode.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAiPercentage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAIThresholdAlt)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAltAgl)).BeginInit();
            this.groupBox5.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudQnH)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxModelDB)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // listboxContextMenu
            // 
            this.listboxContextMenu.Name = "listboxContextMenu";
            resources.ApplyResources(this.listboxContextMenu, "listboxContextMenu");
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.button1_Click);
            // 
            // bScDisp
            // 
            resources.ApplyResources(this.bScDisp, "bScDisp");
            this.bScDisp.Name = "bScDisp";
            this.bScDisp.UseVisualStyleBackColor = true;
            this.bScDisp.Click += new System.EventHandler(this.bScDisp_Click);
            // 
            // buttonDisconnect
            // 
            resources.ApplyResources(this.buttonDisconnect, "buttonDisconnect");
            this.buttonDisconnect.Name = "buttonDisconnect";
            this.buttonDisconnect.UseVisualStyleBackColor = true;
            this.buttonDisconnect.Click += new System.EventHandler(this.buttonDisconnect_Click);
            // 
            // buttonConnect
            // 
            resources.ApplyResources(this.buttonConnect, "buttonConnect");
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.UseVisualStyleBackColor = true;
            this.buttonConnect.Click += new System.EventHandler(this.buttonConnect_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.groupBox9);
            this.groupBox6.Controls.Add(this.gbDetectRange);
            this.groupBox6.Controls.Add(this.lbnumbw);
            this.groupBox6.Controls.Add(this.gbLiveMode);
            this.groupBox6.Controls.Add(this.groupBox5);
            this.groupBox6.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.groupBox6, "groupBox6");
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.TabStop = false;
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.lbMilPerc);
            this.groupBox9.Controls.Add(this.nudMilCount);
            this.groupBox9.Controls.Add(this.cbHeliMil);
            this.groupBox9.Controls.Add(this.label6);
            this.groupBox9.Controls.Add(this.nudStaticCount);
            this.groupBox9.Controls.Add(this.cbStaticAc);
            this.groupBox9.Controls.Add(this.label4);
            this.groupBox9.Controls.Add(this.cbAutoRange);
            this.groupBox9.Controls.Add(this.cbAllowFillIn);
            this.groupBox9.Controls.Add(this.cbRemoveDefault);
            this.groupBox9.Controls.Add(this.nudParked);
            this.groupBox9.Controls.Add(this.label11);
            this.groupBox9.Controls.Add(this.cbLowAltLimit);
            resources.ApplyResources(this.groupBox9, "groupBox9");
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.TabStop = false;
            // 
            // lbMilPerc
            // 
            resources.ApplyResources(this.lbMilPerc, "lbMilPerc");
            this.lbMilPerc.Name = "lbMilPerc";
            // 
            // nudMilCount
            // 
            resources.ApplyResources(this.nudMilCount, "nudMilCount");
            this.nudMilCount.Name = "nudMilCount";
            this.nudMilCount.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudMilCount.ValueChanged += new System.EventHandler(this.nudMilCount_ValueChanged);
            // 
            // cbHeliMil
            // 
            resources.ApplyResources(this.cbHeliMil, "cbHeliMil");
            this.cbHeliMil.Name = "cbHeliMil";
            this.cbHeliMil.UseVisualStyleBackColor = true;
            this.cbHeliMil.Click += new System.EventHandler(this.cbHeliMil_Click);
            this.cbHeliMil.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cbHeliMil_MouseClick);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // nudStaticCount
            // 
            resources.ApplyResources(this.nudStaticCount, "nudStaticCount");
            this.nudStaticCount.Name = "nudStaticCount";
            this.nudStaticCount.ValueChanged += new System.EventHandler(this.nudStaticCount_ValueChanged);
            // 
            // cbStaticAc
            // 
            resources.ApplyResources(this.cbStaticAc, "cbStaticAc");
            this.cbStaticAc.Name = "cbStaticAc";
            this.cbStaticAc.UseVisualStyleBackColor = true;
            this.cbStaticAc.Click += new System.EventHandler(this.cbStaticAc_Click);
            this.cbStaticAc.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cbStaticAc_MouseDown);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // cbAutoRange
            // 
            resources.ApplyResources(this.cbAutoRange, "cbAutoRange");
            this.cbAutoRange.Name = "cbAutoRange";
            this.cbAutoRange.UseVisualStyleBackColor = true;
            this.cbAutoRange.Click += new System.EventHandler(this.cbAutoRange_Click);
            // 
            // cbAllowFillIn
            // 
            resources.ApplyResources(this.cbAllowFillIn, "cbAllowFillIn");
            this.cbAllowFillIn.Name = "cbAllowFillIn";
            this.cbAllowFillIn.UseVisualStyleBackColor = true;
            this.cbAllowFillIn.Click += new System.EventHandler(this.cbAllowFillIn_Click);
            // 
            // cbRemoveDefault
            // 
            resources.ApplyResources(this.cbRemoveDefault, "cbRemoveDefault");
            this.cbRemoveDefault.Name = "cbRemoveDefault";
            this.cbRemoveDefault.UseVisualStyleBackColor = true;
            this.cbRemoveDefault.CheckedChanged += new System.EventHandler(this.cbRemoveDefault_CheckedChanged);
            // 
            // nudParked
            // 
            resources.ApplyResources(this.nudParked, "nudParked");
            this.nudParked.Maximum = new decimal(new int[] {
            180,
            0,
            0,
            0});
            this.nudParked.Name = "nudParked";
            this.nudParked.ValueChanged += new System.EventHandler(this.nudParked_ValueChanged);
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // cbLowAltLimit
            // 
            resources.ApplyResources(this.cbLowAltLimit, "cbLowAltLimit");
            this.cbLowAltLimit.Name = "cbLowAltLimit";
            this.cbLowAltLimit.UseVisualStyleBackColor = true;
            this.cbLowAltLimit.Click += new System.EventHandler(this.cbLowAltLimit_Click);
            // 
            // gbDetectRange
            // 
            this.gbDetectRange.Controls.Add(this.trBRange);
            resources.ApplyResources(this.gbDetectRange, "gbDetectRange");
            this.gbDetectRange.Name = "gbDetectRange";
            this.gbDetectRange.TabStop = false;
            // 
            // trBRange
            // 
            resources.ApplyResources(this.trBRange, "trBRange");
            this.trBRange.LargeChange = 1;
            this.trBRange.Maximum = 320;
            this.trBRange.Minimum = 5;
            this.trBRange.Name = "trBRange";
            this.trBRange.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trBRange.Value = 80;
            this.trBRange.Scroll += new System.EventHandler(this.trBRange_Scroll);
            // 
            // lbnumbw
            // 
            resources.ApplyResources(this.lbnumbw, "lbnumbw");
            this.lbnumbw.Name = "lbnumbw";
            // 
            // gbLiveMode
            // 
            this.gbLiveMode.Controls.Add(this.label5);
            this.gbLiveMode.Controls.Add(this.label12);
            this.gbLiveMode.Controls.Add(this.nudAiPercentage);
            this.gbLiveMode.Controls.Add(this.nudAIThresholdAlt);
            this.gbLiveMode.Controls.Add(this.label10);
            this.gbLiveMode.Controls.Add(this.cbTakeOff);
            this.gbLiveMode.Controls.Add(this.cbTaxiIn);
            this.gbLiveMode.Controls.Add(this.nudAltAgl);
            this.gbLiveMode.Controls.Add(this.label2);
            this.gbLiveMode.Controls.Add(this.cbShowAiTraffic);
            this.gbLiveMode.Controls.Add(this.label3);
            resources.ApplyResources(this.gbLiveMode, "gbLiveMode");
            this.gbLiveMode.Name = "gbLiveMode";
            this.gbLiveMode.TabStop = false;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // nudAiPercentage
            // 
            this.nudAiPercentage.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            resources.ApplyResources(this.nudAiPercentage, "nudAiPercentage");
            this.nudAiPercentage.Name = "nudAiPercentage";
            this.nudAiPercentage.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.nudAiPercentage.ValueChanged += new System.EventHandler(this.nudAiPercentage_ValueChanged);
            // 
            // nudAIThresholdAlt
            // 
            this.nudAIThresholdAlt.Increment = new decimal(new int[] {
            50,
            0,
            0,
            0});
            resources.ApplyResources(this.nudAIThresholdAlt, "nudAIThresholdAlt");
            this.nudAIThresholdAlt.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudAIThresholdAlt.Name = "nudAIThresholdAlt";
            this.nudAIThresholdAlt.Value = new decimal(new int[] {
            1500,
            0,
            0,
            0});
            this.nudAIThresholdAlt.ValueChanged += new System.EventHandler(this.nudAIThresholdAlt_ValueChanged);
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // cbTakeOff
            // 
            resources.ApplyResources(this.cbTakeOff, "cbTakeOff");
            this.cbTakeOff.Name = "cbTakeOff";
            this.cbTakeOff.UseVisualStyleBackColor = true;
            this.cbTakeOff.Click += new System.EventHandler(this.cbTakeOff_Click);
            // 
            // cbTaxiIn
            // 
            resources.ApplyResources(this.cbTaxiIn, "cbTaxiIn");
            this.cbTaxiIn.Name = "cbTaxiIn";
            this.cbTaxiIn.UseVisualStyleBackColor = true;
            this.cbTaxiIn.Click += new System.EventHandler(this.cbTaxiIn_Click);
            // 
            // nudAltAgl
            // 
            this.nudAltAgl.Increment = new decimal(new int[] {
            50,
            0,
            0,
            0});
            resources.ApplyResources(this.nudAltAgl, "nudAltAgl");
            this.nudAltAgl.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudAltAgl.Name = "nudAltAgl";
            this.nudAltAgl.Value = new decimal(new int[] {
            200,
            0,
            0,
            0});
            this.nudAltAgl.ValueChanged += new System.EventHandler(this.nudAltAgl_ValueChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // cbShowAiTraffic
            // 
            resources.ApplyResources(this.cbShowAiTraffic, "cbShowAiTraffic");
            this.cbShowAiTraffic.Name = "cbShowAiTraffic";
            this.cbShowAiTraffic.UseVisualStyleBackColor = true;
            this.cbShowAiTraffic.CheckedChanged += new System.EventHandler(this.cbShowAiTraffic_CheckedChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.rbSimAi);
            this.groupBox5.Controls.Add(this.rbLiveLive);
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // rbSimAi
            // 
            resources.ApplyResources(this.rbSimAi, "rbSimAi");
            this.rbSimAi.Name = "rbSimAi";
            this.rbSimAi.UseVisualStyleBackColor = true;
            this.rbSimAi.CheckedChanged += new System.EventHandler(this.rbSimAi_CheckedChanged);
            this.rbSimAi.MouseDown += new System.Windows.Forms.MouseEventHandler(this.rbSimAi_MouseDown);
            // 
            // rbLiveLive
            // 
            resources.ApplyResources(this.rbLiveLive, "rbLiveLive");
            this.rbLiveLive.Checked = true;
            this.rbLiveLive.Name = "rbLiveLive";
            this.rbLiveLive.TabStop = true;
            this.rbLiveLive.UseVisualStyleBackColor = true;
            this.rbLiveLive.CheckedChanged += new System.EventHandler(this.rbLiveLive_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rbNoDatasource);
            this.groupBox1.Controls.Add(this.rbRealTraffic);
            this.groupBox1.Controls.Add(this.rbOpenSky);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // rbNoDatasource
            // 
            resources.ApplyResources(this.rbNoDatasource, "rbNoDatasource");
            this.rbNoDatasource.Name = "rbNoDatasource";
            this.rbNoDatasource.UseVisualStyleBackColor = true;
            this.rbNoDatasource.CheckedChanged += new System.EventHandler(this.rBOperations_CheckedChanged);
            // 
            // rbRealTraffic
            // 
            resources.ApplyResources(this.rbRealTraffic, "rbRealTraffic");
            this.rbRealTraffic.Name = "rbRealTraffic";
            this.rbRealTraffic.UseVisualStyleBackColor = true;
            this.rbRealTraffic.CheckedChanged += new System.EventHandler(this.rBOperations_CheckedChanged);
            // 
            // rbOpenSky
            // 
            resources.ApplyResources(this.rbOpenSky, "rbOpenSky");
            this.rbOpenSky.Checked = true;
            this.rbOpenSky.Name = "rbOpenSky";
            this.rbOpenSky.TabStop = true;
            this.rbOpenSky.UseVisualStyleBackColor = true;
            this.rbOpenSky.CheckedChanged += new System.EventHandler(this.rBOperations_CheckedChanged);
            // 
            // labelTotalFlights
            // 
            resources.ApplyResources(this.labelTotalFlights, "labelTotalFlights");
            this.labelTotalFlights.Name = "labelTotalFlights";
            // 
            // labelAllFlights
            // 
            resources.ApplyResources(this.labelAllFlights, "labelAllFlights");
            this.labelAllFlights.Name = "labelAllFlights";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // nudQnH
            // 
            resources.ApplyResources(this.nudQnH, "nudQnH");
            this.nudQnH.Maximum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.nudQnH.Name = "nudQnH";
            this.nudQnH.Value = new decimal(new int[] {
            1013,
            0,
            0,
            0});
            // 
            // bGeLiveView
            // 
            resources.ApplyResources(this.bGeLiveView, "bGeLiveView");
            this.bGeLiveView.Name = "bGeLiveView";
            this.bGeLiveView.UseVisualStyleBackColor = true;
            this.bGeLiveView.Click += new System.EventHandler(this.bGeLiveView_Click);
            // 
            // bSetWeather
            // 
            resources.ApplyResources(this.bSetWeather, "bSetWeather");
            this.bSetWeather.Name = "bSetWeather";
            this.bSetWeather.UseVisualStyleBackColor = true;
            this.bSetWeather.Click += new System.EventHandler(this.bSetWeather_Click);
            // 
            // buttonAcDb
            // 
            this.buttonAcDb.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonAcDb, "buttonAcDb");
            this.buttonAcDb.Name = "buttonAcDb";
            this.buttonAcDb.UseVisualStyleBackColor = true;
            this.buttonAcDb.Click += new System.EventHandler(this.buttonAcDb_Click);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // pictureBox2
            // 
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
            // 
            // labelCost
            // 
            resources.ApplyResources(this.labelCost, "labelCost");
            this.labelCost.ForeColor = System.Drawing.Color.Maroon;
            this.labelCost.Name = "labelCost";
            // 
            // pictureBoxModelDB
            // 
            resources.ApplyResources(this.pictureBoxModelDB, "pictureBoxModelDB");
            this.pictureBoxModelDB.Name = "pictureBoxModelDB";
            this.pictureBoxModelDB.TabStop = false;
            this.pictureBoxModelDB.Click += new System.EventHandler(this.pictureBoxModelDB_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.pictureBoxModelDB);
            this.groupBox2.Controls.Add(this.buttonAcDb);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.cbAutoTime);
            this.groupBox3.Controls.Add(this.bSetTime);
            this.groupBox3.Controls.Add(this.cbAutoWeather);
            this.groupBox3.Controls.Add(this.bMetar);
            this.groupBox3.Controls.Add(this.bSetWeather);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.nudQnH);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // cbAutoTime
            // 
            resources.ApplyResources(this.cbAutoTime, "cbAutoTime");
            this.cbAutoTime.Name = "cbAutoTime";
            this.cbAutoTime.UseVisualStyleBackColor = true;
            this.cbAutoTime.Click += new System.EventHandler(this.cbAutoTime_Click);
            // 
            // bSetTime
            // 
            resources.ApplyResources(this.bSetTime, "bSetTime");
            this.bSetTime.Name = "bSetTime";
            this.bSetTime.UseVisualStyleBackColor = true;
            this.bSetTime.Click += new System.EventHandler(this.bSetTime_Click);
            // 
            // cbAutoWeather
            // 
            resources.ApplyResources(this.cbAutoWeather, "cbAutoWeather");
            this.cbAutoWeather.Name = "cbAutoWeather";
            this.cbAutoWeather.UseVisualStyleBackColor = true;
            this.cbAutoWeather.Click += new System.EventHandler(this.cbAutoWeather_Click);
            // 
            // bMetar
            // 
            resources.ApplyResources(this.bMetar, "bMetar");
            this.bMetar.Name = "bMetar";
            this.bMetar.UseVisualStyleBackColor = true;
            this.bMetar.Click += new System.EventHandler(this.bMetar_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.bGeLiveView);
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // cbSuspend
            // 
            resources.ApplyResources(this.cbSuspend, "cbSuspend");
            this.cbSuspend.Name = "cbSuspend";
            this.cbSuspend.UseVisualStyleBackColor = true;
            this.cbSuspend.CheckedChanged += new System.EventHandler(this.cbSuspend_CheckedChanged);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeColumns = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Id,
            this.PlaneName,
            this.Type,
            this.Airline,
            this.From,
            this.To,
            this.Bearing,
            this.Distance,
            this.Altitude});
            this.dataGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dataGridView1_MouseDown);
            // 
            // Id
            // 
            this.Id.DataPropertyName = "Id";
            resources.ApplyResources(this.Id, "Id");
            this.Id.Name = "Id";
            this.Id.ReadOnly = true;
            // 
            // PlaneName
            // 
            this.PlaneName.DataPropertyName = "Name";
            resources.ApplyResources(this.PlaneName, "PlaneName");
            this.PlaneName.Name = "PlaneName";
            this.PlaneName.ReadOnly = true;
            // 
            // Type
            // 
            this.Type.DataPropertyName = "Type";
            resources.ApplyResources(this.Type, "Type");
            this.Type.Name = "Type";
            this.Type.ReadOnly = true;
            // 
            // Airline
            // 
            this.Airline.DataPropertyName = "Airline";
            resources.ApplyResources(this.Airline, "Airline");
            this.Airline.Name = "Airline";
            this.Airline.ReadOnly = true;
            // 
            // From
            // 
            this.From.DataPropertyName = "From";
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.From.DefaultCellStyle = dataGridViewCellStyle6;
            resources.ApplyResources(this.From, "From");
            this.From.Name = "From";
            this.From.ReadOnly = true;
            // 
            // To
            // 
            this.To.DataPropertyName = "To";
            dataGridViewCellStyle11.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.To.DefaultCellStyle = dataGridViewCellStyle11;
            resources.ApplyResources(this.To, "To");
            this.To.Name = "To";
            this.To.ReadOnly = true;
            // 
            // Bearing
            // 
            this.Bearing.DataPropertyName = "Bearing";
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.Bearing.DefaultCellStyle = dataGridViewCellStyle7;
            resources.ApplyResources(this.Bearing, "Bearing");
            this.Bearing.Name = "Bearing";
            this.Bearing.ReadOnly = true;
            // 
            // Distance
            // 
            this.Distance.DataPropertyName = "Distance";
            dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.Distance.DefaultCellStyle = dataGridViewCellStyle8;
            resources.ApplyResources(this.Distance, "Distance");
            this.Distance.Name = "Distance";
            this.Distance.ReadOnly = true;
            // 
            // Altitude
            // 
            this.Altitude.DataPropertyName = "Altitude";
            dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.Altitude.DefaultCellStyle = dataGridViewCellStyle9;
            resources.ApplyResources(this.Altitude, "Altitude");
            this.Altitude.Name = "Altitude";
            this.Altitude.ReadOnly = true;
            // 
            // cbAutoConnect
            // 
            resources.ApplyResources(this.cbAutoConnect, "cbAutoConnect");
            this.cbAutoConnect.Name = "cbAutoConnect";
            this.cbAutoConnect.UseVisualStyleBackColor = true;
            this.cbAutoConnect.Click += new System.EventHandler(this.cbAutoConnect_Click);
            // 
            // MainDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.buttonClose;
            this.Controls.Add(this.cbAutoConnect);
            this.Controls.Add(this.labelAllFlights);
            this.Controls.Add(this.labelTotalFlights);
            this.Controls.Add(this.cbSuspend);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.labelCost);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.buttonDisconnect);
            this.Controls.Add(this.buttonConnect);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.bScDisp);
            this.Controls.Add(this.dataGridView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMilCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStaticCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudParked)).EndInit();
            this.gbDetectRange.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.trBRange)).EndInit();
            this.gbLiveMode.ResumeLayout(false);
            this.gbLiveMode.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAiPercentage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAIThresholdAlt)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAltAgl)).EndInit();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudQnH)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxModelDB)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button bScDisp;
    }
}
