namespace crs.Helpers
{
	/// <summary>Роли системы.</summary>
	public static class MidanoRoles
	{
		/// <summary>Администраторы: видят все отчеты.</summary>
		public static readonly string[] Admins = { "MIDANO_Admins" };
	}
}
