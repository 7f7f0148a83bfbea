// Stand-in for the ERP's sync framework (Fennotor.Sync): only the members the plug-in calls, plus
// what the ERP's sync service does itself (StartSync, Sync, and the Message and Progress events).
using System;
using System.Collections.Generic;
using Fennotor.Interop.UniV3.UserConnections;

namespace Fennotor.Sync
{
    public interface ISyncSettingProvider
    {
    }

    public interface ISyncManager
    {
        int[] GetSupportedSyncHandlerTypes();
        ISyncHandler GetSyncRegisterHandler(int type);
    }

    public interface ISyncHandler : IDisposable
    {
        int Type { get; }
        event Action<string> Message;
        event EventHandler<SyncProgressEventArgs> Progress;
        SyncRegisterResult Sync(SyncRegisterArgs args);
    }

    public interface IProjectSyncHandler : ISyncHandler
    {
    }

    public abstract class SyncManager : ISyncManager
    {
        public IUniClientConnection Connection { get; protected set; }
        public string ConnectionInfo { get; protected set; }

        protected SyncManager()
        {
        }

        protected SyncManager(ISyncSettingProvider syncSettingProvider, IUniClientConnection connection, string connectionInfo)
        {
            Connection = connection;
            ConnectionInfo = connectionInfo;
        }

        public abstract int[] GetSupportedSyncHandlerTypes();
        public abstract ISyncHandler GetSyncRegisterHandler(int type);
        protected abstract bool SyncStarting();

        /// <summary>The sync service calls this once before it runs the handlers.</summary>
        public bool StartSync()
        {
            return SyncStarting();
        }
    }

    public abstract class SyncHandler : ISyncHandler
    {
        public ISyncManager SyncManager { get; private set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public abstract int Type { get; }

        public event Action<string> Message;
        public event EventHandler<SyncProgressEventArgs> Progress;

        protected SyncHandler(ISyncManager syncManager)
        {
            SyncManager = syncManager;
        }

        public SyncRegisterResult Sync(SyncRegisterArgs args)
        {
            return DoSync(args);
        }

        protected abstract SyncRegisterResult DoSync(SyncRegisterArgs args);

        protected void OnMessage(string message)
        {
            Message?.Invoke(message);
        }

        protected void OnProgress(SyncProgressEventArgs e)
        {
            Progress?.Invoke(this, e);
        }

        public virtual void Dispose()
        {
        }
    }

    public class SyncRegisterArgs
    {
        public DateTime? LastChange { get; set; }
    }

    public class SyncRegisterResult
    {
        public SyncHandlerStatus Status { get; set; }
        public string StatusDescription { get; set; }
        public IList<SyncRecordResult> RecordResults { get; set; }
        public DateTime? LastChange { get; set; }
    }

    public class SyncRecordResult
    {
        public SyncHandlerStatus Status { get; set; }
    }

    public enum SyncHandlerStatus
    {
        Ok,
        Success,
        Failed,
        Error
    }

    public class SyncProgress
    {
        private readonly string text;

        public SyncProgress(int step, int steps, int record, int records, string text)
        {
            this.text = record + "/" + records + " " + text;
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class SyncProgressEventArgs : EventArgs
    {
        public SyncProgressEventArgs(SyncProgress progress)
        {
            Progress = progress;
        }

        public SyncProgress Progress { get; private set; }
    }

    public class SyncHandlerTypeNotSupportedException : Exception
    {
    }
}
