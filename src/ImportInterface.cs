/*
 * Adds a generic data-import entry to the DalleRex host's menus and opens the import dialog when
 * it is chosen. Clicking the menu item asks the host to create plug-in form ImportData, and the
 * host is expected to call back into CreateForm, which builds an ImportDataForm. The Host property
 * must be set before any click. Init, Term, Exec and the other hooks do nothing, return false or
 * return null.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

using Valmebex.Utilities;

using DalleRex;
using DalleRex.CommonLib;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex.Import
{
	public class ImportInterface : IPlugBI
	{
		private IHostBI			m_objHost				= null;

		/// <summary>
		/// Localized menu text and error messages come from the "Import.Language" resources in this
		/// assembly.
		/// </summary>
		private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Import.Language", System.Reflection.Assembly.GetExecutingAssembly());

		/// <summary>
		/// These integer IDs are what CreatePlugInForm passes out and CreateForm switches on, so
		/// each new form needs a case there.
		/// </summary>
		private enum FormID
		{
			ImportData	= 0
		}

		public ImportInterface()
		{
		}

		private void mniImport_Click(object sender, System.EventArgs e)
		{
			try
			{
				// A null sender opens nothing. Any failure, including an unset host, is rethrown
				// as ImportException with the original as its inner exception.
				if (sender != null)
					m_objHost.CreatePlugInForm(this, (int) FormID.ImportData, null, 0);
			}
			catch (Exception objException)
			{
				throw new ImportException(resourceManager.GetString("srErrorInitialisingDialog"), objException);
			}
		}

		#region IPlugBI Members

		string IPlugBI.PlugID
		{
			get					{	return "Import";							}
		}

		string IPlugBI.Name
		{
			get					{	return "Importer (Generic)";				}
		}

		string IPlugBI.Version
		{
			get					{	return "1.0.0.0";							}
		}

		IHostBI	IPlugBI.Host
		{
			get					{	return m_objHost;							}
			set					{	m_objHost = value;							}
		}

		bool IPlugBI.Support(string a_strAction)
		{
			return false;
		}

		void IPlugBI.Init()
		{
		}

		void IPlugBI.Term()
		{
		}

		/// <summary>
		/// Handles plug commands
		/// </summary>
		bool IPlugBI.Exec(PlugCmd a_objPlugCommand)
		{
			return false;
		}

		/// <summary>
		/// Create appropriate form
		/// </summary>
		IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, object objData)
		{
			IPlugInForm	frmRetVal	= null;
			// An unrecognised form ID falls through and returns null.
			switch ((FormID) iPlugInFormID)
			{
				case FormID.ImportData:
						frmRetVal		= new ImportDataForm(this);
					break;
			}

			return frmRetVal;
		}

		void IPlugBI.ApplyProperties(object sender, DalleRex.PlugIn.PlugInPropertiesEventArgs e)
		{
		}

		DalleRex.PlugIn.PWStatusBarPanel[] IPlugBI.StatusBarPanels
		{
			get { return null; }
		}

		DalleRex.PlugIn.PWToolBar[] IPlugBI.ToolBars
		{
			get { return null; }
		}

		DalleRex.PlugIn.PWMenuItem[] IPlugBI.MenuItems
		{
			get
			{
				// Each read of MenuItems builds a fresh item and attaches its own Click handler.
				PWMenuItem mniImport	= new PWMenuItem(resourceManager.GetString("srImportData"), resourceManager.GetString("srImportExport"), this);

				mniImport.Click			+= new System.EventHandler(this.mniImport_Click);

				return new PWMenuItem[]{mniImport};
			}
		}

		DalleRex.PlugIn.PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerName, DalleRex.CommonData.PWObject objPWObject)
		{
			return null;
		}

		DalleRex.PlugIn.PWTabPage[] IPlugBI.PropertyPages
		{
			get
			{
				return null;
			}
		}

		#endregion
	}
}
