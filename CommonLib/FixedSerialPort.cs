/*
 * Stops the finalizer of the port's base stream once the port is open and registers it again just
 * before disposal, ignoring any exception from either step.
 */
using System;
using System.IO.Ports;

namespace CommonLib
{
	/// <summary>
	/// Fix for a bug in the SerialPort class that eats up all resources
	/// </summary>
	public class FixedSerialPort : SerialPort
	{
		public new void Open()
		{
			base.Open();
			try
			{
				GC.SuppressFinalize(BaseStream);
			}
			catch { }
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				GC.ReRegisterForFinalize(BaseStream);
			}
			catch { }

			base.Dispose(disposing);
		}
	}
}
