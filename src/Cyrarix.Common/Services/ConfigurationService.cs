/*
 * Holds the application's XML-backed settings: a main configuration file and a module catalogue
 * file, both read from and written to one machine-wide settings folder. Initialize loads the main
 * configuration first and then the catalogue. Loading the catalogue links each app, aspect and
 * gadget to its module by case-insensitive Id, picks display names for the current thread culture,
 * and records on each aspect the apps that list it. After that linking, a built-in aspect is added
 * to the catalogue, and the file is rewritten if the aspect was not yet present. Static helpers
 * give the same folder paths without an instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Cyrarix.Common.ExceptionHandling;
using Cyrarix.Common.Helpers;
using Cyrarix.Common.Logging;
using Cyrarix.Common.Models;
using Cyrarix.Common.Resource;
using Cyrarix.Common.Services.Interfaces;

namespace Cyrarix.Common.Services
{
    public class ConfigurationService : IConfigurationService, IRequireInititialization
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Starts with new empty models, so MainConfiguration and Modules are non-null before
        /// Initialize replaces them from disk.
        /// </summary>
        public ConfigurationService()
        {
            MainConfiguration = new MainConfiguration();
            Modules = new CpModel();
        }

        /// <summary>
        /// Reads the file again on every access instead of using an instance's loaded copy. It
        /// throws ConfigException when MainConfiguration.xml is missing and falls back to defaults
        /// only when the load yields null.
        /// </summary>
        public static MainConfiguration StaticMainConfiguration => XmlHelper.Load<MainConfiguration>(GetDefaultMainConfigurationFilePathEx()) ?? new MainConfiguration();

        public MainConfiguration MainConfiguration { get; private set; }
        public CpModel Modules { get; private set; }


        /// <summary>
        /// The path lookup throws ConfigException if the file does not exist, so the null fallback
        /// below covers only a load that returns null, not a missing file.
        /// </summary>
        public void LoadMainConfiguration()
        {
            var sFile = GetDefaultMainConfigurationFilePath();
            this.MainConfiguration = XmlHelper.Load<MainConfiguration>(sFile);
            if (this.MainConfiguration == null)
            {
                this.MainConfiguration = new MainConfiguration();
            }
        }

        /// <summary>
        /// Writes the in-memory MainConfiguration back to the same file; the path lookup still
        /// requires that file to exist already.
        /// </summary>
        public void SaveMainConfiguration()
        {
            XmlHelper.Save(this.GetDefaultMainConfigurationFilePath(), this.MainConfiguration);
        }

        /// <summary>
        /// Unlike the main configuration, a null catalogue is fatal: Modules is left null and a
        /// ConfigException naming the CPModel element is thrown.
        /// </summary>
        public void LoadModules()
        {
            logger.Trace("LoadModules...");

            var sFile = this.GetDefaultCpFilePath();
            this.Modules = XmlHelper.Load<CpModel>(sFile);
            if (this.Modules == null)
            {
                throw new ConfigException(ConfigException.ErrorCodes.MissingElement, new List<string> {"CPModel"});
            }

            // Display names are chosen by the current thread's culture; for example, a German
            // culture gives "de", which is matched case-insensitively against each entry's
            // language.
            var twoLetterIsoLanguageName = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            // This pass fills each aspect's Apps list, while the aspect pass sets the aspect's own
            // Module and DisplayName, so neither result depends on the other.
            this.PrepareModuleApps(twoLetterIsoLanguageName);
            this.PrepareModuleAspects(twoLetterIsoLanguageName);
            this.PrepareModuleGadgets();


            // AddAspect saves the catalogue when this aspect was missing, so a first load can
            // rewrite tpscp.xml.
            var dalroToAspect = GetDalroToAspect();
            this.AddAspect(dalroToAspect);

            logger.Trace("LoadModules...finished.");
        }

        public void SaveModules()
        {
            XmlHelper.Save(GetDefaultCpFilePath(), Modules);
        }

        public string GetDefaultMainConfigurationFilePath()
        {
            return GetDefaultMainConfigurationFilePathEx();
        }

        public string GetDefaultSettingsPath()
        {
            return GetDefaultSettingsPathEx();
        }

        public string GetUserSettingsPath()
        {
            return GetUserSettingsPathEx();
        }

        public void Initialize()
        {
            logger.Trace("Initialize...");
            LoadMainConfiguration();
            LoadModules();
        }

        /// <summary>
        /// Same relative folder as GetDefaultSettingsPathEx, but under the per-user local
        /// application data folder; it is created on demand and logged on each call.
        /// </summary>
        public static string GetUserSettingsPathEx()
        {
            logger.Trace("GetUserSettingsPathEx...");

            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            folderPath = Path.Combine(folderPath, @"DalroTo\WebApps");
            // CreateDirectory also creates missing parent folders, so both levels of the relative
            // path appear on first use.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            logger.Info($"User's settings path: '{folderPath}'");
            logger.Trace("GetUserSettingsPathEx...finished.");
            return folderPath;
        }

        public static string GetDefaultSettingsPathEx()
        {
            logger.Trace("GetDefaultSettingsPath...");

            // CommonApplicationData is machine-wide, so all users of the machine share the
            // configuration and catalogue files kept under this folder.
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            folderPath = Path.Combine(folderPath, @"DalroTo\WebApps");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            logger.Info($"Default settings path: '{folderPath}'");
            logger.Trace("GetDefaultSettingsPath...finished.");
            return folderPath;
        }

        /// <summary>
        /// Private static so the static StaticMainConfiguration can use it. Unlike the catalogue
        /// path, this one fails with ConfigException CouldNotFindFile, carrying the full path, when
        /// the file is absent.
        /// </summary>
        private static string GetDefaultMainConfigurationFilePathEx()
        {
            logger.Trace("GetDefaultMainConfigurationFilePath...");

            var folderPath = GetDefaultSettingsPathEx();
            folderPath = Path.Combine(folderPath, "MainConfiguration.xml");
            if (!File.Exists(folderPath))
            {
                throw new ConfigException(ConfigException.ErrorCodes.CouldNotFindFile, new List<string> { folderPath });
            }

            logger.Info($"Default main configuration file path: '{folderPath}'");
            logger.Trace("GetDefaultMainConfigurationFilePath...finished.");
            return folderPath;
        }

        /// <summary>
        /// Links each gadget to the first module whose Id matches its ModuleId, ignoring case; a
        /// gadget with no match keeps whatever Module it already had.
        /// </summary>
        private void PrepareModuleGadgets()
        {
            foreach (var gadget in Modules.Gadgets)
            {
                foreach (var module in Modules.Modules)
                {
                    if (string.Equals(gadget.ModuleId, module.Id, StringComparison.OrdinalIgnoreCase))
                    {
                        gadget.Module = module;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// For each aspect, sets Module the same way as for gadgets and takes the value of the
        /// first display-name entry for the given language. If no entry matches, DisplayName keeps
        /// its loaded value.
        /// </summary>
        private void PrepareModuleAspects(string currentTwoLetterIsoLanguageName)
        {
            foreach (var aspect in Modules.Aspects)
            {
                foreach (var module in Modules.Modules)
                {
                    if(string.Equals(aspect.ModuleId, module.Id, StringComparison.OrdinalIgnoreCase))
                    {
                        aspect.Module = module;
                        break;
                    }
                }

                foreach (var displayName in aspect.DisplayNames)
                {
                    if (String.Equals(displayName.TwoLetterIsoLanguageName, currentTwoLetterIsoLanguageName, StringComparison.OrdinalIgnoreCase))
                    {
                        aspect.DisplayName = displayName.Value;
                        break;
                    }
                }
            }
        }

        private void PrepareModuleApps(string currentTwoLetterIsoLanguageName)
        {
            foreach (var app in Modules.Apps)
            {
                foreach (var module in Modules.Modules)
                {
                    if (String.Equals(app.ModuleId, module.Id, StringComparison.OrdinalIgnoreCase))
                    {
                        app.Module = module;
                        break;
                    }
                }

                foreach (var displayName in app.DisplayNames)
                {
                    if (String.Equals(displayName.TwoLetterIsoLanguageName, currentTwoLetterIsoLanguageName, StringComparison.OrdinalIgnoreCase))
                    {
                        app.DisplayName = displayName.Value;
                        break;
                    }
                }

                // Back-links the app to the aspects it lists: each Id adds this app to the first
                // aspect with that Id, ignoring case. An Id with no matching aspect is skipped,
                // and an Id repeated in AspectIds adds the app more than once.
                foreach (var aspectId in app.AspectIds)
                {
                    foreach (var aspect in Modules.Aspects)
                    {
                        if (String.Equals(aspect.Id, aspectId, StringComparison.OrdinalIgnoreCase))
                        {
                            aspect.Apps.Add(app);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// There is no existence check here: a missing file goes on to XmlHelper.Load, and
        /// LoadModules turns a null result into a ConfigException.
        /// </summary>
        private string GetDefaultCpFilePath()
        {
            var sFile = Path.Combine(this.GetDefaultSettingsPath(), "tpscp.xml");
            logger.Info($"Default CP file path: '{sFile}'");
            return sFile;
        }

        /// <summary>
        /// Id comparison here is ordinal and case-sensitive, unlike the Prepare passes. For a new
        /// aspect, its Id is also appended to the AspectIds of the first app sharing its ModuleId,
        /// if one exists, and then the whole catalogue is saved. An existing aspect changes
        /// nothing.
        /// </summary>
        private void AddAspect(CpAspectModel cpAspect)
        {
            logger.Trace("AddAspect...");
            if (!Modules.Aspects.Exists(aspect => String.Equals(aspect.Id, cpAspect.Id)))
            {
                Modules.Aspects.Add(cpAspect);
                Modules.Apps.Find(app => String.Equals(app.ModuleId, cpAspect.ModuleId, StringComparison.OrdinalIgnoreCase))?.AspectIds.Add(cpAspect.Id);
                SaveModules();
            }
            else
            {
                logger.Info("Aspect already exists.");
            }
        }

        /// <summary>
        /// Mirrors AddAspect: removes the first aspect with an equal Id, drops that Id from the
        /// first app sharing the ModuleId, and saves the catalogue. If no aspect matches, it only
        /// logs.
        /// </summary>
        private void RemoveAspect(CpAspectModel cpAspect)
        {
            logger.Trace("RemoveAspect...");
            if (Modules.Aspects.Exists(aspect => String.Equals(aspect.Id, cpAspect.Id)))
            {
                Modules.Aspects.RemoveAt(Modules.Aspects.FindIndex(aspect => String.Equals(aspect.Id, cpAspect.Id)));
                Modules.Apps.Find(app => String.Equals(app.ModuleId, cpAspect.ModuleId, StringComparison.OrdinalIgnoreCase))?.AspectIds.Remove(cpAspect.Id);
                SaveModules();
            }
            else
            {
                logger.Info("Aspect already removed.");
            }
        }

        /// <summary>
        /// Builds a new instance on every call with a fixed Id and ModuleId; the display title
        /// comes from ModulesResources rather than from DisplayNames matching.
        /// </summary>
        private static CpAspectModel GetDalroToAspect()
        {
            return new CpAspectModel
            {
                DisplayName = ModulesResources.TITLE_DalroToAspect,
                Id = "31D686AF-C570-41CE-A632-37A94274B74C",
                Name = "DalroTo",
                ModuleId = "9ADB0B34-C31E-42B0-AE79-A60F52E81BCC"
            };
        }

        /// <summary>
        /// Shares its ModuleId with the built-in aspect above, so adding or removing it would touch
        /// the AspectIds of the same app.
        /// </summary>
        private static CpAspectModel GetPersonalPrintingAspect()
        {
            return new CpAspectModel
            {
                DisplayName = ModulesResources.TITLE_PersonalPrintingAspect,
                Id = "8C7AD427-AAFE-4390-BB86-8A8B6EED13A0",
                Name = "PersonalPrinting",
                ModuleId = "9ADB0B34-C31E-42B0-AE79-A60F52E81BCC"
            };
        }
    }
}
