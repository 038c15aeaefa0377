/*
 * Records one report: its type, date, sending address, message and an unread flag.
 */
using System;

using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserReport
	{
		public virtual int Id {get;set;}
		public virtual ReportType Type {get;set;}
		public virtual DateTime ReportDate {get;set;}
		public virtual String FromIp {get;set;}
		public virtual String Message {get;set;}
		public virtual Boolean Unread {get;set;}
	}
}
