// Stand-in for the host program: a main window that loads the import plug-ins, shows their menu
// items and forms, and routes the commands between them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using DalleRex.CommonLib;
using DalleRex.Import;
using DalleRex.PlugIn;

namespace DalleRex.Host
{
	public class HostForm : Form, IHostBI
	{
		private readonly IPlugBI[]							m_aobjPlugs;
		private readonly Dictionary<string, IPlugInForm>	m_dicForms	= new Dictionary<string, IPlugInForm>();
		private readonly StatusBar							m_sbStatus	= new StatusBar();

		[STAThread]
		public static void Main()
		{
			Application.Run(new HostForm());
		}

		public HostForm() : this(new ImportInterface(), new AutoImportInterface(), new NativeImporter())
		{
		}

		public HostForm(params IPlugBI[] aobjPlugs)
		{
			Text					= "Host";
			Width					= 640;
			Height					= 400;
			Menu					= new MainMenu();
			m_sbStatus.ShowPanels	= true;
			Controls.Add(m_sbStatus);

			m_aobjPlugs	= aobjPlugs;
			foreach (IPlugBI objPlug in m_aobjPlugs)
				objPlug.Host	= this;
			foreach (IPlugBI objPlug in m_aobjPlugs)
				objPlug.Init();

			// Each plug-in's items go under the top menu that they name.
			foreach (IPlugBI objPlug in m_aobjPlugs)
				foreach (PWMenuItem mniItem in objPlug.MenuItems ?? new PWMenuItem[0])
				{
					MenuItem mniTop = null;
					foreach (MenuItem mniMenu in Menu.MenuItems)
						if (mniMenu.Text == mniItem.Menu)
							mniTop	= mniMenu;
					if (mniTop == null)
						mniTop	= Menu.MenuItems.Add(mniItem.Menu);
					mniTop.MenuItems.Add(mniItem);
				}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			foreach (IPlugBI objPlug in m_aobjPlugs)
				objPlug.Term();
			base.OnFormClosed(e);
		}

		public bool Execute(PlugCmd a_objPlugCommand)
		{
			ArrayList lstReplies;
			return ExecuteReturn(a_objPlugCommand, out lstReplies);
		}

		/// <summary>
		/// "Host" is the host itself; a destination starting with "$" goes to each plug-in that
		/// supports it, any other to the plug-in of that ID. Exceptions of a plug-in reach the
		/// caller.
		/// </summary>
		public bool ExecuteReturn(PlugCmd a_objPlugCommand, out ArrayList a_lstReplies)
		{
			string strDestination = a_objPlugCommand.Destination;

			a_lstReplies	= new ArrayList();
			if (strDestination == "Host")
			{
				if (a_objPlugCommand.Command != "ShowError")
					return false;
				ErrorMessage(((Exception) a_objPlugCommand.ArgIn).Message);
				return true;
			}
			foreach (IPlugBI objPlug in m_aobjPlugs)
				if (strDestination.StartsWith("$") ? objPlug.Support(strDestination) : objPlug.PlugID == strDestination)
				{
					PlugCmd objCommand = new PlugCmd(a_objPlugCommand.Source, strDestination, a_objPlugCommand.Command, a_objPlugCommand.ArgIn);
					objCommand.DestPlug	= objPlug;
					if (objPlug.Exec(objCommand))
						a_lstReplies.Add(objCommand);
				}
			return a_lstReplies.Count > 0;
		}

		/// <summary>
		/// Creates the plug-in's form and shows it as a window owned by this one, or brings it to
		/// the front when it is open already.
		/// </summary>
		public IPlugInForm CreatePlugInForm(IPlugBI a_objPlug, int iPlugInFormID, object objData, int iOptions)
		{
			string		strKey	= a_objPlug.PlugID + "/" + iPlugInFormID;
			IPlugInForm	objForm	= GetPlugInForm(a_objPlug, iPlugInFormID);

			if (objForm == null)
			{
				objForm	= a_objPlug.CreateForm(iPlugInFormID, objData);
				if (objForm == null)
					return null;
				m_dicForms[strKey]	= objForm;
				StatusBarPanel[] apnlPanels = objForm.StatusBarPanels ?? new PWStatusBarPanel[0];
				m_sbStatus.Panels.AddRange(apnlPanels);
				((Form) objForm).FormClosed += delegate
				{
					m_dicForms.Remove(strKey);
					foreach (StatusBarPanel pnlPanel in apnlPanels)
						m_sbStatus.Panels.Remove(pnlPanel);
				};
				((Form) objForm).Show(this);
			}
			((Form) objForm).Activate();
			return objForm;
		}

		public IPlugInForm GetPlugInForm(IPlugBI a_objPlug, int iPlugInFormID)
		{
			IPlugInForm objForm;
			return m_dicForms.TryGetValue(a_objPlug.PlugID + "/" + iPlugInFormID, out objForm) ? objForm : null;
		}

		public void ErrorMessage(string a_strMessage)
		{
			Console.WriteLine(a_strMessage);
			ModelessMessageBox.Show(a_strMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
		}
	}
}
