/*
 * Entry point that hands a single Service1 instance to the Windows service control manager.
 */
using System.ServiceProcess;

namespace ClientProxyService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new Service1() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
