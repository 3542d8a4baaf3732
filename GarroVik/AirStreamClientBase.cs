/*
 * An NSObject-derived base type whose constructor accepts an AirDevice and stores nothing from it.
 */
using SeldeVia;
using Foundation;
using WebSocket4Net;

using AppKit;
using CoreGraphics;

using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public class AirStreamClientBase:NSObject
	{
		public AirStreamClientBase(AirDevice dev)
		{
		}
	}
}
