using System.Collections.Generic;

namespace mirorio.protocols.membership
{
	/// <summary>
	/// A map containing all group members and its group membership information.
	/// </summary>
	public class GroupMemberInfoMap
	{
		/// <summary>
		/// The actual map.
		/// </summary>
		private Dictionary<string, GroupMemberInfo> map;
		
		/// <summary>
		/// Creates an empty group member info map.
		/// </summary>
		public GroupMemberInfoMap()
		{
			map = new Dictionary<string, GroupMemberInfo>();
		}

		/// <summary>
		/// Puts a group membership information into the map. 
		/// </summary>
		/// <param name="memberName">The name of the group member.</param>
		/// <param name="gmInfo">A group member name, ip address and port number tupel.</param>
		public void Put(string memberName, GroupMemberInfo gmInfo)
		{
			// Entries are keyed by name only. Two members with the same name share one entry, and
			// the later one wins.
			lock (this)
			{
				// if key already exists then the element will be overriden
				map[memberName] = gmInfo;
			}
		}
		
		/// <summary>
		/// Get the group member information for the specified group member name.
		/// </summary>
		/// <param name="memberName">The name of the group member.</param>
		/// <returns>The group member information.</returns>
		public GroupMemberInfo Get(string memberName)
		{
			// The Dictionary indexer throws KeyNotFoundException for an unknown name; it never
			// returns null for a missing entry.
			GroupMemberInfo gmInfo;
			
			lock (this)
			{
				// looks up the entry..
				gmInfo = map[memberName];
			}
			
			return gmInfo;
		}
		
		/// <summary>
		/// Removes the entry containing the given group member name from the map.
		/// </summary>
		/// <param name="memberName">The group member name for which will be looked up in the
		/// map. If name will be found the entry is removed from the map.</param>
		/// <returns>"True" if removal is success or everything else..</returns>
		public bool Remove(string memberName)
		{
			// This returns false when the name is absent, so a second LEAVE for the same name
			// changes nothing.
			bool retVal;
			
			lock (this)
			{
				// removes entry and returns true..
				retVal = map.Remove(memberName);
			}
			
			return retVal;
		}

		/// <summary>
		/// Getter method for all group member information.
		/// </summary>
		/// <returns>A collection of group member information.</returns>
		public ICollection<GroupMemberInfo> GetGroupMemberInfos()
		{
			ICollection<GroupMemberInfo> retVal;
			
			lock (this)
			{
				// The values are copied inside the lock, so callers can iterate while receiver
				// threads change the map.
				retVal = new List<GroupMemberInfo>(map.Values);
			}
			
			return retVal;
		}
	}
}
