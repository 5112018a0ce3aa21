using System.ServiceProcess;

namespace EpisodeJSONRPCService {
  static class Program {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static void Main() {
      ServiceBase[] ServicesToRun;
      ServicesToRun = new ServiceBase[] {
            new Service1()
        };
      // Blocks until the service stops; the service manager must launch this.
      ServiceBase.Run(ServicesToRun);
    }
  }
}
