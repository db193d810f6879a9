using System;
using Get.Component.JsonConfig.Abstractions;
using Resto.Front.Api;

namespace ObriRel.MarkingExternalOperation.Configuration;

// поскольку плагин Resto не имеет унифицированного интерфейса логирования, а только серию перегрузок методов,
// оборачиваем его в класс с наследованием интерфейса из библиотеки конфигурации, которая у нас есть, 
// чтобы логирование работало в формате ILog : IConfigLoger
public class ConfigLogWrapper(ILog log) : IConfigLogger
{
    /// <summary>
    /// Forwards each call unchanged to the Resto log so the configuration library can write to it.
    /// </summary>
    public void Info(string message) => log.Info(message);

    public void Warn(string message) => log.Warn(message);

    public void Error(string message) => log.Error(message);

    public void Error(string message, Exception exception) => log.Error(message, exception);
}
