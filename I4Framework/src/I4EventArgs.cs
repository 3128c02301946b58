using System;

namespace I4Framework
{
    /// <summary>A framework event: the status it reports (the object it carries is read by no caller).</summary>
    public class I4EventArgs : EventArgs
    {
        public I4EventArgs(Define.Status status, object data)
        {
            Status = status;
        }

        public Define.Status Status { get; private set; }
    }
}
