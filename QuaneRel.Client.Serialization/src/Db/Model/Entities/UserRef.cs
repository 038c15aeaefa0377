/*
 * Wraps a user id as a lightweight model-1 reference with implicit conversions from User and to
 * int or nullable int.
 */
using System;

using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 1), Serializable]
	public class UserRef
	{
		public UserRef()
		{
		}

		public UserRef(int id)
		{
			Id = id;
		}

		public virtual int Id {get;set;}

		public static implicit operator UserRef(User user)
		{
			if (user == null)
			{
				return null;
			}
			return new UserRef(user.Id);
		}

		public static implicit operator Int32(UserRef user)
		{
			if (user == null)
			{
				// A null reference becomes 0 here, while the Int32? conversion below gives null.
				return 0;
			}
			return user.Id;
		}

		public static implicit operator Int32?(UserRef user)
		{
			if (user == null)
			{
				return null;
			}
			return user.Id;
		}
	}
}
