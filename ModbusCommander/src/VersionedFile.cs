using System.IO;
using System.Windows.Forms;

namespace ModbusCommander
{
	/// <summary>
	/// A wrapper for versioned configurations files. Looks up local directory for older configuration files to import new configurations.
	/// </summary>
	/// <remarks>You do not need to use this class unless you update the save format</remarks>
	class VersionedFile
	{
		/// <summary>
		/// Gets whether the parameter file exists, and if not, searches the sibling version directories for older config files.
		/// </summary>
		/// <param name="name">The name of the parameters file to get</param>
		/// <returns>True if the file exists or has been created from an older version</returns>
		public static bool Exists(string name)
		{
			string dir = Application.UserAppDataPath; // locate local file
			string local = dir + "/" + name;

			if (!File.Exists(local))
			{
				// File not present, look for older versions of config
				string result = null;

				// Every sibling of the per-version data folder is searched; if several hold the
				// file, the most recently written copy wins.
				DirectoryInfo[] subdirs = new DirectoryInfo(dir).Parent.GetDirectories("*", SearchOption.TopDirectoryOnly);

				foreach (DirectoryInfo subdir in subdirs)
				{
					string path = subdir.FullName + "/" + name;

					if (File.Exists(path) && (result == null || File.GetLastWriteTimeUtc(path) > File.GetLastWriteTimeUtc(result)))
					{
						result = path;
					}
				}

				// The copy happens only when the local file is missing, so it never overwrites an
				// existing file.
				if (result == null)
					return false;

				// Copy old config to new version
				File.Copy(result, local);

				return true; 
			}
			else
			{
				return true;
			}
		}
	}
}
