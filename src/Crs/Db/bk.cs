namespace Crs.Db
{
	/// <summary>Ключ и название строки справочника (выборка dbid и name).</summary>
	public class bk<TKey, TName>
	{
		public TKey dbid { get; set; }
		public TName name { get; set; }
	}
}
