/*
 * Stores one keyed byte-array value for a user; the three-argument constructor fills the user id,
 * key and value and leaves Id at 0.
 */
using System;

using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
	/// <summary>
	/// Player's client storage
	/// </summary>
	[SerializableType(ModelId = 3), Serializable]
	public class UserClientStorage
	{
		public UserClientStorage() { }
		public UserClientStorage(Int32 userId, String key, Byte[] value)
		{
			Key = key;
			UserId = userId;
			Value = value;
		}
		public virtual Int32 Id { get; set; }
		public virtual Int32 UserId { get; set; }
		public virtual String Key { get; set; }
		public virtual Byte[] Value { get; set; }
	}
}
