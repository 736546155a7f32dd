using System.Windows.Controls;

namespace MisaLio.Client.Alarm
{
	/// <summary>
	/// Icon of an alarm group. Kept out of the toolbox by the design-time metadata (002).
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public class AlarmGroupIcon : UserControl
	{
	}

	/// <summary>
	/// Icon of an alarm. Kept out of the toolbox by the design-time metadata (002).
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public class AlarmIcon : UserControl
	{
	}
}
