using System;
using System.IO;
using Castle.Windsor;
using Cyrarix.Common.Services.Interfaces;
using Cyrarix.Common.Services;
using Tests.Shared;

namespace CCSAdminReporting.Tests
{
    /// <summary>
    /// The app's container as its Global builds it, over the settings the start script puts in
    /// place (copied from 002's App_Data when missing) and a fresh AD LDS stand-in, which the
    /// repository is pointed at; stops the stand-in afterwards.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        private readonly AdLdsStandIn directory;

        public AppFixture()
        {
            var settings = Path.Combine(ConfigurationService.GetDefaultSettingsPathEx(), "MainConfiguration.xml");
            if (!File.Exists(settings))
            {
                File.Copy(Path.Combine(StandIns.Root, "002_CCSREST", "src", "App_Data", "MainConfiguration.xml"), settings);
            }

            directory = new AdLdsStandIn();
            Container = new Global().Container;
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
