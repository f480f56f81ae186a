/*
 * Holds the group and listener endpoints and the group and member names that
 * GroupMember.Initialize copies into a ProtocolInitializer and into the member's own info. Nothing
 * is validated here, and unset values stay null or 0.
 */
using System;

namespace mirorio
{
  public class Initializer
  {
    private String groupAddress;
    private int groupPort;
    private String listenerAddress;
    private int listenerPort;
    private String groupName;
    private String memberName;

    public Initializer()
    {}

    public String GroupAddress
    {
      get { return groupAddress; }
      set { groupAddress = value; }
    }

    public String ListenerAddress
    {
      get { return listenerAddress; }
      set { listenerAddress = value; }
    }

    public int GroupPort
    {
      get { return groupPort; }
      set { groupPort = value; }
    }

    public int ListenerPort
    {
      get { return listenerPort; }
      set { listenerPort = value; }
    }

    public String GroupName
    {
      get { return groupName; }
      set { groupName = value; }
    }

    public String MemberName
    {
      get { return memberName; }
      set { memberName = value; }
    }
  }
}
