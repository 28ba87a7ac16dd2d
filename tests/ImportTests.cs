using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using DalleRex.CommonLib;
using DalleRex.Host;
using DalleRex.PlugIn;
using Valmebex.Utilities;
using Xunit;

// The settings live in one file, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalleRex.Import.Tests
{
	public class ImportTests : IDisposable
	{
		private readonly string		m_strFolder	= Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly StringWriter	m_objOut	= new StringWriter();
		/// <summary>
		/// Kept so that Dispose can restore it; until then m_objOut collects what the host's
		/// ErrorMessage and the native importer write, and the tests search it for error texts.
		/// </summary>
		private readonly TextWriter	m_objStdOut	= Console.Out;
		private readonly ConfigFile	m_objConfig	= new ConfigFile();
		private HostForm			m_frmHost;

		public ImportTests()
		{
			// This is the same path that ConfigFile uses, so each test starts with only the
			// defaults; File.Delete does not throw when the file is missing.
			File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.ini"));
			Directory.CreateDirectory(m_strFolder);
			Console.SetOut(m_objOut);
		}

		public void Dispose()
		{
			// A form shown with Show is disposed when it closes, so a test that closed the host
			// itself is not closed a second time.
			if (m_frmHost != null && !m_frmHost.IsDisposed)
				m_frmHost.Close();
			Console.SetOut(m_objStdOut);
			Directory.Delete(m_strFolder, true);
		}

		private HostForm Start(params IPlugBI[] aobjPlugs)
		{
			// With no arguments the host gets all three plug-ins; a test passes a list to leave
			// one out.
			m_frmHost	= aobjPlugs.Length == 0 ? new HostForm() : new HostForm(aobjPlugs);
			m_frmHost.Show();
			return m_frmHost;
		}

		/// <summary>
		/// Clicks the menu item and returns the plug-in form that it opened.
		/// </summary>
		private T Open<T>(int iItem) where T : Form
		{
			// Top menu 0 is the one the first test checks as "Import/Export", and the form is
			// looked up under ID 0; the cast to T throws if another form type opened.
			PWMenuItem mniItem = (PWMenuItem) m_frmHost.Menu.MenuItems[0].MenuItems[iItem];
			mniItem.PerformClick();
			return (T) m_frmHost.GetPlugInForm(mniItem.Plug, 0);
		}

		private static T Find<T>(Form frmForm, string strName) where T : Control
		{
			// Searches child controls too; [0] throws when no control has that name.
			return (T) frmForm.Controls.Find(strName, true)[0];
		}

		private string Write(string strName, string strText)
		{
			string strFile = Path.Combine(m_strFolder, strName);
			File.WriteAllText(strFile, strText);
			return strFile;
		}

		private void WatchFolder(string strFilter, bool blnEnabled)
		{
			m_objConfig.SetString("AutoImport", "path", m_strFolder);
			m_objConfig.SetString("AutoImport", "filter", strFilter);
			m_objConfig.SetString("AutoImport", "format", "CSV");
			m_objConfig.SetBoolean("AutoImport", "enabled", blnEnabled);
			m_objConfig.SetString("AutoImport", "interval", "100");
		}

		/// <summary>
		/// Checks up to 100 times with 50 ms sleeps, about 5 s in all, then returns without failing
		/// so that the assertions after it report.
		/// </summary>
		private static void WaitFor(Func<bool> objDone)
		{
			for (int i = 0; i < 100 && !objDone(); i++)
				Thread.Sleep(50);
		}

		private bool Imported(string strName)
		{
			// An imported file is expected to be moved into the Imported.DalleRex subfolder of the
			// watched folder.
			return File.Exists(Path.Combine(m_strFolder, "Imported.DalleRex", strName));
		}

		[Fact]
		public void StartShowsTheImportMenuAndClosingStopsTheWatch()
		{
			WatchFolder("*.csv", true);
			Start();

			Menu.MenuItemCollection mnuItems = m_frmHost.Menu.MenuItems;
			Assert.Equal("Import/Export", mnuItems[0].Text);
			Assert.Equal(new[]{"Import data...", "Automatic import..."}, mnuItems[0].MenuItems.Cast<MenuItem>().Select(mni => mni.Text));

			m_frmHost.Close();
			// Written after Close; it must still be there 500 ms later, so closing has stopped the
			// watch.
			string strFile = Write("late.csv", "1\n");
			Thread.Sleep(500);
			Assert.True(File.Exists(strFile));
		}

		[Fact]
		public void ManualImportImportsTheChosenFiles()
		{
			Start();
			ImportDataForm frmImport = Open<ImportDataForm>(0);
			ComboBox cmbNative = Find<ComboBox>(frmImport, "cmbNative");
			Assert.Equal(new[]{"CSV", "TXT"}, cmbNative.Items.Cast<NativeItem>().Select(objItem => objItem.Format));

			int intCount;
			// a.csv has 2 records and b.csv has 1, yet the count is 2 because the native importer
			// counts files, not records.
			Assert.True(frmImport.DoOperation((NativeItem) cmbNative.SelectedItem, new[]{Write("a.csv", "1\n2\n"), Write("b.csv", "3\n")}, new PWProgressBar(), out intCount));
			Assert.Equal(2, intCount);
		}

		[Fact]
		public void ManualImportOfAFileWithNoRecordShowsTheHostErrorAndNoCount()
		{
			Start();
			ImportDataForm frmImport = Open<ImportDataForm>(0);
			NativeItem objItem = (NativeItem) Find<ComboBox>(frmImport, "cmbNative").SelectedItem;

			int intCount;
			// a.csv imports, but " \n" trims to an empty line, so empty.csv has 0 records and
			// throws; the result is false with a count of 0 rather than 1, and the message reaches
			// the console.
			Assert.False(frmImport.DoOperation(objItem, new[]{Write("a.csv", "1\n"), Write("empty.csv", " \n")}, new PWProgressBar(), out intCount));
			Assert.Equal(0, intCount);
			Assert.Contains("empty.csv holds no record", m_objOut.ToString());
		}

		[Fact]
		public void AbortStopsTheImport()
		{
			Start();
			ImportDataForm frmImport = Open<ImportDataForm>(0);
			PWProgressBar objBar = new PWProgressBar();
			// Abort is set before the first file, so the importer stops before reading it; the
			// result is still true, with a count of 0.
			objBar.Abort	= true;

			int intCount;
			Assert.True(frmImport.DoOperation((NativeItem) Find<ComboBox>(frmImport, "cmbNative").SelectedItem, new[]{Write("a.csv", "1\n")}, objBar, out intCount));
			Assert.Equal(0, intCount);
		}

		[Fact]
		public void BothFormsShowTheSavedFormatAndFolder()
		{
			m_objConfig.SetString("Import", "path", m_strFolder);
			m_objConfig.SetString("Import", "format", "TXT");
			WatchFolder("*.txt", false);
			m_objConfig.SetString("AutoImport", "format", "TXT");
			Start();

			foreach (Form frmForm in new Form[]{Open<ImportDataForm>(0), Open<AutoImportForm>(1)})
			{
				Assert.Equal("TXT", ((NativeItem) Find<ComboBox>(frmForm, "cmbNative").SelectedItem).Format);
				Assert.Equal(m_strFolder, Find<TextBox>(frmForm, "txtPath").Text);
			}
		}

		[Fact]
		public void WithoutAnImporterBothFormsShowThePlaceholder()
		{
			// Without the native importer no plug-in answers the format request, so both combo
			// boxes show the placeholder text instead.
			Start(new ImportInterface(), new AutoImportInterface());

			foreach (Form frmForm in new Form[]{Open<ImportDataForm>(0), Open<AutoImportForm>(1)})
			{
				Assert.Equal("No import plug-in is available", Find<ComboBox>(frmForm, "cmbNative").SelectedItem);
				Assert.False(Find<GroupBox>(frmForm, "grpFilename").Enabled);
			}
		}

		[Fact]
		public void AnUnknownFormIdCreatesNoForm()
		{
			Start();

			// Form ID 7 is asked of each plug-in; null means that nothing was created or stored.
			foreach (MenuItem mniItem in m_frmHost.Menu.MenuItems[0].MenuItems)
				Assert.Null(m_frmHost.CreatePlugInForm(((PWMenuItem) mniItem).Plug, 7, null, 0));
		}

		[Fact]
		public void AutoImportSetUpSavesTheSettingsAndStartsTheWatch()
		{
			WatchFolder("*.txt", false);
			Start();
			AutoImportForm frmAuto = Open<AutoImportForm>(1);
			Assert.Equal(2, Find<ComboBox>(frmAuto, "cmbNative").Items.Count);
			Button btnOk = Find<Button>(frmAuto, "btnOk");
			TextBox txtFile = Find<TextBox>(frmAuto, "txtFile");
			// An empty filter must disable OK.
			txtFile.Text	= "";
			Assert.False(btnOk.Enabled);

			txtFile.Text	= "*.csv";
			Find<CheckBox>(frmAuto, "chkEnabled").Checked	= true;
			Assert.True(btnOk.Enabled);
			frmAuto.DoOperation((NativeItem) Find<ComboBox>(frmAuto, "cmbNative").SelectedItem);

			Assert.Equal("*.csv", m_objConfig.GetString("AutoImport", "filter", null));
			Assert.Equal("CSV", m_objConfig.GetString("AutoImport", "format", null));
			Assert.True(m_objConfig.GetBoolean("AutoImport", "enabled", false));
			// The watch takes the new filter at once: only the .csv file is imported.
			string strText = Write("new.txt", "1\n");
			Write("new.csv", "1\n");
			WaitFor(() => Imported("new.csv"));
			Assert.True(Imported("new.csv"));
			Assert.True(File.Exists(strText));
		}

		[Fact]
		public void AutoImportImportsNewFilesAndSetsFailuresAside()
		{
			WatchFolder("*.csv", true);
			string strOld = Write("old.csv", "1\n");
			Start();

			// bad.csv is empty, so it should land in Imported.Errors, while c.txt does not match
			// *.csv and old.csv, written before Start, must stay where it is.
			string strGood = Write("good.csv", "1\n"), strBad = Write("bad.csv", ""), strText = Write("c.txt", "1\n");
			WaitFor(() => !File.Exists(strGood) && !File.Exists(strBad));

			Assert.True(Imported("good.csv"));
			Assert.False(File.Exists(strGood));
			Assert.True(File.Exists(Path.Combine(m_strFolder, "Imported.Errors", "bad.csv")));
			Assert.False(Imported("bad.csv") || File.Exists(strBad));
			Assert.True(File.Exists(strText) && File.Exists(strOld));
		}

		[Fact]
		public void AutoImportOfAFormatThatNoPlugInOffersShowsTheHostError()
		{
			WatchFolder("*.csv", true);
			m_objConfig.SetString("AutoImport", "format", "XYZ");
			Start();

			// The settings name a format that is missing from every reply, and the host's error
			// shows up in the console.
			Assert.Contains("No import plug-in offers the format XYZ", m_objOut.ToString());
		}
	}
}
