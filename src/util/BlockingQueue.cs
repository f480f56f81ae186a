/*
 * Signals Put or Take on a blocking queue after Stop.
 */
using System;

namespace mirorio.util
{
	public class BlockingQueueStoppedException : ApplicationException
	{
		public BlockingQueueStoppedException(string msg) : base(msg)
		{	
		}
	}
}
