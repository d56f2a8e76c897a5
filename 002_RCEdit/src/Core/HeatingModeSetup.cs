/*
 * Plain data holder for a heating mode: key, display name, integer value, color string and a list
 * of dependency strings.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace RCEdit.Core
{
	public class HeatingModeSetup
	{
		public string Name { get; set; }
		public int Value { get; set; }
		public string Color { get; set; }
		public string Key { get; set; }
		public List<string> Dependencies { get; set; }

		public HeatingModeSetup()
		{
		}

		/// <summary>
		/// Dependencies stays null in both constructors.
		/// </summary>
		public HeatingModeSetup(string key, string name, int value, string color)
		{
			this.Key = key; 
			this.Name = name;
			this.Value = value;
			this.Color = color;
		}
	}
}
