namespace mirorio
{
	/// <summary>
	/// Encapsulate application message counter and protocol message counter.
	/// </summary>
	public class MessageCounter
	{
		/// <summary>
		/// These are two independent sequences, each guarded by lock(this).
		/// </summary>
		private long applicationCounter = 0;
		private long counter = 0;
			
		/// <summary>
		/// Instantiates a MessageCounter object..
		/// </summary>
		public MessageCounter()
		{
		}

		public long GetAppCounter()
		{
			long retVal = 0;
			
			lock (this)
			{
				// Pre-increment means the first value returned is 1.
				retVal = ++applicationCounter;
			}
			
			return retVal;
		}
		
		public long GetCounter()
		{
			long retVal = 0;
			
			lock (this)
			{
				retVal = ++counter;
			}
			
			return retVal;
		}

	
	}
}
