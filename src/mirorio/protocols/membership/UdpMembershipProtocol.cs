/*
 * Bottom membership layer that shares its two queues and a GroupMemberInfoMap with a Sender and a
 * Receiver. Start runs the base worker setup, starts both helpers and queues a join message. Stop
 * queues a leave message, then stops the receiver, both queues and the sender in that order.
 * GetGroupMembers returns a snapshot of the map.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;

namespace mirorio.protocols.membership
{
  /// <summary>
  /// Implementation of memebership protocol using IP multicast.
  /// This membership protocol does not care about reliability or order of messages.
  /// </summary>
  public class UdpMembershipProtocol : AbstractProtocol
  {
    private Sender sender;
    private Receiver receiver;
    protected GroupMemberInfoMap gmInfoMap;
    private MessageCreator msgCreator;

    public UdpMembershipProtocol(ProtocolInitializer protInit):
    base("UDP-membership-protocol")
    {
      this.gmInfoMap = new GroupMemberInfoMap();
      this.sender = new Sender(protInit, this.gmInfoMap, this.incomingQueue, this.outgoingQueue);
      this.receiver = new Receiver(protInit, this.incomingQueue, this.outgoingQueue, this.gmInfoMap);
      this.msgCreator = protInit.MessageCreator;
      this.name = protInit.ProtocolName;

      Debug.WriteLine("[UdpMembershipProtocol#constructor] [" + this.name + "] UDP membership protocol created.");
    }

    public override GroupMemberInfo[] GetGroupMembers()
    {
      // Copies the members into a fresh array while holding the map's monitor, so later changes to
      // the map do not alter the returned array.
      lock (this.gmInfoMap)
      {
        ICollection<GroupMemberInfo> gmInfos = this.gmInfoMap.GetGroupMemberInfos();
        int size = gmInfos.Count;
        var retval = new GroupMemberInfo[size];
        int pos = 0;
        foreach (GroupMemberInfo gm in gmInfos)
        {
          retval[pos] = gm;
          pos++;
        }

        return retval;
      }
    }
	
    public override void Start()
    {
	  // In the default one-layer stack there are no neighbours, so base.Start creates no workers.
	  base.Start();
      this.sender.Start();
      this.receiver.Start();
      this.outgoingQueue.Put(this.msgCreator.CreateJoinMessage(null));
      Debug.WriteLine("[UdpMembershipProtocol#Start] [" + this.name + "] Join message put into outgoing queue.");
      Debug.WriteLine("[UdpMembershipProtocol#Start] [" + this.name + "] UDP membership protocol started.");
    }

    public override void Stop()
    {
      base.Stop();
      Debug.WriteLine("[UdpMembershipProtocol#Start] [" + name + "] Stopping UDP membership protocol...");
      // The leave message is queued before outgoingQueue is stopped. Stopping incomingQueue also
      // makes a pending GroupMember.Receive Take throw, which ends its loop.
      this.outgoingQueue.Put(this.msgCreator.CreateLeaveMessage(null));
      this.receiver.Stop();
      this.outgoingQueue.Stop();
      this.incomingQueue.Stop();
      this.sender.Stop();
      Debug.WriteLine("[UdpMembershipProtocol#Stop] [" + this.name + "] UDP membership protocol stopped.");
    }

    public override bool ProcessIncomingMessage(Message msg)
    {
      Debug.WriteLine("[UdpMembershipProtocol#ProcessIncomingMessage] [" + this.name + "] Called, message: " + msg.ToString());
      return true;
    }

    public override bool ProcessOutgoingMessage(Message msg)
    {
      Debug.WriteLine("[UdpMembershipProtocol#ProcessIncomingMessage] [" + this.name + "] Called, message: " + msg.ToString());
      return true;
    }
  }
}
