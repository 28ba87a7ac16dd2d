// Stand-in for the host program's plug-in library (DalleRex.CommonData): only the members that the
// import plug-ins and the host stand-in call.
using DalleRex.CommonLib;

namespace DalleRex.CommonData
{
	/// <summary>
	/// What an importer is asked to read: the files, their format and the progress bar to advance.
	/// </summary>
	public class ImportNativeArg
	{
		public ImportNativeArg(string format, string[] files)
		{
			Format	= format;
			Files	= files;
		}

		public string			Format	{ get; private set; }
		public string[]			Files	{ get; private set; }
		public PWProgressBar	UI		{ get; set; }
	}

	public class PWObject
	{
	}
}
