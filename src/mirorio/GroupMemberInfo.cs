/*
 * Identifies one group member by name, host address and port, compares members on all three
 * fields, and sorts them by the text name|host|port.
 */
using System;

namespace mirorio
{
  [Serializable]
  public class GroupMemberInfo : IComparable
  {
    private String hostAddress;
    private int portNumber;
    private String name;

    public GroupMemberInfo(String name, String host, int port)
    {
      this.name = name;
      this.hostAddress = host;
      this.portNumber = port;
    }

    public String GetName()
    {
      return name;
    }

    public String GetHostAddress()
    {
      return this.hostAddress;
    }

    public int GetPortNumber()
    {
      return this.portNumber;
    }

    public override String ToString()
    {
      return name + '|' + hostAddress + '|' + portNumber;
    }

    /// <summary>
    /// The argument is cast without a type check, so a non-GroupMemberInfo throws
    /// InvalidCastException and null throws NullReferenceException.
    /// </summary>
    public override bool Equals(Object obj)
    {
      var other = (GroupMemberInfo)obj;
      if (!name.Equals(other.name))
        return false;
      if (!hostAddress.Equals(other.hostAddress))
        return false;
      if (portNumber != other.portNumber)
        return false;
      return true;
    }


    #region IComparable implementation

    public override int GetHashCode()
    {
      // Hashes the concatenation of the same three fields that Equals compares, so equal members
      // give equal hashes.
      return (name + hostAddress + portNumber).GetHashCode();
    }

    public int CompareTo(Object obj)
    {
      if (obj is GroupMemberInfo)
      {
        var other = (GroupMemberInfo)obj;
        return ToString().CompareTo(other.ToString());
      }
      else
        throw new ArgumentException("object is not a GroupMemberInfo");
    }

    #endregion
  }
}
