/*
 * Report request with a message and a report type; only the byte TypeCode has a DataMember code,
 * and Type casts to and from it.
 */
using System;
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
	public class ReportRequest : Operation
	{
		public ReportRequest() {
		}
		
		[DataMember(Code = 0)]
		public string Message {
			get; set;
		}

		[DataMember(Code = 1)]
		public byte TypeCode {
			get;
			set;
		}

		public ReportType Type
		{
			get { return (ReportType) TypeCode; }
			set { TypeCode = (byte) value; }
		}
	}
}
