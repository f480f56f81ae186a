/*
 * Joins a process to a group through a stack of protocol layers, where index 0 is the top layer
 * the application talks to. The constructors copy settings out of an Initializer, create the
 * message factory and an unstarted receiver thread, then link neighbouring layers. JoinGroup
 * starts that thread and every layer, and the thread hands each message from the top layer's
 * incoming queue to the registered delegate. LeaveGroup stops the layers from the bottom up, then
 * blocks on this object's monitor until the receiver thread reports that it has left its loop.
 */
using mirorio.protocols;
using mirorio.util;
using System.Diagnostics;
using System.Threading;

namespace mirorio
{
  public class GroupMember
  {
    private Initializer init;
    private MessageCreator msgCreator;
    private Thread receiverThread;
    private bool stopped;
    private bool stoppingReceiverThreadFinished;
    private MessageReceivedDelegate messageDelegate;
    private GroupMemberInfo gmInfo;
    private AbstractProtocol[] protocolStack;
	
    public GroupMember(Initializer initializer)
    {
      // With no stack given, the only layer is a UdpMembershipProtocol built from the
      // ProtocolInitializer that Initialize returns, so Initialize runs as part of the argument
      // expression.
      this.protocolStack = new AbstractProtocol[1];
      this.protocolStack[0] = new protocols.membership.UdpMembershipProtocol(this.Initialize(initializer));
      this.ConnectProtocols();
    }

    public GroupMember(Initializer initializer, AbstractProtocol[] protocolStack)
    {
      // Called for its side effects: it sets gmInfo, msgCreator and receiverThread, which Send,
      // GetGroupMemberInfo and JoinGroup rely on.
      this.Initialize(initializer);
      this.protocolStack = protocolStack;
      this.ConnectProtocols();
    }

    /// <summary>
    /// Links each layer to its neighbours, with the top at index 0. For three layers this gives
    /// 0.Lower=1; 1.Upper=0 and 1.Lower=2; 2.Upper=1. A one-element stack gets no links. This must
    /// happen before Start, which reads the links to decide which worker threads to create.
    /// </summary>
    private void ConnectProtocols()
    {
      for (int i = 0; i < protocolStack.Length; i++)
      {
        if (i == 0)
        {
          if (protocolStack.Length > 1)
          {
            Debug.WriteLine("[GroupMember#JoinGroup] Set the lower protocol of the uppest protocol, index:" + i);
            this.protocolStack[0].LowerProtocol = protocolStack[1];
          }
        }
        else
        {
          Debug.WriteLine("[GroupMember#JoinGroup] Set the upper protocol of protocol with index:" + i);
          protocolStack[i].UpperProtocol = protocolStack[i - 1];
          if (i + 1 < protocolStack.Length)
          {
            Debug.WriteLine("[GroupMember#JoinGroup] Set the lower protocol of protocol with index:" + i);
            protocolStack[i].LowerProtocol = protocolStack[i + 1];
          }
        }
      }
    }
    private ProtocolInitializer Initialize(Initializer init)
    {
      this.init = init;
      var protInit = new ProtocolInitializer();
      protInit.GroupAddress = init.GroupAddress;
      protInit.GroupName = init.GroupName;
      protInit.GroupPort = init.GroupPort;
      protInit.ListenerAddress = init.ListenerAddress;
      protInit.ListenerPort = init.ListenerPort;
      protInit.MemberName = init.MemberName;
      this.gmInfo = new GroupMemberInfo(protInit.MemberName, protInit.ListenerAddress, protInit.ListenerPort);
      this.msgCreator = new MessageCreator(protInit.MemberName, protInit.ListenerAddress, protInit.ListenerPort);
      protInit.MessageCreator = this.msgCreator;
      // The thread is created once per instance, and a .NET Thread cannot be restarted, so
      // JoinGroup can succeed only once.
      this.receiverThread = new Thread(this.Receive);
      return protInit;
    }
		
    public void JoinGroup()
    {
      Debug.WriteLine("[GroupMember#JoinGroup] Joining group...");
      this.stopped = false;
      // The receiver thread starts before the layers, so it is already taking from the top layer's
      // incoming queue when the first messages arrive.
      this.receiverThread.Start();
      foreach (var p in this.protocolStack)
      {
        Debug.WriteLine("[GroupMember#JoinGroup] Starting protocol...");
        p.Start();
      }
      Debug.WriteLine("[GroupMember#JoinGroup] Joining group - FINISHED");
    }


    public void LeaveGroup()
    {
      Debug.WriteLine("[GroupMember#LeaveGroup] Leaving group...");
      this.stopped = true;
      // Layers stop bottom first. In the default one-layer stack, UdpMembershipProtocol.Stop stops
      // its own incoming queue, which makes TakeIncoming throw and ends the receiver loop.
      for (int i = this.protocolStack.Length - 1; i >= 0; i--)
      {
        Debug.WriteLine("[GroupMember#JoinGroup] Stopping protocol...");
        protocolStack[i].Stop();
      }
      this.waitForStoppingFinished();
      Debug.WriteLine("[GroupMember#LeaveGroup] Leaving group - FINISHED");
    }

    public void Send(object obj)
    {
      // The object is wrapped as an application message and put in the top layer's outgoing queue.
      var msg = this.msgCreator.CreateApplicationMessage(obj);
      this.protocolStack[0].PutOutgoing(msg);
    }

    public void SetMessageReceiver(MessageReceivedDelegate messageDelegate)
    {
      this.messageDelegate = messageDelegate;
    }

    public GroupMemberInfo[] GetGroupMembers()
    {
      return this.protocolStack[0].GetGroupMembers();
    }

    public GroupMemberInfo GetGroupMemberInfo()
    {
      return gmInfo;
    }

    protected void Receive()
    {
      while (!stopped)
      {
        try
        {
          Debug.WriteLine("[GroupMember#Receive] Taking message from incoming queue of UDP membership protocol...");
          var msg = protocolStack[0].TakeIncoming();
          Debug.WriteLine("[GroupMember#Receive] Message '" + msg.ToString() + "' received.");
          // With no delegate registered, the message is taken and dropped.
          messageDelegate?.Invoke(msg);
        }
        catch (BlockingQueueStoppedException)
        {
          this.stopped = true;
          Debug.WriteLine("[GroupMember#Receive] Incoming queue of UDP protocol was stopped -> stop receiver thread.");
        }
      }
      this.stoppingFinished();
    }
		
    /// <summary>
    /// The flag is set under the monitor before Pulse, and waitForStoppingFinished re-checks it in
    /// a loop, so a signal sent before the waiter arrives is not lost.
    /// </summary>
    private void stoppingFinished()
    {
      Monitor.Enter(this);
      stoppingReceiverThreadFinished = true;
      Monitor.Pulse(this);
      Monitor.Exit(this);
    }
		
    private void waitForStoppingFinished()
    {
      Monitor.Enter(this);
      while (!stoppingReceiverThreadFinished)
      {
        Monitor.Wait(this);
      }
      Monitor.Exit(this);
    }
  }
}
