/*
 * Keeps a registry of external operations that other plugins publish through
 * PluginContext.Operations, and dispatches calls to them. Each platform tuple carries a license
 * module id, a plugin id and an operation name. AddExternalOperations keeps only names listed in
 * ExternalOperationsNames, recording operation name → plugin ids and plugin id → module id.
 * CallExternalOperation wraps a request in an envelope with a fresh correlation Guid, sends it as
 * bytes and unpacks a JSON response envelope, and CallExternalOperationList sends one request to
 * every plugin of an operation. The parameterless constructor also starts a timer that prunes and
 * refreshes the registry, and CheckExternalOperations rescans on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.ExternalOperations.Helpers;
using Get.Component.ExternalOperations.Models;
using Get.Component.KioskExternalOperations.Models.Common;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace Get.Component.KioskExternalOperations.Handlers
{
    public class BrirariaSender : IDisposable
    {
        /// <summary>
        /// Maps an operation name to the ids of plugins that registered it. It is also the lock
        /// object: AddExternalOperations and the timer callback both lock on it before changing the
        /// registry.
        /// </summary>
        protected internal Dictionary<string, List<string>> ExternalServices { get; } = new Dictionary<string, List<string>>();
        /// <summary>
        /// Every plugin id added by AddExternalOperations. The pruning in
        /// OnExternalOperationChanged does not touch this list, so an id stays here after its
        /// plugin unregisters.
        /// </summary>
        internal List<string> ExternalPluginsOperations { get; } = new List<string>();
        /// <summary>
        /// Maps a plugin id to its license module id.
        /// </summary>
        internal Dictionary<string, int> ExternalPluginsModuleIdByServiceName { get; } = new Dictionary<string, int>();

        private readonly Timer _checkExternalOperationChanged;
        /// <summary>
        /// Time of the last scan, set at construction and after each scan by
        /// CheckExternalOperations; the hour delay is measured from it.
        /// </summary>
        private DateTime _timeOfLastCheckExternalOperations;

        /// <summary>
        /// Operation names this sender accepts; tuples with any other name are dropped in
        /// AddExternalOperations.
        /// </summary>
        internal IReadOnlyList<string> ExternalOperationsNames { get; }

        public BrirariaSender()
        {
            // The timer fires at once and then every 30 s on a thread-pool thread. It changes the
            // same dictionaries as Init, so both take the lock on ExternalServices.
            _checkExternalOperationChanged = new Timer(OnExternalOperationChanged, null, TimeSpan.Zero,
                TimeSpan.FromSeconds(30));
            // Init scans right after this, so starting the clock here makes a plain
            // CheckExternalOperations call do nothing until the delay has passed.
            _timeOfLastCheckExternalOperations = DateTime.Now;
            ExternalOperationsNames = GetAvailableExternalOperationsNames();
            Init();
        }

        public BrirariaSender(List<string> externalOperations)
        {
            // This path creates no timer, so there is no periodic refresh, and the given list
            // replaces the reflected constant names. The last-check time stays at
            // DateTime.MinValue, so the first plain CheckExternalOperations call always rescans.
            ExternalOperationsNames = externalOperations;
            Init();
        }

        /// <summary>
        /// True while the operation name is a key in ExternalServices; the timer removes the key
        /// once its last plugin goes away.
        /// </summary>
        protected bool ProviderHasOperationByName(string externalOperationName)
        {
            return ExternalServices.ContainsKey(externalOperationName);
        }

        public void CheckExternalOperations(short checkExternalOperationsHoursDelay = 1, string externalPluginName = "", bool immediately = false)
        {
            // A named plugin that was already seen returns at once, even when immediately is set,
            // so naming a known plugin never rescans.
            if (!string.IsNullOrWhiteSpace(externalPluginName) && ExternalPluginsOperations.Contains(externalPluginName))
            {
                return;
            }
            
            // Each check asks the platform for the full current list of published operations.
            var operations = PluginContext.Operations.GetExternalOperations().ToList();
            
            if (!string.IsNullOrWhiteSpace(externalPluginName))
            {
                // Item2 is the plugin id, so only that plugin's tuples are added, and the hour
                // delay does not apply.
                operations = operations.Where(x => x.Item2 == externalPluginName).ToList();
            }
            else if (!immediately)
            {
                // Without a plugin name or the immediately flag, a rescan is skipped until
                // checkExternalOperationsHoursDelay hours have passed. For example, with the
                // default of 1 and a last check at 10:00, calls before 11:00 return at once.
                if (_timeOfLastCheckExternalOperations.AddHours(checkExternalOperationsHoursDelay) > DateTime.Now)
                {
                    return;
                }
            }
            
            AddExternalOperations(operations);
            
            // The timestamp is also updated after a named scan, so a plugin-specific scan restarts
            // the hour window for plain calls too.
            _timeOfLastCheckExternalOperations = DateTime.Now;
        }

        public IEnumerable<TItem> CallExternalOperationList<TRequest, TItem>(TRequest request, string operation)
        {
            var result = new List<TItem>();
            
            // An operation that is not registered becomes an empty list, which the early return
            // below handles.
            var services = ExternalServices.TryGetValue(operation, out var externalServices)
                ? externalServices
                : new List<string>();

            if (!services.Any())
            {
                PluginContext.Log.Error($"Could`t call external operation {operation} because no one service registered it.");
                return result;
            }

            foreach (var service in services)
            {
                // needThrowException keeps its default of true, so an exception from one plugin
                // stops the loop and discards the results gathered so far. A null list from a
                // plugin is skipped.
                var resultElements = CallExternalOperation<TRequest, List<TItem>>(service, request, operation);
                if (resultElements != null)
                {
                    result.AddRange(resultElements);
                }
            }

            // The whole merged list is serialized into the log on every call.
            PluginContext.Log.Info($"External operation {operation} result: {JsonConvert.SerializeObject(result)}");
            
            return result;
        }

        public Response CallExternalOperation<Request, Response>(string externalServiceName, Request request,
            string operation, bool needThrowException = true)
        {
            // Plugin ids are matched to externalServiceName ignoring case, and the stored spelling
            // is what gets sent.
            var service = ExternalServices.TryGetValue(operation, out var services)
                ? services.FirstOrDefault(h => h.Equals(externalServiceName, StringComparison.OrdinalIgnoreCase))
                : null;
            // For getImage (an exact, case-sensitive match) the requested name is ignored and the
            // first plugin registered for it is used. For example, a call naming plugin B still
            // goes to A if A registered first.
            if (string.Equals(operation, "getImage"))
            {
                service = ExternalServices.TryGetValue(operation, out services)
                    ? services.FirstOrDefault()
                    : null;
            }

            // This throw sits outside the try, so needThrowException cannot suppress a missing
            // registration.
            if (string.IsNullOrEmpty(service))
            {
                var message =
                    $"Could`t call external operation, external plugin {externalServiceName} doesn't registered operation {operation}";
                PluginContext.Log.Error(message);
                throw new ExternalOperationException(message);
            }

            // The new Guid is the correlation id that ties together the log lines of one call.
            var requestToSend = new ExternalOperationRequest<Request>(Guid.NewGuid(), request);
            PluginContext.Log.Info($"Calling {service} for {operation} operationId {requestToSend.CorrelationId}");
            
            try
            {
                var serialized = ByteConvertHelper.ConvertToByteArray(requestToSend);
                // GetExternalLicenseModuleId gives 0 for a plugin with no recorded module id.
                var result = PluginContext.Operations.CallExternalOperation(GetExternalLicenseModuleId(service), service, operation, serialized, null);

                // The reply bytes are read as UTF-8 JSON. A null reply or a null deserialized
                // envelope fails here or at IsSuccess and ends in the general catch as
                // InternalError.
                var response =
                    JsonConvert.DeserializeObject<ExternalOperationResponse<Response>>(Encoding.UTF8.GetString(result));
                if (response.IsSuccess)
                {
                    return response.Value;
                }
                
                PluginContext.Log.Error($"Could`t call external operation {service} {operation} operationId {requestToSend.CorrelationId}\n{response.Error.Message}");
                // The plugin's own error object is rethrown. If it is an
                // ExternalOperationException, it reaches the first catch below.
                throw response.Error;
            }
            catch (ExternalOperationException e)
            {
                // With needThrowException false, an ExternalOperationException is swallowed and
                // execution falls through to default(Response).
                if (needThrowException)
                {
                    throw e;
                }
            }
            catch (Exception e)
            {
                // Any other failure, such as serialization, the platform call or malformed JSON,
                // is wrapped as InternalError and rethrown whatever needThrowException says.
                var message = $"Could`t call external operation {service} {operation} operationId {requestToSend.CorrelationId}";
                PluginContext.Log.Error(message, e);
                throw new ExternalOperationException((short)ExternalOperationExceptionCode.InternalError, e);   
            }

            // Reached only when an ExternalOperationException was swallowed above; for a
            // reference-type Response this is null.
            return default(Response);
        }

        public void Dispose()
        {
            _checkExternalOperationChanged.Dispose();
        }
        
        /// <summary>
        /// Timer callback: reconciles the registry with what the platform reports now, then adds
        /// any new entries.
        /// </summary>
        private void OnExternalOperationChanged(object args)
        {
            try
            {
                // Held for the whole reconcile, so AddExternalOperations runs from Init or
                // CheckExternalOperations wait for it. AddExternalOperations takes this same lock
                // again inside, which Monitor allows on the same thread.
                lock (ExternalServices)
                {
                var pluginsExternalOperations = PluginContext.Operations.GetExternalOperations();
                
                // A null or empty report leaves the registry as it is rather than clearing it.
                if (pluginsExternalOperations == null || !pluginsExternalOperations.Any())
                {
                    return;
                }
                
                // Item3 is the operation name and Item2 the plugin id. For example, tuples
                // (1,A,pay) and (2,B,pay) give pay → {A,B}.
                var actualExternalOperationServices =
                    pluginsExternalOperations.GroupBy(x => x.Item3)
                        .ToDictionary(g => g.Key, g => new HashSet<string>(g.Select(op => op.Item2)));

                var operationsForRemove = new List<string>();

                // ToList takes a snapshot, and whole-operation removals are collected and applied
                // after the loop, because a Dictionary must not change while it is being
                // enumerated.
                foreach (var kv in ExternalServices.ToList())
                {
                    var operationName = kv.Key;
                    var externalServices = kv.Value;
                    if (!actualExternalOperationServices.TryGetValue(operationName,
                        out var actualServices))
                    {
                        operationsForRemove.Add(operationName);
                        
                        PluginContext.Log.Info(
                            $"Removing external operation {operationName}, no one service registered it.");
                        continue;
                    }

                    var serviceNamesForRemove = externalServices.Where(s => !actualServices.Contains(s));

                    // ToList runs the lazy query before Remove edits the list it reads.
                    foreach (var serviceName in serviceNamesForRemove.ToList())
                    {
                        externalServices.Remove(serviceName);
                        
                        PluginContext.Log.Info(
                            $"Removing service {serviceName} from operation {operationName}, because it unregistered.");
                    }

                    // An operation whose last plugin was just removed is dropped as a key, so
                    // ProviderHasOperationByName stops reporting it.
                    if (!externalServices.Any())
                    {
                        operationsForRemove.Add(operationName);
                        
                        PluginContext.Log.Info(
                            $"Removing external operation {operationName}, because no services registered it anymore.");
                    }
                }

                foreach (var operation in operationsForRemove)
                {
                    ExternalServices.Remove(operation);
                }

                // Re-adding after pruning picks up newly published operations; plugins already
                // listed are skipped as duplicates.
                AddExternalOperations(pluginsExternalOperations.ToList());
                }
            }
            catch (Exception e)
            {
                // Every error is logged here, so no exception leaves the timer callback.
                PluginContext.Log.Error("Got error in OnExternalOperationChanged", e);
            }
        }

        private void Init()
        {
            var operations = PluginContext.Operations.GetExternalOperations().ToList();
            AddExternalOperations(operations);
            PluginContext.Log.Info($"External operation sender version is: {Assembly.GetExecutingAssembly().GetName().Version}");
        }

        private void AddExternalOperations(
            List<ValueTuple<int, string, string>> pluginsExternalOperations)
        {
            // The lock covers the whole brace-less foreach that follows.
            lock (ExternalServices)
            foreach (var plugin in pluginsExternalOperations.Where(plugin => ExternalOperationsNames.Contains(plugin.Item3)))
            {
                var licenseModuleId = plugin.Item1;
                var pluginId = plugin.Item2;
                var serviceName = plugin.Item3;
                if (!ExternalServices.ContainsKey(serviceName))
                {
                    ExternalServices[serviceName] = new List<string>();
                }

                // A plugin already listed for this operation is skipped, so repeated scans never
                // add it twice.
                if (ExternalServices[serviceName].Contains(pluginId))
                {
                    continue;
                }

                if (!ExternalPluginsOperations.Contains(pluginId))
                {
                    ExternalPluginsOperations.Add(pluginId);
                }

                ExternalServices[serviceName].Add(pluginId);
                PluginContext.Log.Info(
                    $"Adding external processor for {serviceName} from {pluginId}[{licenseModuleId}].");

                // Only the first module id seen for a plugin is kept; later tuples with a
                // different id leave it unchanged.
                if (ExternalPluginsModuleIdByServiceName.ContainsKey(pluginId))
                {
                    continue;
                }

                ExternalPluginsModuleIdByServiceName.Add(pluginId, licenseModuleId);
            }
        }

        private int GetExternalLicenseModuleId(string externalServiceName)
        {
            // An unknown plugin maps to 0, which is passed to the platform as is.
            return ExternalPluginsModuleIdByServiceName.TryGetValue(externalServiceName, out var operationLicenseModuleId)
                ? operationLicenseModuleId
                : 0;
        }

        private IReadOnlyList<string> GetAvailableExternalOperationsNames()
        {
            // Collects the values of the public const string fields of ExternalOperationNames.
            // IsLiteral together with !IsInitOnly selects const fields and leaves out static
            // readonly ones.
            return typeof(ExternalOperationNames)
                .GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsLiteral && !f.IsInitOnly && f.FieldType == typeof(string))
                .Select(f => (string)f.GetRawConstantValue())
                .ToList();
        }
    }
}
