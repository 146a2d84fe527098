// The area add-in's services as HostApp registers them (its windows aside), configured once for every area test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using CommunityToolkit.Mvvm.DependencyInjection;
using FENLARIA;
using FENLARIA.Application.Services;
using FENLARIA.BL.BuisinessServices;
using FENLARIA.DL.DataServices;
using FENLARIA.DL.Helpers;
using FENLARIA.DL.LocalStorageServices;
using FENLARIA.DL.Models;
using FENLARIA.DL.RevitAccess;
using FENLARIA.PL.Helpers;
using FENLARIA.PL.Models;
using FENLARIA.SL;
using FENLARIA.SL.ExportDXF;
using Microsoft.Extensions.DependencyInjection;
using WDxf;
using Xunit;

namespace Tests
{
    internal static class AreaServices
    {
        /// <summary>The municipal data files stubs/DataServer serves.</summary>
        internal static readonly string MuniDataFolder = Path.Combine(AppContext.BaseDirectory, "www", "muni");

        /// <summary>The data server the municipal data comes down from, for every area test.</summary>
        internal static readonly WebStub.DataServer MuniServer = new WebStub.DataServer();

        /// <summary>The services HostApp.GetSrv hands the export code, the municipal data at the data server.
        /// Ioc.Default can be set only once per process, so this is done when the test assembly loads, for
        /// every test class.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void ConfigureAreaServices()
        {
            var services = new ServiceCollection();
            services.AddSingleton<IRevitDataProvider, RevitDataProvider>();
            services.AddSingleton<IApplicationSettingsService, ApplicationSettingsService>();
            services.AddSingleton<StatusManager>();
            services.AddSingleton<IRevitNamingValidator, RevitNamingValidator>();
            services.AddTransient<IMuniDataService, MuniDataService>();
            services.AddTransient<IDataService, DataService>();
            services.AddTransient<IRevitElementRepository, RevitElementRepository>();
            services.AddTransient<IInternalDataRepository, InternalDataRepository>();
            services.AddTransient<IInternalDataStorageProvider, InternalDataStorageProvider>();
            services.AddTransient<IExternalEventRunner, ExternalEventRunner>();
            services.AddTransient<IJsonSrv, JsonSrv>();
            services.AddTransient<IDatSrv, DatSrv>();
            services.AddTransient<IDataStorageConverter, DataStorageConverter>();
            services.AddTransient<IExportDXFService, ExportDXFService>();
            services.AddTransient<IExportDWFXService, ExportDWFXService>();
            services.AddTransient<IExportSheetServiceFactory, ExportSheetServiceFactory>();
            services.AddTransient<IExportPlanServiceFactory, ExportPlanServiceFactory>();
            services.AddTransient<IExportAreaServiceFactory, ExportAreaServiceFactory>();
            services.AddTransient<IViewCropOnSheetOverlapService, ViewCropOnSheetOverlapService>();
            Ioc.Default.ConfigureServices(services.BuildServiceProvider());
            SD.GITHUB_DATA_FOLDER_URL = MuniServer.Start(MuniDataFolder);
            HostApp.GetSrv<IApplicationSettingsService>().Load();
        }
    }
}
