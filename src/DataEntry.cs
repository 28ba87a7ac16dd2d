using System;
using System.IO;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;

using Valmebex.Utilities;

using DalleRex;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex.Import
{
	/// <summary>
	/// Implementation of PlugBI for Automatic importation into DalleRex
	/// </summary>
	public class AutoImportInterface : IPlugBI
	{
		private enum FormID
		{
			AutoImport		= 0
		}

        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Import.Language", System.Reflection.Assembly.GetExecutingAssembly());

		private IHostBI								m_objHost	= null;
		private AutoImportForm						m_frmAutoImport
		{
			get	{	return m_objHost.GetPlugInForm(this, (int) FormID.AutoImport) as AutoImportForm;	}
		}

		private DalleRex.CommonLib.FileWatchItemPoll	mobjWatch	= new DalleRex.CommonLib.FileWatchItemPoll();
		private NativeList							mlstNatives	= new NativeList();

		public AutoImportInterface()
		{
		}

		#region IPlugBI Members

		#region Properties

		string IPlugBI.PlugID						{	get	{	return "AutoImport";									}}
		string IPlugBI.Name							{	get	{	return "Importer (Automatic)";							}}
		string IPlugBI.Version						{	get	{	return "1.0.0.0";										}}

		IHostBI	IPlugBI.Host						{	get	{	return m_objHost;										}
														set	{	m_objHost	= value;									}}

		PWTabPage[] IPlugBI.PropertyPages			{	get	{	return null;											}}
		PWToolBar[] IPlugBI.ToolBars				{	get	{	return null;											}}
		PWStatusBarPanel[] IPlugBI.StatusBarPanels	{	get	{	return null;											}}

		/// <summary>
		/// Create application menu items.
		/// </summary>
		PWMenuItem[] IPlugBI.MenuItems
		{
			get
			{
				PWMenuItem mniAutoImport = new PWMenuItem(resourceManager.GetString("srAutoImportMenu"),
						resourceManager.GetString("srImportExport"), this);

				mniAutoImport.Click	+= new System.EventHandler(mniAutoImport_Click);
				return new PWMenuItem[]{mniAutoImport};
			}
		}
		#endregion

		#region Methods

		bool IPlugBI.Support(string a_strAction)
		{
			return false;
		}

		void IPlugBI.Init()
		{
			// The watch raises its events on the auto-import form's thread, so NewFileHandler can
			// touch UI objects. The form must therefore exist before Init runs.
			mobjWatch.SynchronizingObject					= m_frmAutoImport;
			mobjWatch.NewFileArrived						+= new DalleRex.CommonLib.NewFileEventPoll(this.NewFileHandler);

			// The natives list must be built before LoadWatch, which looks the configured format
			// up in it.
			mlstNatives.IssueBuild(this, m_objHost,	"$NativeImport", "GetImportNativeInfo");// Build natives list
			LoadWatch(mobjWatch);													// Load parameters for file watch

			Valmebex.Utilities.ConfigFile cnf		= new Valmebex.Utilities.ConfigFile();
			if (cnf.GetBoolean("AutoImport", "enabled", false))						// If user prefers the automatic starting of watch
			{
				// Files already in the folder at start-up are marked as seen, so only files that
				// arrive after the watch starts are imported.
				mobjWatch.ExistingFiles();											// Ensure pre-existing files are not imported
				mobjWatch.Started		= true;										// Start watching for new files
			}
		}

		void IPlugBI.Term()
		{
			// Term disposes the watch, so the plug-in cannot be restarted after Term without a new
			// instance.
			mobjWatch.Dispose();
		}

		IPlugInForm	IPlugBI.CreateForm(int iPlugInFormID, object objData)
		{
			IPlugInForm	frmRetVal	= null;

			switch ((FormID) iPlugInFormID)
			{
				case FormID.AutoImport:
					AutoImportForm	frmAuto	= new AutoImportForm(this, mobjWatch, mlstNatives);
					frmRetVal		= frmAuto;

					// Settings the form loads are routed back through LoadWatch so the shared
					// watch gets the same path, filter and format handling as at start-up.
					frmAuto.WatchLoaded	+= new WatchLoadedEventHandler(this.WatchLoaded);
					break;
			}

			return frmRetVal;
		}

		/// <summary>
		/// Handles plug commands
		/// </summary>
		bool IPlugBI.Exec(DalleRex.PlugIn.PlugCmd a_objPlugCommand)
		{
			return false;
		}

		void IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
		}

		PWContextMenuItem[]	IPlugBI.ContextMenuItems(string a_strLoggerName, DalleRex.CommonData.PWObject objPWObject)
		{
			return null;
		}

		#endregion

		#endregion

		/// <summary>
		/// Configures a watch ready to start watching
		/// </summary>
		/// <param name="aobjWatch">Watch object to be prepared</param>
		/// <param name="aobjItem">NativeItem object associated with the watch object</param>
		private void LoadWatch(DalleRex.CommonLib.FileWatchItemPoll aobjWatch, NativeItem aobjItem)
		{
			try
			{
                Valmebex.Utilities.ConfigFile cnfAutoImport = new Valmebex.Utilities.ConfigFile();
                // Each setting falls back to the value already on the watch when the configuration
                // has no entry for it.
                aobjWatch.Path                              = cnfAutoImport.GetString("AutoImport", "path", aobjWatch.Path);                // Load watched path, filter string
                aobjWatch.Filters                           = cnfAutoImport.GetString("AutoImport", "filter", aobjWatch.Filters);           // Load watch filter string
				aobjWatch.Payload							= aobjItem;
				aobjWatch.Interval							= cnfAutoImport.GetInteger("AutoImport", "interval", aobjWatch.Interval);
			}
			catch (Exception objException)
			{
				m_objHost.ErrorMessage(objException.Message);
			}
		}

		/// <summary>
		/// Creates a new file watch.  The file watch is populated with the path and filters as determined
		/// by user settings.  The format type is determined by the configuration and e the format type is 
		/// not found in the configuration settings, a new file watch is created but the path and filters
		/// are not set.
		/// </summary>
		/// <param name="aobjWatch">Watch object to be prepared</param>
		private void LoadWatch(DalleRex.CommonLib.FileWatchItemPoll aobjWatch)
		{
			try
			{
                Valmebex.Utilities.ConfigFile cnfAutoImport = new Valmebex.Utilities.ConfigFile();
                // An empty format leaves the watch without path, filter or payload settings rather
                // than failing.
                string      strFormat               = cnfAutoImport.GetString("AutoImport", "format", "");
                if (strFormat != "")				// User preference for format type
				{
					NativeItem	objItem				= mlstNatives.Find(strFormat);
					if (objItem == null)
						throw new AutoImportException(string.Format("{0} {1}", resourceManager.GetString("srTagNotFound"), strFormat));
					LoadWatch(aobjWatch, objItem);	// File path, filter and item configured
				}
    		}
			catch (AutoImportException objException)
            {
                m_objHost.ErrorMessage(objException.Message);
            }
            catch (Exception objException)
            {
                throw new AutoImportException(resourceManager.GetString("srLoadWatchError"), objException);
            }
		}

		/// <summary>
		/// Responds to new file events generated by selected watch object.
		/// </summary>
		/// <param name="source">Generates event</param>
		/// <param name="astrFilename">New file details</param>
		private void NewFileHandler(object source, string astrFilename)
		{
			try
			{
				DalleRex.CommonLib.FileWatchItemPoll	objWatch	= (DalleRex.CommonLib.FileWatchItemPoll) source;
				NativeItem							objItem		= null;
				string								strImport	= null;

				// Payload is set only by LoadWatch when a format is configured; with no format it
				// stays unset and objItem.Format throws, which lands in the error path.
				objItem										= (NativeItem) objWatch.Payload;
				// The archive copy is made before the import runs; if the copy fails the importer
				// is never called, but the outer catch only reports the error and the original is
				// not deleted.
				strImport									= CopyFileTo(astrFilename, "Imported.DalleRex");
				try
				{
					ImportNativeArg	objArg							= new ImportNativeArg(objItem.Format, new string[]{astrFilename});
					objArg.UI									= new DalleRex.CommonLib.PWProgressBar();
					PlugCmd		objPlugCommand					= new PlugCmd(this, objItem.Plug.PlugID, "ImportFile", objArg);
					m_objHost.Execute(objPlugCommand);
				}
				catch (Exception)
				{
					try
					{
						CopyFileTo(astrFilename, "Imported.Errors");
						System.IO.File.Delete(strImport);
					}
					catch (Exception)
					{}
				}
				finally
				{
					DeleteFile(astrFilename);
				}
			}
			catch (Exception objException)
			{
				ShowError(objException);
			}

		}

		/// <summary>
		/// Displays an error message.
		/// </summary>
		/// <param name="e">Error to be displayed</param>
		private void ShowError(Exception e)
		{
			CommonLib.ModelessMessageBox.Show(string.Format("{0}: {1}", resourceManager.GetString("srError"),
							e.Message), resourceManager.GetString("srError"),
							MessageBoxButtons.OK,
							MessageBoxIcon.Exclamation,
							MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Delete a specified file.  If the file cannot be deleted, control will be returned to the calling 
		/// method after 500ms regardless.
		/// </summary>
		/// <param name="astrFilename">File to be deleted</param>
		private void DeleteFile(string astrFilename)
		{
			try
			{
				if (System.IO.File.Exists(astrFilename))										// Check if file exists
					System.IO.File.Delete(astrFilename);										// ..and delete to overwrite later if it does

                // The pre-check and delete above can return before the file system reports the
                // file gone, so this polls for up to 500ms. On timeout it gives up silently rather
                // than hang; the caller then carries on as if the delete had succeeded.
                using (DalleRex.CommonLib.TimeoutFlag nclTimeout = new DalleRex.CommonLib.TimeoutFlag(500)) // Under Win2k we need to wait for this file..
                    while (true)																// Ensure file has been deleted befors proceeding
                        try																// .. this because we want to start the mini import straight away
						{
							if (!System.IO.File.Exists(astrFilename))
								break;													// Exit wait loop
							if (nclTimeout.Reached)											// Don't wait forever - just in case - so that this file is missed..
								break;												// .. rather that the application getting stuck.
						}
						catch
						{
						}
			}
			catch
			{
				throw new AutoImportException(string.Format("{0} {1}", resourceManager.GetString("srDeleteFileError"),
								astrFilename));											// Clarify for the user which file had the problem
			}
		}

		/// <summary>
		/// Attempts to resolve a path location to which a file may be copied.  The location must
		/// be relative to the source file location.  The target directory does not need to previously
		/// exist on the system.
		/// </summary>
		/// <param name="astrFilename">Source file location</param>
		/// <param name="astrNode">Node name to be associated with the source file location</param>
		/// <returns>Fully qualified path to copy existing file to.</returns>
		private string CopyFileTo(string astrFilename, string astrNode)
		{
			string		strRetVal	= "";
			try
			{
				// For an absolute source the directory name already carries the root, so Combine
				// keeps it unchanged; "C:\in\a.dat" with node "Imported.Errors" gives
				// "C:\in\Imported.Errors\a.dat".
				string			strVolume			= Path.GetPathRoot(astrFilename);							// Get the volume of the source path
				string			strPath				= Path.GetDirectoryName(astrFilename);                      // Get the fully qualified directory of the source file
				string			strCombi			= Path.Combine(strVolume, strPath);							// Combine the volume and path
				strCombi							= Path.Combine(strCombi, astrNode);							// Add the node to the combined path

				string			strMoved			= Path.Combine(strCombi, Path.GetFileName(astrFilename));   // Contruct the fully qualified path to the new location
				// Set before any I/O so the returned path is known even when a later step throws.
				strRetVal							= strMoved;													// Return has to be defined at this point for exception handling messages

				DirectoryInfo	dirInfo				= new DirectoryInfo(strCombi);

				if (!dirInfo.Exists)
					dirInfo.Create();

				// File.Copy overwrites anyway, but a stale archive copy is removed first so a
				// failed copy cannot leave an older file that looks current.
				DeleteFile(strMoved);																			// Ensure that a previous file is deleted!!

				// The copy is retried until both five attempts are used and 500ms have passed;
				// only then is the last copy error rethrown. A success on any attempt ends the
				// loop at once.
				bool			blnInternalError	= true;														// Eliminate temp file accessed internal error
				int				intTries			= 5;
				using (DalleRex.CommonLib.TimeoutFlag nclTimeout = new DalleRex.CommonLib.TimeoutFlag(500))	// Try and avoid endless loop
					while (blnInternalError)
					{
						try
						{
							if (intTries > 0)
								intTries--;
							System.IO.File.Copy(astrFilename, strMoved, true);
                            blnInternalError    = false;
						}
						catch (Exception objException)
						{
							if ((intTries == 0) && nclTimeout.Reached)
								{
									blnInternalError	= false;
									throw objException;
								}
						}
					}
			}
			catch (Exception objException)
			{
				throw new AutoImportException(string.Format("{0} {1} {2} {3}", resourceManager.GetString("srErrorCopyingFile"),
					astrFilename, resourceManager.GetString("srTo"), astrNode), objException);
			}
			return strRetVal;
		}

		/// <summary>
		/// Responds to watch settings being loading from persistant storage.
		/// </summary>
		/// <param name="sender">Ignored</param>
		/// <param name="e">AutFileWatcher and NativeItem objects</param>
		private void WatchLoaded(object sender, WatchLoadedEventArgs e)
		{
			LoadWatch(e.Watch, e.Item);
		}

		/// <summary>
		/// Handles clicks on the Automatic Importation menu item.  Initiates the Dialog Loader if 
		/// the coresponding menu item is clicked.
		/// </summary>
		/// <param name="sender">Caller</param>
		/// <param name="e">Event arguments</param>
		private void mniAutoImport_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (sender != null)
					m_objHost.CreatePlugInForm(this, (int) FormID.AutoImport, null, 0);
			}
			catch (Exception objException)
			{
				throw new ImportException(resourceManager.GetString("srErrorInitialisingDialog"), objException);
			}
		}

	}

	/// <summary>
	/// Implements an object to manage arguments passed to a WatchLoaded Event
	/// handler.  This object encapsulates an AutFileWatcher and a NativeItem, both of
	/// which are needed by the WatchLoaded event handler.
	/// </summary>
	public class WatchLoadedEventArgs : EventArgs
	{
		public readonly DalleRex.CommonLib.FileWatchItemPoll	Watch;
		public readonly NativeItem	Item;

		/// <summary>
		/// Creates a new object.
		/// </summary>
		/// <param name="objWatch">AutFileWatcher object supplied to the WatchLoaded event handler</param>
		/// <param name="objItem">NativeItem object supplied to the WatchLoaded event handler</param>
		public WatchLoadedEventArgs(DalleRex.CommonLib.FileWatchItemPoll objWatch, NativeItem objItem) : base()
		{
			Watch	= objWatch;
			Item	= objItem;
		}
	}

	/// <summary>
	/// Represents the method that will handle the WatchLoaded event, for this file.
	/// </summary>
	public delegate void WatchLoadedEventHandler(object sender, WatchLoadedEventArgs e);
}
