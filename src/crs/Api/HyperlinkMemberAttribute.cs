using System;

namespace crs.Api
{
	/// <summary>
	/// Колонка выгрузки - гиперссылка, адрес берется из члена MemberName того же типа.
	/// IsDocumentApi: адрес - идентификатор документа для api/document/{id}/content.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class HyperlinkMemberAttribute : Attribute
	{
		public HyperlinkMemberAttribute(string memberName)
		{
			MemberName = memberName;
		}

		public string MemberName { get; }

		public bool IsDocumentApi { get; set; }
	}
}
