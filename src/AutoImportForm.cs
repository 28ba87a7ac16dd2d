/*
 * A Windows Forms dialog that configures automatic import from a watched folder. The user picks a
 * native import format from the list given at construction, a folder through a folder browser, a
 * file filter, and whether watching is on. InitControls fills the controls from the "AutoImport"
 * section of ConfigFile. On OK, DoOperation writes the format, enabled flag and filter back to
 * that section, raises WatchLoaded with the shared FileWatchItemPoll and the chosen item, and then
 * stops the watch, restarting it only when enabled. Click handlers catch every exception and show
 * it in a message box.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Text;
using Valmebex.Utilities;

namespace DalleRex.Import
{
	/// <summary>
	/// Formulario de configuración de la importación automática.
	/// </summary>
	public class AutoImportForm : System.Windows.Forms.Form, DalleRex.PlugIn.IPlugInForm
	{
		/// <summary>
		/// Watch object handed in by the caller and never created or disposed here; DoOperation
		/// sets its Started flag and calls ExistingFiles on it.
		/// </summary>
		private DalleRex.CommonLib.FileWatchItemPoll m_objWatch;
		/// <summary>
		/// Raised from DoOperation with the watch and the selected item, after the settings are
		/// written and before the watch is stopped or restarted.
		/// </summary>
		public event WatchLoadedEventHandler WatchLoaded;

		#region Campos privados
		/// <summary>
		/// Shared by all instances; supplies the localized error texts and the placeholder shown
		/// when there are no formats.
		/// </summary>
		private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("Import.Language", global::System.Reflection.Assembly.GetExecutingAssembly());

		/// <summary>
		/// Formats supplied by the caller; InitControls enumerates it only to fill cmbNative.
		/// </summary>
		private DalleRex.PlugIn.NativeList mlstNatives;
		private System.Windows.Forms.GroupBox grpFormat;
		private System.Windows.Forms.ComboBox cmbNative;
		private System.Windows.Forms.GroupBox grpFilename;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtPath;
		private System.Windows.Forms.Button btnFilename;
		private System.Windows.Forms.TextBox txtFile;
		/// <summary>
		/// Variable del diseñador requerida.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox chkEnabled;
		#region miembros de la interface IPlugInForm
		private DalleRex.PlugIn.IPlugBI m_objSourcePlugIn;
		#endregion
		#endregion
		#region constructor
		public AutoImportForm(DalleRex.PlugIn.IPlugBI objSourcePlugIn, 
			DalleRex.CommonLib.FileWatchItemPoll objWatch, 
			DalleRex.PlugIn.NativeList lstNatives)
		{
			// Set before InitializeComponent so that ApplyResources loads the layout and texts for
			// the user's culture; this changes the UI culture of the whole calling thread, not
			// only of this form.
			Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;
			m_objSourcePlugIn = objSourcePlugIn;
			m_objWatch = objWatch;
			this.mlstNatives = lstNatives;
			// InitializeComponent must run first because InitControls reads and fills the controls
			// it creates.
			InitializeComponent();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoImportForm));
			this.grpFormat = new System.Windows.Forms.GroupBox();
			this.cmbNative = new System.Windows.Forms.ComboBox();
			this.grpFilename = new System.Windows.Forms.GroupBox();
			this.txtPath = new System.Windows.Forms.TextBox();
			this.txtFile = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.chkEnabled = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.btnFilename = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.grpFormat.SuspendLayout();
			this.grpFilename.SuspendLayout();
			this.SuspendLayout();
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
			// grpFilename
			// 
			this.grpFilename.AccessibleDescription = null;
			this.grpFilename.AccessibleName = null;
			resources.ApplyResources(this.grpFilename, "grpFilename");
			this.grpFilename.BackgroundImage = null;
			this.grpFilename.Controls.Add(this.txtPath);
			this.grpFilename.Controls.Add(this.txtFile);
			this.grpFilename.Controls.Add(this.label3);
			this.grpFilename.Controls.Add(this.chkEnabled);
			this.grpFilename.Controls.Add(this.label2);
			this.grpFilename.Controls.Add(this.label1);
			this.grpFilename.Controls.Add(this.btnFilename);
			this.grpFilename.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.grpFilename.Font = null;
			this.grpFilename.Name = "grpFilename";
			this.grpFilename.TabStop = false;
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
			// txtFile
			// 
			this.txtFile.AccessibleDescription = null;
			this.txtFile.AccessibleName = null;
			resources.ApplyResources(this.txtFile, "txtFile");
			this.txtFile.BackgroundImage = null;
			this.txtFile.Font = null;
			this.txtFile.Name = "txtFile";
			this.txtFile.TextChanged += new System.EventHandler(this.txtFile_TextChanged);
			// 
			// label3
			// 
			this.label3.AccessibleDescription = null;
			this.label3.AccessibleName = null;
			resources.ApplyResources(this.label3, "label3");
			this.label3.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.label3.Name = "label3";
			// 
			// chkEnabled
			// 
			this.chkEnabled.AccessibleDescription = null;
			this.chkEnabled.AccessibleName = null;
			resources.ApplyResources(this.chkEnabled, "chkEnabled");
			this.chkEnabled.BackgroundImage = null;
			this.chkEnabled.Font = null;
			this.chkEnabled.Name = "chkEnabled";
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
			// btnOk
			// 
			this.btnOk.AccessibleDescription = null;
			this.btnOk.AccessibleName = null;
			resources.ApplyResources(this.btnOk, "btnOk");
			this.btnOk.BackgroundImage = null;
			this.btnOk.Font = null;
			this.btnOk.Name = "btnOk";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// AutoImportForm
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this.grpFormat);
			this.Controls.Add(this.grpFilename);
			this.Controls.Add(this.btnOk);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.Name = "AutoImportForm";
			this.grpFormat.ResumeLayout(false);
			this.grpFilename.ResumeLayout(false);
			this.grpFilename.PerformLayout();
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

		/// <summary>
		/// The form adds no status bar panels, toolbars or property pages to the host.
		/// </summary>
		DalleRex.PlugIn.PWStatusBarPanel[] DalleRex.PlugIn.IPlugInForm.StatusBarPanels
		{
			get{return null;}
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
		private void btnOk_Click(object sender, System.EventArgs e)
		{
            try
            {
                DalleRex.PlugIn.NativeItem objItem = 
                    ( DalleRex.PlugIn.NativeItem ) this.cmbNative.SelectedItem;
                // If the selected entry is not a NativeItem or DoOperation throws, the error is
                // shown and Close is skipped, so the user can correct the settings and retry.
                this.DoOperation( objItem );
                this.Close();
            }
            catch( Exception ex )
            {
                this.ShowError( ex );                
            }
		}
        /// <summary>
        /// Evento llamado cuando el usuario desea seleccionar 
        /// la carpeta a vigilar
        /// </summary>
        private void btnFilename_Click(object sender, System.EventArgs e)
        {
            try
            {
                using (FolderBrowserDialog fbd = new FolderBrowserDialog())
                {

                    ConfigFile config = new ConfigFile();
                    // Preloads the dialog with the last saved folder, falling back to the dialog's
                    // own SelectedPath when none is stored.
                    fbd.SelectedPath = config.GetString("AutoImport", "path", fbd.SelectedPath);

                    if (fbd.ShowDialog() == DialogResult.OK)
                    {
                        txtPath.Text = fbd.SelectedPath;
                        // The folder is saved as soon as it is picked, so it persists even if the
                        // form is later closed without pressing OK.
                        config.SetString("AutoImport", "path", fbd.SelectedPath);
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowError(ex);
            }
            finally
            {
                // Runs even after a failure. OK needs both a folder and a filter; a folder with an
                // empty filter leaves it disabled.
                btnOk.Enabled = txtPath.Text != "" && txtFile.Text != "";
            }
        }

        private void txtFile_TextChanged(object sender, System.EventArgs e)
        {
            // txtPath is read-only, so the filter box and the folder browser are the only two
            // places this rule has to be re-checked.
            btnOk.Enabled = txtPath.Text != "" && txtFile.Text != "";
        }
		#endregion	
		#region métodos privados
		/// <summary>
		/// Inicializar los controles de la página
		/// </summary>
		public void InitControls()
		{
			bool selected = false;
			this.Cursor = System.Windows.Forms.Cursors.Default;
			
			this.cmbNative.Items.Clear();
			this.cmbNative.DisplayMember = "Name";
			
			// Configurar la página a partir del fichero de configuración
			ConfigFile config = new ConfigFile();
			string strFormat = config.GetString("AutoImport", "format", "");

			// The first item is selected by default, and any item whose Format equals the saved
			// format replaces that choice; if several match, the last one wins.
			foreach(DalleRex.PlugIn.NativeItem item in mlstNatives)
			{
				this.cmbNative.Items.Add(item);
				if(! selected )
				{
					this.cmbNative.SelectedItem = item;
					selected = true;
				}

				if(item.Format == strFormat)
				{
					this.cmbNative.SelectedItem = item;
				}
			}

			// With an empty list the folder and filter group is disabled, and a localized
			// placeholder string becomes the only combo entry.
			this.grpFilename.Enabled = selected;
			if(! selected ) 
			{
				string strTemp = resourceManager.GetString("srNoNativePlugIns");
				this.cmbNative.Items.Add(strTemp);
				this.cmbNative.SelectedItem = strTemp;
			}
			// Each saved value falls back to the control's current content, so a missing key
			// leaves the designer default in place.
			this.txtPath.Text = config.GetString("AutoImport", "path", this.txtPath.Text);
			this.txtFile.Text = config.GetString("AutoImport", "filter", this.txtFile.Text);
			btnOk.Enabled = txtPath.Text != "" && txtFile.Text != "";
			chkEnabled.Checked = config.GetBoolean("AutoImport", "enabled", chkEnabled.Checked);
		}
		/// <summary>
		/// Muestra un error por pantalla
		/// </summary>
		/// <param name="e"></param>
		private void ShowError(Exception e)
		{
			// Produces, for example, "<localized srError>: <exception message>" with a fixed
			// "Error" caption.
			MessageBox.Show(string.Format("{0}: {1}", resourceManager.GetString("srError"), e.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
		}
		/// <summary>
		/// Lanza la importación de los ficheros seleccionados
		/// </summary>
		/// <param name="aobjItem">Contiene la info del Plug-In que hace la importación</param>

        public bool DoOperation(DalleRex.PlugIn.NativeItem aobjItem)
		{
			try
			{
                ConfigFile config = new ConfigFile();
                config.SetString("AutoImport", "format", aobjItem.Format);
                config.SetBoolean("AutoImport", "enabled", chkEnabled.Checked);
                config.SetString("AutoImport", "filter", txtFile.Text);

                // WatchLoaded is raised after the settings are saved, since its handler reads the
                // filter back from them. If a handler throws, the watch state is left unchanged.
                if (WatchLoaded != null)
                    WatchLoaded(this,
                        new WatchLoadedEventArgs(m_objWatch, aobjItem));

                // Always stopped first, so clearing the checkbox stops a running watch and
                // enabling it restarts the watch from a stopped state.
                m_objWatch.Started = false;
                if (chkEnabled.Checked)
                {
                    m_objWatch.Started = true;
                    m_objWatch.ExistingFiles();
                }
            }
			catch(Exception ex)
			{
				// Every failure, including one thrown by a WatchLoaded handler, is wrapped with a
				// localized message and the original as inner exception; btnOk_Click shows only
				// the outer message.
				throw new AutoImportException(resourceManager.GetString("DoOperationError"),ex);
			}
			// Only ever returns true; failure is reported through the exception.
			return true;
		}

		
		#endregion
	}
	
	public class AutoImportException : System.ApplicationException
	{
		public AutoImportException(string astrMessage):base(astrMessage)
		{}
		public AutoImportException(string astrMessage,System.Exception ainnerException):base(astrMessage,ainnerException)
		{}
	}
	
}
