/*
 * The contract each device panel implements: the board number it shows and a refresh of its rows.
 */
#region Using Directives

#endregion

namespace ModbusMonitor
{
	public interface IDeviceParams
	{
		int ExtBoardNo { get; }
		void UpdateParams();
	}
}
