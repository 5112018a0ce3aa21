using System;
using Obratia.Outrun.Utilities.LocalSystem;
using Xunit;

namespace Obratia.Tests
{
    /// <summary>
    /// The GUI's start-up (App, a WPF Application) and its preferences and cluster commands
    /// (ControlInterfaceManager.SendCommand, ClientProxyDataProvider.SendCommandSync name MessageBox)
    /// cannot run under Mono; what App's single-instance check rests on can.
    /// </summary>
    public class ShellTests
    {
        [Fact]
        public void ASecondCopyFindsTheFirstRunningAndReadsTheWindowHandleItLeft()
        {
            string name = "ShellTests" + Guid.NewGuid().ToString("N");
            string key = "windowHandle" + name;
            var first = new RunOnce();
            Assert.Equal(RunOnce.Result.AppNotRunning, first.Start(name));
            new DevCache().AddObject(key, new IntPtr(4242), false);

            var second = new RunOnce();
            Assert.Equal(RunOnce.Result.CurrentUserRunningApp, second.Start(name));
            Assert.Equal(new IntPtr(4242), (IntPtr)new DevCache().GetObject(key));
            second.Stop();
            first.Stop();

            var third = new RunOnce();
            Assert.Equal(RunOnce.Result.AppNotRunning, third.Start(name));
            third.Stop();
        }
    }
}
