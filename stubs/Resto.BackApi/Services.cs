// Stand-in for the back-office program's server client and common helpers (see README, stubs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Resto.Data;
using Resto.Framework.Data;

namespace Resto.BackApi.Core
{
    /// <summary>A call to the server, made when AsyncCallHelper runs it.</summary>
    public class ServiceCall<T>
    {
        private readonly Func<T> _run;
        public ServiceCall(Func<T> run) { _run = run; }
        public T Run() => _run();
    }

    public class FrontUpdateService
    {
        /// <summary>Stores the plugin settings records (the front stand-in reads the same records).</summary>
        public ServiceCall<object> UpdatePluginSettings(List<ByValue<PluginSettings>> settings)
            => new ServiceCall<object>(() =>
            {
                EntityManager.INSTANCE.WritePluginSettings(settings.Select(s => s.Value).ToList());
                return null;
            });
    }

    public static class ServiceClientFactory
    {
        public static FrontUpdateService FrontUpdateService { get; } = new FrontUpdateService();
    }

    /// <summary>Runs a server call and returns its result (here at once, on the calling thread).</summary>
    public class AsyncCallHelper<T>
    {
        public T Call(ServiceCall<T> call) => call.Run();
    }
}

namespace Resto.Common
{
    public class CompanySetup
    {
        public static CompanySetup INSTANCE => new CompanySetup();
        /// <summary>The department this back office works for (BackData.json).</summary>
        public Department Department => EntityManager.INSTANCE.Data.Department;
    }
}

namespace Resto.Framework.Common
{
    public static class LogAccessor
    {
        public static log4net.ILog GetLogger<T>() => log4net.LogManager.GetLogger(typeof(T));
    }

    public static class CommonExtensions
    {
        public static bool IsNullOrWhiteSpace(this string s) => string.IsNullOrWhiteSpace(s);
        public static bool NotIn<T>(this T item, IEnumerable<T> items) => !items.Contains(item);
        public static void AddRange<T>(this BindingList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items.ToList()) list.Add(item);
        }
        public static int RemoveAll<T>(this BindingList<T> list, Predicate<T> match)
        {
            var removed = list.Where(i => match(i)).ToList();
            foreach (var item in removed) list.Remove(item);
            return removed.Count;
        }
    }
}

namespace GuiCommon
{
    public static class ListExtensions
    {
        /// <summary>Sorts the list in place by a key.</summary>
        public static void Sort<T, TKey>(this List<T> list, Func<T, TKey> key)
        {
            var sorted = list.OrderBy(key).ToList();
            list.Clear();
            list.AddRange(sorted);
        }
    }
}
