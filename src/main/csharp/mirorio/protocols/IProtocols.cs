namespace mirorio.protocols
{
	/// <summary>
	/// Summary description for IPRotocols.
	/// </summary>
	public interface IProtocol
	{
		void PutOutgoing(Message msg);

		Message TakeIncoming();

		void Start();

		void Stop();
	}

	/// <summary>
	/// Returns true if the message should be passed on to the sink queue; false drops it.
	/// </summary>
	public delegate bool ProcessMessageDelegate(Message msg);
}
