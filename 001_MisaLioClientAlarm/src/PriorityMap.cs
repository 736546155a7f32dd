/*
 * Holds one shared table of per-priority foreground brushes, background brushes and titles, and
 * Clear empties all three together.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace MisaLio.Client.Alarm
{
	public class PriorityMap
	{
		
		/// <summary>
		/// StateToForegroundConverter locks on this instance while it reads brushes.
		/// </summary>
		public static PriorityMap Current=new PriorityMap();
		
		public Dictionary<int, Brush> ForegroundBrushes=new Dictionary<int, Brush>();
		public Dictionary<int, Brush> BackgroundBrushes=new Dictionary<int, Brush>();

		public Dictionary<int, string> Titles=new Dictionary<int, string>();

		public void Clear()
		{
			this.ForegroundBrushes.Clear();
			BackgroundBrushes.Clear();
			this.Titles.Clear();
		}
	}
}
