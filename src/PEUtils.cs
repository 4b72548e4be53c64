using BriteNia.Utilities;

namespace BriteNia.PronunciationEditor
{
    //class to abstract the search and set of parameters in all INI files
	static class PEUtils
	{
		
		internal static string GetValueFromConfFile(string fileName, string key)
		{
            // In the short overloads "WelleMex.ini" is used as the section name, not as a file. The
            // file read or written is always fileName.
            return GetValueFromConfFile(fileName, "WelleMex.ini", key);
		}
		
		internal static string GetValueFromConfFile(string fileName, string section, string key)
		{
			IniFileManager ini = new IniFileManager(fileName);
			return ini.IniReadValue(section, key);
		}


		internal static bool AddLineToConfFile(string fileName, string key, string value)
		{
            return AddLineToConfFile(fileName, "WelleMex.ini",  key,  value);
		}

        internal static bool AddLineToConfFile(string fileName, string section, string key, string value)
		{
            IniFileManager ini = new IniFileManager(fileName);
            return ini.IniWriteValue(section, key, value);
		}
	}
}
