/*
 * Base for one layer of the protocol stack, owning an incoming and an outgoing blocking queue.
 * Start creates a worker that pulls from the lower layer's incoming queue into this layer's own
 * through ProcessIncomingMessage. It creates another that pulls from the upper layer's outgoing
 * queue through ProcessOutgoingMessage. Messages therefore move by each layer pulling from its
 * neighbour, and the neighbour links must be set before Start.
 */
using System.Diagnostics;
using mirorio.util;

namespace mirorio.protocols
{
  public abstract class AbstractProtocol : IProtocol
  {
    protected IBlockingQueue<Message> incomingQueue;
    protected IBlockingQueue<Message> outgoingQueue;
    protected AbstractProtocol lowerProtocol;
    protected AbstractProtocol upperProtocol;
    protected WorkerThread incomingWorker;
    protected WorkerThread outgoingWorker;
    protected string name;

    public AbstractProtocol(string name)
    {
      this.name = name;
      // Both queues take the name given here, so a subclass that later reassigns name does not
      // rename them.
      this.incomingQueue = new BlockingQueueImpl<Message>(this.name);
      this.outgoingQueue = new BlockingQueueImpl<Message>(this.name);
    }

    public virtual void PutOutgoing(Message msg)
    {
      Debug.WriteLine("[AbstractProtocol#PutOutgoing] [" + this.name + "] Putting message into outgoing queue...");
      this.outgoingQueue.Put(msg);
      Debug.WriteLine("[AbstractProtocol#PutOutgoing] [" + this.name + "] Message put into outgoing queue.");
    }

    public virtual Message TakeIncoming()
    {
      Debug.WriteLine ("[AbstractProtocol#TakeIncoming] [" + this.name + "] Taking message from incoming queue...");
      return this.incomingQueue.Take();
    }

    public abstract bool ProcessIncomingMessage(Message msg);

    public abstract bool ProcessOutgoingMessage(Message msg);

    public abstract GroupMemberInfo[] GetGroupMembers();

    public virtual void Start()
    {
      // The bottom layer has no lower neighbour and gets no incoming worker, and the top layer
      // likewise gets no outgoing worker, so either field may stay null.
      if (this.lowerProtocol != null)
      {
        this.incomingWorker = new WorkerThread(this.name, this.lowerProtocol.IncomingQueue, this.incomingQueue, this.ProcessIncomingMessage);
        Debug.WriteLine("[AbstractProtocol#Start] [" + this.name + "] Lower protocol exists, create worker thread for incoming messages.");
        this.incomingWorker.Start();
      }

      if (this.upperProtocol != null)
      {
        this.outgoingWorker = new WorkerThread(this.name, this.upperProtocol.OutgoingQueue, this.outgoingQueue, this.ProcessOutgoingMessage);
        Debug.WriteLine("[AbstractProtocol#Start] [" + this.name + "] Upper protocol exists, create worker thread for outgoing messages.");
        this.outgoingWorker.Start();
      }
    }

    public string Name
    {
      get { return this.name; }
    }

    /// <summary>
    /// First stops the neighbour queues the workers take from, because a Take on a stopped queue
    /// throws BlockingQueueStoppedException; then it stops the workers. On a layer that was never
    /// started, the worker fields are null and are skipped.
    /// </summary>
    public virtual void Stop()
    {
      if (this.lowerProtocol != null)
      {
        Debug.WriteLine("[AbstractProtocol#Stop] [" + this.name + "] Stopping incoming queue of lower protocol.");
        this.lowerProtocol.IncomingQueue.Stop();
      }

      if (this.upperProtocol != null)
      {
        Debug.WriteLine("[AbstractProtocol#Stop] [" + this.name + "] Stopping outgoing queue of upper protocol.");
        this.upperProtocol.OutgoingQueue.Stop();
      }

      if (this.incomingWorker != null)
      {
        Debug.WriteLine("[AbstractProtocol#Stop] [" + this.name + "] Stop worker thread for incoming messages.");
        this.incomingWorker.Stop();
      }

      if (this.outgoingWorker != null)
      {
        Debug.WriteLine("[AbstractProtocol#Stop] [" + this.name + "] Stop worker thread for outgoing messages.");
        this.outgoingWorker.Stop();
      }
    }

    /// <summary>
    /// Write-only links, set by GroupMember.ConnectProtocols or by hand as in the tests.
    /// </summary>
    public AbstractProtocol LowerProtocol
    {
      set { this.lowerProtocol = value; }
    }

    public AbstractProtocol UpperProtocol
    {
     set { this.upperProtocol = value; }
    }

    public IBlockingQueue<Message> IncomingQueue
    {
      get { return this.incomingQueue; }
    }

    public IBlockingQueue<Message> OutgoingQueue
    {
      get { return outgoingQueue; }
    }
  }
}
