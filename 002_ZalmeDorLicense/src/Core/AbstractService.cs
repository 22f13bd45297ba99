using System;

namespace ZalmeDor.Core.Services
{
    /// <summary>
    /// Base of a service that is initialised before use and unloaded when done.
    /// </summary>
    public abstract class AbstractService : IDisposable
    {
        protected bool m_isInitialize = false;

        public abstract void InitializeService();

        public virtual void UnloadService()
        {
            m_isInitialize = false;
        }

        public virtual void Dispose()
        {
            UnloadService();
        }
    }
}
