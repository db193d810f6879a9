using System;

namespace Get.Component.KioskExternalOperations;

/// <summary>
/// Hook used to build instances of types that implement the operation interfaces. It can be null
/// when no factory has been assigned.
/// </summary>
public static class ExternalOperationInstanceFactory
{
    /// <summary>
    /// Создает экземпляры классов, реализующих Briraria интерфейсы
    /// Это позволяет, например, делегировать создание классам регистраторов зависимостей, которые создают экземпляры с учетом имеющихся зависимостей
    /// </summary>
    public static Func<Type, object?>? CreateInstance { get; set; }
}
