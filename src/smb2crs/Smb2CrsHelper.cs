/*
 * Runs two scheduled imports into the well-site database, one called by Load and one that
 * LoadNewEraInfo and ForceLoadEraInfo pull from an HTTP source, and adds generic helpers for batch
 * upserts, change detection, record-version hashing and building partial-update expressions. Each
 * import creates an IntegrationLogBuilder and flushes it before any work and again in a finally
 * block, with Success or Fail recorded between the two flushes. Load uses a static flag to keep
 * calls from overlapping and a static StringBuilder that exists only while it runs. The Era loads
 * open a transaction, call LoadEraData, and commit only when it returns a count of zero or more.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using crs.Common;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Collections;
using Newtonsoft.Json;
using Crs.Db;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Reflection;
using LinqToDB.Linq;
using NLog;
using LinqToDB.Mapping;
using System.Net.Http;
using System.Security.Principal;
using LinqToDB.Common;


namespace smb2crs
{
    public static partial class Smb2CrsHelper
    {
        /// <summary>
        /// Lives only while Load runs: Load creates it, and its outer finally sets it back to null,
        /// so anything reading it outside a load sees null.
        /// </summary>
        private static StringBuilder _sb;
        /// <summary>
        /// Set for the length of a Load call so that an overlapping call returns early; the outer
        /// finally clears it even after an exception.
        /// </summary>
        private static bool _loadInProgress;
        /// <summary>
        /// Same value as the failure result that LoadEraData returns.
        /// </summary>
        private const int FAIL_LOAD_RESULT = -1;


        /// <summary>
        /// Both ends are inclusive, so t equal to tMax gives true; a null t gives false.
        /// </summary>
        private static bool InRange(DateTime? t, DateTime tMin, DateTime tMax)
        {
            return t != null && t >= tMin && t <= tMax;
        }


        /// <summary>
        /// Keeps only members that have a ColumnAttribute, are real columns and are written on both
        /// insert and update, then drops any name in skipMembers, compared case-insensitively.
        /// </summary>
        private static MemberAccessor[] GetDbMembers<T>(ICollection<string> skipMembers)
        {
            return ((TypeAccessor)TypeAccessor.GetAccessor(typeof(T))).Members
                .Where(f =>
                {
                    var a = MappingSchema.Default.GetAttribute<ColumnAttribute>(typeof(T), f.MemberInfo);
                    return a != null && a.IsColumn && a.SkipOnInsert == false && a.SkipOnUpdate == false;
                })
                .Where(f => skipMembers.Contains(f.Name, StringComparer.InvariantCultureIgnoreCase) == false)
                .ToArray();
        }

        public static void CleanupData()
        {
            using (var dataContext = CreateDataConnection())
            {
                // для скважин СМБ проставляем uidNarZakazWell=null, если нет связи со справочником объектов нормативных заказов
                var nzWellsQuery = dataContext.GetTable<TblNarZakaz2Object>().Select(f => f.uidObject);
                // nzWellsQuery is never run on its own; linq2db folds it into this statement as a
                // subquery, so the cleanup is one server-side UPDATE. The membership test is on
                // uidSmbCluster, and matching rows keep their value.
                dataContext.GetTable<TblSmbWell>().Where(f => !nzWellsQuery.Contains(f.uidSmbCluster)).Set(f => f.uidNarZakazWell, (Guid?)null).Update();
            }
        }

        /// <summary>
        /// Returns true on success and also when a load is already running; returns false when the
        /// load or its setup throws. The state argument is not read.
        /// </summary>
        public static bool Load(Object state, string smbIntegrationTimeOut = null)
        {
            // Reports true instead of false, so a skipped overlapping run does not look like a
            // failed one.
            if (_loadInProgress)
            {
                crs.Helpers.CrsDataHelper.LogEvent(Identity, CeresModule.SvcId, CeresModule.SvcName, "Обновление данных СМБ уже работает");
                return true;
            }

            try
            {
                _loadInProgress = true;
                _sb = new StringBuilder();
                var logBuilder = new IntegrationLogBuilder(CeresModule.SmbServiceAppId, "СМБ");
                crs.Helpers.CrsDataHelper.FlushIntegrationLog(logBuilder);
                using (var crsCtx = CreateDataConnection())
                {
                    int timeout;
                    // A missing or non-numeric setting falls back to 180 seconds. "0" parses and
                    // is passed on as zero.
                    if (!int.TryParse(smbIntegrationTimeOut ?? "", out timeout))
                        timeout = 180;

                    crsCtx.CommandTimeout = timeout;
                    try
                    {
                        try
                        {
                            // The count that FillCrsDbStat returns is what the integration log
                            // records as the number of changes.
                            var changesCount = FillCrsDbStat(crsCtx);
                            crs.Helpers.CrsDataHelper.LogEvent(Identity, CeresModule.SvcId, CeresModule.SvcName, "[Интеграция] с СМБ выполнена успешно.");
                            logBuilder.Success(changesCount);
                            // The finally blocks still run after this return: the log is flushed,
                            // then _sb is reset and the flag is cleared.
                            return true;
                        }
                        catch (Exception e)
                        {
                            crs.Helpers.CrsDataHelper.LogEvent(Identity, CeresModule.SvcId, CeresModule.SvcName, "[Интеграция] с СМБ выполнена с ошибками.", e.ToString());
                            // A load failure is logged and recorded, then control falls through to
                            // return false.
                            logBuilder.Fail(crs.Helpers.CrsDataHelper.GetAllMessages());
                        }
                    }
                    finally
                    {
                        crs.Helpers.CrsDataHelper.FlushIntegrationLog(logBuilder);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner block, such as creating the log builder or
                // the data connection.
                crs.Helpers.CrsHelper.WriteException(Log, ex);
            }
            finally
            {
                _sb = null;
                _loadInProgress = false;
            }

            return false;
        }

        /// <summary>
        /// Max throws InvalidOperationException on an empty array, so with no arguments this throws
        /// instead of returning null. For two dates it returns the later one.
        /// </summary>
        private static DateTime? DtMax(params DateTime[] arr)
        {
            return arr.Max();
        }

        /// <summary>
        /// Lazy: values are compared only as the result is enumerated, with object.Equals, so boxed
        /// values compare by value. A caller that takes only the first element stops at the first
        /// differing member.
        /// </summary>
        private static IEnumerable<MemberAccessor> GetDiffMembers<T>(MemberAccessor[] members, T newObj, T currentObj)
        {
            return members.Where(f =>
            {
                var vNew = f.GetValue(newObj);
                var vCur = f.GetValue(currentObj);
                return !Equals(vNew, vCur);
            });
        }

        private static CrsContext CreateDataConnection()
        {
            return crs.Helpers.CrsDataHelper.CreateWellsiteContext();
        }

        /// <summary>
        /// Reads the whole table into memory, keyed by keySelector, and splits items into inserts
        /// (new key) and updates (at least one column differs). Rows equal in every compared column
        /// are left alone. ToDictionary throws ArgumentException if two existing rows share a key.
        /// </summary>
        private static void FastInsertOrUpdateBatch<T>(this DataConnection crsCtx, ICollection<T> items, Func<T, object> keySelector, IIdentity identity, bool deleteNotInItems = false) where T : class, ITblBase
        {
            // The skip list holds every TblBase member that has a column attribute, so audit
            // columns never count as a difference.
            var members = GetDbMembers<T>(((TypeAccessor)TypeAccessor.GetAccessor(typeof(TblBase))).Members.Where(f => MappingSchema.Default.GetAttribute<ColumnAttribute>(typeof(TblBase), f.MemberInfo) != null).Select(f => f.Name).ToArray());
            var dictDbItems = crsCtx.GetTable<T>().ToDictionary(keySelector);
            var itemsForInsert = new List<T>();
            var itemsForUpdate = new List<T>();
            foreach (T item in items)
            {
                var key = keySelector(item);
                T dbItem;
                if (dictDbItems.TryGetValue(key, out dbItem) == false)
                {
                    item.InitNew(DateTime.Now, identity);
                    itemsForInsert.Add(item);
                    // Storing the new item under its key means a later item with the same key is
                    // compared against this one rather than inserted a second time.
                    dictDbItems[key] = item;
                    continue;
                }


                var diffMembers = GetDiffMembers(members, item, dbItem);
                // An empty difference set yields null here, and the item is skipped.
                if (diffMembers.FirstOrDefault() != null)
                {
                    // The update writes the whole item, so the creation audit is copied from the
                    // stored row to keep it from being overwritten.
                    item.timeCreation = dbItem.timeCreation;
                    item.creatorName = dbItem.creatorName;

                    item.timeEditing = DateTime.Now;
                    item.editorName = identity.Name;
                    itemsForUpdate.Add(item);
                }
            }

            if (itemsForInsert.Any())
            {
                // All inserts go through one bulk copy inside their own transaction, or the caller's
                // when it has one open.
                var ownTransaction = crsCtx.Transaction == null;
                if (ownTransaction) crsCtx.BeginTransaction();
                crsCtx.BulkCopy(itemsForInsert);
                if (ownTransaction) crsCtx.CommitTransaction();
            }

            // Updates go one row at a time after the bulk insert, each one passed separately to
            // SafeExecute.
            foreach (T item in itemsForUpdate)
                crs.Helpers.CrsHelper.SafeExecute(() => crsCtx.Update(item));
        }

        /// <summary>
        /// Finds the newest success entry with the exact text that LoadNewEraInfo logs. With no
        /// such entry it returns default(DateTime), whose date is never today, so a first run is
        /// allowed.
        /// </summary>
        private static DateTime GetLastActionDate()
        {
            var lastActionDate = default(DateTime);
            using (var udpCtx = crs.Helpers.CrsDataHelper.CreateUdpsysContext())
            {
                lastActionDate = udpCtx.GetTable<udp_Log>()
                    .Where(i => i.msgText == "[Интеграция] с Эра-ремонты выполнена успешно")
                    .OrderByDescending(i => i.timeEvent)
                    .Select(f => f.timeEvent)
                    .FirstOrDefault();
            }

            return lastActionDate;
        }


        /// <summary>
        /// Loads at most once per day, and only on days listed in config.Days. The list uses
        /// DayOfWeek numbers with Sunday as 0, so "1;3" means Monday and Wednesday.
        /// </summary>
        public static bool LoadNewEraInfo(Object state, EraIntegrationConfig config)
        {
            var svcIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var today = (int)DateTime.Now.DayOfWeek;
            // An empty or non-numeric entry, such as a trailing ";", makes int.Parse throw. This
            // happens before the try block, so the exception leaves the method.
            List<int> allEraIntDays = config.Days.Split(';').Select(int.Parse).ToList();
            var isSuccessLoad = false;
            DateTime _lastActionDate = GetLastActionDate();
            var logBuilder = new IntegrationLogBuilder(CeresModule.EraServiceAppId, "Эра-ремонты");
            crs.Helpers.CrsDataHelper.FlushIntegrationLog(logBuilder);
            try
            {
                using (var crsCtx = crs.Helpers.CrsDataHelper.CreateWellsiteContext())
                {
                    if (crsCtx != null)
                    {
                        // The transaction opens before the day check, so when no day matches, the
                        // context is disposed without a commit and nothing is written.
                        crsCtx.BeginTransaction();
                        foreach (var day in allEraIntDays)
                        {
                            // The date check relies on the success text written below matching
                            // GetLastActionDate's filter character for character; if the two
                            // differ, the load runs on every call for that day.
                            if (day == today && _lastActionDate.Date != DateTime.Today.Date)
                            {

                                var changesCount = LoadEraData(crsCtx, config);

                                // Zero changes still counts as success; only -1 means failure.
                                if (changesCount > -1)
                                {
                                    isSuccessLoad = true;
                                }

                                if (isSuccessLoad)
                                {
                                    crs.Helpers.CrsDataHelper.LogEvent(svcIdentity, CeresModule.SvcId, CeresModule.SvcName,
                                    "[Интеграция] с Эра-ремонты выполнена успешно",
                                    "");
                                    crs.Helpers.CrsHelper.WriteEntry(Log, "Интеграция с Эра-ремонты была успешно завершена.");
                                    // Commits before the success is recorded; the return ends the
                                    // loop, and the finally block still flushes the log.
                                    crsCtx.CommitTransaction();
                                    logBuilder.Success(changesCount);
                                    return true;
                                }

                                // After a failure the loop goes on, so a day listed twice in Days
                                // triggers a second attempt in the same transaction.
                                crs.Helpers.CrsHelper.WriteEntry(Log,
                                "Ошибка при выполнении интеграции с Эра-ремонты \n");
                                crs.Helpers.CrsDataHelper.LogEvent(svcIdentity, CeresModule.SvcId, CeresModule.SvcName,
                                "Ошибка при выполнении интеграции с Эра-ремонты \n",
                                "");
                                logBuilder.Fail(crs.Helpers.CrsDataHelper.GetAllMessages());

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                crs.Helpers.CrsHelper.WriteEntry(Log, "Ошибка при получении данных с Эра-ремонты \n " + ex.Message);
                crs.Helpers.CrsDataHelper.LogEvent(svcIdentity, CeresModule.SvcId, CeresModule.SvcName,
                "Ошибка при выполнении интеграции с Эра-ремонты \n", "");
                logBuilder.Fail(crs.Helpers.CrsDataHelper.GetAllMessages());
            }
            finally
            {
                crs.Helpers.CrsDataHelper.FlushIntegrationLog(logBuilder);
            }
            return false;
        }

        /// <summary>
        /// Runs the Era load at once, with no day or last-run check. It returns false on every
        /// path, so the outcome has to be read from the integration log.
        /// </summary>
        public static bool ForceLoadEraInfo(EraIntegrationConfig config)
        {
            var svcIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var logBuilder = new IntegrationLogBuilder(CeresModule.EraServiceAppId, "Эра-ремонты");
            crs.Helpers.CrsDataHelper.FlushIntegrationLog(logBuilder);
            try
            {
                using (var crsCtx = crs.Helpers.CrsDataHelper.CreateWellsiteContext())
                {
                    if (crsCtx != null)
                    {
                        crsCtx.BeginTransaction();
                        var changesCount = LoadEraData(crsCtx, config);
                        // The commit happens only on success; after -1 the transaction is left
                        // uncommitted when the context is disposed, as in the scheduled load.
                        if (changesCount >= 0)
                        {
                            crsCtx.CommitTransaction();
                            logBuilder.Success(changesCount);
                        }
                        else
                        {
                            logBuilder.Fail(crs.Helpers.CrsDataHelper.GetAllMessages());
                        }
                    }
                }
            }
            catch (AggregateException ae)
            {
                crs.Helpers.CrsHelper.WriteEntry(Log, "Ошибка при получении данных с Эра-ремонты \n " + ae.Message);
                // For an AggregateException, each inner message goes on its own line in the event
                // detail.
                crs.Helpers.CrsDataHelper.LogEvent(svcIdentity, CeresModule.SvcId, CeresModule.SvcName,
                "Ошибка при выполнении интеграции с Эра-ремонты \n", string.Join(Environment.NewLine, ae.InnerExceptions.Select(t => t.Message)));
                logBuilder.Fail(crs.Helpers.CrsDataHelper.GetAllMessages());
            }
            catch (Exception ex)
            {
                crs.Helpers.CrsHelper.WriteEntry(Log, "Ошибка при получении данных с Эра-ремонты \n " + ex.Message);
                crs.Helpers.CrsDataHelper.LogEvent(svcIdentity, CeresModule.SvcId, CeresModule.SvcName,
                "Ошибка при выполнении интеграции с Эра-ремонты \n", "");
                logBuilder.Fail(crs.Helpers.CrsDataHelper.GetAllMessages());
            }
            finally
            {
                crs.Helpers.CrsDataHelper.FlushIntegrationLog(logBuilder);
            }
            return false;
        }

        /// <summary>
        /// Uses the configured user and password as handler credentials and a 600-second timeout.
        /// The caller owns the client and disposes it.
        /// </summary>
        public static HttpClient CreateHttpClient(EraIntegrationConfig config)
        {
            var credentials = new NetworkCredential(config.User, config.Password);
            var handler = new HttpClientHandler { Credentials = credentials };
            var client = new HttpClient(handler);
            client.Timeout = TimeSpan.FromSeconds(600);
            return client;
        }


        /// <summary>
        /// Returns the number of wells that LoadWells changed, or -1 if the SafeExecute block or
        /// the logging around it fails. Setting HttpHelper.Uri changes static state that later
        /// calls read.
        /// </summary>
        private static int LoadEraData(CrsContext crsCtx, EraIntegrationConfig config)
        {
            var svcIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var allItems = 0;
            var changeItems = 0;
            try
            {
                HttpHelper.Uri = config.Url;
                var sb = new StringBuilder();

                var status = crs.Helpers.CrsHelper.SafeExecute(() =>
                {

                    // allItems is read before LoadWells, so the message "of N wells" reports the
                    // count from before this load.
                    allItems = GetAllItemsCount(crsCtx);

                    changeItems = LoadWells(crsCtx, config);
                    // LoadEraWells runs after LoadWells on the same context, inside the caller's
                    // transaction.
                    var smbWellsCount = crsCtx.LoadEraWells();
                }, TraceEventType.Verbose, sb);

                var message = status
                    ? $"[Интеграция] справочника по скважинам с Эра-ремонты выполнена успешно (Из {allItems} скважин обновлено {changeItems})."
                    : "[Интеграция] справочника по скважинам с Эра-ремонты выполнена с ошибками.";
                crs.Helpers.CrsDataHelper.LogEvent(svcIdentity, CeresModule.SvcId, CeresModule.SvcName, message,
                    sb.ToString());
                crs.Helpers.CrsHelper.WriteEntry(Log, svcIdentity.Name + " " + message);

                // For example, a successful run with 12 changed wells returns 12, and a failed one
                // returns -1 even when some wells had changed.
                return status ? changeItems : -1;
            }
            catch (Exception ex)
            {
                var message = "[Интеграция] справочника по скважинам с Эра-ремонты выполнена с ошибками.";
                crs.Helpers.CrsDataHelper.LogEvent(svcIdentity, CeresModule.SvcId, CeresModule.SvcName, message + Environment.NewLine + ex,
                    ex.ToString());
                crs.Helpers.CrsHelper.WriteException(Log, ex, TraceEventType.Error, ex.ToString());
            }

            return -1;
        }

        /// <summary>
        /// Lazy iterator: each record is stamped only when the sequence is enumerated, and it is
        /// changed in place rather than copied.
        /// </summary>
        private static IEnumerable<TTable> CheckRecVersions<TTable>(this IEnumerable<TTable> items)
            where TTable : class, IRecVersion
        {
            foreach (var rec in items)
            {
                var recOut = CheckRecVersion(rec);
                yield return recOut;
            }
        }

        /// <summary>
        /// Builds a string from the type name followed by every member value except the version and
        /// audit fields, in accessor order, then stores its CreateUniqueId result as recVersion.
        /// Records with the same data get the same version whatever their audit times.
        /// </summary>
        private static TTable CheckRecVersion<TTable>(TTable item)
            where TTable : class, IRecVersion
        {
            var info = TypeAccessor.GetAccessor(typeof(TTable));
            var skipFields = new[] { nameof(IRecVersion.recVersion), nameof(ITblBase.timeCreation), nameof(ITblBase.creatorName), nameof(ITblBase.timeEditing), nameof(ITblBase.editorName) };
            var sb = new StringBuilder();
            sb.Append(typeof(TTable).Name);
            foreach (var m in info.Members)
            {
                if (skipFields.Contains(m.Name, StringComparer.InvariantCultureIgnoreCase))
                    continue;
                sb.Append(m.GetValue(item));
            }

            item.recVersion = QueryHelper.CreateUniqueId(sb.ToString());
            return item;
        }


        /// <summary> Создание запроса для частичного обновления полей.
        /// </summary>
        /// <param name="nullBehaviors">Обработка null значения входных параметров
        /// </param>
        /// <returns>Выражение для запроса обновления</returns>
        private static Expression<Func<T, T, T>> BuildUpdateExpressionSetter<T>(IDictionary<string, NullBehavior> nullBehaviors) where T : class, IRecVersion, IRecUpdateInfo
        {
            // Produces (t, s) => new T { ... } with one binding for each updatable, non-key column
            // except creatorName and timeCreation. Columns without a nullBehaviors entry take the
            // source value, including null.
            NewExpression newTarget = Expression.New(typeof(T));

            ParameterExpression prmTarget = Expression.Parameter(typeof(T), "t");
            ParameterExpression prmSource = Expression.Parameter(typeof(T), "s");

            var skipMembers = new[] { nameof(IRecUpdateInfo.creatorName), nameof(IRecUpdateInfo.timeCreation) };
            var info = TypeAccessor.GetAccessor<T>();
            var descr = MappingSchema.Default.GetEntityDescriptor(typeof(T));
            var bindings = new List<MemberBinding>();
            foreach (var column in descr.Columns.Where(f => !f.IsPrimaryKey).Where(f => !f.SkipOnUpdate).Where(f => !skipMembers.Contains(f.MemberName)))
            {
                var colName = column.MemberName;
                var member = column.MemberInfo;
                if (nullBehaviors != null && nullBehaviors.TryGetValue(colName, out var nullBehavior))
                {
                    // Ignore adds no binding, so that column is left out of the update.
                    if (nullBehavior == NullBehavior.Ignore)
                    {
                    }
                    else if (nullBehavior == NullBehavior.IgnoreNull)
                    {
                        var exSrcProp = Expression.Property(prmSource, colName);
                        var exTrgProp = Expression.Property(prmTarget, colName);
                        // With IgnoreNull, a source that holds the type default keeps the target
                        // value; any other source value is written. For example, a target of 3
                        // with a source of null keeps 3, and with a source of 5 gives 5.
                        var exCondEq = Expression.Equal(exSrcProp, Expression.Default(column.MemberType));
                        // Picks the target value when the source equals default(T) for the column
                        // type, so a 0 in a non-nullable int column is ignored as well.
                        var exConId = Expression.Condition(exCondEq, exTrgProp, exSrcProp);

                        MemberAssignment bind = Expression.Bind(member, exConId);
                        bindings.Add(bind);
                    }
                    else
                        throw new NotImplementedException(nullBehavior.ToString());
                }
                else
                {
                    MemberAssignment bind = Expression.Bind(member, Expression.Property(prmSource, colName));
                    bindings.Add(bind);
                }
            }

            MemberInitExpression initializer = Expression.MemberInit(newTarget, bindings.ToArray());

            // The parameter order is target then source, matching the names t and s used in the
            // condition above.
            Expression<Func<T, T, T>> expr = Expression.Lambda<Func<T, T, T>>(initializer, new[] { prmTarget, prmSource });

            return expr;
        }
    }
}
