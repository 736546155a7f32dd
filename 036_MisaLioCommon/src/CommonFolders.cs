using System;

namespace MisaLio.Common
{
	/// <summary>
	/// Place to store program data visible to all users on the machine.
	/// </summary>
	public class CommonFolders
	{
		/// <summary>
		/// Used to specify MisaLio-related directory in CommonApplicationData Environment.SpecialFolder.
		/// </summary>
		public const string ProgramDataMisaLio = "MisaLio";
	}
}
