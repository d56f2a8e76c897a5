/*
 * Serializable channel record: key, number, parameter type and key, plus an observable list of
 * functions.
 */
using System.Collections.ObjectModel;
using RCEdit.Core;

namespace RCEdit.Core
{
	[System.SerializableAttribute()]
	public class ChannelDefinition
	{
		public ChannelDefinition()
		{
			// Created here since the setter is private.
			Functions = new ObservableCollection<Function>();
		}

		public string Key { get; set; }
		public int Number { get; set; }
		public string ParameterType { get; set; }
		public int ParameterKey { get; set; }
		public ObservableCollection<Function> Functions { get; private set; }
	}
}
