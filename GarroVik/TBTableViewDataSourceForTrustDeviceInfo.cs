/*
 * Specializes the generic TBTableViewDataSource for TrustDeviceInfo items and adds no members of
 * its own.
 */
using SeldeVia;
using Foundation;
using WebSocket4Net;
using SuperSocket.ClientEngine;

namespace GarroVik
{
	public class TBTableViewDataSourceForTrustDeviceInfo:TBTableViewDataSource<TrustDeviceInfo>
	{
		public TBTableViewDataSourceForTrustDeviceInfo()
		{
		}
	}
}
