/*
 * Declares a single read-only IsConnected flag that every implementing service must provide.
 */
namespace DalviLin.Services
{
	public interface IConnectivity
	{
		public bool IsConnected { get; }
	}
}
