namespace crs.Helpers
{
	/// <summary>Роли системы.</summary>
	public static class MidanoRoles
	{
		/// <summary>Администраторы: видят все отчеты.</summary>
		public static readonly string[] Admins = { "MIDANO_Admins" };

		/// <summary>Читатели финансовых данных (затраты в отчетах).</summary>
		public static readonly string[] FinReaders = { "MIDANO_FinReaders" };
	}
}
