using System;
using Castle.Windsor;
using Cyrarix.Common.Services.Interfaces;

namespace Tests.Shared.Apps
{
    /// <summary>
    /// A web app's container as its Global builds it, over the settings files the web host's
    /// script puts in place and a fresh AD LDS stand-in, which the repository is pointed at;
    /// stops the stand-in afterwards.
    /// </summary>
    public class AppFixture<TGlobal> : IDisposable where TGlobal : IContainerAccessor, new()
    {
        private readonly AdLdsStandIn directory;

        public AppFixture()
        {
            StandIns.RunScript("webhost/start.sh", "settings", null);
            directory = new AdLdsStandIn();
            Container = new TGlobal().Container;
            var repository = Container.Resolve<IRepository>();
            repository.Protocol = "LDAP";
            repository.ServerName = "127.0.0.1";
            repository.ServerPort = directory.Port;
            repository.PartitionName = "DC=dalroto,DC=local";
        }

        public IWindsorContainer Container { get; }

        public void Dispose() => directory.Dispose();
    }
}
