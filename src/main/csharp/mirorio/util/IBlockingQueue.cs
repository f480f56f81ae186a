namespace mirorio.util
{
	/// <summary>
	/// Summary description for IBlockingQueue.
	/// </summary>
	public interface IBlockingQueue<T>
	{ 
		/// <summary>
		/// Puts an element into the queue
		/// </summary>
		/// <exception cref="BlockingQueueStoppedException"/>
		void Put(T element);

		/// <summary>
		/// Takes an element from the queue
		/// </summary>
		/// <exception cref="BlockingQueueStoppedException"/>
		T Take();

		/// <summary>
		/// Returns the number of queued elements. Unlike the other members, it declares no
		/// stopped-queue exception.
		/// </summary>
		int Size();

		/// <exception cref="BlockingQueueStoppedException"/>
		void Stop();
	}
}
