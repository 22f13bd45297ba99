using System;
using System.ServiceProcess;

namespace zenviFen
{
    /// <summary>
    /// The capture service: OnStart starts an Engine and OnStop stops it.
    /// </summary>
    public class zenviFenService : ServiceBase
    {
        private Engine m_Engine = null;

        public zenviFenService()
        {
            ServiceName = "zenviFen";
        }

        protected override void OnStart(string[] args)
        {
            m_Engine = new Engine();
            m_Engine.Start();
        }

        protected override void OnStop()
        {
            m_Engine.Stop();
            m_Engine.Dispose();
            m_Engine = null;
        }

        /// <summary>
        /// Runs the service for the service manager, or with /console in the foreground until
        /// standard input ends.
        /// </summary>
        static void Main(string[] args)
        {
            zenviFenService service = new zenviFenService();
            if (args.Length > 0 && args[0] == "/console")
            {
                service.OnStart(args);
                Console.In.ReadToEnd();
                service.OnStop();
            }
            else
            {
                ServiceBase.Run(service);
            }
        }
    }
}
