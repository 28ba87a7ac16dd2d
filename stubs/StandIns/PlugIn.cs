// Stand-in for the host program's plug-in library (DalleRex.PlugIn): only the members that the
// import plug-ins and the host stand-in call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using DalleRex.CommonData;

namespace DalleRex.PlugIn
{
	/// <summary>
	/// A plug-in of the host.
	/// </summary>
	public interface IPlugBI
	{
		string PlugID { get; }
		string Name { get; }
		string Version { get; }
		IHostBI Host { get; set; }
		bool Support(string a_strAction);
		void Init();
		void Term();
		bool Exec(PlugCmd a_objPlugCommand);
		IPlugInForm CreateForm(int iPlugInFormID, object objData);
		void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
		PWStatusBarPanel[] StatusBarPanels { get; }
		PWToolBar[] ToolBars { get; }
		PWMenuItem[] MenuItems { get; }
		PWContextMenuItem[] ContextMenuItems(string a_strLoggerName, PWObject objPWObject);
		PWTabPage[] PropertyPages { get; }
	}

	/// <summary>
	/// A window that a plug-in creates for the host.
	/// </summary>
	public interface IPlugInForm
	{
		IPlugBI SourcePlugIn { get; }
		bool CloseAfterCreate { get; }
		PWStatusBarPanel[] StatusBarPanels { get; }
		PWToolBar[] ToolBars { get; }
		PWTabPage[] PropertyPages { get; }
		void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
	}

	/// <summary>
	/// The host program as its plug-ins see it.
	/// </summary>
	public interface IHostBI
	{
		bool Execute(PlugCmd a_objPlugCommand);
		bool ExecuteReturn(PlugCmd a_objPlugCommand, out ArrayList a_lstReplies);
		IPlugInForm CreatePlugInForm(IPlugBI a_objPlug, int iPlugInFormID, object objData, int iOptions);
		IPlugInForm GetPlugInForm(IPlugBI a_objPlug, int iPlugInFormID);
		void ErrorMessage(string a_strMessage);
	}

	/// <summary>
	/// A command sent through the host from one plug-in to another.
	/// </summary>
	public class PlugCmd
	{
		public PlugCmd(IPlugBI source, string destination, string command, object argIn)
		{
			Source		= source;
			Destination	= destination;
			Command		= command;
			ArgIn		= argIn;
		}

		public IPlugBI	Source		{ get; private set; }
		public string	Destination	{ get; private set; }
		public string	Command		{ get; private set; }
		public object	ArgIn		{ get; private set; }
		public object	ArgOut		{ get; set; }
		/// <summary>
		/// The plug-in that took the command.
		/// </summary>
		public IPlugBI	DestPlug	{ get; set; }
	}

	/// <summary>
	/// A file format that an importer reads.
	/// </summary>
	public class FileSelectInfo
	{
		public FileSelectInfo(string name, string format, string ext)
		{
			Name	= name;
			Format	= format;
			Ext		= ext;
		}

		public string Name		{ get; private set; }
		/// <summary>
		/// The key saved in settings.
		/// </summary>
		public string Format	{ get; private set; }
		/// <summary>
		/// An open-file-dialog filter such as "CSV files (*.csv)|*.csv".
		/// </summary>
		public string Ext		{ get; private set; }
	}

	/// <summary>
	/// A file format together with the plug-in that reads it.
	/// </summary>
	public class NativeItem : FileSelectInfo
	{
		public NativeItem(FileSelectInfo objInfo, IPlugBI objPlug) : base(objInfo.Name, objInfo.Format, objInfo.Ext)
		{
			Plug	= objPlug;
		}

		public IPlugBI Plug		{ get; private set; }
	}

	public class NativeList : List<NativeItem>
	{
		/// <summary>
		/// Asks the host for the formats that the destination's plug-ins read and lists them.
		/// </summary>
		public void IssueBuild(IPlugBI objSource, IHostBI objHost, string strDestination, string strCommand)
		{
			ArrayList	lstReplies;

			Clear();
			if (objHost.ExecuteReturn(new PlugCmd(objSource, strDestination, strCommand, null), out lstReplies))
				foreach (PlugCmd objReply in lstReplies)
					if (objReply.ArgOut != null)
						foreach (FileSelectInfo objInfo in (ArrayList) objReply.ArgOut)
							Add(new NativeItem(objInfo, objReply.DestPlug));
		}

		/// <summary>
		/// The item of that format, or null.
		/// </summary>
		public NativeItem Find(string strFormat)
		{
			return base.Find(objItem => objItem.Format == strFormat);
		}
	}

	/// <summary>
	/// A menu item that the host puts under the top menu named Menu.
	/// </summary>
	public class PWMenuItem : MenuItem
	{
		public PWMenuItem(string text, string menu, IPlugBI plug) : base(text)
		{
			Menu	= menu;
			Plug	= plug;
		}

		public string	Menu	{ get; private set; }
		public IPlugBI	Plug	{ get; private set; }
	}

	public class PWStatusBarPanel : StatusBarPanel
	{
	}

	/// <summary>
	/// A progress bar shown in a status bar panel.
	/// </summary>
	public class PWStatusBarProgressBar
	{
		public class PWStatusBarProgressBarProperties
		{
		}

		public PWStatusBarProgressBar(PWStatusBarPanel objPanel, ref PWStatusBarProgressBarProperties objProperties)
		{
			if (objProperties == null)
				objProperties	= new PWStatusBarProgressBarProperties();
		}
	}

	public class PWToolBar
	{
	}

	public class PWTabPage
	{
	}

	public class PWContextMenuItem
	{
	}

	public class PlugInPropertiesEventArgs : EventArgs
	{
	}
}
