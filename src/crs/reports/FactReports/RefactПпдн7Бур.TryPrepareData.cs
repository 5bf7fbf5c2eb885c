using Crs.Db;
using Crs.Db.Integration.Smb;
using crs.Api;
using crs.DrillPlan;
using crs.Helpers;
using LinqToDB.Data;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;

namespace crs.reports.FactReports
{
	/// <summary>
	/// Отчет текущей деятельности по шаблону ППДН-7_БУР
	/// </summary>
	internal sealed partial class RefactПпдн7Бур : CrsExcelReportBuilderBase
	{
		#region Подготовка данных

		/// <summary>
		/// Fills the report fields from the selected objects. Caches loaded on the first call are
		/// reused on later calls, and each call filters them down to its own objects.
		/// </summary>
		private bool TryPrepareData(CrsContext ctx, DateTime startDateInclusive, IQueryable<Guid> objects, Guid objectsType, DateTime currentDate)
		{
			var gtmIds =
				(from f in
					CRS_ReportHelper.GetWellWorkQuery(ctx, Identity, objects, objectsType)
				 select f.dbid).ToArray();

			// With no GTMs for the objects it returns false before touching any field, so data
			// from an earlier call stays as it was.
			if (!gtmIds.Any())
			{
				return false;
			}

			// Headers are loaded on the first call. Later calls load only GTMs not loaded yet and
			// narrow them by the GTM ids of the current call.
			if (_headers == null)
			{
				//Загружаем скважины и гтм-ки по найденным ГТМ вне зависимости от способа бурения
				_headers = CrsDataHelper.GetWellInfos(ctx, Identity, false, true, new Expression<Func<CRS_smb_well, bool>>[] { well => gtmIds.Contains(well.uidSmbGtm) }, null, true, null).AsEnumerable();
			}
			else
			{
				var missingGtmIds = gtmIds.Except(_headers.Select(f => f.SmbGtmId)).ToArray();
				if (missingGtmIds.Any())
				{
					_headers = _headers.Concat(CrsDataHelper.GetWellInfos(ctx, Identity, false, true, new Expression<Func<CRS_smb_well, bool>>[] { well => missingGtmIds.Contains(well.uidSmbGtm) }, null, true, null).AsEnumerable()).ToArray();
				}
			}

			//получаем данные по скважинам с выполненными ГТМ ФАКТ без условия на дату начала
			Tuple<TypeOfWellInfo, WellInfo>[] headersFact =
				_headers
					.Where(f => gtmIds.Contains(f.SmbGtmId))
					.Select(f => new Tuple<TypeOfWellInfo, WellInfo>(TypeOfWellInfo.FACT, f))
					.ToArray();

			// The benchmark plan is cached like the headers, so later calls reuse the years taken
			// from the first call's current date.
			if (_headersBench == null)
			{
				//Получаем эталонные плановые данные по скважинам на текущий год и три следующих
				_headersBench = CrsDataHelper.GetPlannedWellInfos(ctx, Identity, currentDate.Year, currentDate.AddYears(3).Year, type: DrillPlanType.BusinessPlan).AssignPlanCosts(ctx);
			}

			//получаем данные по скважинам ЭТАЛОН по объектам отчета
			Tuple<TypeOfWellInfo, WellInfo>[] headersEtl =
				_headersBench
					.Where(f => CRS_ReportHelper.HasObjectIn(objects, objectsType, f))
					.Select(f => new Tuple<TypeOfWellInfo, WellInfo>(TypeOfWellInfo.BP, f))
					.ToArray();

			//получаем данные по скважинам ПЛАН, тип плана определяется месяцем даты начала
			if (_headersPlan == null)
			{
				// The plan type value is the start month plus two, so a January start casts 3 and
				// a December start casts 14 to DrillPlanType.
				_headersPlan =
					CrsDataHelper.GetPlannedWellInfos(ctx, Identity, CrsDataHelper.MidanoMinDate.Year, currentDate.AddYears(3).Year, type: (DrillPlanType)(startDateInclusive.Month + 2))
					.AssignPlanCosts(ctx);
			}
			//Получаем плановые данные
			Tuple<TypeOfWellInfo, WellInfo>[] headersPlan =
				_headersPlan
					.Where(f => CRS_ReportHelper.HasObjectIn(objects, objectsType, f))
					.Select(f => new Tuple<TypeOfWellInfo, WellInfo>(TypeOfWellInfo.PLAN, f))
					.ToArray();

			//Объединяем факт, эталон и план
			_wellsInfos = headersFact.Union(headersEtl).Union(headersPlan).ToArray();

			// The drill-type type is part of each tuple, so one well can enter the union up to
			// three times, as fact, benchmark and plan.
			CrsHelper.WriteEntry(Log, $"ППДН-7_БУР перед подсчетом стоимостей user {this.Identity.Name}, объекты:{objects}, тип = {objectsType}");
			// Flushed here so the entry is written before the cost calculation, which may take
			// long.
			CrsHelper.FlushLog();

			//Оптимизация отчета: затраты фильтруются по типу бурения
			//Результат сохраняется в отдельную переменную и из неё еще отнимаются затраты по объектам, которые не входят в объекты-параметры отчета.
			if (_costsFactTotal == null)
			{
				//Словарь типов
				var dictWellType = _wellsInfos.Select(f => new { f.Item2.SmbGtmId, f.Item2.DrillType }).Distinct(f => f.SmbGtmId).ToDictionary(f => f.SmbGtmId);

				//Оставляем только затраты по скважинам нужного типа бурения
				_costsFactTotal =
				   CRS_ReportHelper
					   .GetContractorCostsByObjects(ctx, objects, objectsType, Identity, null, currentDate.AddYears(3))
					   .Where(f => dictWellType.ContainsKey(f.SmbGtmId) ? dictWellType[f.SmbGtmId].DrillType == DrillTypeEnum.VERTICAL : SppHelper.GetDrillTypeFromSpp(f.WorkBreakdownStructure) == DrillTypeEnum.VERTICAL).AsEnumerable();
			}

			//Тип объектов отчета не месторождение
			var isNotField = (objectsType != v_company_structure.Field) && (objectsType != v_company_structure.OilField);

			//Надо из набора всех данных выбрать только то, что относится к объектам, id которых указан в objects
			//Стоимости
			_costsFact = _costsFactTotal.Where(f => isNotField || objects.Contains(f.SmbLocalityId)).ToArray();

			//Итого типы рассматриваемых скважин
			_wellsInfos = _wellsInfos.Where(f => f.Item2.DrillType == DrillTypeEnum.VERTICAL).ToArray();

			//Идентификаторы фактических ГТМ для выборки скважин
			var headersIds =
				(from f in headersFact
				 where f.Item2.DrillType == DrillTypeEnum.VERTICAL
				 select f.Item2.SmbGtmId)
				 .ToArray();

			// Only actual vertical GTMs are loaded here; benchmark and plan wells never add rows.
			_vmrInfos =
				(from wl in Crs.Db.DomainQueryHelper.GetTableSmbWell(ctx, Identity)
				 where headersIds.Contains(wl.uidSmbGtm)
				 select wl).ToArray();

			// Группа "Нефтяной фонд"
			_hdNn = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.WORKED && (a.Item2.Dn7Code == 0 || a.Item2.Dn7Code == null)).ToArray();
			// A well joins an oil group only by an exact code match. Here a null code counts with
			// 0; other codes or well types fall into no oil group.
			_hdNnYura = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.WORKED && a.Item2.Dn7Code == 1).ToArray();
			// Codes do not follow the field order: Paleozoic is 3 and Bazhenov is 2.
			_hdNnPaleoz = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.WORKED && a.Item2.Dn7Code == 3).ToArray();
			_hdNnBazen = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.WORKED && a.Item2.Dn7Code == 2).ToArray();
			// The GRP groups use codes 4 to 7, in the same Jurassic, Bazhenov, Paleozoic order
			// shifted by four.
			_hdNnGrp = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.WORKED && a.Item2.Dn7Code == 4).ToArray();
			_hdNnGrpYura = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.WORKED && a.Item2.Dn7Code == 5).ToArray();
			_hdNnGrpPaleoz = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.WORKED && a.Item2.Dn7Code == 7).ToArray();
			_hdNnGrpBazen = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.WORKED && a.Item2.Dn7Code == 6).ToArray();
			_hdNnWater = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.WORKED && a.Item2.Dn7Code == 8).ToArray();

			// Группа "Разведочный фонд"
			_hdHorPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 0).ToArray();
			// In the exploration group a null code counts with 1, not with 0 as in the oil group.
			_hdHorNoPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && (a.Item2.Dn7Code == 1 || a.Item2.Dn7Code == null)).ToArray();
			_hdHorYuraPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 2).ToArray();
			// Pilot and non-pilot variants pair up as even and odd codes: 2/3, 4/5, 6/7, 8/9.
			_hdHorPaleozPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 6).ToArray();
			_hdHorBazenPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 4).ToArray();
			_hdHorYuraNoPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 3).ToArray();
			_hdHorPaleozNoPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 7).ToArray();
			_hdHorBazenNoPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 5).ToArray();
			_hdHorZabPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 8).ToArray();
			_hdHorZabNoPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 9).ToArray();
			// MGRP codes 10 to 17 repeat the same even pilot / odd non-pilot pairing.
			_hdHorMgrpPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 10).ToArray();
			_hdHorMgrpNoPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 11).ToArray();
			_hdHorMgrpYuraPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 12).ToArray();
			_hdHorMgrpPaleozPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 16).ToArray();
			_hdHorMgrpBazenPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 14).ToArray();
			_hdHorMgrpYuraNoPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 13).ToArray();
			_hdHorMgrpPaleozNoPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 17).ToArray();
			_hdHorMgrpBazenNoPilot = _wellsInfos.Where(f => !f.Item2.IsGasWell).Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.RAZV && a.Item2.Dn7Code == 15).ToArray();

			// Группа "Газовый фонд"
			_hdHorGas = _wellsInfos.Where(a => a.Item2.IsGasWell).ToArray();

			// Returns true even when every group and the cost list are empty.
			return true;
		}

		#endregion Подготовка данных
	}
}
