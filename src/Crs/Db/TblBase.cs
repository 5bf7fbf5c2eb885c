using System;
using System.Security.Principal;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Отметки о создании и изменении записи.</summary>
	public interface ITblBase
	{
		DateTime timeCreation { get; set; }
		DateTime timeEditing { get; set; }
		string creatorName { get; set; }
		string editorName { get; set; }
	}

	/// <summary>Столбцы отметок о создании и изменении записи.</summary>
	public class TblBase
	{
		[Column] public DateTime timeCreation { get; set; }
		[Column] public DateTime timeEditing { get; set; }
		[Column] public string creatorName { get; set; }
		[Column] public string editorName { get; set; }
	}

	public static class TblBaseExtensions
	{
		/// <summary>Новая запись: создана и изменена в одно время одним пользователем.</summary>
		public static void InitNew(this ITblBase item, DateTime now, IIdentity identity)
		{
			item.timeCreation = item.timeEditing = now;
			item.creatorName = item.editorName = identity.Name;
		}
	}

	/// <summary>Версия записи: идентификатор, вычисленный по ее данным.</summary>
	public interface IRecVersion
	{
		Guid recVersion { get; set; }
	}

	/// <summary>Кто и когда создал запись.</summary>
	public interface IRecUpdateInfo
	{
		string creatorName { get; set; }
		DateTime timeCreation { get; set; }
	}

	/// <summary>Что делать со значением null при частичном обновлении записи.</summary>
	public enum NullBehavior
	{
		/// <summary>Столбец не обновляется.</summary>
		Ignore,
		/// <summary>Значение null не записывается: в записи остаётся прежнее значение.</summary>
		IgnoreNull,
		/// <summary>Значение может быть null.</summary>
		МожетБытьНуллом,
	}
}
