/*
 * Records one authentication token for a user id: the creation and last-use times, a client
 * string, and the addresses seen at creation and at last use.
 */
using System;

using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserAuthenticationToken
	{
		private Int32 _cachedUserId;

		public virtual int Id {get;set;}
		public virtual Int32 UserId

		{
			get
			{
				return _cachedUserId;
			}
			set
			{
				_cachedUserId = value;
			}
		}

		public virtual DateTime CreatedAt {get;set;}
		public virtual DateTime LastUsageAt {get;set;}
		public virtual String Client {get;set;}
		public virtual String IpAddress {get;set;}
		public virtual String LastUsageIpAddress {get;set;}
	}
}
