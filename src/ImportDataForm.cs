/*
 * A Windows Forms dialog that imports chosen data files through a native import plug-in. The
 * constructor restores the last folder and format from the "Import" section of ConfigFile.
 * BuildNatives then asks the host for the importable formats, and InitControls fills the format
 * combo. Choosing files through an open-file dialog filtered by the selected format also saves
 * that folder and format. Import sends an "ImportFile" command with the format, the files and a
 * progress-bar wrapper to the plug-in that owns the format, then reports how many files it
 * imported. Abort only sets a flag on that shared wrapper.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.IO;
using Valmebex.Utilities;

namespace DalleRex.Import
{
	/// <summary>
	/// Formulario de importación de ficheros de datos.
	/// </summary>
	public class ImportDataForm : System.Windows.Forms.Form, DalleRex.PlugIn.IPlugInForm
	{
		#region Campos privados
		private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("Import.Language", global::System.Reflection.Assembly.GetExecutingAssembly());

		/// <summary>
		/// Rebuilt by BuildNatives and read by InitControls; owned by this form.
		/// </summary>
		private DalleRex.PlugIn.NativeList mlstNatives = new DalleRex.PlugIn.NativeList();
		/// <summary>
		/// Fallback folder used when the configuration has no saved path.
		/// </summary>
		private string m_strImportPath = @"C:\DalleRex\Import";
		private string m_strFormat = "";
		/// <summary>
		/// Full paths from the last accepted file dialog; null until files are chosen, and passed
		/// unchanged to DoOperation.
		/// </summary>
		private string[] mstrFiles;
		private System.Windows.Forms.Button btnFilename;
		private System.Windows.Forms.ComboBox cmbNative;
		private System.Windows.Forms.TextBox txtFile;
		private System.Windows.Forms.TextBox txtPath;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox grpFilename;
		private System.Windows.Forms.GroupBox grpFormat;
		private System.Windows.Forms.Button btnImport;
		private System.Windows.Forms.ProgressBar prgBar;
		private System.Windows.Forms.Button btnAbort;
		/// <summary>
		/// Wraps prgBar. It is handed to the import plug-in as its UI, and btnAbort sets its Abort
		/// flag.
		/// </summary>
		private DalleRex.CommonLib.PWProgressBar mobjPWProgressBar;
		/// <summary>
		/// Variable del diseñador requerida.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region miembros de la interface IPlugInForm
		private DalleRex.PlugIn.IPlugBI m_objSourcePlugIn;
		/// <summary>
		/// These status bar objects are created each time the host reads StatusBarPanels.
		/// </summary>
		private DalleRex.PlugIn.PWStatusBarPanel m_objStatusBarPanel;
		private DalleRex.PlugIn.PWStatusBarProgressBar m_objStatusBarProgressBar;
		private DalleRex.PlugIn.PWStatusBarProgressBar.PWStatusBarProgressBarProperties m_objPWStatusBarProgressBarProperties;
		#endregion
		#endregion
		#region constructor
		public ImportDataForm(DalleRex.PlugIn.IPlugBI objSourcePlugIn)
		{
			Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;
			m_objSourcePlugIn = objSourcePlugIn;

			InitializeComponent();

			// Needs prgBar, so it must follow InitializeComponent.
			mobjPWProgressBar = new DalleRex.CommonLib.PWProgressBar(prgBar);

			ConfigFile config = new ConfigFile();
			// Read before InitControls, which shows this path and preselects this format.
			m_strImportPath = config.GetString("Import", "path", m_strImportPath);
			m_strFormat = config.GetString("Import", "format", m_strFormat);

			// BuildNatives wraps any failure in ImportException, which propagates out of the
			// constructor.
			BuildNatives();
			InitControls();
		}
		#endregion
		#region Limpieza de los recursos que se estén usando
		/// <summary>
		/// Limpiar los recursos que se estén usando.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}
		#endregion

		#region Windows Forms Designer generated code
		/// <summary>
		/// Método necesario para admitir el Diseñador. No se puede modificar
		/// el contenido del método con el editor de código.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportDataForm));
			this.btnImport = new System.Windows.Forms.Button();
			this.grpFilename = new System.Windows.Forms.GroupBox();
			this.txtFile = new System.Windows.Forms.TextBox();
			this.txtPath = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.btnFilename = new System.Windows.Forms.Button();
			this.grpFormat = new System.Windows.Forms.GroupBox();
			this.cmbNative = new System.Windows.Forms.ComboBox();
			this.prgBar = new System.Windows.Forms.ProgressBar();
			this.btnAbort = new System.Windows.Forms.Button();
			this.grpFilename.SuspendLayout();
			this.grpFormat.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnImport
			// 
			this.btnImport.AccessibleDescription = null;
			this.btnImport.AccessibleName = null;
			resources.ApplyResources(this.btnImport, "btnImport");
			this.btnImport.BackgroundImage = null;
			this.btnImport.Font = null;
			this.btnImport.Name = "btnImport";
			this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
			// 
			// grpFilename
			// 
			this.grpFilename.AccessibleDescription = null;
			this.grpFilename.AccessibleName = null;
			resources.ApplyResources(this.grpFilename, "grpFilename");
			this.grpFilename.BackgroundImage = null;
			this.grpFilename.Controls.Add(this.txtFile);
			this.grpFilename.Controls.Add(this.txtPath);
			this.grpFilename.Controls.Add(this.label2);
			this.grpFilename.Controls.Add(this.label1);
			this.grpFilename.Controls.Add(this.btnFilename);
			this.grpFilename.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.grpFilename.Font = null;
			this.grpFilename.Name = "grpFilename";
			this.grpFilename.TabStop = false;
			// 
			// txtFile
			// 
			this.txtFile.AccessibleDescription = null;
			this.txtFile.AccessibleName = null;
			resources.ApplyResources(this.txtFile, "txtFile");
			this.txtFile.BackgroundImage = null;
			this.txtFile.Font = null;
			this.txtFile.Name = "txtFile";
			this.txtFile.ReadOnly = true;
			// 
			// txtPath
			// 
			this.txtPath.AccessibleDescription = null;
			this.txtPath.AccessibleName = null;
			resources.ApplyResources(this.txtPath, "txtPath");
			this.txtPath.BackgroundImage = null;
			this.txtPath.Font = null;
			this.txtPath.Name = "txtPath";
			this.txtPath.ReadOnly = true;
			// 
			// label2
			// 
			this.label2.AccessibleDescription = null;
			this.label2.AccessibleName = null;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Font = null;
			this.label2.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.label2.Name = "label2";
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.label1.Name = "label1";
			// 
			// btnFilename
			// 
			this.btnFilename.AccessibleDescription = null;
			this.btnFilename.AccessibleName = null;
			resources.ApplyResources(this.btnFilename, "btnFilename");
			this.btnFilename.BackgroundImage = null;
			this.btnFilename.Font = null;
			this.btnFilename.Name = "btnFilename";
			this.btnFilename.Click += new System.EventHandler(this.btnFilename_Click);
			// 
			// grpFormat
			// 
			this.grpFormat.AccessibleDescription = null;
			this.grpFormat.AccessibleName = null;
			resources.ApplyResources(this.grpFormat, "grpFormat");
			this.grpFormat.BackgroundImage = null;
			this.grpFormat.Controls.Add(this.cmbNative);
			this.grpFormat.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.grpFormat.Font = null;
			this.grpFormat.Name = "grpFormat";
			this.grpFormat.TabStop = false;
			// 
			// cmbNative
			// 
			this.cmbNative.AccessibleDescription = null;
			this.cmbNative.AccessibleName = null;
			resources.ApplyResources(this.cmbNative, "cmbNative");
			this.cmbNative.BackgroundImage = null;
			this.cmbNative.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbNative.Font = null;
			this.cmbNative.Name = "cmbNative";
			// 
			// prgBar
			// 
			this.prgBar.AccessibleDescription = null;
			this.prgBar.AccessibleName = null;
			resources.ApplyResources(this.prgBar, "prgBar");
			this.prgBar.BackgroundImage = null;
			this.prgBar.Font = null;
			this.prgBar.Name = "prgBar";
			// 
			// btnAbort
			// 
			this.btnAbort.AccessibleDescription = null;
			this.btnAbort.AccessibleName = null;
			resources.ApplyResources(this.btnAbort, "btnAbort");
			this.btnAbort.BackgroundImage = null;
			this.btnAbort.Font = null;
			this.btnAbort.Name = "btnAbort";
			this.btnAbort.Click += new System.EventHandler(this.btnAbort_Click);
			// 
			// ImportDataForm
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this.btnAbort);
			this.Controls.Add(this.prgBar);
			this.Controls.Add(this.grpFormat);
			this.Controls.Add(this.grpFilename);
			this.Controls.Add(this.btnImport);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.Name = "ImportDataForm";
			this.grpFilename.ResumeLayout(false);
			this.grpFilename.PerformLayout();
			this.grpFormat.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#region Miembros de la intefaz IPlugInForm
		DalleRex.PlugIn.IPlugBI DalleRex.PlugIn.IPlugInForm.SourcePlugIn
		{
			get
			{
				return this.m_objSourcePlugIn;
			}
		}

		bool DalleRex.PlugIn.IPlugInForm.CloseAfterCreate
		{
			get{return false;}
		}

		DalleRex.PlugIn.PWStatusBarPanel[] DalleRex.PlugIn.IPlugInForm.StatusBarPanels
		{
			get
			{
				m_objStatusBarPanel = new DalleRex.PlugIn.PWStatusBarPanel();
				// Width is the measured width of a sample text in a temporary StatusBar's font
				// plus 4 pixels; both temporaries are disposed right after measuring.
				using(StatusBar sb = new StatusBar())
				using(Graphics g = sb.CreateGraphics())
					m_objStatusBarPanel.Width = (int)g.MeasureString("Test progress...", sb.Font).Width + 4;
				m_objStatusBarProgressBar = new DalleRex.PlugIn.PWStatusBarProgressBar(m_objStatusBarPanel, ref m_objPWStatusBarProgressBarProperties);

				return new DalleRex.PlugIn.PWStatusBarPanel[]{m_objStatusBarPanel};
			}
		}

		DalleRex.PlugIn.PWToolBar[] DalleRex.PlugIn.IPlugInForm.ToolBars
		{
			get{return null;}
		}

		DalleRex.PlugIn.PWTabPage[] DalleRex.PlugIn.IPlugInForm.PropertyPages
		{
			get{return null;}
		}

		void DalleRex.PlugIn.IPlugInForm.ApplyProperties(object sender, DalleRex.PlugIn.PlugInPropertiesEventArgs e)
		{}

		#endregion
		#region Eventos de página
		private void btnFilename_Click(object sender, System.EventArgs e)
		{
			try
			{
				OpenFileDialog ofd = new OpenFileDialog();
				// btnFilename sits in grpFilename, which InitControls disables when there are no
				// formats, so the selection is expected to be a NativeItem here.
				DalleRex.PlugIn.NativeItem item = (DalleRex.PlugIn.NativeItem)this.cmbNative.SelectedItem;
				ofd.Filter = item.Ext;
				// FilterIndex is 1-based, so this picks the first filter pair in item.Ext.
				ofd.FilterIndex = 1;
				ofd.InitialDirectory = m_strImportPath;
				ofd.RestoreDirectory = true;
				ofd.Multiselect = true;

				if(ofd.ShowDialog() == DialogResult.OK)
				{
					this.mstrFiles = ofd.FileNames;
					if(ofd.FileNames.Length > 0)
					{
						string strFiles = "";
						// Builds a comma-separated list of names, for example "a.csv, b.csv". Only
						// the first file's folder is shown and saved, and the format is saved with
						// it.
						for(int i = 0;i < ofd.FileNames.Length;i++)
						{
							if(i == 0) 
							{
								string strPath = Path.GetDirectoryName(ofd.FileNames[i]);
								txtPath.Text = strPath;
								ConfigFile config = new ConfigFile();
								m_strImportPath = strPath;
								config.SetString("Import", "path", m_strImportPath);
								m_strFormat = item.Format;
								config.SetString("Import", "format", item.Format);
							}
							else
								strFiles += ", ";
							strFiles += Path.GetFileName(ofd.FileNames[i]);
						}

						txtFile.Text = strFiles;
						this.btnImport.Enabled = true;
					}
					else
					{
						txtPath.Text = "";
						txtFile.Text = "";
						this.btnImport.Enabled = false;
					}
				}
			}
			catch(System.InvalidOperationException invEx)
			{
				System.Windows.Forms.MessageBox.Show(invEx.Message);
			}
			catch (System.Exception ex)
			{
				this.ShowError(ex);
			}
		}

		private void btnImport_Click(object sender, System.EventArgs e)
		{
			// Saved so the finally block can restore the cursor after the wait cursor.
			Cursor cursor = this.Cursor;
			try
			{
				this.btnImport.Enabled = false;
				this.Cursor = System.Windows.Forms.Cursors.WaitCursor;                
                btnAbort.Enabled = true;
				int iImportedFilesCount;
				bool done=this.DoOperation((DalleRex.PlugIn.NativeItem)cmbNative.SelectedItem,mstrFiles, mobjPWProgressBar, out iImportedFilesCount);
				btnAbort.Enabled = false;
				if (done)
				{
                    // The conditional binds before the concatenation, so 1 gives sr1FileImported
                    // alone, while 3 gives the srFilesImported text followed by " 3".
                    MessageBox.Show(iImportedFilesCount == 1 ? resourceManager.GetString("sr1FileImported") : resourceManager.GetString("srFilesImported") + " " + iImportedFilesCount.ToString());
				}
                // Resets the progress bar only after the result message has been closed.
                mobjPWProgressBar.Init();
			}
			catch (System.Exception ex)
			{
				this.ShowError(ex);
			}
			finally
			{
                // Import is re-enabled even after a failure, and mstrFiles is kept, so the same
                // files can be imported again.
                btnImport.Enabled = true;
				this.Cursor = cursor;
			}
		}

        private void btnAbort_Click(object sender, System.EventArgs e)
        {
            // Only raises the flag; stopping depends on the import code reading it from the
            // wrapper.
            mobjPWProgressBar.Abort = true;
        }

		#endregion	
		#region métodos privados
		/// <summary>
		/// Lanza la petición de las clases importables
		/// </summary>
		public void BuildNatives()
		{
			try
			{
				System.Collections.ArrayList objCmdList = null; 
				PlugIn.PlugCmd objCommand;
				// Cleared first so that repeated calls do not duplicate entries.
				this.mlstNatives.Clear();
				objCommand = new DalleRex.PlugIn.PlugCmd(this.m_objSourcePlugIn,
					"$NativeImport",
					"GetImportNativeInfo",
					null);
				
				// Every reply whose ArgOut is non-null must hold an ArrayList of FileSelectInfo.
				// Each entry becomes a NativeItem bound to the replying plug-in (DestPlug). A
				// false result leaves the list empty.
				bool result = this.m_objSourcePlugIn.Host.ExecuteReturn(objCommand,out objCmdList);
				if (result)
				{
					foreach(PlugIn.PlugCmd objItem in objCmdList)
					{
						if (objItem.ArgOut != null)
						{
							System.Collections.ArrayList lstInfo = (System.Collections.ArrayList)objItem.ArgOut;
							foreach(PlugIn.FileSelectInfo objInfo in lstInfo)
							{
								DalleRex.PlugIn.NativeItem objListItem = 
									new DalleRex.PlugIn.NativeItem(objInfo,objItem.DestPlug);
								this.mlstNatives.Add(objListItem);
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Any failure, including a bad cast of a reply, becomes an ImportException with a
				// localized message.
				throw new ImportException(resourceManager.GetString("srErrorBuildingList"),ex);
			}
		}
		/// <summary>
		/// Lanza la importación de los ficheros seleccionados
		/// </summary>
		/// <param name="aobjItem">Contiene la info del Plug-In que hace la importación</param>
		/// <param name="astrFiles">Los ficheros que hay que importar</param>
		/// <param name="aobjUI">Barra de progreso de la importación</param>
		/// <param name="iImportedFilesCount">Número de ficheros importados</param>
        public bool DoOperation(DalleRex.PlugIn.NativeItem aobjItem, string[] astrFiles, 
            DalleRex.CommonLib.PWProgressBar aobjUI, out int iImportedFilesCount)
		{
			bool isOk = true;
            // Set to 0 first; it changes only on the last step of the try, so every failure
            // returns 0.
            iImportedFilesCount = 0;
			try
			{
				System.Collections.ArrayList objRet;
				DalleRex.CommonData.ImportNativeArg objArg = new DalleRex.CommonData.ImportNativeArg(aobjItem.Format,astrFiles);
				objArg.UI = aobjUI;
				DalleRex.PlugIn.PlugCmd command = new DalleRex.PlugIn.PlugCmd(this.m_objSourcePlugIn,
					aobjItem.Plug.PlugID,
					"ImportFile",
					objArg);
				this.m_objSourcePlugIn.Host.ExecuteReturn(command,out objRet);
                // The count is read from the first reply's ArgOut, which must be a boxed int.
                iImportedFilesCount = (int) ((PlugIn.PlugCmd)objRet[0]).ArgOut;
			}
			catch(Exception ex)
			{
				// Failures are not rethrown; they are handed to the host's "ShowError" command,
				// and the method returns false.
				DalleRex.PlugIn.PlugCmd command = new DalleRex.PlugIn.PlugCmd(this.m_objSourcePlugIn,
					"Host",
					"ShowError",
					ex);
				this.m_objSourcePlugIn.Host.Execute(command);
				isOk = false;
			}
			return isOk;
		}
		#endregion

		private void ShowError(Exception e)
		{
			// Uses the localized srError text both as the caption and as the message prefix.
			MessageBox.Show(string.Format("{0}: {1}", resourceManager.GetString("srError"), e.Message), resourceManager.GetString("srError"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Inicializar los controles de la página
		/// </summary>
		public void InitControls()
		{
			bool selected = false;
			this.Cursor = System.Windows.Forms.Cursors.Default;
			
			this.cmbNative.Items.Clear();
			this.cmbNative.DisplayMember = "Name";

			foreach(DalleRex.PlugIn.NativeItem item in mlstNatives)
			{
				this.cmbNative.Items.Add(item);
				if(! selected )
				{
					this.cmbNative.SelectedItem = item;
					selected = true;
				}
			}

			this.grpFilename.Enabled = selected;
			if(! selected ) 
			{
				string strTemp = resourceManager.GetString("srNoNativePlugIns");
				this.cmbNative.Items.Add(strTemp);
				this.cmbNative.SelectedItem = strTemp;
			}
			this.txtPath.Text = m_strImportPath;
			this.txtFile.Text = "";
			// Import stays disabled until files are chosen, because txtFile is always cleared
			// here.
			this.btnImport.Enabled = false;

			// Runs only when formats exist, because then Items holds only NativeItem entries; the
			// placeholder string would make this typed loop's cast fail. If several items match
			// the saved format, the last one wins.
			if(selected)
			{
				foreach(DalleRex.PlugIn.NativeItem item in this.cmbNative.Items)
				{
					if(item.Format == m_strFormat)
					{
						this.cmbNative.SelectedItem = item;
					}
				}
			}

		}
	}
}
