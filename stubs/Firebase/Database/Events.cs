// Stand-in for the Firebase SDK (Firebase.Database): listener event arguments, the error they may carry, and the exception for bad paths and values.
using System;

namespace Firebase.Database
{
    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public ValueChangedEventArgs(DatabaseError error)
        {
            DatabaseError = error;
        }

        public DataSnapshot Snapshot { get; private set; }
        public DatabaseError DatabaseError { get; private set; }
    }

    public class ChildChangedEventArgs : EventArgs
    {
        public ChildChangedEventArgs(DataSnapshot snapshot, string previousChildName)
        {
            Snapshot = snapshot;
            PreviousChildName = previousChildName;
        }

        public ChildChangedEventArgs(DatabaseError error)
        {
            DatabaseError = error;
        }

        public DataSnapshot Snapshot { get; private set; }
        public string PreviousChildName { get; private set; }
        public DatabaseError DatabaseError { get; private set; }
    }

    /// <summary>Listeners here never fail (no rules, no network), so no event carries one; kept for the handlers' checks.</summary>
    public sealed class DatabaseError
    {
        public DatabaseError(int code, string message, string details)
        {
            Code = code;
            Message = message;
            Details = details;
        }

        public int Code { get; private set; }
        public string Message { get; private set; }
        public string Details { get; private set; }

        public override string ToString()
        {
            return "DatabaseError: " + Message;
        }
    }

    public class DatabaseException : Exception
    {
        public DatabaseException(string message) : base(message)
        {
        }
    }
}
