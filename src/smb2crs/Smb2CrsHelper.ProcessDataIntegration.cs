/*
 * Pulls well dates, counts and volumes from an HTTP service into the stored well rows.
 * ProcessDataIntegration stops at once when LoadEraIntegrationConfig gives null. Otherwise it
 * reads every CRS_smb_well row and, for each one in parallel, sends a GET to config.Url plus the
 * upper-case uidSmbGtm, parses the body into EraData and copies each non-null value that differs
 * from the row. A row is written back through the shared DbManager only when at least one value
 * changed, with timeEditing set to the current local time. Failures are logged per well with the
 * caller's identity name, so one bad response does not stop the other wells.
 */
using LinqToDB;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using crs.Helpers;
using Crs.Db;
using DrillProject.Data;
using DrillProject.Common;
using Newtonsoft.Json;
using System.Security.Principal;
using System.Threading.Tasks;
using Newtonsoft.Json.Serialization;

namespace smb2crs
{
    public static partial class Smb2CrsHelper
    {
        public static void ProcessDataIntegration(SecurityCredentials credentials, IIdentity identity)
        {
            var config = LoadEraIntegrationConfig(credentials);
            if (config == null)
            {
                return;
            }

            // One connection and context serve the whole run: every update from the parallel loop
            // goes through this ctx, which is disposed only after Parallel.ForEach has returned.
            using (var ctx = new DbManager(DataHelper.OpenNewConnection()))
            {
                // ToList reads every row into memory first, so the query has finished before any
                // request starts and the loop works on these in-memory objects.
                var smbWells = ctx.GetTable<CRS_smb_well>().ToList();
                // Running tallies of visited wells, successfully fetched wells and updated wells,
                // incremented from the loop body.
                int iteration = 0;
                int allItems = 0;
                int changeItems = 0;

                Parallel.ForEach(smbWells, i =>
                {
                    ++iteration;

                    // Guid.ToString() gives the 36-character hyphenated form, which is upper-cased
                    // and appended directly, so Url must already end with whatever separator the
                    // service expects.
                    var url = config.Url + i.uidSmbGtm.ToString().ToUpper();
                    // Each well gets its own client from CreateHttpClient(config), and that client
                    // is disposed when the iteration ends.
                    using (HttpClient client = CreateHttpClient(config))
                    {
                        client.DefaultRequestHeaders.Accept.Clear();
                        // A failed request is logged and only the current record is skipped.
                        try
                        {
                        // .Result blocks this worker thread until the response arrives; a
                        // transport failure surfaces here as an exception that is caught by the
                        // outer handler.
                        using (HttpResponseMessage response = client.GetAsync(url).Result)
                        {
                            try
                            {
                                // Non-success status codes are skipped silently: no counter moves
                                // and nothing is logged.
                                if (response.IsSuccessStatusCode)
                                {
                                    ++allItems;

                                    bool valueChange = false;
                                    // The EraData constructor receives the raw response text; any
                                    // exception from parsing or from the updates below is caught
                                    // by the inner handler, which logs only the message.
                                    var eraData = new EraData(response.Content.ReadAsStringAsync().Result);
                                    if (eraData == null) return;

                                    #region Картография
                                    // Every field below follows the same rule: a null source value
                                    // never clears stored data, and a value equal to the stored
                                    // one leaves valueChange false, so an unchanged well causes no
                                    // write.
                                    if (eraData.PlanDevelopBegin != null &&
                                        i.explorationBeginPlanned != eraData.PlanDevelopBegin)
                                    {
                                        i.explorationBeginPlanned = eraData.PlanDevelopBegin;
                                        valueChange = true;
                                    }
                                    if (eraData.PlanDevelopEnd != null &&
                                        i.explorationEndPlanned != eraData.PlanDevelopEnd)
                                    {
                                        i.explorationEndPlanned = eraData.PlanDevelopEnd;
                                        valueChange = true;
                                    }
                                    if (eraData.FactDevelopBegin != null &&
                                        i.explorationBeginActual != eraData.FactDevelopBegin)
                                    {
                                        i.explorationBeginActual = eraData.FactDevelopBegin;
                                        valueChange = true;
                                    }
                                    if (eraData.FactDevelopEnd != null &&
                                        i.explorationEndActual != eraData.FactDevelopEnd)
                                    {
                                        i.explorationEndActual = eraData.FactDevelopEnd;
                                        valueChange = true;
                                    }
                                    #endregion Картография

                                    #region ВНР
                                    if (eraData.PlanVnrBegin != null &&
                                        i.vnrBeginPlanned != eraData.PlanVnrBegin)
                                    {
                                        i.vnrBeginPlanned = eraData.PlanVnrBegin;
                                        valueChange = true;

                                        // The planned end is recomputed only when the planned
                                        // start changed, which has already marked the row as
                                        // changed. It lies PlanVnrDuration days after the new
                                        // start, so a duration of 5 puts it five days later.
                                        if (eraData.PlanVnrDuration != null &&
                                            i.vnrEndPlanned != eraData.PlanVnrBegin.Value.AddDays(eraData.PlanVnrDuration.Value))
                                        {
                                            i.vnrEndPlanned = eraData.PlanVnrBegin.Value.AddDays(eraData.PlanVnrDuration.Value);
                                        }
                                    }
                                    if (eraData.FactVnrBegin != null &&
                                        i.vnrBeginActual != eraData.FactVnrBegin)
                                    {
                                        i.vnrBeginActual = eraData.FactVnrBegin;
                                        valueChange = true;
                                    }
                                    if (eraData.FactVnrEnd != null &&
                                        i.vnrEndActual != eraData.FactVnrEnd)
                                    {
                                        i.vnrEndActual = eraData.FactVnrEnd;
                                        valueChange = true;
                                    }
                                    #endregion ВНР

                                    if (eraData.PlanDateWellStart != null &&
                                        i.exploitationBeginPlanned != eraData.PlanDateWellStart)
                                    {
                                        i.exploitationBeginPlanned = eraData.PlanDateWellStart;
                                        valueChange = true;
                                    }
                                    if (eraData.FactDateWellStart != null &&
                                        i.exploitationBeginActual != eraData.FactDateWellStart)
                                    {
                                        i.exploitationBeginActual = eraData.FactDateWellStart;
                                        valueChange = true;
                                    }

                                    if (eraData.GrpCountFact != null &&
                                        i.grpCount != eraData.GrpCountFact)
                                    {
                                        i.grpCount = eraData.GrpCountFact;
                                        valueChange = true;
                                    }

                                    // The text is a slash-separated list of numbers that are
                                    // summed. Semicolons become spaces, which double.Parse accepts
                                    // as surrounding whitespace, and dots become commas, so
                                    // parsing relies on the current culture using the comma as
                                    // decimal separator.
                                    if (eraData.GrpTPlan != null)
                                    {
                                        try
                                        {
                                            var grpTPlan = eraData.GrpTPlan.Replace(';', ' ').Replace('.', ',');
                                            // For "10.5/20;" the text becomes "10,5/20 ", splits
                                            // into "10,5" and "20 ", and sums to 30.5 under a
                                            // comma-decimal culture; empty pieces, such as the one
                                            // after a trailing slash, are dropped, and an empty
                                            // string sums to 0.
                                            var g = grpTPlan.Split('/').Where(r => r != string.Empty).Select(double.Parse).Sum();

                                            // A stored null always takes the computed sum, even
                                            // when that sum is 0.
                                            if (i.proppantVolumePlanned == null ||
                                                (i.proppantVolumePlanned != null && i.proppantVolumePlanned.Value != g))
                                            {
                                                i.proppantVolumePlanned = g;
                                                valueChange = true;
                                            }
                                        }
                                        catch (Exception ex) {
                                            // A parse failure is logged and skips only this field;
                                            // the other fields of the same well still update.
                                            CrsHelper.WriteEntry(Log, $"Ошибка интеграции с Эра-ремонты (Плановое количество пропанта) \n {ex.Message}");
                                        }
                                    }

                                    // The actual volume uses the same parsing and summing as the
                                    // planned volume.
                                    if (eraData.GrpTFact != null)
                                    {
                                        try
                                        {
                                            var grpTFact = eraData.GrpTFact.Replace(';', ' ').Replace('.', ',');
                                            var g = grpTFact.Split('/').Where(r => r != string.Empty).Select(double.Parse).Sum();

                                            if (i.proppantVolumeActual == null ||
                                                (i.proppantVolumeActual != null && i.proppantVolumeActual.Value != g))
                                            {
                                                i.proppantVolumeActual = g;
                                                valueChange = true;
                                            }
                                        }
                                        catch(Exception ex)
                                        {
                                            CrsHelper.WriteEntry(Log, $"Ошибка интеграции с Эра-ремонты (Фактическое количество пропанта) \n {ex.Message}");
                                        }                   
                                    }

                                    // The actual interval is the total length of all perforations
                                    // that have both ends set, whatever their direction, e.g. 2500
                                    // to 2510 and 2520 to 2515 give 10 + 5 = 15. Perforations
                                    // missing an end add nothing, and a null or empty list leaves
                                    // the stored value untouched.
                                    if (eraData.FactPerforations != null && eraData.FactPerforations.Any())
                                    {
                                        try
                                        {
                                            double interval = 0;
                                            foreach (var perforation in eraData.FactPerforations)
                                            {
                                                if (perforation.FromValue != null && perforation.ToValue != null)
                                                {
                                                    interval += Math.Abs(perforation.ToValue.Value - perforation.FromValue.Value);
                                                }
                                            }
                                            if (i.perforationIntervalActual == null ||
                                                (i.perforationIntervalActual != null &&
                                                 i.perforationIntervalActual.Value != interval))
                                            {
                                                i.perforationIntervalActual = interval;
                                                valueChange = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            CrsHelper.WriteEntry(Log,
                                                $"Ошибка интеграции с Эра-ремонты (перфорация) \n {ex.Message}");
                                        }
                                    }

                                    // Only changed rows are written; Update sends the whole row
                                    // object, the edit time is local DateTime.Now, and editorName
                                    // is left as it was.
                                    if (valueChange)
                                    {
                                        i.timeEditing = DateTime.Now;
                                        ctx.Update(i);
                                        ++changeItems;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors while handling a successful response are written as two
                                // separate entries: the message, then the identity name.
                                CrsHelper.WriteEntry(Log, $"Ошибка интеграции с Эра-ремонты \n {ex.Message}");
                                CrsHelper.WriteEntry(Log, $"{identity.Name}");
                            }
                        }
                        }
                        catch (Exception ex)
                        {
                            // This handler catches failures of the request itself;
                            // GetBaseException unwraps the AggregateException thrown by .Result,
                            // so the underlying error is the one that is logged.
                            CrsHelper.WriteException(Log, ex.GetBaseException(), "Ошибка интеграции с Эра-ремонты");
                            CrsHelper.WriteEntry(Log, $"{identity.Name}");
                        }
                    }
                });
            }
        }
    }
}
