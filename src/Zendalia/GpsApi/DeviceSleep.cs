using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Zendalia.GpsApi
{
	/// <summary>
	/// Keeps the device from suspending by resetting its idle timer every few seconds.
	/// </summary>
	public class DeviceSleep
	{
		public static Boolean disableTurnOff = false;
		private static Timer idleTimer;

		[DllImport("coredll")]
		private static extern void SystemIdleTimerReset();

		public static void DisableDeviceSleep()
		{
			if (idleTimer == null) idleTimer = new Timer(new TimerCallback(ResetIdleTimer), null, 0, 5000);
		}

		public static void EnableDeviceSleep()
		{
			if (idleTimer != null)
			{
				idleTimer.Dispose();
				idleTimer = null;
			}
		}

		private static void ResetIdleTimer(object state)
		{
			SystemIdleTimerReset();
		}
	}
}
