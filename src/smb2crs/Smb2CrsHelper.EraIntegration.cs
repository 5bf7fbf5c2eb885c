/*
 * Pulls planned and actual work dates, counts and volumes for recently drilled wells from the Era
 * repair service over HTTP and writes changed values back through a LinqToDB context.
 * EraIntegration selects the wells, then for each one sends one GET request, parses the body with
 * EraData, copies every non-null value that differs onto the entity, and issues an update for that
 * well before moving to the next. Failures are logged through CrsHelper.WriteEntry. A failed
 * request is counted and turns the result into -1, while a failure while applying one response
 * stops only that well without touching the result.
 */
namespace smb2crs
{
    using Crs.Db;
    using Crs.Db.Integration;
    using crs.Helpers;
    using crs.model.Api;
    using LinqToDB;
    using Newtonsoft.Json;
    using NLog;
    using System;
    using System.Data;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Principal;

    public static partial class Smb2CrsHelper
    {

        /// <summary>
        /// Returns the number of wells changed, or -1 when a well's request failed (the other wells
        /// are still asked) or the run stopped on a failure. The wells are updated through the
        /// caller's context.
        /// </summary>
        private static int EraIntegration(CrsContext crsCtx, EraIntegrationConfig config)
        {
            // The query keeps wells whose actual drilling end falls between midnight one year ago
            // today and now, and whose actual exploitation start is still empty. A well therefore
            // drops out of later runs once Era supplies FactDateWellStart and the well is saved.
            try
            {
                // получить список скважин
                var wells = crsCtx.CRS_smb_well
                    .Where(i => i.drillEndActual != null && i.drillEndActual >= DateTime.Today.AddYears(-1))
                    .Where(i => i.exploitationBeginActual == null).ToList();

                int iteration = 0;
                // changeItems counts wells, not fields: a well with several changed dates adds
                // one.
                int changeItems = 0;

                // The Windows account running the job is read once and written to the log after
                // every failure, so each log entry shows who ran it.
                var identity = WindowsIdentity.GetCurrent();
                int allItems = 0;
                // Any non-zero value here makes the method return -1, however many wells were
                // changed.
                int failedRequests = 0;

                // A return inside this lambda only ends the current well; the loop goes on with
                // the next one.
                wells.ForEach((i) =>
                {
                    iteration++;

                    // по сборному уиду получить сборную от эры
                    var uriString = $"{config.Url}{i.uidSmbGtm.ToString().ToUpper()}";

                    // The URL is config.Url with the well's uidSmbGtm appended in upper case, with
                    // nothing inserted between them. A new client is built from config for every
                    // well and disposed once that well is done.
                    using (var client = CreateHttpClient(config))
                    {
                        // This removes any Accept values that CreateHttpClient may have set, so
                        // the request carries none.
                        client.DefaultRequestHeaders.Accept.Clear();
                        // The request blocks on Result. An exception from the request itself is
                        // logged and only the current well is skipped.
                        try
                        {
                        using (var response = client.GetAsync(uriString).Result)
                        {
                            try
                            {
                                // A non-success status is neither logged nor counted in
                                // failedRequests, so the well is left as it is without trace.
                                if (response.IsSuccessStatusCode)
                                {
                                    allItems++;
                                    bool shouldSave = false;
                                    // The body is read by blocking on Result, just like the
                                    // request.
                                    var stringContent = response.Content.ReadAsStringAsync().Result;

                                    // распарсить
                                    var eraData = new EraData(stringContent);

                                    if (eraData == null) return;

                                    // сохранить все
                                    if (eraData.PlanDevelopBegin != null)
                                        if (i.explorationBeginPlanned != eraData.PlanDevelopBegin)
                                        {
                                            // Every block below follows the same rule: a null from
                                            // Era never clears a stored value, and a value equal
                                            // to the stored one does not mark the well for saving.
                                            i.explorationBeginPlanned = eraData.PlanDevelopBegin;
                                            shouldSave = true;
                                        }

                                    if (eraData.PlanDevelopEnd != null)
                                        if (i.explorationEndPlanned != eraData.PlanDevelopEnd)
                                        {
                                            i.explorationEndPlanned = eraData.PlanDevelopEnd;
                                            shouldSave = true;
                                        }

                                    if (eraData.FactDevelopBegin != null)
                                        if (i.explorationBeginActual != eraData.FactDevelopBegin)
                                        {
                                            i.explorationBeginActual = eraData.FactDevelopBegin;
                                            shouldSave = true;
                                        }

                                    if (eraData.FactDevelopEnd != null)
                                        if (i.explorationEndActual != eraData.FactDevelopEnd)
                                        {
                                            i.explorationEndActual = eraData.FactDevelopEnd;
                                            shouldSave = true;
                                        }

                                    if (eraData.PlanVnrBegin != null)
                                        if (i.vnrBeginPlanned != eraData.PlanVnrBegin)
                                        {
                                            i.vnrBeginPlanned = eraData.PlanVnrBegin;
                                            shouldSave = true;
                                            // The planned end is recomputed only when the planned
                                            // begin has changed. For example, a new begin with a
                                            // duration of 12 gives an end 12 days after that
                                            // begin. If only the duration changes while the begin
                                            // stays the same, the end is not touched.
                                            if (eraData.PlanVnrDuration != null)
                                                if (i.vnrEndPlanned != eraData.PlanVnrBegin.Value.AddDays(eraData.PlanVnrDuration.Value))
                                                {
                                                    i.vnrEndPlanned = eraData.PlanVnrBegin.Value.AddDays(eraData.PlanVnrDuration.Value);
                                                }
                                        }

                                    if (eraData.FactVnrBegin != null)
                                        if (i.vnrBeginActual != eraData.FactVnrBegin)
                                        {
                                            i.vnrBeginActual = eraData.FactVnrBegin;
                                            shouldSave = true;
                                        }

                                    if (eraData.FactVnrEnd != null)
                                        if (i.vnrEndActual != eraData.FactVnrEnd)
                                        {
                                            i.vnrEndActual = eraData.FactVnrEnd;
                                            shouldSave = true;
                                        }

                                    if (eraData.PlanDateWellStart != null)
                                        if (i.exploitationBeginPlanned != eraData.PlanDateWellStart)
                                        {
                                            i.exploitationBeginPlanned = eraData.PlanDateWellStart;
                                            shouldSave = true;
                                        }
                                    if (eraData.FactDateWellStart != null)
                                        if (i.exploitationBeginActual != eraData.FactDateWellStart)
                                        {
                                            // Once this is set and saved, the well no longer
                                            // matches the selection query.
                                            i.exploitationBeginActual = eraData.FactDateWellStart;
                                            shouldSave = true;
                                        }
                                    if (eraData.GrpCountFact != null)
                                        if (i.grpCount != eraData.GrpCountFact)
                                        {
                                            i.grpCount = eraData.GrpCountFact;
                                            shouldSave = true;
                                        }

                                    if (eraData.GrpTPlan != null)
                                        try
                                        {
                                            // Semicolons become spaces and dots become commas
                                            // before the text is split on '/'. For example,
                                            // "12.5/30;/" becomes "12,5/30 /" and splits into
                                            // "12,5", "30 " and "", and the empty piece is
                                            // dropped.
                                            var clear = eraData.GrpTPlan.Replace(';', ' ').Replace('.', ',');
                                            var unitsPlan = clear.Split('/');
                                            // double.Parse reads each piece with the thread's
                                            // current culture. Under a culture with a comma
                                            // decimal separator, the example sums to 42.5. A piece
                                            // that is not a single number throws, and the catch
                                            // below logs it and leaves this field unchanged, while
                                            // the other fields are still applied.
                                            var sumUnitsPlanned = unitsPlan.Where(r => r != string.Empty).Select(double.Parse).Sum();

                                            // The comparison is exact double equality, so any
                                            // difference in the sum counts as a change.
                                            if (!i.proppantVolumePlanned.HasValue || (i.proppantVolumePlanned.HasValue && i.proppantVolumePlanned.Value != sumUnitsPlanned))
                                            {
                                                i.proppantVolumePlanned = sumUnitsPlanned;
                                                shouldSave = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            CrsHelper.WriteEntry(Log, $"Ошибка интеграции с Эра-ремонты (Плановое количество пропанта) \n {ex.Message}");
                                        }
                                    if (eraData.GrpTFact != null)
                                        try
                                        {
                                            var clear = eraData.GrpTFact.Replace(';', ' ').Replace('.', ',');
                                            // The actual volume is parsed by the same steps and
                                            // under the same rules as the planned volume above.
                                            var sumUnitsActual = clear
                                                .Split('/')
                                                .Where(r => r != string.Empty)
                                                .Select(double.Parse)
                                                .Sum();
                                            if (!i.proppantVolumeActual.HasValue ||
                                                (i.proppantVolumeActual.HasValue && i.proppantVolumeActual.Value != sumUnitsActual))
                                            {
                                                i.proppantVolumeActual = sumUnitsActual;
                                                shouldSave = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            CrsHelper.WriteEntry(Log,
                                                $"Ошибка интеграции с Эра-ремонты (Фактическое количество пропанта) \n {ex.Message}");
                                        }
                                    if (eraData.FactPerforations != null && eraData.FactPerforations.Any())
                                        try
                                        {
                                            // Only entries with both bounds set are counted, each
                                            // by its absolute length. For example, 2500–2510 and
                                            // 2520–2515 give 10 + 5 = 15. If no entry has both
                                            // bounds, 0 is stored.
                                            double summaryInterval = 0;
                                            foreach (var perf in eraData.FactPerforations)
                                                if (perf.FromValue != null && perf.ToValue != null)
                                                    summaryInterval += Math.Abs((double)(perf.ToValue - perf.FromValue));
                                            if (!i.perforationIntervalActual.HasValue || (i.perforationIntervalActual.HasValue && i.perforationIntervalActual.Value != summaryInterval))
                                            {
                                                i.perforationIntervalActual = summaryInterval;
                                                shouldSave = true;

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            CrsHelper.WriteEntry(Log, $"Ошибка интеграции с Эра-ремонты (перфорация) \n {ex.Message}");
                                        }
                                    // Each well is saved at once, within the caller's transaction
                                    // when it has one open.
                                    if (shouldSave)
                                    {
                                        // timeEditing is set in local time, and only when at least
                                        // one field changed.
                                        i.timeEditing = DateTime.Now;
                                        // LinqToDB's Update issues the UPDATE for this entity
                                        // right away; it is not deferred to the end of the loop.
                                        crsCtx.Update(i);
                                        changeItems++;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // This catch covers failures while applying a successful response,
                                // such as a body EraData cannot parse. These do not increment
                                // failedRequests, so the result can still be a count.
                                CrsHelper.WriteEntry(Log, $"Ошибка интеграции с Эра-ремонты \n {ex.Message}");
                                CrsHelper.WriteEntry(Log, identity.Name);
                            }
                        }
                        }
                        catch (Exception ex)
                        {
                            failedRequests++;
                            // GetBaseException unwraps the AggregateException thrown by Result, so
                            // the log shows the underlying cause, such as a connection error or a
                            // timeout.
                            CrsHelper.WriteEntry(Log, $"Ошибка интеграции с Эра-ремонты \n {ex.GetBaseException().Message}");
                            CrsHelper.WriteEntry(Log, identity.Name);
                        }
                    }
                });
                // Wells updated before a failed request keep their changes even when -1 is
                // returned.
                return failedRequests > 0 ? -1 : changeItems;
            }
            catch (Exception ex)
            {
                // Request failures from inside the loop are handled per well and do not reach
                // this catch.
                CrsHelper.WriteEntry(Log, $"Ошибка интеграции с Эра-ремонты \n {ex.Message}");
            }
            // Reached only through the outer catch, for instance when the query or
            // CreateHttpClient throws. Wells updated before that point keep their changes.
            return -1;
        }
    }
}
