/*
 * Adds a GetCredentials extension that authenticates the plugin user with a fixed PIN. It rejects
 * a null service and logs a hint before passing an AuthenticationException on to the caller.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;

namespace LormeDor.Front.Plugin.DeliverConfirm.Extension
{
    public static class ExOperationService
    {
        private const string Pin = "<plugin-user-pin>";

        public static ICredentials GetCredentials(this IOperationService operationService)
        {
            if (operationService == null)
            {
                throw new ArgumentNullException(nameof(operationService));
            }

            try
            {
                return operationService.AuthenticateByPin(Pin);
            }
            catch (AuthenticationException)
            {
                PluginContext.Log.Warn("Cannot authenticate. Check pin for plugin user.");
                // Rethrown to the caller; in TryEditDelivery this is not
                // EntityAlreadyInUseException, so the order is dropped.
                throw;
            }
        }
    }
}
