// Stand-in for the utilities library (Valmebex.Utilities): only the members that the import
// plug-ins call.
using System;
using System.Collections.Generic;
using System.IO;

namespace Valmebex.Utilities
{
	/// <summary>
	/// Settings kept by section and key in a plain file beside the running program, read anew on
	/// each call.
	/// </summary>
	public class ConfigFile
	{
		private static readonly string FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.ini");

		public string GetString(string strSection, string strKey, string strDefault)
		{
			List<string>	lstLines	= ReadLines();
			int				intLine		= FindKey(lstLines, strSection, strKey);
			return intLine < 0 ? strDefault : lstLines[intLine].Substring(strKey.Length + 1);
		}

		public void SetString(string strSection, string strKey, string strValue)
		{
			lock (FileName)
			{
				List<string>	lstLines	= ReadLines();
				int				intLine		= FindKey(lstLines, strSection, strKey);
				int				intSection	= lstLines.IndexOf("[" + strSection + "]");
				if (intLine >= 0)
					lstLines[intLine]	= strKey + "=" + strValue;
				else if (intSection >= 0)
					lstLines.Insert(intSection + 1, strKey + "=" + strValue);
				else
					lstLines.AddRange(new string[]{"[" + strSection + "]", strKey + "=" + strValue});
				File.WriteAllLines(FileName, lstLines);
			}
		}

		public bool GetBoolean(string strSection, string strKey, bool blnDefault)
		{
			bool blnValue;
			return bool.TryParse(GetString(strSection, strKey, null), out blnValue) ? blnValue : blnDefault;
		}

		public void SetBoolean(string strSection, string strKey, bool blnValue)
		{
			SetString(strSection, strKey, blnValue.ToString());
		}

		public int GetInteger(string strSection, string strKey, int intDefault)
		{
			int intValue;
			return int.TryParse(GetString(strSection, strKey, null), out intValue) ? intValue : intDefault;
		}

		private static List<string> ReadLines()
		{
			lock (FileName)
				return File.Exists(FileName) ? new List<string>(File.ReadAllLines(FileName)) : new List<string>();
		}

		/// <summary>
		/// The line of the key in its section, or -1.
		/// </summary>
		private static int FindKey(List<string> lstLines, string strSection, string strKey)
		{
			bool blnInSection = false;
			for (int i = 0; i < lstLines.Count; i++)
				if (lstLines[i].StartsWith("["))
					blnInSection	= lstLines[i] == "[" + strSection + "]";
				else if (blnInSection && lstLines[i].StartsWith(strKey + "="))
					return i;
			return -1;
		}
	}
}
