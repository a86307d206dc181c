#region Using directives

using System;

#endregion

namespace ModbusMonitor
{
	/// <summary>
	/// Carries the row whose Set button was pressed on a board panel.
	/// </summary>
	public class ParamChangedEventArgs : EventArgs
	{
		private ExtParamItem extParamItem;

		public ParamChangedEventArgs(ExtParamItem ExtParamItem)
		{
			extParamItem = ExtParamItem;
		}

		public ExtParamItem ExtParamItem
		{
			get { return extParamItem; }
		}
	}
}
