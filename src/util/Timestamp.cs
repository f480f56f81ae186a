using System;
using System.Diagnostics;

namespace mirorio
{
	public class TimeStamp
	{
		/// <summary>
		/// This offset is added to the local clock and only ever grows.
		/// </summary>
		private TimeSpan timeSpan = TimeSpan.Zero;
		
		public TimeStamp()
		{
		}

		/// <summary>
		/// Takes a 64 bit binary representation of a DateTime object and encapsulated the current
		/// timestamp comparing to the received one.
		/// </summary>
		/// <param name="timeStamp">The received timestamp.</param>
		public void CheckAndSetTimeStamp(long timeStamp)
		{
			lock (this)
			{
				DateTime remoteTime = DateTime.FromBinary(timeStamp);
				DateTime localTime = DateTime.Now + timeSpan;
				
				Debug.WriteLine("[TimeStamp#CheckAndSetTimeStamp] local time: " + localTime);
				Debug.WriteLine("[TimeStamp#CheckAndSetTimeStamp] remote time: " + remoteTime);
				
				if (remoteTime > localTime)
				{
					// The local clock jumps to the remote time. With local 10:00:00 and remote
					// 10:00:05, 5 seconds are added, and later stamps read Now plus that offset.
					TimeSpan diff  = remoteTime - localTime;
					
					timeSpan += diff;
					Debug.WriteLine("[TimeStamp#CheckAndSetTimeStamp] new local time: " + (DateTime.Now + timeSpan));
				}
			}
		}
		
		public long GetTimeStamp()
		{
			long retVal = 0;
			
			lock (this)
			{
				retVal = DateTime.Now.Add(timeSpan).ToBinary();
			}
			
			return retVal;

		}

	}
}
