// Stand-in for the point-of-sale host's plug-in API (Resto.Front.Api): only the types and members
// that the plug-in calls. The real SDK ships with the host program, which no registry serves.
using System;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable { }

    public static class PluginContext
    {
        public static IOperationService Operations { get; private set; }
        public static INotificationService Notifications { get; private set; }
        public static ILog Log { get; private set; }

        /// <summary>The host's side sets its services here before it creates a plug-in.</summary>
        public static void Initialize(IOperationService operations, INotificationService notifications, ILog log)
        {
            Operations = operations;
            Notifications = notifications;
            Log = log;
        }
    }

    public interface IOperationService
    {
        ICredentials AuthenticateByPin(string pin);
        IEditSession CreateEditSession();
        IDeliveryOrder GetDeliveryOrderById(Guid id);
        void SubmitChanges(ICredentials credentials, IEditSession editSession);
        void AddNotificationMessage(string message, string source);
        void AddErrorMessage(string message, string source);
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception exception);
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>Metadata only: the host checks the licence for the module; this stand-in grants nothing.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public enum EntityEventType { Added, Updated }

    public sealed class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity, EntityEventType eventType) { Entity = entity; EventType = eventType; }
        public T Entity { get; }
        public EntityEventType EventType { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrderType
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IDeliveryOrder
    {
        Guid Id { get; }
        int Number { get; }
        IOrderType OrderType { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials { }
}

namespace Resto.Front.Api.Exceptions
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message) { }
    }

    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.Editors
{
    public interface IEditSession
    {
        void SetDeliveryConfirmed(IDeliveryOrder order);
        void ChangeDeliveryConfirmTime(DateTime confirmTime, IDeliveryOrder order);
    }
}
