/*
 * Describes one processed object; engines raise it, and Controller inserts it into the current
 * report task unless the task's error limit has been passed.
 */
namespace FunctionNano
{
    using System;

    public class InsertItemsIntoReportEventArgs : EventArgs
    {
        private readonly DateTime _dt;
        private readonly bool _isSubTask;
        private readonly string _objectName;
        private readonly string _result;
        private readonly long _size;
        private readonly int _diskId;

        /// <summary>
        /// The timestamp is taken when this object is created, not when the report row is written.
        /// Without a disk id, the disk is marked as not defined.
        /// </summary>
        public InsertItemsIntoReportEventArgs(string objectName, long size, string result)
        {
            _objectName = objectName;
            _size = size;
            _dt = DateTime.Now;
            _result = result;
            _isSubTask = false;
            _diskId = Constants.DISKID_NOT_DEFINED;
        }

        /// <summary>
        /// Same as the first constructor, but records the given disk id for the report object.
        /// </summary>
        public InsertItemsIntoReportEventArgs(string objectName, long size, string result, int diskId)
        {
            _objectName = objectName;
            _size = size;
            _dt = DateTime.Now;
            _result = result;
            _isSubTask = false;
            _diskId = diskId;
        }

        public DateTime DateTime
        {
            get { return _dt; }
        }

        /// <summary>
        /// Both constructors set this to false, so every instance describes a top-level object,
        /// never a sub-task.
        /// </summary>
        public bool IsSubTask
        {
            get { return _isSubTask; }
        }

        public string ObjectName
        {
            get { return _objectName; }
        }

        public int DiskId
        {
            get { return _diskId; }
        }

        public string Result
        {
            get { return _result; }
        }

        public long Size
        {
            get { return _size; }
        }
    }
}
