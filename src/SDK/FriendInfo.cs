/*
 * Carries a provider friend's data plus comparers for sorting friend lists through the non-generic
 * IComparer. Each comparer casts both arguments to FriendInfo and compares status strings with
 * culture-sensitive String.Compare; the reverse variants swap the arguments to get descending
 * order.
 */
using UnityEngine;
using System;
using System.Collections;

namespace SDK
{
	public class FriendStatus
	{
		public const string ONLINE = "Coop_PlayerStatus_Online";
		public const string OFFLINE = "Coop_PlayerStatus_Offline";
	}
	
	public class FriendInfo
	{
		//provider user ID
		public string userID;
		//provider friend ID
		public string friendID;
		//friend name
		public string name;
		//current status, such as Coop_PlayerStatus_Online/Coop_PlayerStatus_Offline
		public string status;
		// player current in-Game
		public bool inGame;
		//pre-loaded avatar (64 x 64, and square)
		public Texture2D avatar;
		//avatar URL
		public string avatarUrl;
		
		public static IComparer SortStatusAlphabet()
		{
			return new SortStatusComparer();
		}
		
		public static IComparer SortStatusReverseAlphabet()
		{
			return new SortStatusReverseComparer();
		}
		
		/// <summary>
		/// A single shared instance, whereas the two factory methods above create a new comparer on
		/// every call.
		/// </summary>
		public static IComparer ByStatusReverseThenName = new SortStatusReverseThenName();
		
		public class SortStatusComparer : System.Collections.IComparer
		{
			int IComparer.Compare(System.Object x, System.Object y)
			{
				FriendInfo o1 = (FriendInfo)x;
				FriendInfo o2 = (FriendInfo)y;
				return String.Compare(o1.status, o2.status);
			}
		}
		
		public class SortStatusReverseComparer : System.Collections.IComparer
		{
			int IComparer.Compare(System.Object x, System.Object y)
			{
				FriendInfo o1 = (FriendInfo)x;
				FriendInfo o2 = (FriendInfo)y;
				return String.Compare(o2.status, o1.status);
			}
		}
		
		public class SortStatusReverseThenName : System.Collections.IComparer
		{
			int IComparer.Compare(System.Object x, System.Object y)
			{
				FriendInfo o1 = (FriendInfo)x;
				FriendInfo o2 = (FriendInfo)y;
				int ret = String.Compare(o2.status, o1.status);
				if (ret == 0) {
					// With equal status, in-game order applies only when that status is ONLINE:
					// for two online friends where only o1 is in game, the result is -1, so o1
					// sorts first. Otherwise, including two offline friends, names are compared
					// ignoring case.
					if ((o1.inGame != o2.inGame) && o2.status == FriendStatus.ONLINE) {
						if (o1.inGame) {
							return -1;
						} else {
							return +1;
						}
					} else {
						return String.Compare(o1.name, o2.name, StringComparison.InvariantCultureIgnoreCase);
					}
				} else {
					return ret;
				}
			}
		}
	}
}
