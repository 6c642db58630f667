/*
 * Reads of the last-update timestamp and of the dictionary data image return their results through
 * callbacks. Writes also report through a callback, passing success as a bool. ITimestamp offers
 * synchronous availability and value reads.
 */
using System;
using System.Collections.Generic;

namespace Galnovia.dataSynchro
{
    public interface IExternalStorage
    {
        bool IsExternalStorageAvailable();
        void GetLastUpdateTimestamp(Action<long> onTimestampReceived);
        void GetAppDataImage(Action<Dictionary<string, object>> onAppDataImageReceived);
        void SetAppDataImage(Dictionary<string, object> dataImage, long timestamp, Action<bool> onAppDataImageSet);
    }

    public interface ITimestamp
    {
        bool IsTimestampAvailable();
        long GetTimestamp();
    }
}
