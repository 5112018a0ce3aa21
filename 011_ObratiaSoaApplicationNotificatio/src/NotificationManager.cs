/*
 * Keeps one shared, lock-guarded registry of notification objects keyed by the compile-time type
 * argument, so an object added as T is fetched by asking for the same T.
 */
using System;
using System.Collections.Generic;

using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Soa.Application.Notifications
{
    public class NotificationManager
    {
        public static NotificationManager Instance = new NotificationManager();

        private readonly object criticalSection = new object();

        private Dictionary<Type, object> notifications = new Dictionary<Type, object>( );

        private NotificationManager( )
        {
        }

        public void AddNotification<T>( T notification )
        {
            if ( notification == null )
            {
                Logger.LogWithStackTrace( Logger.LogLevel.DEBUG, this, "Null Argument Detected (notificationService): " );
                throw new ArgumentNullException( "notificationService" );
            }

            // Dictionary.Add throws ArgumentException if an object is already registered under T.
            lock ( criticalSection ) notifications.Add( typeof( T ), notification );
        }

        public T GetNotification<T>()
        {
            lock ( criticalSection )
            {
                object notification = null;
                notifications.TryGetValue( typeof( T ), out notification );
                // A missing entry yields null for reference types, but for a value type T,
                // unboxing null throws.
                return (T) notification;
            }
        }
    }
}
