// Stand-in for the host program's native importer: a plug-in that reads CSV and plain text files
// and counts their non-empty lines as records.
using System;
using System.Collections;
using System.IO;

using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex.Host
{
	public class NativeImporter : IPlugBI
	{
		public string	PlugID		{ get { return "NativeImport"; } }
		public string	Name		{ get { return "Importer (Native)"; } }
		public string	Version		{ get { return "1.0.0.0"; } }
		public IHostBI	Host		{ get; set; }

		public bool Support(string a_strAction)
		{
			return a_strAction == "$NativeImport";
		}

		public bool Exec(PlugCmd a_objPlugCommand)
		{
			switch (a_objPlugCommand.Command)
			{
				case "GetImportNativeInfo":
					a_objPlugCommand.ArgOut	= new ArrayList{
						new FileSelectInfo("CSV", "CSV", "CSV files (*.csv)|*.csv"),
						new FileSelectInfo("Plain text", "TXT", "Text files (*.txt)|*.txt")};
					return true;
				case "ImportFile":
					a_objPlugCommand.ArgOut	= Import((ImportNativeArg) a_objPlugCommand.ArgIn);
					return true;
			}
			return false;
		}

		/// <summary>
		/// Reads the files one by one until Abort is set, and returns how many were imported.
		/// </summary>
		private int Import(ImportNativeArg objArg)
		{
			int intImported = 0;
			foreach (string strFile in objArg.Files)
			{
				if (objArg.UI != null && objArg.UI.Abort)
					break;
				int intRecords = 0;
				try
				{
					foreach (string strLine in File.ReadAllLines(strFile))
						if (strLine.Trim() != "")
							intRecords++;
				}
				catch (Exception objException)
				{
					throw new IOException(strFile + " can't be read: " + objException.Message, objException);
				}
				if (intRecords == 0)
					throw new InvalidDataException(strFile + " holds no record");
				Console.WriteLine("{0}: {1} records", Path.GetFileName(strFile), intRecords);
				intImported++;
				if (objArg.UI != null)
					objArg.UI.Step(objArg.Files.Length);
			}
			return intImported;
		}

		public void Init()										{}
		public void Term()										{}
		public IPlugInForm CreateForm(int iPlugInFormID, object objData)	{ return null; }
		public void ApplyProperties(object sender, PlugInPropertiesEventArgs e)	{}
		public PWStatusBarPanel[]	StatusBarPanels	{ get { return null; } }
		public PWToolBar[]			ToolBars		{ get { return null; } }
		public PWMenuItem[]			MenuItems		{ get { return null; } }
		public PWTabPage[]			PropertyPages	{ get { return null; } }
		public PWContextMenuItem[] ContextMenuItems(string a_strLoggerName, PWObject objPWObject)	{ return null; }
	}
}
