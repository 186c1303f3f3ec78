namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
    using System;
    using System.Collections.Generic;
    using NotificationManager;

    public class Retry
    {
        /// <summary>
        /// Wrapper for callers with no return value. It passes through to the generic overload
        /// unchanged.
        /// </summary>
        public static void Do<PayLoadType>(Action action, TimeSpan retryInterval,PayLoadType payLoad, int retryCount = 1)
        {
            Do<object,PayLoadType>(() =>
                {
                    action();
                    return null;
                },retryInterval, payLoad,retryCount);
        }

        /// <summary>
        /// Each attempt publishes the payload and then invokes the action, whose result is
        /// returned; if every attempt fails, an AggregateException is thrown. A sleep follows each
        /// failure only.
        /// A retryCount of zero or less means no attempt, and an empty AggregateException is
        /// thrown.
        /// </summary>
        public static T Do<T,PayLoadType>(Func<T> action, TimeSpan retryInterval, PayLoadType payLoad, int retryCount = 1)
        {
            var exceptions = new List<Exception>();

            for (int retry = 0; retry < retryCount; retry++)
            {
                try
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::Retry:Do<T, PayLoadType>(Func<T> action, TimeSpan retryInterval, PayLoadType payLoad, int retryCount = 1) : Retry to Publish");
                    
                    NotificationManager.NotificationManagerInstance.Publish<PayLoadType>(payLoad);
                    
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Information, "Begin::Retry:Do<T, PayLoadType>(Func<T> action, TimeSpan retryInterval, PayLoadType payLoad, int retryCount = 1) : Retry to Publish");
                    return action();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                    System.Threading.Thread.Sleep(retryInterval);
                }
            }

            throw new AggregateException(exceptions);
        }
    }
}
