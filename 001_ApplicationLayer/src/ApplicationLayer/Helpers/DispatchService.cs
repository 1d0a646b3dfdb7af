using Newtonsoft.Json;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Extensions;
using System;
using System.Windows;
using System.Windows.Threading;

#region Dispatcher
namespace PrilaDex.JPK.ApplicationLayer.Helpers
{
    /// <summary>
    /// Runs the action synchronously. Off the UI thread it goes through the application dispatcher.
    /// With no Application, or already on the UI thread, a dispatcher set in DispatcherTool is used
    /// if present; otherwise the action runs on the caller.
    /// </summary>
    public static class DispatchService
    {
        /// <summary>
        /// Metoda do uruchominia przekazanej akcji w kontekście UI thread
        /// </summary>
        /// <param name="action">Akcja/blok kodu,, które mają być wykonane w kontekście UI projektu</param>
        public static void Invoke(Action action)
        {
            // pobranie obiektu diapatchera wątku UI 
            Dispatcher dispatchObject = (System.Windows.Application.Current == null)
                ? null
                : System.Windows.Application.Current.Dispatcher;

            /*
                1. Sprawdzamy czy wątek jest null lub czy mamy dostęp uruchomienia kodu w tym wątku
                2. Od razu uruchamiamy akcje, bez konieczności używania metody Dispatcher.Invoke
             */
            if (dispatchObject == null || dispatchObject.CheckAccess())
            {
                // Jeżeli dispatcher jest ustawiony wykorzystujemy jego akcje
                if (DispatcherTool.GetDispatcher() != null)
                {
                    // A dispatcher set through DispatcherTool takes precedence even on the UI
                    // thread.
                    DispatcherTool.GetDispatcher().Invoke(action);
                    return;
                }

                // wykonujemy akcje
                action();

                // niczego nie zwracamy
                return;
            }

            //W przypadku gdy powyższe warunki nie zostaną spełnione, metoda sama wykona action w kontekście wątku UI
            dispatchObject.Invoke(action);
        }

    }
}
#endregion

#region Dispatcher -Tool
namespace PrilaDex.JPK.ApplicationLayer.Helpers
{
    /// <summary>
    /// Holds an optional dispatcher that DispatchService uses instead of direct execution. The lock
    /// covers only Initialize and Deinitialize; GetDispatcher reads without it.
    /// </summary>
    public static class DispatcherTool
    {
        private static Dispatcher dispatcher = null;

        private static object lockObj = new object();

        public static void Initialize(Dispatcher dispatcher)
        {
            lock (lockObj)
            {
                DispatcherTool.dispatcher = dispatcher;
            }
        }

        /// <summary>
        /// After clearing, DispatchService runs the action directly when there is no application
        /// dispatcher or it is already on that thread.
        /// </summary>
        public static void Deinitialize()
        {
            lock (lockObj)
            {
                dispatcher = null;
            }
        }

        public static Dispatcher GetDispatcher()
        {
            return DispatcherTool.dispatcher;
        }
    }
}
#endregion
