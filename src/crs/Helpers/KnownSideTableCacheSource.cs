using System;
using System.Linq;
using Crs.Db;
using LinqToDB;

namespace crs.Helpers
{
	/// <summary>Значение, вычисленное по таблице данных бурения в своем соединении.</summary>
	public static class KnownSideTableCacheSource
	{
		public static KnownSideTableCacheSource<TTable, TValue> For<TTable, TValue>(Func<IQueryable<TTable>, TValue> calc)
			where TTable : class
		{
			return new KnownSideTableCacheSource<TTable, TValue>(calc);
		}
	}

	/// <summary>Вычисляет значение при первом обращении и хранит его до закрытия соединения.</summary>
	public sealed class KnownSideTableCacheSource<TTable, TValue> : IDisposable
		where TTable : class
	{
		private readonly DrillingDataContext _ctx = new DrillingDataContext();
		private readonly Lazy<TValue> _value;

		internal KnownSideTableCacheSource(Func<IQueryable<TTable>, TValue> calc)
		{
			_value = new Lazy<TValue>(() => calc(_ctx.GetTable<TTable>()));
		}

		public TValue SingleValue()
		{
			return _value.Value;
		}

		public void Dispose()
		{
			_ctx.Dispose();
		}
	}
}
